using System.Linq;
using System.Collections.Generic;
using System.IO;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// Tracks shared research level and experience; benches are rebuilt after load rather than
    /// saved.
    /// </summary>
    public sealed class BlueprintManager
    {
        private int mResearchLevel;
        private float mXP;
        private List<TinkerBench> mTinkerBenches;

        /// <summary>
        /// new BlueprintManager ctor
        /// </summary>
        public BlueprintManager()
        {
            mResearchLevel = (int)ResearchLevel.None;
            mXP = 0.0f;
            mTinkerBenches = new List<TinkerBench>();
        }
        /// <summary>
        /// BlueprintManager deserializer ctor.
        /// </summary>
        public BlueprintManager(BinaryReader reader)
        {
            mResearchLevel = reader.ReadInt32();
            mXP = reader.ReadSingle();
            // Benches are not stored in the save, so the list starts empty and is refilled as
            // benches register.
            mTinkerBenches = new List<TinkerBench>();
        }

        /// <summary>
        /// List of tinker benches that need runes from the blueprint manager.
        /// </summary>
        public List<TinkerBench> TinkerBenches
        {
            get { return mTinkerBenches; }
            set { mTinkerBenches = value; }
        }

        /// <summary>
        /// Serializer.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            // Write order must match the reading constructor: level, then experience.
            writer.Write(mResearchLevel);
            writer.Write(mXP);
        }
        /// <summary>
        /// Tinker tick.
        /// </summary>
        /// <returns>true if new level is researched</returns>
        public bool Tinker(float progress)
        {
            mXP += progress;
            // The cost of a level grows linearly: level 0 needs 3600, level 1 needs 14400, level 2
            // needs 25200.
            float threshold = 3600.0f + mResearchLevel * 10800.0f;
            // Overflow carries into the next level, but at most one level is gained per call even
            // if progress covers several.
            if (mXP > threshold)
            {
                ++mResearchLevel;
                mXP -= threshold;
                return true;
            }
            return false;
        }

        /// <summary>
        /// returns true if we've completed the final level
        /// </summary>
        public bool FinishedResearching()
        {
            return mResearchLevel >= (int)ResearchLevel.Master;
        }

        /// <summary>
        /// gets the progress to the next level as a percentage from 0-1
        /// </summary>
        public float ProgressToNextLevel()
        {
            // Once at the final level the bar reads full instead of dividing by a further
            // threshold.
            if (FinishedResearching())
            {
                return 1.0f;
            }
            
            float threshold = 3600.0f + mResearchLevel * 10800.0f;
            // For example 7200 experience at level 1 gives 7200 / 14400 = 0.5.
            return mXP / threshold;

        }

        public void AnnounceNewBlueprints(string charName)
        {
            NotificationManager nMgr = GnomanEmpire.Instance.World.NotificationManager;
            string beginning = charName + " invented ";
            //get all recently unlocked blueprints and let the player know
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            foreach (KeyValuePair<string, BlueprintDef> pair in gameDefs.BlueprintDefs)
            {
                // Only blueprints whose difficulty equals the current level are announced, so call
                // this right after a level is gained.
                if (mResearchLevel == pair.Value.Difficulty)
                {
                    //found a newly researched blueprint - announce it
                    nMgr.AddNotification(beginning + pair.Value.Name, true);
                }
            }
        }
        public bool UnlockedBlueprint(string blueprintID)
        {
            // "Mine Flat" is always available, whatever the level and whether or not it has a
            // definition.
            if (blueprintID == "Mine Flat")
            {
                return true;
            }
            BlueprintDef blueprintDef = GnomanEmpire.Instance.GameDefs.BlueprintDef(blueprintID);
            // Unknown blueprint IDs count as locked.
            if (blueprintDef == null)
            {
                return false;
            }
            return mResearchLevel >= blueprintDef.Difficulty;
        }
        public void DebugSetResearchLevel(int level)
        {
            mResearchLevel = level;
        }
    }
}
