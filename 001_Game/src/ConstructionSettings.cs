/*
 * Holds the lookup tables that classify construction IDs as doors, containers, torches, fences,
 * wells, troughs, alarm bells and skull pikes. It also holds the construction-to-floor map, the
 * set of IDs that convert to natural terrain, and the goblin tunnel sprite. A base load, through
 * either the content pipeline or an XML parse, replaces every table, and later mod files merge
 * into them. ReadDefsVanilla or ReadDefsMod must therefore run before AddDefsMod, or the sets are
 * still null. The queries are plain set lookups, and GetMatchingFloor falls back to the default
 * floor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using GameLibrary;

namespace Game
{
    public sealed class ConstructionSettings
    {
        /// <summary>
        /// Each set is rebuilt from scratch by ReadDefs and only grown by AddDefs; no member ever
        /// removes an entry.
        /// </summary>
        private HashSet<string> doorIDs;
        private HashSet<string> constructedContainerIDs;
        private HashSet<string> torchIDs;
        private HashSet<string> fenceIDs;
        private HashSet<string> wellIDs;
        private HashSet<string> troughIDs;
        private HashSet<string> alarmBellIDs;
        private HashSet<string> skullPikeIDs;
        private string defaultFloorID;
        /// <summary>
        /// Maps a construction ID to its floor ID; AddDefs keeps the first value seen for a key, so
        /// a mod cannot change an existing mapping.
        /// </summary>
        private Dictionary<string, string> constructionToMatchingFloorIDs;
        private HashSet<string> convertToNaturalTerrainIDSets;
        private SpriteDesc[] goblinTunnelSprite;

        public string DefaultFloor
        {
            get
            {
                return defaultFloorID;
            }
        }

        public SpriteDesc[] GoblinTunnelSprite
        {
            get { return goblinTunnelSprite; }
        }

        public void ReadDefsVanilla(string path)
        {
            this.ReadDefs(GnomanEmpire.Instance.Content.Load<GameLibrary.ConstructionSettings>(path));
        }

        public void ReadDefsMod(string path)
        {
            this.ReadDefs(GameLibrary.ConstructionSettings.ParseXML(path));
        }

        /// <summary>
        /// A missing file is skipped with nothing logged; otherwise the path is logged before
        /// parsing, so a file that fails to parse still leaves its path in the log.
        /// </summary>
        public void AddDefsMod(string path, StringBuilder log)
        {
            if (System.IO.File.Exists(path))
            {
                log.AppendLine(string.Format(A.StringPool.GetString(524), path));
                this.AddDefs(GameLibrary.ConstructionSettings.ParseXML(path));
            }
        }

        /// <summary>
        /// Copies each source list into a new set or dictionary, discarding any earlier base or mod
        /// data; duplicate IDs in one source collapse into a single entry.
        /// </summary>
        private void ReadDefs(GameLibrary.ConstructionSettings settings)
        {
            this.doorIDs = new HashSet<string>(settings.Doors);
            this.constructedContainerIDs = new HashSet<string>(settings.ConstructedContainers);
            this.torchIDs = new HashSet<string>(settings.Torches);
            this.fenceIDs = new HashSet<string>(settings.Fences);
            this.wellIDs = new HashSet<string>(settings.Wells);
            this.troughIDs = new HashSet<string>(settings.Troughs);
            this.alarmBellIDs = new HashSet<string>(settings.AlarmBells);
            this.skullPikeIDs = new HashSet<string>(settings.SkullPikes);
            this.defaultFloorID = settings.DefaultFloorConstructionID;
            this.constructionToMatchingFloorIDs = new Dictionary<string, string>(settings.ConstructionToMatchingFloorID);
            this.convertToNaturalTerrainIDSets = new HashSet<string>(settings.ConvertToNaturalTerrainIDs);
            // The sprite array is stored as given, not copied, so GoblinTunnelSprite hands out
            // that same array.
            this.goblinTunnelSprite = settings.GoblinTunnelSprite;
        }

        /// <summary>
        /// HashSet.Add ignores IDs already present, so repeating a base ID in a mod file changes
        /// nothing.
        /// </summary>
        private void AddDefs(GameLibrary.ConstructionSettings settings)
        {
            foreach (string s in settings.Doors)
            {
                this.doorIDs.Add(s);
            }

            foreach (string s in settings.ConstructedContainers)
            {
                this.constructedContainerIDs.Add(s);
            }

            foreach (string s in settings.Torches)
            {
                this.torchIDs.Add(s);
            }

            foreach (string s in settings.Fences)
            {
                this.fenceIDs.Add(s);
            }

            foreach (string s in settings.Wells)
            {
                this.wellIDs.Add(s);
            }

            foreach (string s in settings.Troughs)
            {
                this.troughIDs.Add(s);
            }

            foreach (string s in settings.AlarmBells)
            {
                this.alarmBellIDs.Add(s);
            }

            foreach (string s in settings.SkullPikes)
            {
                this.skullPikeIDs.Add(s);
            }

            //we don't update the default floor

            foreach (KeyValuePair<string, string> kvp in settings.ConstructionToMatchingFloorID)
            {
                // Keys already mapped keep their earlier floor. If the base maps A to F1 and a mod
                // maps A to F2, A still yields F1. The check also avoids the exception
                // Dictionary.Add throws on a duplicate key.
                if (!this.constructionToMatchingFloorIDs.ContainsKey(kvp.Key))
                {
                    this.constructionToMatchingFloorIDs.Add(kvp.Key, kvp.Value);
                }
            }

            foreach (string s in settings.ConvertToNaturalTerrainIDs)
            {
                this.convertToNaturalTerrainIDSets.Add(s);
            }

            //we don't update the GoblinTunnel art
        }

        public bool IsDoor(string constructionID)
        {
            return this.doorIDs.Contains(constructionID);
        }

        public bool IsConstructedContainer(string constructionID)
        {
            return this.constructedContainerIDs.Contains(constructionID);
        }

        public bool IsTorch(string constructionID)
        {
            return this.torchIDs.Contains(constructionID);
        }

        public bool IsFence(string constructionID)
        {
            return this.fenceIDs.Contains(constructionID);
        }

        public bool IsWell(string constructionID)
        {
            return this.wellIDs.Contains(constructionID);
        }

        public bool IsTrough(string constructionID)
        {
            return this.troughIDs.Contains(constructionID);
        }

        public bool IsAlarmBell(string constructionID)
        {
            return this.alarmBellIDs.Contains(constructionID);
        }

        public bool IsSkullPike(string constructionID)
        {
            return this.skullPikeIDs.Contains(constructionID);
        }

        public string GetMatchingFloor(string constructionID)
        {
            string floor;

            // Any ID absent from the map yields defaultFloorID, which only ReadDefs sets and
            // AddDefs leaves unchanged.
            if (this.constructionToMatchingFloorIDs.TryGetValue(constructionID, out floor))
            {
                return floor;
            }

            return this.defaultFloorID;
        }

        public bool ConvertsToNaturalTerrainIDs(string constructionID)
        {
            return this.convertToNaturalTerrainIDSets.Contains(constructionID);
        }
    }
}
