/*
 * Keeps the lookup tables that sort mechanism IDs into kinds and map construction IDs to mechanism
 * IDs and mechanism IDs to trap IDs. ReadDefsVanilla or ReadDefsMod must run first: ReadDefs
 * replaces every set and dictionary with copies of the loaded definitions, and until then all
 * fields are null, so AddDefsMod and every query would throw. AddDefsMod then merges further
 * definition files on top of the loaded data. The Is methods test membership, and the two ID
 * methods translate an ID or return a fallback string.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GameLibrary;

#endregion

namespace Game
{
    public sealed class MechanismSettings
    {
        #region Fields
        /// <summary>
        /// All eleven collections are assigned only in ReadDefs.
        /// </summary>
        HashSet<string> axles;
        HashSet<string> switches;
        HashSet<string> traps;
        HashSet<string> mechanicalWalls;
        HashSet<string> hatches;
        HashSet<string> pumps;
        HashSet<string> handcrancks;
        HashSet<string> steamEngines;
        HashSet<string> windmill;
        Dictionary<string, string> constructionIDToMechanismID;
        Dictionary<string, string> mechanismIDToTrapID;
        #endregion

        #region Constructors
        public MechanismSettings()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Loads through the game's content manager, whereas ReadDefsMod parses an XML file path
        /// directly; both fully replace any data held so far.
        /// </summary>
        public void ReadDefsVanilla(string path)
        {
            ReadDefs(GnomanEmpire.Instance.Content.Load<GameLibrary.MechanismSettings>(path));
        }

        public void ReadDefsMod(string path)
        {
            ReadDefs(GameLibrary.MechanismSettings.ParseXML(path));
        }

        public void AddDefsMod(string path, StringBuilder log)
        {
            // A missing file is skipped silently and nothing is logged; when the file does exist,
            // log must be non-null.
            if (File.Exists(path))
            {
                log.AppendLine(string.Format("Reading traps & mechanisms | path='{0}'", path));
                AppendDefs(GameLibrary.MechanismSettings.ParseXML(path));
            }
        }

        void ReadDefs(GameLibrary.MechanismSettings newMechanism)
        {
            // Copying into new collections means that AppendDefs later changes only these copies
            // and never the collections of the loaded definition object.
            axles = new HashSet<string>(newMechanism.Axles);
            switches = new HashSet<string>(newMechanism.Switches);
            traps = new HashSet<string>(newMechanism.Traps);
            mechanicalWalls = new HashSet<string>(newMechanism.MechanicalWalls);
            hatches = new HashSet<string>(newMechanism.Hatches);
            pumps = new HashSet<string>(newMechanism.Pumps);
            handcrancks = new HashSet<string>(newMechanism.Handcranks);
            steamEngines = new HashSet<string>(newMechanism.SteamEngines);
            windmill = new HashSet<string>(newMechanism.Windmills);
            constructionIDToMechanismID = new Dictionary<string, string>(newMechanism.ConstructionIDToMechanismID);
            mechanismIDToTrapID = new Dictionary<string, string>(newMechanism.MechanismIDToTrapID);
        }

        /// <summary>
        /// Merges without removing anything: HashSet.Add ignores IDs that are already present, and
        /// the dictionaries keep their existing entry for any key they already hold.
        /// </summary>
        void AppendDefs(GameLibrary.MechanismSettings newMechanism)
        {
            foreach (var str in newMechanism.Axles)
                axles.Add(str);
            foreach (var str in newMechanism.Switches)
                switches.Add(str);
            foreach (var str in newMechanism.Traps)
                traps.Add(str);
            foreach (var str in newMechanism.MechanicalWalls)
                mechanicalWalls.Add(str);
            foreach (var str in newMechanism.Hatches)
                hatches.Add(str);
            foreach (var str in newMechanism.Pumps)
                pumps.Add(str);
            foreach (var str in newMechanism.Handcranks)
                handcrancks.Add(str);
            foreach (var str in newMechanism.SteamEngines)
                steamEngines.Add(str);
            foreach (var str in newMechanism.Windmills)
                windmill.Add(str);
            // The first mapping wins, so if the base data maps key A to B and a mod maps A to C,
            // the lookup still returns B.
            foreach (var kvp in newMechanism.ConstructionIDToMechanismID)
                if (!constructionIDToMechanismID.ContainsKey(kvp.Key))
                    constructionIDToMechanismID.Add(kvp.Key, kvp.Value);
            foreach (var kvp in newMechanism.MechanismIDToTrapID)
                if (!mechanismIDToTrapID.ContainsKey(kvp.Key))
                    mechanismIDToTrapID.Add(kvp.Key, kvp.Value);
        }

        /// <summary>
        /// An ID that is in no set gets false from every Is method, and because the sets are
        /// independent, one ID may belong to more than one kind.
        /// </summary>
        public bool IsAxle(string mechanismID)
        {
            return axles.Contains(mechanismID);
        }

        public bool IsSwitch(string mechanismID)
        {
            return switches.Contains(mechanismID);
        }

        public bool IsTrap(string mechanismID)
        {
            return traps.Contains(mechanismID);
        }

        public bool IsMechanicalWall(string mechanismID)
        {
            return mechanicalWalls.Contains(mechanismID);
        }

        public bool IsHatch(string mechanismID)
        {
            return hatches.Contains(mechanismID);
        }

        public bool IsPump(string mechanismID)
        {
            return pumps.Contains(mechanismID);
        }

        public bool IsHandcrank(string mechanismID)
        {
            return handcrancks.Contains(mechanismID);
        }

        public bool IsSteamEngine(string mechanismID)
        {
            return steamEngines.Contains(mechanismID);
        }

        public bool IsWindmill(string mechanismID)
        {
            return windmill.Contains(mechanismID);
        }

        public string ConstructionIDToMechanismID(string constructionID)
        {
            string mechanismID;
            // TryGetValue throws ArgumentNullException for a null key, so a null ID throws rather
            // than returning the fallback.
            if (constructionIDToMechanismID.TryGetValue(constructionID, out mechanismID))
                return mechanismID;

            // An unknown ID yields this marker string rather than an exception, so callers must
            // compare against it.
            return "<ERROR>";
        }

        public string MechanismIDToTrapID(string mechanismID)
        {
            string trapID;
            // As in ConstructionIDToMechanismID, a null ID throws and an ID with no mapping falls
            // through to the marker string below.
            if (mechanismIDToTrapID.TryGetValue(mechanismID, out trapID))
                return trapID;

            return "<ERROR>";
        }
        #endregion
    }
}
