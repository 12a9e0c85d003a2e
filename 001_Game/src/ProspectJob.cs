#region File Description
//-----------------------------------------------------------------------------
// ProspectJob.cs
//
// Jobs are items that can be tracked and assigned indepndent of
// their lcoation in the world.
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using GameLibrary;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Game
{
    /// <summary>
    /// Represents an ProspectJob object in the game
    /// </summary>
    public sealed class ProspectJob : Job
    {
        /// <summary>
        /// Cell from which the claimed components are removed when the job completes. It is saved
        /// as three ints, so any fractional part is truncated on save (3.7 is stored as 3).
        /// </summary>
        protected Vector3 mComponentPosition;

        /// <summary>
        /// Instantiates a new instance of this type
        /// </summary>
        public ProspectJob(
            Vector3 position,
            Vector3 componentPosition,
            float difficulty,
            string skillID,
            int requiredSkill,
            CraftItemJobData data) :
            base(
                JobType.Prospect,
                position,
                false,
                difficulty,
                requiredSkill,
                data,
                true)
        {
            // Only the first listed attribute is kept here, while Complete raises every attribute
            // in AttributeUsed.
            mSkillUsed = skillID;
            mComponentPosition = componentPosition;
            mAttributeUsed = data.CraftableItem.AttributeUsed[0];
        }

        /// <summary>
        /// Deserializes a ProspectJob
        /// </summary>
        public ProspectJob(BinaryReader reader) :
            base(reader)
        {
            // Reads must follow the write order in Serialize exactly: base job state, then the
            // craft data, then X, Y and Z as ints.
            mData = new CraftItemJobData(reader);
            mComponentPosition = new Vector3(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
        }

        public override Vector3 ComponentPosition
        {
            get { return mComponentPosition; }
        }

        /// <summary>
        /// Base state is written first so that the reading constructor can hand the same stream to
        /// base(reader) before it reads the fields of this class.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            mData.Serialize(writer);
            writer.Write((int)mComponentPosition.X);
            writer.Write((int)mComponentPosition.Y);
            writer.Write((int)mComponentPosition.Z);
        }

        /// <summary>
        /// Work time is scaled by the workshop's efficiency, so with an efficiency of 0.5 a dt of
        /// 0.2 adds only 0.1 of progress. With no craft data it returns true at once and does not
        /// call base.Progress. If the workshop entity is missing, unscaled time is used.
        /// </summary>
        public override bool Progress(Character character, float dt)
        {
            CraftItemJobData data = CraftData;

            if (data == null)
            {
                return true;
            }

            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            Workshop workshop = entityManager.Entity(data.WorkshopID) as Workshop;

            if (workshop == null)
            {
                return base.Progress(character, dt);
            }

            return base.Progress(character, dt * workshop.Efficiency());
        }

        /// <summary>
        /// A cluttered workshop suspends the job ahead of any reason the base class gives. A job
        /// without craft data is never suspended here.
        /// </summary>
        public override bool IsSuspended()
        {
            CraftItemJobData data = CraftData;

            if (data == null)
            {
                return false;
            }

            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            Workshop workshop = entityManager.Entity(data.WorkshopID) as Workshop;

            if (workshop != null &&
                workshop.IsCluttered())
            {
                return true;
            }

            return base.IsSuspended();
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
        }

        /// <summary>
        /// Output is only made when the workshop is a Prospector and every component has been
        /// gathered; otherwise only base.Complete has any effect.
        /// </summary>
        public override void Complete(Character character)
        {
            base.Complete(character);

            CraftItemJobData data = CraftData;

            if (data == null)
            {
                Console.WriteLine("Job has no crafting requirements");
                return;
            }

            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;

            MapCell cell = GnomanEmpire.Instance.Map.GetCell(ComponentPosition);

            string material = "";

            Prospector w = entityManager.Entity(data.WorkshopID) as Prospector;

            if (w != null && AreComponentsGathered())
            {
                Fortress f = GnomanEmpire.Instance.Fortress;
                // Each claimed component is taken off the map cell and destroyed. The material of
                // the last one in the list decides what may be found.
                foreach (Item component in ClaimedComponents)
                {
                    material = component.MaterialID;
                    cell.RemoveObject(component);
                    component.Destroy();
                }

                // These starting values are overwritten by Prospect. springID is still "M_Spring"
                // after a failed roll, and that is what stops an item being created below.
                string springID = "M_Spring";
                string resID = "M_Resource";
                Prospect(material, out springID, out resID, character.SkillLevel(mSkillUsed));

                if (springID != "M_Spring")
                {
                    f.CreateItem(new Item(w.NewItemPos(), springID, resID));
                }

                foreach (CharacterAttributeType ctype in data.CraftableItem.AttributeUsed)
                {
                    // Experience is ten times the difficulty, so a difficulty of 2 gives 20 points
                    // to each attribute and to the skill.
                    character.IncreaseAttribute(ctype, 10.0f * mDifficulty);
                }

                character.IncreaseSkill(mSkillUsed, 10.0f * mDifficulty);

                w.JobComplete(this);
            }
        }

        /// <summary>
        /// The silica check runs first and on its own roll, so silica can be found even when the
        /// metal roll fails. On success springID becomes the metal sliver item, and
        /// Prospector.Prospect picks the resource from the material's type.
        /// </summary>
        private void Prospect(String type, out String springID, out String resID, int skill)
        {
            springID = "M_Spring";
            resID = "M_Resource";

            FindSilica(skill);

            double roll = GnomanEmpire.Instance.Rand.NextDouble();
            float skillFactor = Math.Min(skill / 100.0f, 1.0f);
            // failChance is 0.5 + 0.4 × (1 − skillFactor). Skill 0 gives 0.9, skill 50 gives 0.7,
            // and skill 100 or more gives 0.5, so even a master fails half the time.
            float failChance = 0.5f + MathHelper.Lerp(0.4f, 0.0f, skillFactor) * 1.0f;

            if (roll < failChance)
            {
                return;
            }

            GameDefs defs = GnomanEmpire.Instance.GameDefs;
            springID = defs.ProspectorSettings.MetalSliverItemID;
            MaterialProperty material = defs.MaterialDef(type);
            Prospector.Prospect(material.Type, out resID);
        }

        /// <summary>
        /// Prospector.ProspectForSilica decides from the skill whether silica is found. If it is,
        /// one silica item is created at the prospector's next output position.
        /// </summary>
        private void FindSilica(int skill)
        {
            if (!Prospector.ProspectForSilica(skill))
            {
                return;
            }

            CraftItemJobData data = CraftData;
            Prospector prospector = GnomanEmpire.Instance.EntityManager.Entity(data.WorkshopID) as Prospector;
            ProspectorSettings settings = GnomanEmpire.Instance.GameDefs.ProspectorSettings;
            Fortress f = GnomanEmpire.Instance.Fortress;
            f.CreateItem(new Item(prospector.NewItemPos(), settings.SilicaItemID, settings.SilicaMaterialID));
        }

        /// <summary>
        /// Accessor for the job specific data field, cast to the correct type.
        /// </summary>
        private CraftItemJobData CraftData
        {
            // Null when the job's data is not a CraftItemJobData. Every caller checks for that
            // case.
            get { return Data as CraftItemJobData; }
        }
    }
}
