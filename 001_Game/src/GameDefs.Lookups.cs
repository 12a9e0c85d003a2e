/*
 * Holds the definition dictionaries and settings objects that the readers fill during ReadDefs,
 * and looks entries up by ID. Each dictionary lookup uses TryGetValue and returns null for a
 * missing key, so callers check for null instead of catching. A few lookups first map one ID to
 * another through a settings object: material to plant, material to liquid, mechanism to trap.
 * Materials can also be found by position through materialList, which keeps IDs in the order they
 * were first added. The dictionaries and most settings objects stay null until ReadDefs runs, so
 * these getters need ReadDefs to have run first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GameLibrary;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    /// <summary>
    /// Location of all defs getters
    /// </summary>
    public sealed partial class GameDefs
    {
        #region Class Variables Getter And Setters
        /// <summary>
        /// Name of mod folder, "" is the vanilla game
        /// </summary>
        public String ModFolder { get => modFolder; set => modFolder = value; }
        /// <summary>
        /// Zero means a local mod folder. Any other value makes path building use forward slashes
        /// (see GenerateFilePath). Set this and ModFolder before calling ReadDefs, because ReadDefs
        /// reads both.
        /// </summary>
        public ulong SteamWorkshopItemID { get => steamWorkshopItemID; set => steamWorkshopItemID = value; }
        public Dictionary<string, ItemDef> ItemDefs { get => itemDefs; }
        public Dictionary<string, WorkshopDef> WorkshopDefs { get => workshopDefs; }
        /// <summary>
        /// Null until PackTextures runs. After that it is the 1024x1024 sheet that every packed
        /// SpriteDef.SourceRectangle points into.
        /// </summary>
        public Texture2D Tilesheet { get => tilesheet; }
        public Dictionary<string, MaterialProperty> Materials { get => materials; }
        public ItemSettings ItemSettings { get => itemSettings; }
        public RightClickMenuSettings RightClickMenuSettings { get => rightClickMenuSettings; }
        public StockMenuSettings StockMenuSettings { get => stockMenuSettings; }
        public UniformSettings UniformSettings { get => uniformSettings; }
        public ConstructionSettings ConstructionSettings { get => constructionSettings; }
        public WorkshopSettings WorkshopSettings { get => workshopSettings; }
        public DesignationSettings DesignationSettings { get => designationSettings; }
        public ProspectorSettings ProspectorSettings { get => prospectorSettings; }
        public CharacterSettings CharacterSettings { get => characterSettings; }
        public AutomatonSettings AutomatonSettings { get => automatonSettings; }
        public GoblinSettings GoblinSettings { get => goblinSettings; }
        public MantSettings MantSettings { get => mantSettings; }
        public GolemSettings GolemSettings { get => golemSettings; }
        public GrassSettings GrassSettings { get => grassSettings; }
        public BloodSettings BloodSettings { get => bloodSettings; }
        public TerrainSettings TerrainSettings { get => terrainSettings; }
        public JobSettings JobSettings { get => jobSettings; }
        /// <summary>
        /// jobSettings is created in the constructor, so this call has an object to forward to even
        /// before ReadDefs, though it only holds data after ReadJobSettings.
        /// </summary>
        public JobSetting JobDef(JobType jobType) => jobSettings.GetJobSetting(jobType);
        public NewGameSettings NewGameSettings { get => newGameSettings; }
        public PlantSettings PlantSettings { get => plantSettings; }
        public LiquidSettings LiquidSettings { get => liquidSettings; }
        public MechanismSettings MechanismSettings { get => mechanismSettings; }
        public Dictionary<string, BlueprintDef> BlueprintDefs { get => blueprintDefs; }
        public LanguageSettings LanguageSettings { get => languageSettings; }
        public Dictionary<string, SkillDef> SkillDefs { get => skillDefs; }
        public ProfessionMenuSettings ProfessionMenuSettings { get => professionMenuSettings; }
        public Dictionary<string, RaceDef> RaceDefs { get => raceDefs; }
        public Dictionary<string, FactionDef> FactionDefs { get => factionDefs; }
        public Dictionary<string, BodyPartDef> BodyPartDefs { get => bodyPartDefs; }
        public Dictionary<string, BodyDef> BodyDefs { get => bodyDefs; }
        /// <summary>
        /// ReadDefs clears this builder once it has written the log file, so it is empty after
        /// ReadDefs returns. Only the log.txt written into a mod folder keeps the content.
        /// </summary>
        public StringBuilder Log { get => log; }

        string modFolder;
        /// <summary>
        /// Paths of the dependency mods, not including modFolder itself. LoadModDependencies fills
        /// it depth-first, and each reader applies these mods in list order after the main file.
        /// </summary>
        List<string> installedModList;
        ulong steamWorkshopItemID;

        Dictionary<string, ItemDef> itemDefs;
        Dictionary<string, WorkshopDef> workshopDefs;
        Dictionary<string, ConstructionDef> constructionDefs;
        Dictionary<string, SpriteDef> spriteDefs;
        /// <summary>
        /// Loaded textures keyed by sprite path. It is used only until PackTextures draws them into
        /// the tilesheet, which then disposes and clears them.
        /// </summary>
        Dictionary<string, Texture2D> textureDefs;
        Texture2D tilesheet;
        Dictionary<string, MaterialProperty> materials;
        /// <summary>
        /// IDs in the order AddMaterial first accepted them, so vanilla or main-mod materials come
        /// before dependency mods. A duplicate is skipped in both collections, which keeps each
        /// index stable and matching the materials keys.
        /// </summary>
        List<string> materialList;
        ItemSettings itemSettings;
        RightClickMenuSettings rightClickMenuSettings;
        StockMenuSettings stockMenuSettings;
        UniformSettings uniformSettings;
        ConstructionSettings constructionSettings;
        WorkshopSettings workshopSettings;
        DesignationSettings designationSettings;
        ProspectorSettings prospectorSettings;
        CharacterSettings characterSettings;
        AutomatonSettings automatonSettings;
        GoblinSettings goblinSettings;
        MantSettings mantSettings;
        GolemSettings golemSettings;
        GrassSettings grassSettings;
        BloodSettings bloodSettings;
        TerrainSettings terrainSettings;
        JobSettings jobSettings;
        NewGameSettings newGameSettings;
        Dictionary<string, PlantDef> plantDefs;
        PlantSettings plantSettings;
        Dictionary<string, LiquidDef> liquidDefs;
        LiquidSettings liquidSettings;
        Dictionary<string, StorageDef> storageDefs;
        Dictionary<string, AmmoDef> ammoDefs;
        Dictionary<string, MechanismDef> mechanismDefs;
        MechanismSettings mechanismSettings;
        Dictionary<string, TrapDef> trapDefs;
        Dictionary<string, BlueprintDef> blueprintDefs;
        LanguageSettings languageSettings;
        Dictionary<string, SkillDef> skillDefs;
        ProfessionMenuSettings professionMenuSettings;
        Dictionary<string, RaceDef> raceDefs;
        Dictionary<string, FactionDef> factionDefs;
        Dictionary<string, BodyPartDef> bodyPartDefs;
        Dictionary<string, BodyDef> bodyDefs;

        StringBuilder log; //a log to dump as a text file after mod processing
        #endregion

        #region Getters and helpers
        /// <summary>
        /// Returns null when the ID is unknown. A null ID makes Dictionary.TryGetValue throw
        /// ArgumentNullException rather than return null.
        /// </summary>
        public ItemDef ItemDef(string itemID)
        {
            if (itemDefs.TryGetValue(itemID, out ItemDef itemDef))
                return itemDef;

            return null;
        }
       

        /// <summary>
        /// Assumes the mats are deifned by Material not Item
        /// </summary>
        /// <param name="id">MaterialProperty.ID</param>
        /// <returns></returns>
        public GameLibrary.MaterialProperty MaterialDef(string id)
        {
            if (materials.TryGetValue(id, out MaterialProperty mat))
                return mat;

            return null;
        }

        /// <summary>
        /// An index out of range becomes the string "null" through MaterialFromIndex. That lookup
        /// then misses, unless some material actually has the ID "null", so the result is null.
        /// </summary>
        public GameLibrary.MaterialProperty MaterialDef(int index)
        {
            if (materials.TryGetValue(MaterialFromIndex(index), out MaterialProperty mat))
                return mat;

            return null;
        }

        /// <summary>
        /// Returns -1 when the ID is absent. This is a linear search of materialList, not a
        /// dictionary lookup.
        /// </summary>
        public int IndexOfMaterial(string id) => materialList.IndexOf(id);

        /// <summary>
        /// Inverse of IndexOfMaterial. For example, if "stone" was the third material added,
        /// IndexOfMaterial("stone") is 2 and MaterialFromIndex(2) is "stone", while -1 or Count
        /// gives "null".
        /// </summary>
        public string MaterialFromIndex(int index) => (index < 0 || index >= materialList.Count) ? "null" : materialList[index];


        public WorkshopDef WorkshopDef(string workshopID)
        {
            if (workshopDefs.TryGetValue(workshopID, out WorkshopDef workshopDef))
                return workshopDef;

            return null;
        }

        public ConstructionDef ConstructionDef(string constructionID)
        {
            if (constructionDefs.TryGetValue(constructionID, out ConstructionDef constructionDef))
                return constructionDef;

            return null;
        }

        public SpriteDef SpriteDef(string id)
        {
            if (spriteDefs.TryGetValue(id, out SpriteDef spriteDef))
                return spriteDef;

            return null;
        }

        public PlantDef PlantDef(string id)
        {
            if (plantDefs.TryGetValue(id, out PlantDef plantDef))
                return plantDef;

            return null;
        }

        /// <summary>
        /// Two steps: plantSettings maps the material to a plant ID, then plantDefs is searched.
        /// The result is null if the mapped ID has no PlantDef.
        /// </summary>
        public PlantDef PlantDefFromMaterial(string materialID) => PlantDef(plantSettings.MaterialIDToPlantID(materialID));

        public LiquidDef LiquidDef(string id)
        {
            if (liquidDefs.TryGetValue(id, out LiquidDef liquidDef))
                return liquidDef;

            return null;
        }

        /// <summary>
        /// Same two-step pattern: liquidSettings maps the material to a liquid ID, then liquidDefs
        /// is searched.
        /// </summary>
        public LiquidDef LiquidDefFromMaterial(string materialID) => LiquidDef(liquidSettings.MaterialIDToLiquidID(materialID));

        public StorageDef StorageDef(string id)
        {
            if (storageDefs.TryGetValue(id, out StorageDef storageDef))
                return storageDef;

            return null;
        }

        public AmmoDef AmmoDef(string id)
        {
            if (ammoDefs.TryGetValue(id, out AmmoDef ammoDef))
                return ammoDef;

            return null;
        }

        public MechanismDef MechanismDef(string id)
        {
            if(mechanismDefs.TryGetValue(id, out MechanismDef mechanismDef))
                return mechanismDef;

            return null;
        }

        public TrapDef TrapDef(string id)
        {
            if (trapDefs.TryGetValue(id, out TrapDef trapDef))
                return trapDef;

            return null;
        }

        /// <summary>
        /// mechanismSettings supplies the trap ID, so both ReadMechanismSettings and ReadTrapDefs
        /// must have run for this to find anything.
        /// </summary>
        public TrapDef TrapDefFromMechanismID(string mechanismID) => TrapDef(mechanismSettings.MechanismIDToTrapID(mechanismID));

        public BlueprintDef BlueprintDef(string id)
        {
            if (blueprintDefs.TryGetValue(id, out BlueprintDef blueprintDef))
                return blueprintDef;

            return null;
        }

        public SkillDef SkillDef(string id)
        {
            if (skillDefs.TryGetValue(id, out SkillDef skillDef))
                return skillDef;

            return null;
        }

        public RaceDef RaceDef(string raceID)
        {
            if (raceDefs.TryGetValue(raceID, out RaceDef raceDef))
                return raceDef;

            return null;
        }

        public FactionDef FactionDef(string factionID)
        {
            if (factionDefs.TryGetValue(factionID, out FactionDef factionDef))
                return factionDef;

            return null;
        }

        /// <summary>
        /// Builds a new list on every call, in dictionary enumeration order, holding only factions
        /// whose Type is PlayerCiv. It is empty if there are none.
        /// </summary>
        public List<FactionDef> GetPlayerFactions()
        {
            List<FactionDef> result = new List<FactionDef>();
            foreach (KeyValuePair<string, FactionDef> item in factionDefs)
            {
                FactionDef value = item.Value;
                if (value.Type == FactionType.PlayerCiv)
                    result.Add(value);
            }

            return result;
        }

        public BodyPartDef BodyPartDef(string bodypartID)
        {
            if (bodyPartDefs.TryGetValue(bodypartID, out BodyPartDef bodypartDef))
                return bodypartDef;

            return null;
        }

        public BodyDef BodyDef(string bodyID)
        {
            if (bodyDefs.TryGetValue(bodyID, out BodyDef bodyDef))
                return bodyDef;

            return null;
        }

        /// <summary>
        /// Unlike the other lookups, a miss returns the string "null" rather than a null reference.
        /// </summary>
        public String ConstructionIDToWorkshopID(string constructionID)
        {
            return workshopSettings.ConstructionIDToWorkshopID.TryGetValue(constructionID, out string workshopID) ? workshopID : "null";
        }


        /// <summary>
        /// Determine if itemid is an instance of either an golem or automaton
        /// </summary>
        public bool IsGolemOrAutomatonCore(string itemID)
        {
            // Plain string equality against both core IDs, so a null itemID matches only a
            // CoreItemID that is itself null.
            return automatonSettings.CoreItemID == itemID || golemSettings.CoreItemID == itemID;
        }


        /// <summary>
        /// Sets default weapon def in case of nulls
        /// </summary>
        void SetDefaultWeaponDef()
        {
            // With no default weapon, items that lack a WeaponDef are left with null. The problem
            // is only recorded in the log.
            if (itemSettings.DefaultWeapon == null)
            {
                log.AppendLine($"defaultWeapon was NULL, probablily bad mod config");
                return;
            }

            // Only fills items whose WeaponDef is still null. ReadDefs calls this after
            // ReadItemDefs and ReadItemSettings, so both the items and the default exist.
            foreach (var item in itemDefs)
            {
                if (item.Value.WeaponDef == null)
                {
                    item.Value.WeaponDef = itemSettings.DefaultWeapon;
                }
            }
        }
        #endregion
    }
}
