using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// Professions are a way for users to quickly set who does what jobs. Dorfs will have professions, and can only
    /// do the jobs that are part of their profession. Multiple dorfs can belong to the same profession.
    /// </summary>

    public sealed class Profession
    {
        /// <summary>
        /// A new profession starts with the default allowed skills, the default uniform and the
        /// standard job-group priority order.
        /// </summary>
        public Profession(string title)
        {
            _title = title;
            _allowedSkills = new SkillGroup();

            foreach (string skillTitle in GnomanEmpire.Instance.GameDefs.CharacterSettings.DefaultAllowedSkills)
            {
                _allowedSkills.AddSkill(skillTitle);
            }
            _uniform = null;
            _isUsingDefaultUniform = true;

            // The list order is the priority order; the same sequence is rebuilt when loading
            // saves older than 70114, so keep both lists identical.
            _jobGroupOrder = new List<JobGroup>();
            _jobGroupOrder.Add(JobGroup.Hauling);
            _jobGroupOrder.Add(JobGroup.Mining);
            _jobGroupOrder.Add(JobGroup.Agriculture);
            _jobGroupOrder.Add(JobGroup.Build);
            _jobGroupOrder.Add(JobGroup.Mechanic);
            _jobGroupOrder.Add(JobGroup.Hospital);
            _jobGroupOrder.Add(JobGroup.Workshop);
            _jobGroupOrder.Add(JobGroup.Farm);
            _jobGroupOrder.Add(JobGroup.Grove);
            _jobGroupOrder.Add(JobGroup.Pasture);
            _jobGroupOrder.Add(JobGroup.Tinker);
        }

        /// <summary>
        /// This constructor will load the uniform index as an integer; however this needs to be 
        /// resolved when all data is loaded. The user should invoke OnSerializationComplete after
        /// all game data is loaded to properly reinitialize the Uniform for this class.
        /// </summary>
        /// <param name="reader"></param>
        public Profession(BinaryReader reader)
        {
            // Fields are read in the same order Serialize writes them; versioned blocks handle
            // saves written before each field existed.
            _title = reader.ReadString();

            //backward compatibility
            if (GnomanEmpire.Instance.LoadingSaveVersion < 69990)
            {
                // Saves before 69990 stored skills as a counted array of uint values instead of
                // the SkillGroup format.
                Int32 count = reader.ReadInt32();
                uint[] sBytes = new uint[count];
                for (int i = 0; i < count; i++)
                {
                    sBytes[i] = reader.ReadUInt32();
                }
                _allowedSkills = new SkillGroup(sBytes);

                //update new skills
                foreach (string skillTitle in GnomanEmpire.Instance.GameDefs.CharacterSettings.DefaultAllowedSkills)
                {
                    // Default skills are merged into old saves so skills added since then are
                    // allowed.
                    _allowedSkills.AddSkill(skillTitle);
                }               
            } 
            else
            {
                _allowedSkills = new SkillGroup(reader, GnomanEmpire.Instance.LoadingSaveVersion);
            }

            // These removals run after either load branch, so skills dropped in later versions are
            // cleared from every older save.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 70013)
            {
                _allowedSkills.RemoveSkill(CharacterSkillType.WritingMetalwork.ToString());
                _allowedSkills.RemoveSkill(CharacterSkillType.WritingStoneworks.ToString());
            }

            if (GnomanEmpire.Instance.LoadingSaveVersion < 70014)
            {
                _allowedSkills.RemoveSkill(CharacterSkillType.WritingMasonry.ToString());
            }

            if (GnomanEmpire.Instance.LoadingSaveVersion < 70022)
            {
                _allowedSkills.RemoveSkill(CharacterSkillType.CleaningAndButchering.ToString());
            }

            // Before 70030 no uniform was saved: the profession loads with no uniform and not
            // using the default.
            _uniformId = -1;
            _isUsingDefaultUniform = false;

            if (GnomanEmpire.Instance.LoadingSaveVersion >= 70030)
            {
                // Only the index is read here; OnSerializationComplete resolves it against the
                // military's uniform list.
                _uniformId = reader.ReadInt32();
                _isUsingDefaultUniform = reader.ReadBoolean();
            }
                                                           
            if (GnomanEmpire.Instance.LoadingSaveVersion >= 70114)
            {
                var count = reader.ReadInt32();
                _jobGroupOrder = new List<JobGroup>(count);
                for (var i = 0; i < count; i++)
                {
                    _jobGroupOrder.Add((JobGroup)reader.ReadInt32());
                }
            }
            else
            {
                _jobGroupOrder = new List<JobGroup>();
                _jobGroupOrder.Add(JobGroup.Hauling);
                _jobGroupOrder.Add(JobGroup.Mining);
                _jobGroupOrder.Add(JobGroup.Agriculture);
                _jobGroupOrder.Add(JobGroup.Build);
                _jobGroupOrder.Add(JobGroup.Mechanic);
                _jobGroupOrder.Add(JobGroup.Hospital);
                _jobGroupOrder.Add(JobGroup.Workshop);
                _jobGroupOrder.Add(JobGroup.Farm);
                _jobGroupOrder.Add(JobGroup.Grove);
                _jobGroupOrder.Add(JobGroup.Pasture);
                _jobGroupOrder.Add(JobGroup.Tinker);
            }
        }

        /// <summary>
        /// The title of the profession.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        private string _title;

        /// <summary>
        /// A bitwise representation of which skills are allowed for this profession.
        /// </summary>
        public SkillGroup AllowedSkills
        {
            get { return _allowedSkills; }
            set { _allowedSkills = value; }
        }
        private SkillGroup _allowedSkills;
               
        /// <summary>
        /// With the default flag set, the current military default uniform is returned and _uniform
        /// is ignored.
        /// </summary>
        public Uniform Uniform 
        { 
            get 
            {
                if (_isUsingDefaultUniform)
                {
                    return GnomanEmpire.Instance.Fortress.Military.DefaultUniform; 
                }
                return _uniform;
            } 
        }
        private Uniform _uniform;
        private int _uniformId;

        public bool IsUsingDefaultUniform
        {
            get { return _isUsingDefaultUniform; }
        }
        private bool _isUsingDefaultUniform;

        public List<JobGroup> JobGroupOrder
        {
            get { return _jobGroupOrder; }
        }
        private List<JobGroup> _jobGroupOrder;        

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(_title);

            _allowedSkills.Serialize(writer);

            // Writes the index of _uniform in the uniform list; IndexOf gives -1 when _uniform is
            // null or not in the list, which OnSerializationComplete reads back as no uniform.
            Int32 uniformId = GnomanEmpire.Instance.Fortress.Military.Uniforms.IndexOf(_uniform);
            writer.Write(uniformId);
            writer.Write(_isUsingDefaultUniform);

            writer.Write(_jobGroupOrder.Count);
            foreach (var jobGroup in _jobGroupOrder)
            {
                writer.Write((Int32)jobGroup);
            }
        }

        /// <summary>
        /// This function is necessary for professions to properly unloaded referenced objects in the save. Any number
        /// of objects may need to offer such a function, but so long as everything is self-contained in the save then
        /// the function can just go unused.
        /// </summary>
        public void OnSerializationComplete()
        {
            Military military = GnomanEmpire.Instance.Fortress.Military;

            // An index outside the list, such as -1 or a uniform deleted since saving, leaves no
            // uniform set.
            if (_uniformId >= 0 && _uniformId < military.Uniforms.Count)
            {
                _uniform = military.Uniforms[_uniformId];
            }
            else
            {
                _uniform = null;
            }
        }

        /// <summary>
        /// Writes the lines Fortress.ImportProfessions reads: "<Title>", one tab-indented "Skill#0"
        /// line per allowed labour skill in LaborSkills order, a comma-joined "@#" priority line,
        /// then a blank line.
        /// </summary>
        public void Export(StreamWriter writer)
        {
            writer.WriteLine(string.Format("<{0}>", _title));
            
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;

            string sName;
            List<string> skills = gameDefs.CharacterSettings.LaborSkills;
            foreach (var skillname in skills)
            {
                if (_allowedSkills.IsSkillAllowed(skillname))
                {
                    sName = gameDefs.SkillDef(skillname).Title;
                    writer.WriteLine(string.Format("\t{0}#0", sName));
                }
            }

            StringBuilder sb = new StringBuilder("\t@#");
            foreach (JobGroup jobGroup in _jobGroupOrder)
            {
                // A comma goes before every group except the first, e.g. three groups give
                // "\t@#Cooking,Hauling,Mining".
                if (sb.ToString() != "\t@#") { sb.Append(','); }
                sb.Append(jobGroup.ToString());
            }

            writer.WriteLine(sb.ToString());
            writer.WriteLine("");
        }

        /// <summary>
        /// Uniform setters keep _uniform and _isUsingDefaultUniform consistent: default clears the
        /// explicit uniform, and RemoveUniform clears both.
        /// </summary>
        public void UseDefaultUniform()
        {
            _uniform = null;
            _isUsingDefaultUniform = true;
        }

        public void SetUniform(Uniform uniform)
        {
            _uniform = uniform;
            _isUsingDefaultUniform = false;

        }

        public void RemoveUniform()
        {
            _uniform = null;
            _isUsingDefaultUniform = false;
        }
    }
}
