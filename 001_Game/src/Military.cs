/*
 * Keeps a fortress's military setup: uniforms, squad positions, formations, squads, guard
 * stations, patrol routes, training stations and an optional default uniform. These form a chain
 * of references, where positions hold a uniform, formations put positions into warrior slots and
 * squads use a formation; each Remove method walks one link down so nothing keeps pointing at a
 * removed item. The BinaryReader constructor and Serialize must keep the same field order, and the
 * loader branches on GnomanEmpire.Instance.LoadingSaveVersion to read or convert older layouts.
 * OnSerializationComplete is meant to run after loading, and Export/Import carry only uniforms,
 * positions and formations through a separate ".lm" file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GameLibrary;
using Microsoft.Xna.Framework;
using Game.Common;

namespace Game
{
    public sealed class Military
    {
        private List<Uniform> m_uniforms;
        private List<SquadPosition> m_positions;
        private List<Formation> m_formations;
        private List<Squad> m_squads;
        private List<GuardStation> m_guardStations;
        private List<PatrolRoute> m_patrolRoutes;
        private List<TrainingStation> m_trainingStations;
        /// <summary>
        /// May be null. It is saved as its index in m_uniforms, so it only survives a save if it is
        /// one of those uniforms.
        /// </summary>
        private Uniform m_defaultUniform;

        /// <summary>
        /// New fortress
        /// </summary>
        public Military()
        {
            m_uniforms = new List<Uniform>();
            m_positions = new List<SquadPosition>();
            m_formations = new List<Formation>();
            m_squads = new List<Squad>();
            m_guardStations = new List<GuardStation>();
            m_patrolRoutes = new List<PatrolRoute>();
            m_trainingStations = new List<TrainingStation>();

            CreateDefaultUniform();
            CreateDefaultPositions();
            CreateDefaultFormations();
        }

        /// <summary>
        /// Loading from file
        /// </summary>
        /// <param name="reader"></param>
        public Military(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            m_uniforms = new List<Uniform>(count);
            for (int i = 0; i < count; i++)
            {
                m_uniforms.Add(new Uniform(reader));
            }

            count = reader.ReadInt32();
            m_positions = new List<SquadPosition>(count);
            for (int i = 0; i < count; i++)
            {
                m_positions.Add(new SquadPosition(reader, this));
            }

            count = reader.ReadInt32();
            m_formations = new List<Formation>(count);
            for (int i = 0; i < count; i++)
            {
                m_formations.Add(new Formation(reader, this));
            }

            count = reader.ReadInt32();
            m_guardStations = new List<GuardStation>(count);
            for (int i = 0; i < count; i++)
            {
                m_guardStations.Add(new GuardStation(reader));
            }

            count = reader.ReadInt32();
            m_patrolRoutes = new List<PatrolRoute>(count);
            for (int i = 0; i < count; i++)
            {
                m_patrolRoutes.Add(new PatrolRoute(reader));
            }

            // Saves older than version 1023 hold no training stations, so no count is read for
            // them and the list starts empty.
            if (GnomanEmpire.Instance.LoadingSaveVersion >= 1023)
            {
                count = reader.ReadInt32();
                m_trainingStations = new List<TrainingStation>(count);
                for (int i = 0; i < count; i++)
                {
                    m_trainingStations.Add(new TrainingStation(reader));
                }
            }
            else
            {
                m_trainingStations = new List<TrainingStation>();
            }

            //Squad attack-targets and defend targets were riding on formation. In version 273 
            //this changed to squad, but we want to convert old saves.
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            List<Character> enemies = null;
            // Only saves older than 273 store this enemy id list. An id that does not resolve to a
            // Character is dropped, so the list can be shorter than count.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 273)
            {
                count = reader.ReadInt32();
                enemies = new List<Character>(count);
                for (int i = 0; i < count; i++)
                {
                    Character enemy = entityManager.Entity(reader.ReadUInt32()) as Character;
                    if (enemy != null)
                    {
                        enemies.Add(enemy);
                    }
                }
            }
            List<Character> civs = null;
            // Only saves of exactly version 273 (at least 273 and below 274) carry this extra
            // character list; every other version reads nothing here.
            if (GnomanEmpire.Instance.LoadingSaveVersion >= 273)
            {
                if (GnomanEmpire.Instance.LoadingSaveVersion < 274)
                {
                    //273 was saved with old version
                    count = reader.ReadInt32();
                    civs = new List<Character>(count);
                    for (int i = 0; i < count; i++)
                    {
                        Character civ = entityManager.Entity(reader.ReadUInt32()) as Character;
                        if (civ != null)
                        {
                            civs.Add(civ);
                        }
                    }
                }
            }

            count = reader.ReadInt32();
            m_squads = new List<Squad>(count);
            for (int i = 0; i < count; i++)
            {
                // The conversion runs as each squad is read, using its freshly loaded formation.
                // Squads with no formation get nothing from either old list.
                Squad squad = new Squad(reader, this);
                m_squads.Add(squad);

                if(enemies != null)
                {
                    if(squad.Formation != null)
                    {
                        if(squad.Formation.CarryOutAttackOrders)
                        {
                            foreach(Character enemy in enemies)
                            {
                                // Every resolved enemy becomes an attack target of every squad
                                // whose formation has CarryOutAttackOrders set.
                                squad.AddAttackTarget(enemy);
                            }
                        }
                    }
                }
                if (civs != null)
                {
                    if (squad.Formation != null)
                    {
                        if (squad.Formation.DefendGnomes)
                        {
                            foreach (Character civ in civs)
                            {
                                // Characters from the version 273 list are added as attack targets
                                // of squads whose formation has DefendGnomes set.
                                squad.AddAttackTarget(civ);
                            }
                        }
                    }
                }
            }

            // The default-uniform index is stored only from version 2020 on. A negative or
            // too-large index, such as the -1 written for no default, leaves the default null.
            m_defaultUniform = null;
            if (GnomanEmpire.Instance.LoadingSaveVersion >= 2020)
            {
                int index = reader.ReadInt32();
                if (index >= 0)
                {
                    if (index < m_uniforms.Count)
                    {
                        m_defaultUniform = m_uniforms[index];
                    }
                }
            }
        }

        public List<Uniform> Uniforms
        {
            get { return m_uniforms; }
        }

        public List<SquadPosition> Positions
        {
            get { return m_positions; }
        }

        public List<Formation> Formations
        {
            get { return m_formations; }
        }

        public List<Squad> Squads
        {
            get { return m_squads; }
        }

        public List<GuardStation> GuardStations
        {
            get { return m_guardStations; }
        }

        public List<PatrolRoute> PatrolRoutes
        {
            get { return m_patrolRoutes; }
        }

        public List<TrainingStation> TrainingStations
        {
            get { return m_trainingStations; }
        }

        public Uniform DefaultUniform
        {
            get { return m_defaultUniform; }
            set { m_defaultUniform = value; }
        }

        /// <summary>
        /// Must keep the loading constructor's order. Training stations are always written here, so
        /// new saves always meet the version 1023 branch on load.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(m_uniforms.Count);
            foreach (Uniform uniform in m_uniforms)
            {
                uniform.Serialize(writer);
            }

            writer.Write(m_positions.Count);
            foreach (SquadPosition position in m_positions)
            {
                position.Serialize(writer);
            }

            writer.Write(m_formations.Count);
            foreach (Formation formation in m_formations)
            {
                formation.Serialize(writer);
            }

            writer.Write(m_guardStations.Count);
            foreach (GuardStation station in m_guardStations)
            {
                station.Serialize(writer);
            }

            writer.Write(m_patrolRoutes.Count);
            foreach(PatrolRoute route in m_patrolRoutes)
            {
                route.Serialize(writer);
            }

            writer.Write(m_trainingStations.Count);
            foreach (TrainingStation station in m_trainingStations)
            {
                station.Serialize(writer);
            }

            writer.Write(m_squads.Count);
            foreach (Squad squad in m_squads)
            {
                squad.Serialize(writer);
            }

            // Serialize default uniform
            writer.Write(m_uniforms.IndexOf(m_defaultUniform));
        }

        /// <summary>
        /// Call after the whole save has been read. Guard stations, patrol routes and training
        /// stations each get their own OnSerializationComplete.
        /// </summary>
        public void OnSerializationComplete()
        {
            // We try to not modify anything that was written to the save, but now and then
            // it is impossible to avoid.
            foreach (GuardStation station in m_guardStations)
            {
                station.OnSerializationComplete();
            }

            if (GnomanEmpire.Instance.LoadingSaveVersion < 1009)
            {
                //Patrol routes must move into rooms, which is new in this verion.
                //Just get rid of routes completly instead of converting. 
                while (m_patrolRoutes.Count > 0)
                {
                    // Always takes the first route, because RemovePatrolRoute shrinks the list and
                    // a foreach would fail on the change. Each call also runs route.Remove().
                    RemovePatrolRoute(m_patrolRoutes[0]);
                }
            }
            else
            {
                foreach (PatrolRoute route in m_patrolRoutes)
                {
                    route.OnSerializationComplete();
                }
            }

            foreach (TrainingStation station in m_trainingStations)
            {
                station.OnSerializationComplete();
            }
        }

        /// <summary>
        /// Default outfits
        /// </summary>
        private void CreateDefaultUniform()
        {
            foreach (GameLibrary.UniformSettings.Uniform inputUniform in 
                GnomanEmpire.Instance.GameDefs.UniformSettings.DefaultUniforms)
            {
                Uniform uniform = new Uniform(inputUniform.Name);
                uniform.AddEquipmentSlot(EquipmentType.Head, inputUniform.HeadItemID, "?");
                uniform.AddEquipmentSlot(EquipmentType.Body, inputUniform.BodyItemID, "?");
                uniform.AddEquipmentSlot(EquipmentType.Arm, inputUniform.ArmItemID, "?");
                uniform.AddEquipmentSlot(EquipmentType.Leg, inputUniform.LegItemID, "?");
                uniform.AddEquipmentSlot(EquipmentType.Glove, inputUniform.GloveItemID, "?");
                uniform.AddEquipmentSlot(EquipmentType.Foot, inputUniform.FootItemID, "?");
                uniform.AddEquipmentSlot(EquipmentType.LeftHand, inputUniform.LeftHandItemID, "?");
                uniform.AddEquipmentSlot(EquipmentType.RightHand, inputUniform.RightHandItemID, "?");

                AddUniform(uniform);
            }
            m_defaultUniform = null;
        }

        /// <summary>
        /// Makes one position named "All" wearing the first uniform. DefaultUniforms must give at
        /// least one uniform, or m_uniforms[0] throws ArgumentOutOfRangeException.
        /// </summary>
        private void CreateDefaultPositions()
        {
            SquadPosition position = new SquadPosition("All");
            position.SetUniform(m_uniforms[0]);
            AddPosition(position);
        }

        /// <summary>
        /// The "Default" formation puts the single default position in every slot numbered from
        /// Warrior0 to Warrior3 inclusive.
        /// </summary>
        private void CreateDefaultFormations()
        {
            Formation formation = new Formation("Default");
            for (uint i = (uint)ESquadAssignment.Warrior0; i <= (uint)ESquadAssignment.Warrior3; i++)
            {
                formation.SetPosition(i, m_positions[0]);
            }
            AddFormation(formation);
        }

        /// <summary>
        /// Exports layout data that can be combined with new AI lists to
        /// overwrite military of a fortress
        /// </summary>
        /// <param name="fileName"></param>
        public void Export(string fileName)
        {
            // The file is the mods folder plus the trimmed name plus ".lm". FileMode.CreateNew
            // throws an IOException if that file already exists, so an export never overwrites.
            using(FileStream stream = new FileStream(GnomanEmpire.SaveFolderPath(GnomanEmpire.MODS_SUBFOLDER)
                + fileName.Trim() + ".lm", FileMode.CreateNew, FileAccess.Write))
            {
                BinaryWriter writer = new BinaryWriter(stream);
                // The version header comes first so Import can set LoadingSaveVersion before
                // reading. After it come the same three lists, in the same order and format, that
                // Serialize writes at its start.
                writer.Write(GameSaveHeader.CurrentVersion);
                writer.Write(m_uniforms.Count);
                foreach (Uniform uniform in m_uniforms)
                {
                    uniform.Serialize(writer);
                }

                writer.Write(m_positions.Count);
                foreach (SquadPosition position in m_positions)
                {
                    position.Serialize(writer);
                }

                writer.Write(m_formations.Count);
                foreach (Formation formation in m_formations)
                {
                    formation.Serialize(writer);
                }
            }
        }

        /// <summary>
        /// Import and overwrite military of fortress
        /// </summary>
        /// <param name="fileName"></param>
        public void Import(string fileName)
        {
            // FileMode.Open throws if the file is missing. That happens before any squad or list
            // is changed, so a failed open leaves the military as it was.
            using (FileStream stream = new FileStream(GnomanEmpire.SaveFolderPath(GnomanEmpire.MODS_SUBFOLDER)
                + fileName.Trim() + ".lm", FileMode.Open, FileAccess.Read))
            {
                // Stores each squad's formation name by squad index, with "" for none. Each squad
                // is then detached from its formation before the lists are cleared, so no squad
                // keeps a formation that is about to vanish.
                List<string> formationNames = new List<string>();
                foreach (Squad squad in m_squads)
                {
                    if (squad.Formation != null)
                    {
                        formationNames.Add(squad.Formation.Name);
                    }
                    else
                    {
                        formationNames.Add("");
                    }

                    squad.RemoveFormation();
                }
                m_uniforms.Clear();
                m_positions.Clear();
                m_formations.Clear();

                BinaryReader reader = new BinaryReader(stream);
                // Sets the global load version to the file's version, so the Uniform,
                // SquadPosition and Formation readers parse by the layout the file was written
                // with. The value stays set after Import returns.
                GnomanEmpire.Instance.LoadingSaveVersion = reader.ReadUInt32();
                int count = reader.ReadInt32();
                // The cleared lists are replaced by new ones. Code that kept the old list from the
                // Uniforms, Positions or Formations properties now holds an empty list.
                m_uniforms = new List<Uniform>(count);
                for (int i = 0; i < count; i++)
                {
                    m_uniforms.Add(new Uniform(reader));
                }

                count = reader.ReadInt32();
                m_positions = new List<SquadPosition>(count);
                for (int i = 0; i < count; i++)
                {
                    m_positions.Add(new SquadPosition(reader, this));
                }

                count = reader.ReadInt32();
                m_formations = new List<Formation>(count);
                for (int i = 0; i < count; i++)
                {
                    m_formations.Add(new Formation(reader, this));
                }

                // Re-attaches formations by name. A squad gets the first imported formation with
                // the same name, and one with no match or an empty name stays without a formation.
                // The count check only matters if m_squads grew after the names were taken.
                for(int i = 0; i<m_squads.Count; i++)
                {
                    if(i>= formationNames.Count)
                    {
                        break;
                    }
                    string formationName = formationNames[i];
                    if(formationName == "")
                    {
                        continue;
                    }
                    foreach(Formation formation in m_formations)
                    {
                        if(formation.Name == formationName)
                        {
                            m_squads[i].SetFormation(formation);
                            break;
                        }
                    }
                }
            }
        }

        public void AddUniform(Uniform uniform)
        {
            m_uniforms.Add(uniform);
        }

        /// <summary>
        /// Removes the uniform, then clears it from every position that wore it. Formations and
        /// squads are not touched.
        /// </summary>
        public void RemoveUniform(Uniform uniform)
        {
            m_uniforms.Remove(uniform);
            RemoveUniformRefs(uniform);
        }
        /// <summary>
        /// An index outside 0..Count-1 is ignored without error.
        /// </summary>
        public void RemoveUniform(int index)
        {
            if(index >= 0)
            {
                if(index < m_uniforms.Count)
                {
                    Uniform uniform = m_uniforms[index];
                    m_uniforms.RemoveAt(index);
                    RemoveUniformRefs(uniform);
                }
            }
        }

        private void RemoveUniformRefs(Uniform uniform)
        {
            foreach (SquadPosition position in m_positions)
            {
                if(position.Uniform == uniform)
                {
                    position.RemoveUniform();
                }
            }
        }

        public void AddPosition(SquadPosition position)
        {
            m_positions.Add(position);
        }

        /// <summary>
        /// Removes the position, then empties any formation warrior slot that held it.
        /// </summary>
        public void RemovePosition(SquadPosition position)
        {
            m_positions.Remove(position);
            RemovePositionRefs(position);
        }
        /// <summary>
        /// An out-of-range index is ignored.
        /// </summary>
        public void RemovePosition(int index)
        {
            if(index >= 0)
            {
                if (index < m_positions.Count)
                {
                    SquadPosition position = m_positions[index];
                    m_positions.RemoveAt(index);
                    RemovePositionRefs(position);
                }
            }
        }

        /// <summary>
        /// Checks each slot from Warrior0 to Warrior3 in every formation. A position used in
        /// several slots is cleared from all of them.
        /// </summary>
        private void RemovePositionRefs(SquadPosition position)
        {
            foreach (Formation formation in m_formations)
            {
                for (uint i = (uint)ESquadAssignment.Warrior0; i <= (uint)ESquadAssignment.Warrior3; i++)
                {
                    if (formation.Positions[i] == position)
                    {
                        formation.RemovePosition(i);
                    }
                }
            }
        }

        public void AddFormation(Formation formation)
        {
            m_formations.Add(formation);
        }

        /// <summary>
        /// Removes the formation, then calls RemoveFormation on every squad that used it, leaving
        /// those squads with no formation.
        /// </summary>
        public void RemoveFormation(Formation formation)
        {
            m_formations.Remove(formation);
            RemoveFormationRefs(formation);
        }
        /// <summary>
        /// An out-of-range index is ignored.
        /// </summary>
        public void RemoveFormation(int index)
        {
            if(index >= 0)
            {
                if (index < m_formations.Count)
                {
                    Formation formation = m_formations[index];
                    m_formations.RemoveAt(index);
                    RemoveFormationRefs(formation);
                }
            }
        }

        private void RemoveFormationRefs(Formation formation)
        {
            foreach(Squad squad in m_squads)
            {
                if(squad.Formation == formation)
                {
                    squad.RemoveFormation();
                }
            }
        }

        public void AddSquad(Squad squad)
        {
            m_squads.Add(squad);
        }

        /// <summary>
        /// Disband runs only if the squad was in the list, so removing an unknown or already
        /// removed squad does nothing.
        /// </summary>
        public void RemoveSquad(Squad squad)
        {
            if(m_squads.Remove(squad))
            {
                squad.Disband();
            }
        }
        /// <summary>
        /// Here the squad is disbanded before it leaves the list. A null entry is still removed,
        /// without a Disband call.
        /// </summary>
        public void RemoveSquad(int index)
        {
            if(index >= 0)
            {
                if (index < m_squads.Count)
                {
                    Squad squad = m_squads[index];
                    if (squad != null)
                    {
                        squad.Disband();
                    }
                    m_squads.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// If the area touches exactly one existing station, that station grows instead. A new
        /// station is kept and shown only if DivideIntoAllowedAreas leaves it at least one area.
        /// </summary>
        public void CreateGuardStation(Rectangle area, int level)
        {
            //If an existing station is connected, expand it instead of creating a new one
            if (ExpandExistingStation(area, level))
            {
                return;
            }

            GuardStation station = new GuardStation(level);
            station.DivideIntoAllowedAreas(area);
            if (station.Areas.Count > 0)
            {
                m_guardStations.Add(station);

                station.ShowUI();
            }
        }

        /// <summary>
        /// Gathers the distinct guard stations placed on cells in the area on the given level. Both
        /// loop bounds are inclusive, and Rectangle's Right and Bottom are X+Width and Y+Height.
        /// For Rectangle(2,3,4,1), x runs 2 to 6 and y runs 3 to 4. Null cells are skipped.
        /// </summary>
        public List<GuardStation> ConnectedGuardStations(Rectangle area, int level)
        {
            List<GuardStation> foundStations = new List<GuardStation>();

            Map map = GnomanEmpire.Instance.Map;
            for (int y = area.Top; y <= area.Bottom; y++)
            {
                for (int x = area.Left; x <= area.Right; x++)
                {
                    Vector3 tileCoord = new Vector3(x, y, level);
                    MapCell cell = map.GetCell(tileCoord);
                    if(cell != null)
                    {
                        if(cell.Designation is GuardStation)
                        {
                            GuardStation station = cell.Designation as GuardStation;
                            // A station covering many scanned cells is added only once.
                            if (!foundStations.Contains(station))
                            {
                                foundStations.Add(station);
                            }
                        }
                    }
                }
            }

            return foundStations;
        }

        /// <summary>
        /// Returns true only when exactly one station is found and has been expanded. With none or
        /// several, the caller creates a new station for the area.
        /// </summary>
        private bool ExpandExistingStation(Rectangle area, int level)
        {
            List<GuardStation> connected = ConnectedGuardStations(area, level);
            if(connected.Count == 1)
            {
                connected[0].DivideIntoAllowedAreas(area);
                return true;
            }

            //We aren't going to overwrite multiple stations. If you want that, either tear them down
            //or expand one of them first.
            return false;
        }

        /// <summary>
        /// Remove is called on the station only if it was in this military's list.
        /// </summary>
        public void RemoveGuardStation(GuardStation station)
        {
            if(m_guardStations.Remove(station))
            {
                station.Remove();
            }
        }

        /// <summary>
        /// An empty waypoint list creates no route. Otherwise the route is added and its UI is
        /// shown.
        /// </summary>
        public void CreatePatrolRoute(List<Microsoft.Xna.Framework.Vector3> waypoints)
        {
            if(waypoints.Count > 0)
            {
                PatrolRoute route = new PatrolRoute(waypoints);
                m_patrolRoutes.Add(route);
                route.ShowUI();
            }
        }

        /// <summary>
        /// route.Remove() runs only if the route was in the list.
        /// </summary>
        public void RemovePatrolRoute(PatrolRoute route)
        {
            if(m_patrolRoutes.Remove(route))
            {
                route.Remove();
            }
        }

        /// <summary>
        /// Removes the character from every squad's attack targets and defend targets, one pass
        /// each.
        /// </summary>
        public void RemoveAttackTarget(Character enemy)
        {
            foreach (Squad squad in m_squads)
            {
                squad.RemoveAttackTarget(enemy);
            }
            foreach(Squad squad in m_squads)
            {
                squad.RemoveDefendTarget(enemy);
            }
        }

        /// <summary>
        /// The character is added through AddAttackTarget. This happens for each squad whose
        /// formation has DefendGnomes set and whose DontDefendTarget returns false for it; squads
        /// with no formation are skipped.
        /// </summary>
        public void AddDefendTarget(Character enemy)
        {
            foreach (Squad squad in m_squads)
            {
                if(squad.Formation != null)
                {
                    if(squad.Formation.DefendGnomes)
                    {
                        if (!squad.DontDefendTarget(enemy))
                        {
                            squad.AddAttackTarget(enemy);
                        }
                    }
                }
            }
        }
    }
}
