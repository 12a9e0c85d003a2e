using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Game
{
    /// <summary>
    /// Manages and parses game defs(definitions) 
    /// </summary>
    public sealed partial class GameDefs
    {
        /// <summary>
        /// Liquid amount (a full cell is 1) above which a cell holds no air to breathe.
        /// </summary>
        public const float SUFFOCATION_THRESHOLD = 0.5f;

        public GameDefs()
        {
            this.itemSettings = new ItemSettings();
            uniformSettings = new UniformSettings();
            constructionSettings = new ConstructionSettings();
            terrainSettings = new TerrainSettings();
            this.jobSettings = new JobSettings();
            this.mechanismSettings = new MechanismSettings();

            this.log = new StringBuilder();

            // an empty mod folder is the vanilla game
            this.modFolder = "";
        }

        /// <summary>
        /// Serializes defintions to object class representation
        /// Loads from xml or from packaged binary
        /// </summary>
        public void ReadDefs(bool packTexture = true)
        {
            //clear out deps
            installedModList = new List<string>();

            //clear the log
            var sb = log.Clear();

            // The header names the mod folder; an empty folder is logged as the vanilla game.
            sb.AppendLine($"Load Defintions for {modFolder}");
            sb.AppendLine(); //new line

            // Dependencies must be resolved first, because every reader below walks
            // installedModList to layer dependency files over the base defs.
            LoadModDependencies();

            // Item defs are read before SetDefaultWeaponDef runs, so every item is already present
            // when missing weapon defs get the default.
            ReadItemDefs();
            ReadMaterials();
            ReadWorkshopDefs();
            ReadConstructionDefs();
            // Sprite defs are read before PackTextures because packing draws from the textures
            // they load and rewrites each sprite's SourceRectangle to its place on the sheet.
            ReadSpriteDefs();

            // With packTexture false, the loaded sprite textures stay in textureDefs and tilesheet
            // is not rebuilt by this call.
            if (packTexture)
                PackTextures();

            ReadPlantDefs();
            ReadLiquidDefs();
            ReadStorageDefs();
            ReadAmmoDefs();
            ReadMechanismDefs();
            ReadTrapDefs();
            ReadBlueprintDefs();
            ReadSkillDefs();
            ReadRaceDefs();
            ReadFactionDefs();
            ReadBodyPartDefs();
            ReadBodyDefs();

            // Item settings must be read before SetDefaultWeaponDef, which copies
            // itemSettings.DefaultWeapon into items.
            ReadItemSettings();
            SetDefaultWeaponDef();
            ReadRightClickMenuSettings();
            ReadStockMenuSettings();
            ReadUniformSettings();
            ReadConstructionSettings();
            ReadWorkshopSettings();
            ReadProspectorSettings();
            ReadDesignationSettings();
            ReadCharacterSettings();
            ReadGoblinSettings();
            ReadMantSettings();
            ReadGolemSettings();
            ReadAutomatonSettings();
            ReadGrassSettings();
            ReadBloodSettings();
            ReadTerrainSettings();
            ReadJobSettings();
            ReadNewGameSettings();
            ReadPlantSettings();
            ReadLiquidSettings();
            ReadMechanismSettings();
            ReadLanguageSettings();
            ReadProfessionMenuSettings();

            // Finish log
            sb.AppendLine();
            sb.AppendLine("End Definiton processing");

            // The log is written to disk before it is cleared, so the file holds the whole run.
            CreateLog();

            // Clearing here means the Log property is empty after ReadDefs returns; the text
            // survives only in the log file, and only for a mod.
            log.Clear();
        }

        /// <summary>
        /// Dumps the log as a text file into the mod folder
        /// </summary>
        void CreateLog()
        {
            // The vanilla game has no mod folder to write into, so no log file is written for it.
            if (modFolder == "")
                return;

            string logPath;
            // A zero workshop ID uses the system's separator and any other ID uses a forward slash,
            // the same rule GenerateFilePath and LoadModDependencies follow.
            if (steamWorkshopItemID == 0UL)
                logPath = Path.Combine(modFolder, "log.txt");
            else
                logPath = string.Format("{0}/log.txt", modFolder);

            // StreamWriter overwrites any existing log.txt, so each load replaces the previous
            // log.
            using (StreamWriter writer = new StreamWriter(logPath))
            {
                writer.Write(log.ToString());
            }
        }

        /// <summary>
        /// Builds the path of a def or settings file inside a mod
        /// </summary>
        public static string GenerateFilePath(string basePath, string modPath, bool addExtension, ulong steamWorkshopItemID = 0UL)
        {
            string path;
            // Local mods use the system's separator; for a workshop ID the whole path uses forward
            // slashes, e.g. "Defs\\items" in mod "M" becomes "M/Defs/items". Only basePath is
            // rewritten, so modPath must already use the right separator.
            if (steamWorkshopItemID == 0UL)
                path = Path.Combine(modPath, basePath.Replace('\\', Path.DirectorySeparatorChar));
            else
                path = string.Format("{0}/{1}", modPath, basePath.Replace('\\', '/'));

            // Def and settings files are XML, so callers that want the file on disk pass true to
            // get e.g. "M\\Defs\\items.xml".
            if (addExtension)
                return path + ".xml";

            return path;
        }

        /// <summary>
        /// Reads the name and description of a mod from its settings file
        /// </summary>
        public static void ParseSettingsFile(string path, out string name, out string description)
        {
            // Both outputs start empty, so a missing file or a missing key yields "" rather than
            // null.
            name = "";
            description = "";
            if (!File.Exists(path))
                return;

            using (StreamReader reader = new StreamReader(path))
            {
                while (reader.Peek() != -1)
                {
                    string line = reader.ReadLine();
                    // A line such as name = "My Mod" splits into a key and a quoted value. Only
                    // the first '=' piece after the key is used, so a value containing '=' is cut
                    // short.
                    string[] parts = line.Split(new char[] { '=' }, StringSplitOptions.None);
                    // Split never returns an empty array, so this branch never runs; a blank line
                    // falls through with an empty key that matches nothing.
                    if (parts.Length == 0)
                        continue;

                    string key = parts[0].Trim();
                    if (key == "name")
                    {
                        if (parts.Length > 1)
                        {
                            // The text between the first pair of double quotes is the value; an
                            // unquoted value gives one piece and leaves the field unchanged.
                            string[] values = parts[1].Split(new char[] { '"' }, StringSplitOptions.None);
                            // A later matching line overwrites an earlier one, so the last name in
                            // the file wins.
                            if (values.Length > 1)
                                name = values[1].Trim();
                        }
                    }
                    else if (key == "description")
                    {
                        if (parts.Length > 1)
                        {
                            string[] values = parts[1].Split(new char[] { '"' }, StringSplitOptions.None);
                            if (values.Length > 1)
                                description = values[1].Trim();
                        }
                    }
                }
            }
        }
    }
}
