using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using GameLibrary;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    /// <summary>
    /// Location of all defs readers
    /// </summary>
    public sealed partial class GameDefs
    {
        void ReadItemDefs()
        {
            // The dictionary is rebuilt on each ReadDefs call, so defs from a previous mod never
            // carry over.
            itemDefs = new Dictionary<string, ItemDef>();

            // Process vanilla file 
            String vanillaXnb = "Defs\\items";
            // Either the vanilla content file or the mod's own items.xml is the base, never both;
            // the mod file, when present, fully replaces vanilla.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");

                // The content pipeline path has no extension; the ".xml" path in filePath is used
                // only for logging here.
                foreach (ItemDef i in GnomanEmpire.Instance.Content.Load<ItemDef[]>(vanillaXnb))
                {
                    AddItemDef(i);
                }
            }
            else
                ReadItemDefsXML(filePath); // diff function overload provide the xml read capability

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // Dependency files are layered in list order after the base. Because duplicates
                // are skipped, the first def seen for an ID wins and a dependency cannot override
                // it.
                string path = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);
                //attempt read item mods defined for this mod
                ReadItemDefsXML(path);
            }
        }

        /// <summary>
        /// XMLReader version of the function, loads from a xml document not binary
        /// </summary>
        /// <param name="file"></param>
        void ReadItemDefsXML(string file)
        {
            // A mod or dependency need not supply every def file; a missing file is skipped
            // silently.
            if (!File.Exists(file))
                return;

            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the file are not fetched.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(file);

            this.log.AppendLine($"Loading Mod File: {file}");

            // Only direct children of the root element named "ItemDef" are parsed; any other
            // element name is ignored.
            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
            {
                if (xmlNode.Name == "ItemDef")
                {
                    AddItemDef(GameLibrary.ItemDef.ParseXML(xmlNode));
                }
            }
        }
        
        // Make sure that id's aren't added twice
        void AddItemDef(ItemDef id)
        {
            // Add would throw on a repeated key, so the check keeps one def per ID; the first one
            // kept is never replaced and the repeat is only logged.
            if (!itemDefs.ContainsKey(id.ID))
                itemDefs.Add(id.ID, id);
            else
            {
                this.log.AppendLine($"attemped to add duplicate itemID: {id.ID} ");
            }
        }


        void ReadMaterials()
        {
            materials = new Dictionary<string, MaterialProperty>();
            // materialList keeps insertion order and gives each material a stable index; it must
            // stay in step with the dictionary, so both are filled together in AddMaterial.
            materialList = new List<string>(); 

            // Process vanilla file 
            String vanillaXnb = "Defs\\materials";
            // As with items, a mod's own materials.xml replaces the vanilla materials rather than
            // adding to them.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");

                foreach (MaterialProperty i in GnomanEmpire.Instance.Content.Load<MaterialProperty[]>(vanillaXnb))
                {
                    AddMaterial(i);
                }
            }
            else
                ReadMateriaDefsXML(filePath); // diff function overload provide the xml read capability

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // Dependency material files are read after the base, so their new materials take
                // the following indices in materialList.
                string path = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);
                //attempt read item mods defined for this mod
                ReadMateriaDefsXML(path);
            }
        }

        /// <summary>
        /// XMLReader version of the function, loads from a xml document not binary
        /// </summary>
        /// <param name="file"></param>
        void ReadMateriaDefsXML(string file)
        {
            // Dependencies without a materials file are skipped.
            if (!File.Exists(file))
                return;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(file);

            this.log.AppendLine($"Loading Mod File: {file}");

            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
            {
                // Material files use the same "ItemDef" element name for their entries as the
                // other def files.
                if (xmlNode.Name == "ItemDef")
                {
                    AddMaterial(MaterialProperty.ParseXML(xmlNode));
                }
            }
        }

        void AddMaterial(MaterialProperty mp)
        {
            // A duplicate material ID is skipped, so its index in materialList stays the one given
            // on first add.
            if (!materials.ContainsKey(mp.ID))
            {
                this.log.AppendLine($"Add MaterialProperty ID: {mp.ID} Strength: {mp.Strength}");
                materials.Add(mp.ID, mp);
                // Index lookups through MaterialFromIndex depend on this order, so reordering the
                // reads changes every material index.
                materialList.Add(mp.ID);
            }
            else
            {
                this.log.AppendLine($"attemped to add duplicate itemID: {mp.ID} ");
            }
        }

        void ReadWorkshopDefs()
        {
            workshopDefs = new Dictionary<string, WorkshopDef>();

            // Process vanilla file 
            String vanillaXnb = "Defs\\workshops";
            // The mod's workshops.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");

                foreach (WorkshopDef wd in GnomanEmpire.Instance.Content.Load<WorkshopDef[]>(vanillaXnb))
                {
                    AddWorkshopDef(wd);
                }
            }
            else
                ReadWorkshopDefsXML(filePath); // diff function overload provide the xml read capability

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // Dependency workshop files run through AddWorkshopDef, which merges rather than
                // skips duplicates.
                string path = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);
                //attempt read item mods defined for this mod
                ReadWorkshopDefsXML(path);
            }
        }

        /// <summary>
        /// XMLReader version of the function, loads from a xml document not binary
        /// </summary>
        /// <param name="file"></param>
        void ReadWorkshopDefsXML(string file)
        {
            // Dependencies without a workshops file are skipped.
            if (!File.Exists(file))
                return;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(file);

            this.log.AppendLine($"Loading Mod File: {file}");

            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
            {
                // Only root children named "ItemDef" become workshop defs.
                if (xmlNode.Name == "ItemDef")
                {
                    AddWorkshopDef(GameLibrary.WorkshopDef.ParseXML(xmlNode));
                }
            }
        }

        void AddWorkshopDef(WorkshopDef wd)
        {
            // Unlike the other Add methods, a duplicate workshop ID is merged rather than dropped.
            if (!workshopDefs.TryGetValue(wd.ID, out WorkshopDef val))
            {
                workshopDefs.Add(wd.ID, wd);
            }
            else
            {
                // Only the craftable item list of the repeat is appended to the kept def, e.g. 3
                // existing plus 2 new gives 5; duplicates are not removed and every other field of
                // the repeat is dropped.
                val.CraftableItems = val.CraftableItems.Concat(wd.CraftableItems).ToArray();

                this.log.AppendLine($" attemped to add duplicate workshopDef ID: {wd.ID}");
            }
        }

        void ReadConstructionDefs()
        {
            constructionDefs = new Dictionary<string, ConstructionDef>();

            // Process vanilla file 
            String vanillaXnb = "Defs\\constructions";
            // The mod's constructions.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");

                foreach (ConstructionDef cd in GnomanEmpire.Instance.Content.Load<ConstructionDef[]>(vanillaXnb))
                {
                    AddConstructionDef(cd);
                }
            }
            else
                ReadConstructionDefsXML(filePath); // diff function overload provide the xml read capability

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // Dependency construction files are layered after the base; existing IDs are kept.
                string path = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);
                //attempt read item mods defined for this mod
                ReadConstructionDefsXML(path);
            }
        }

        /// <summary>
        /// XMLReader version of the function, loads from a xml document not binary
        /// </summary>
        /// <param name="file"></param>
        void ReadConstructionDefsXML(string file)
        {
            // Dependencies without a constructions file are skipped.
            if (!File.Exists(file))
                return;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(file);

            this.log.AppendLine($"Loading Mod File: {file}");

            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
            {
                // Only root children named "ItemDef" become construction defs.
                if (xmlNode.Name == "ItemDef")
                {
                    AddConstructionDef(GameLibrary.ConstructionDef.ParseXML(xmlNode));
                }
            }
        }

        void AddConstructionDef(ConstructionDef cd)
        {
            // The first construction def for an ID wins; a repeat is only logged.
            if (!constructionDefs.ContainsKey(cd.ID))
            {
                constructionDefs.Add(cd.ID, cd);
            }
            else
            {
                this.log.AppendLine($"attemped to add duplicate itemID: {cd.ID} ");
            }
        }

        void ReadSpriteDefs()
        {
            spriteDefs = new Dictionary<string, SpriteDef>();
            // Textures are keyed by their full sprite path, so sprites sharing one image file load
            // it only once.
            textureDefs = new Dictionary<string, Texture2D>();

            // Process vanilla file 
            String vanillaXnb = "Defs\\sprites";
            // Vanilla sprites get an empty mod path, so their SpritePath stays the stored path,
            // relative to the working directory.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");

                foreach (SpriteDef sd in GnomanEmpire.Instance.Content.Load<SpriteDef[]>(vanillaXnb))
                {
                    AddSpriteDef(sd, "");
                }
            }
            else
            {
                // For this one workshop ID the mod's sprite paths are rooted under
                // "Mods\\RimworldFloraExpansion", the same prefix Pathmaker adds when finding its
                // files.
                if (steamWorkshopItemID == 525310UL)
                {
                    ReadSpriteDefsXML(filePath, "Mods\\RimworldFloraExpansion\\" + modFolder); // diff function overload provide the xml read capability
                }
                else
                {
                    ReadSpriteDefsXML(filePath, modFolder); // diff function overload provide the xml read capability
                }
            }

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // Each dependency's sprites are resolved against that dependency's own folder, not
                // the selected mod's.
                string path = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);
                //attempt read item mods defined for this mod
                ReadSpriteDefsXML(path, item);
            }
        }

        /// <summary>
        /// XMLReader version of the function, loads from a xml document not binary
        /// </summary>
        /// <param name="file"></param>
        /// <param name="modPath">the path of the mod the sprites belong to</param>
        void ReadSpriteDefsXML(string file, string modPath)
        {
            // Dependencies without a sprites file are skipped.
            if (!File.Exists(file))
                return;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(file);

            this.log.AppendLine($"Loading Mod File: {file}");

            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
            {
                // Only root children named "ItemDef" become sprite defs.
                if (xmlNode.Name == "ItemDef")
                {
                    AddSpriteDef(GameLibrary.SpriteDef.ParseXML(xmlNode), modPath);
                }
            }
        }

        void AddSpriteDef(SpriteDef spriteDef, string modPath)
        {
            // The first sprite for an ID wins, and only its texture is loaded; later duplicates
            // are logged and their images are not read.
            if (!spriteDefs.ContainsKey(spriteDef.SpriteID))
            {
                // The def is copied before its path is rewritten, so the parsed or content-loaded
                // source keeps its relative path.
                SpriteDef spriteDefCopy = GameLibrary.SpriteDef.Copy(spriteDef);
                if (modPath != "")
                    spriteDefCopy.SpritePath = $"{modPath}{Path.DirectorySeparatorChar}{spriteDefCopy.SpritePath}";
                // For workshop mods any forward slash in the stored path becomes the system's
                // separator, so e.g. "M/img/a.png" is stored as "M\\img\\a.png" on Windows.
                if (steamWorkshopItemID != 0UL)
                    spriteDefCopy.SpritePath = spriteDefCopy.SpritePath.Replace('/', Path.DirectorySeparatorChar);
                spriteDefs.Add(spriteDef.SpriteID, spriteDefCopy);
                // The texture is loaded from disk now, before packing, using the same path string
                // that DrawSpriteDef later looks up.
                AddTexture2D(spriteDefCopy.SpritePath);
            }
            else
            {
                this.log.AppendLine($"attemped to add duplicate itemID: {spriteDef.SpriteID} ");
            }
        }


        void ReadPlantDefs()
        {
            plantDefs = new Dictionary<string, PlantDef>();

            // Process vanilla file 
            String vanillaXnb = "Defs\\plants";
            // The mod's plants.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");

                foreach (PlantDef pd in GnomanEmpire.Instance.Content.Load<PlantDef[]>(vanillaXnb))
                {
                    AddPlantDef(pd);
                }
            }
            else
                ReadPlantDefsXML(filePath); // diff function overload provide the xml read capability

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // Dependency plant files are layered after the base; existing IDs are kept.
                string path = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);
                //attempt read item mods defined for this mod
                ReadPlantDefsXML(path);
            }
        }

        /// <summary>
        /// XMLReader version of the function, loads from a xml document not binary
        /// </summary>
        /// <param name="file"></param>
        void ReadPlantDefsXML(string file)
        {
            // Dependencies without a plants file are skipped.
            if (!File.Exists(file))
                return;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(file);

            this.log.AppendLine($"Loading Mod File: {file}");

            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
            {
                // Only root children named "ItemDef" become plant defs.
                if (xmlNode.Name == "ItemDef")
                {
                    AddPlantDef(GameLibrary.PlantDef.ParseXML(xmlNode));
                }
            }
        }

        void AddPlantDef(PlantDef pd)
        {
            // Plant defs are keyed by PlantID; the first one for an ID wins.
            if (!plantDefs.ContainsKey(pd.PlantID))
            {
                plantDefs.Add(pd.PlantID, pd);
            }
            else
            {
                this.log.AppendLine($"attemped to add duplicate itemID: {pd.PlantID} ");
            }
        }

        void ReadLiquidDefs()
        {
            liquidDefs = new Dictionary<string, LiquidDef>();

            // Process vanilla file 
            String vanillaXnb = "Defs\\liquids";
            // The mod's liquids.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");

                foreach (LiquidDef ld in GnomanEmpire.Instance.Content.Load<LiquidDef[]>(vanillaXnb))
                {
                    AddLiquidDef(ld);
                }
            }
            else
                ReadLiquidDefsXML(filePath); // diff function overload provide the xml read capability

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // Dependency liquid files are layered after the base; existing IDs are kept.
                string path = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);
                //attempt read item mods defined for this mod
                ReadLiquidDefsXML(path);
            }
        }

        /// <summary>
        /// XMLReader version of the function, loads from a xml document not binary
        /// </summary>
        /// <param name="file"></param>
        void ReadLiquidDefsXML(string file)
        {
            // Dependencies without a liquids file are skipped.
            if (!File.Exists(file))
                return;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(file);

            this.log.AppendLine($"Loading Mod File: {file}");

            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
            {
                // Only root children named "ItemDef" become liquid defs.
                if (xmlNode.Name == "ItemDef")
                {
                    AddLiquidDef(GameLibrary.LiquidDef.ParseXML(xmlNode));
                }
            }
        }

        void AddLiquidDef(LiquidDef ld)
        {
            // Liquid defs are keyed by LiquidID; the first one for an ID wins.
            if (!liquidDefs.ContainsKey(ld.LiquidID))
            {
                liquidDefs.Add(ld.LiquidID, ld);
            }
            else
            {
                this.log.AppendLine($"attemped to add duplicate itemID: {ld.LiquidID} ");
            }
        }

        void ReadStorageDefs()
        {
            storageDefs = new Dictionary<string, StorageDef>();

            // Process vanilla file 
            String vanillaXnb = "Defs\\storages";
            // The mod's storages.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");

                foreach (StorageDef sd in GnomanEmpire.Instance.Content.Load<StorageDef[]>(vanillaXnb))
                {
                    AddStorageDef(sd);
                }
            }
            else
                ReadStorageDefsXML(filePath); // diff function overload provide the xml read capability

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // Dependency storage files are layered after the base; existing IDs are kept.
                string path = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);
                //attempt read item mods defined for this mod
                ReadStorageDefsXML(path);
            }
        }

        /// <summary>
        /// XMLReader version of the function, loads from a xml document not binary
        /// </summary>
        /// <param name="file"></param>
        void ReadStorageDefsXML(string file)
        {
            // Dependencies without a storages file are skipped.
            if (!File.Exists(file))
                return;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(file);

            this.log.AppendLine($"Loading Mod File: {file}");

            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
            {
                // Only root children named "ItemDef" become storage defs.
                if (xmlNode.Name == "ItemDef")
                {
                    AddStorageDef(GameLibrary.StorageDef.ParseXML(xmlNode));
                }
            }
        }

        void AddStorageDef(StorageDef sd)
        {
            // Storage defs are keyed by StorageID; the first one for an ID wins.
            if (!storageDefs.ContainsKey(sd.StorageID))
            {
                storageDefs.Add(sd.StorageID, sd);
            }
            else
            {
                this.log.AppendLine($"attemped to add duplicate itemID: {sd.StorageID} ");
            }
        }

        void ReadAmmoDefs()
        {
            ammoDefs = new Dictionary<string, AmmoDef>();

            // Process vanilla file 
            String vanillaXnb = "Defs\\ammo";
            // The mod's ammo.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");

                foreach (AmmoDef ad in GnomanEmpire.Instance.Content.Load<AmmoDef[]>(vanillaXnb))
                {
                    AddAmmoDef(ad);
                }
            }
            else
                ReadAmmoDefsXML(filePath); // diff function overload provide the xml read capability

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // Dependency ammo files are layered after the base; existing IDs are kept.
                string path = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);
                //attempt read item mods defined for this mod
                ReadAmmoDefsXML(path);
            }
        }

        /// <summary>
        /// XMLReader version of the function, loads from a xml document not binary
        /// </summary>
        /// <param name="file"></param>
        void ReadAmmoDefsXML(string file)
        {
            // Dependencies without an ammo file are skipped.
            if (!File.Exists(file))
                return;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(file);

            this.log.AppendLine($"Loading Mod File: {file}");

            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
            {
                // Only root children named "ItemDef" become ammo defs.
                if (xmlNode.Name == "ItemDef")
                {
                    AddAmmoDef(GameLibrary.AmmoDef.ParseXML(xmlNode));
                }
            }
        }

        void AddAmmoDef(AmmoDef ad)
        {
            // Ammo defs are keyed by AmmoID; the first one for an ID wins.
            if (!ammoDefs.ContainsKey(ad.AmmoID))
            {
                ammoDefs.Add(ad.AmmoID, ad);
            }
            else
            {
                this.log.AppendLine($"attemped to add duplicate itemID: {ad.AmmoID} ");
            }
        }

        void ReadMechanismDefs()
        {
            mechanismDefs = new Dictionary<string, MechanismDef>();

            // Process vanilla file 
            String vanillaXnb = "Defs\\mechanisms";
            // The mod's mechanisms.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");

                foreach (MechanismDef md in GnomanEmpire.Instance.Content.Load<MechanismDef[]>(vanillaXnb))
                {
                    AddMechnismDef(md);
                }
            }
            else
                ReadMechanismDefsXML(filePath); // diff function overload provide the xml read capability

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // Dependency mechanism files are layered after the base; existing IDs are kept.
                string path = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);
                //attempt read item mods defined for this mod
                ReadMechanismDefsXML(path);
            }
        }

        /// <summary>
        /// XMLReader version of the function, loads from a xml document not binary
        /// </summary>
        /// <param name="file"></param>
        void ReadMechanismDefsXML(string file)
        {
            // Dependencies without a mechanisms file are skipped.
            if (!File.Exists(file))
                return;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(file);

            this.log.AppendLine($"Loading Mod File: {file}");

            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
            {
                // Only root children named "ItemDef" become mechanism defs.
                if (xmlNode.Name == "ItemDef")
                {
                    AddMechnismDef(GameLibrary.MechanismDef.ParseXML(xmlNode));
                }
            }
        }

        void AddMechnismDef(MechanismDef md)
        {
            // Mechanism defs are keyed by MechanismID; the first one for an ID wins.
            if (!mechanismDefs.ContainsKey(md.MechanismID))
            {
                mechanismDefs.Add(md.MechanismID, md);
            }
            else
            {
                this.log.AppendLine($"attemped to add duplicate itemID: {md.MechanismID} ");
            }
        }

        void ReadTrapDefs()
        {
            trapDefs = new Dictionary<string, TrapDef>();

            // Process vanilla file 
            String vanillaXnb = "Defs\\traps";
            // The mod's traps.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");

                foreach (TrapDef td in GnomanEmpire.Instance.Content.Load<TrapDef[]>(vanillaXnb))
                {
                    AddTrapDef(td);
                }
            }
            else
                ReadTrapDefsXML(filePath); // diff function overload provide the xml read capability

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // Dependency trap files are layered after the base; existing IDs are kept.
                string path = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);
                //attempt read item mods defined for this mod
                ReadTrapDefsXML(path);
            }
        }

        /// <summary>
        /// XMLReader version of the function, loads from a xml document not binary
        /// </summary>
        /// <param name="file"></param>
        void ReadTrapDefsXML(string file)
        {
            // Dependencies without a traps file are skipped.
            if (!File.Exists(file))
                return;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(file);

            this.log.AppendLine($"Loading Mod File: {file}");

            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
            {
                // Only root children named "ItemDef" become trap defs.
                if (xmlNode.Name == "ItemDef")
                {
                    AddTrapDef(GameLibrary.TrapDef.ParseXML(xmlNode));
                }
            }
        }

        void AddTrapDef(TrapDef td)
        {
            // Trap defs are keyed by TrapID; the first one for an ID wins.
            if (!trapDefs.ContainsKey(td.TrapID))
            {
                trapDefs.Add(td.TrapID, td);
            }
            else
            {
                this.log.AppendLine($"attemped to add duplicate itemID: {td.TrapID} ");
            }
        }

        void ReadBlueprintDefs()
        {
            blueprintDefs = new Dictionary<string, BlueprintDef>();

            // Process vanilla file 
            String vanillaXnb = "Defs\\blueprints";
            // The mod's blueprints.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");

                foreach (BlueprintDef bd in GnomanEmpire.Instance.Content.Load<BlueprintDef[]>(vanillaXnb))
                {
                    AddBlueprintDef(bd);
                }
            }
            else
                ReadBlueprintDefsXML(filePath); // diff function overload provide the xml read capability

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // Dependency blueprint files are layered after the base; existing IDs are kept.
                string path = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);
                //attempt read item mods defined for this mod
                ReadBlueprintDefsXML(path);
            }
        }

        /// <summary>
        /// XMLReader version of the function, loads from a xml document not binary
        /// </summary>
        /// <param name="file"></param>
        void ReadBlueprintDefsXML(string file)
        {
            // Dependencies without a blueprints file are skipped.
            if (!File.Exists(file))
                return;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(file);

            this.log.AppendLine($"Loading Mod File: {file}");

            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
            {
                // Only root children named "ItemDef" become blueprint defs.
                if (xmlNode.Name == "ItemDef")
                {
                    AddBlueprintDef(GameLibrary.BlueprintDef.ParseXML(xmlNode));
                }
            }
        }

        void AddBlueprintDef(BlueprintDef bd)
        {
            // Blueprint defs are keyed by BlueprintID; the first one for an ID wins.
            if (!blueprintDefs.ContainsKey(bd.BlueprintID))
            {
                blueprintDefs.Add(bd.BlueprintID, bd);
            }
            else
            {
                this.log.AppendLine($"attemped to add duplicate itemID: {bd.BlueprintID} ");
            }
        }

        void ReadSkillDefs()
        {
            skillDefs = new Dictionary<string, SkillDef>();

            // Process vanilla file 
            String vanillaXnb = "Defs\\skills";
            // The mod's skills.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");

                foreach (SkillDef sd in GnomanEmpire.Instance.Content.Load<SkillDef[]>(vanillaXnb))
                {
                    AddSkillDef(sd);
                }
            }
            else
                ReadSkillDefsXML(filePath); // diff function overload provide the xml read capability

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // Dependency skill files are layered after the base; existing IDs are kept.
                string path = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);
                //attempt read item mods defined for this mod
                ReadSkillDefsXML(path);
            }
        }

        /// <summary>
        /// XMLReader version of the function, loads from a xml document not binary
        /// </summary>
        /// <param name="file"></param>
        void ReadSkillDefsXML(string file)
        {
            // Dependencies without a skills file are skipped.
            if (!File.Exists(file))
                return;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(file);

            this.log.AppendLine($"Loading Mod File: {file}");

            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
            {
                // Only root children named "ItemDef" become skill defs.
                if (xmlNode.Name == "ItemDef")
                {
                    AddSkillDef(GameLibrary.SkillDef.ParseXML(xmlNode));
                }
            }
        }

        void AddSkillDef(SkillDef sd)
        {
            // The first skill def for an ID wins; a repeat is only logged.
            if (!skillDefs.ContainsKey(sd.ID))
            {
                skillDefs.Add(sd.ID, sd);
            }
            else
            {
                this.log.AppendLine($"attemped to add duplicate itemID: {sd.ID} ");
            }
        }

        void ReadRaceDefs()
        {
            raceDefs = new Dictionary<string, RaceDef>();

            // Process vanilla file 
            String vanillaXnb = "Defs\\races";
            // The mod's races.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");

                foreach (RaceDef rd in GnomanEmpire.Instance.Content.Load<RaceDef[]>(vanillaXnb))
                {
                    AddRaceDef(rd);
                }
            }
            else
                ReadRaceDefsXML(filePath); // diff function overload provide the xml read capability

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // Dependency race files are layered after the base; existing IDs are kept.
                string path = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);
                //attempt read item mods defined for this mod
                ReadRaceDefsXML(path);
            }
        }

        /// <summary>
        /// XMLReader version of the function, loads from a xml document not binary
        /// </summary>
        /// <param name="file"></param>
        void ReadRaceDefsXML(string file)
        {
            // Dependencies without a races file are skipped.
            if (!File.Exists(file))
                return;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(file);

            this.log.AppendLine($"Loading Mod File: {file}");

            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
            {
                // Only root children named "ItemDef" become race defs.
                if (xmlNode.Name == "ItemDef")
                {
                    AddRaceDef(GameLibrary.RaceDef.ParseXML(xmlNode));
                }
            }
        }

        void AddRaceDef(RaceDef rd)
        {
            // The first race def for an ID wins; a repeat is only logged.
            if (!raceDefs.ContainsKey(rd.ID))
            {
                raceDefs.Add(rd.ID, rd);
            }
            else
            {
                this.log.AppendLine($"attemped to add duplicate itemID: {rd.ID} ");
            }
        }


        void ReadFactionDefs()
        {
            factionDefs = new Dictionary<string, FactionDef>();

            // Process vanilla file 
            String vanillaXnb = "Defs\\factions";
            // The mod's factions.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");

                foreach (FactionDef fd in GnomanEmpire.Instance.Content.Load<FactionDef[]>(vanillaXnb))
                {
                    AddFactionDef(fd);
                }
            }
            else
                ReadFactionDefsXML(filePath); // diff function overload provide the xml read capability

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // Dependency faction files are layered after the base; existing IDs are kept.
                string path = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);
                //attempt read item mods defined for this mod
                ReadFactionDefsXML(path);
            }
        }

        /// <summary>
        /// XMLReader version of the function, loads from a xml document not binary
        /// </summary>
        /// <param name="file"></param>
        void ReadFactionDefsXML(string file)
        {
            // Dependencies without a factions file are skipped.
            if (!File.Exists(file))
                return;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(file);

            this.log.AppendLine($"Loading Mod File: {file}");

            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
            {
                // Only root children named "ItemDef" become faction defs.
                if (xmlNode.Name == "ItemDef")
                {
                    AddFactionDef(GameLibrary.FactionDef.ParseXML(xmlNode));
                }
            }
        }

        void AddFactionDef(FactionDef fd)
        {
            // The first faction def for an ID wins; a repeat is only logged.
            if (!factionDefs.ContainsKey(fd.ID))
            {
                factionDefs.Add(fd.ID, fd);
            }
            else
            {
                this.log.AppendLine($"attemped to add duplicate itemID: {fd.ID} ");
            }
        }

        void ReadBodyPartDefs()
        {
            bodyPartDefs = new Dictionary<string, BodyPartDef>();

            // Process vanilla file 
            String vanillaXnb = "Defs\\bodyparts";
            // The mod's bodyparts.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");

                foreach (BodyPartDef bpd in GnomanEmpire.Instance.Content.Load<BodyPartDef[]>(vanillaXnb))
                {
                    AddBodyPartDef(bpd);
                }
            }
            else
                ReadBodyPartDefsXML(filePath); // diff function overload provide the xml read capability

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // Dependency body part files are layered after the base; existing IDs are kept.
                string path = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);
                //attempt read item mods defined for this mod
                ReadBodyPartDefsXML(path);
            }
        }

        /// <summary>
        /// XMLReader version of the function, loads from a xml document not binary
        /// </summary>
        /// <param name="file"></param>
        void ReadBodyPartDefsXML(string file)
        {
            // Dependencies without a bodyparts file are skipped.
            if (!File.Exists(file))
                return;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(file);

            this.log.AppendLine($"Loading Mod File: {file}");

            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
            {
                // Only root children named "ItemDef" become body part defs.
                if (xmlNode.Name == "ItemDef")
                {
                    AddBodyPartDef(GameLibrary.BodyPartDef.ParseXML(xmlNode));
                }
            }
        }

        void AddBodyPartDef(BodyPartDef bpd)
        {
            // The first body part def for an ID wins; a repeat is only logged.
            if (!bodyPartDefs.ContainsKey(bpd.ID))
            {
                bodyPartDefs.Add(bpd.ID, bpd);
            }
            else
            {
                this.log.AppendLine($"attemped to add duplicate itemID: {bpd.ID} ");
            }
        }

        void ReadBodyDefs()
        {
            bodyDefs = new Dictionary<string, BodyDef>();

            // Process vanilla file 
            String vanillaXnb = "Defs\\bodies";
            // The mod's bodies.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");

                foreach (BodyDef bd in GnomanEmpire.Instance.Content.Load<BodyDef[]>(vanillaXnb))
                {
                    AddBodyDef(bd);
                }
            }
            else
                ReadBodyDefsXML(filePath); // diff function overload provide the xml read capability

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // Dependency body files are layered after the base; existing IDs are kept.
                string path = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);
                //attempt read item mods defined for this mod
                ReadBodyDefsXML(path);
            }
        }

        /// <summary>
        /// XMLReader version of the function, loads from a xml document not binary
        /// </summary>
        /// <param name="file"></param>
        void ReadBodyDefsXML(string file)
        {
            // Dependencies without a bodies file are skipped.
            if (!File.Exists(file))
                return;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(file);

            this.log.AppendLine($"Loading Mod File: {file}");

            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
            {
                // Only root children named "ItemDef" become body defs.
                if (xmlNode.Name == "ItemDef")
                {
                    AddBodyDef(GameLibrary.BodyDef.ParseXML(xmlNode));
                }
            }
        }

        void AddBodyDef(BodyDef bd)
        {
            // The first body def for an ID wins; a repeat is only logged.
            if (!bodyDefs.ContainsKey(bd.ID))
            {
                bodyDefs.Add(bd.ID, bd);
            }
            else
            {
                this.log.AppendLine($"attemped to add duplicate itemID: {bd.ID} ");
            }
        }


        /// <summary>
        /// itemSettings is created once in the constructor and refilled here, so its instance is
        /// kept across loads.
        /// </summary>
        void ReadItemSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\itemSettings";
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                itemSettings.ReadDefsVanilla(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                // When the mod has its own itemSettings.xml it is read in place of the vanilla
                // settings.
                itemSettings.ReadDefsMod(filePath); // diff function overload provide the xml read capability
            }

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // Dependency settings are added through the same instance; the log is passed so
                // that call can record what it reads.
                itemSettings.AddDefsMod(GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID), log);
            }
        }

        void ReadRightClickMenuSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\rightClickMenu";
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                // Menu settings objects are replaced on each load, unlike the constructor-made
                // settings objects.
                rightClickMenuSettings = GnomanEmpire.Instance.Content.Load<RightClickMenuSettings>(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                rightClickMenuSettings = RightClickMenuSettings.ParseXML(filePath);
            }

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                filePath = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);

                // Dependencies are optional; only an existing file is parsed and merged in.
                if (File.Exists(filePath))
                {
                    this.log.AppendLine($"Loading Mod File: {filePath}");
                    // Only the MenuItems of a dependency file are merged; its other fields are not
                    // taken.
                    rightClickMenuSettings.AddMenuItems(RightClickMenuSettings.ParseXML(filePath).MenuItems);
                }
            }
            
        }

        void ReadStockMenuSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\stockMenu";
            // The mod's stockMenu.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                stockMenuSettings = GnomanEmpire.Instance.Content.Load<StockMenuSettings>(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                stockMenuSettings = StockMenuSettings.ParseXML(filePath);
            }

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                filePath = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);

                // Only dependency files that exist are parsed and merged.
                if (File.Exists(filePath))
                {
                    this.log.AppendLine($"Loading Mod File: {filePath}");
                    stockMenuSettings.AddStockMenuSettings(StockMenuSettings.ParseXML(filePath));
                }
            }
        }

        void ReadUniformSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\uniformSettings";
            // uniformSettings keeps the instance created in the constructor and is refilled here.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                uniformSettings.ReadDefsVanilla(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                uniformSettings.ReadDefsMod(filePath); // diff function overload provide the xml read capability
            }

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // The log is passed so the merge can record each dependency file it reads.
                uniformSettings.AddDefsMod(GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID), log);
            }
        }

        void ReadConstructionSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\constructionSettings";
            // constructionSettings keeps the instance created in the constructor and is refilled
            // here.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                constructionSettings.ReadDefsVanilla(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                constructionSettings.ReadDefsMod(filePath); // diff function overload provide the xml read capability
            }

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // The log is passed so the merge can record each dependency file it reads.
                constructionSettings.AddDefsMod(GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID), log);
            }
        }

        void ReadWorkshopSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\workshopSettings";
            // Workshop settings feed ConstructionIDToWorkshopID in the getters.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                workshopSettings = GnomanEmpire.Instance.Content.Load<WorkshopSettings>(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                workshopSettings = WorkshopSettings.ParseXML(filePath);
            }

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                filePath = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);

                // Only dependency files that exist are parsed and merged.
                if (File.Exists(filePath))
                {
                    this.log.AppendLine($"Loading Mod File: {filePath}");
                    workshopSettings.AddWorkshopSettings(WorkshopSettings.ParseXML(filePath));
                }
            }
        }

        /// <summary>
        /// Designation settings take no dependency files; only the selected mod or vanilla is read.
        /// </summary>
        void ReadDesignationSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\designationSettings";
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                designationSettings = GnomanEmpire.Instance.Content.Load<DesignationSettings>(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                designationSettings = DesignationSettings.ParseXML(filePath);
            }
        }

        void ReadProspectorSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\prospectorSettings";
            // The mod's prospectorSettings.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                prospectorSettings = GnomanEmpire.Instance.Content.Load<ProspectorSettings>(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                prospectorSettings = ProspectorSettings.ParseXML(filePath);
            }

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                filePath = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);

                // Only dependency files that exist are parsed and merged.
                if (File.Exists(filePath))
                {
                    this.log.AppendLine($"Loading Mod File: {filePath}");
                    prospectorSettings.AddProspectorSettings(ProspectorSettings.ParseXML(filePath));
                }
            }
        }
        void ReadCharacterSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\characterSettings";
            // The mod's characterSettings.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                characterSettings = GnomanEmpire.Instance.Content.Load<CharacterSettings>(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                characterSettings = CharacterSettings.ParseXML(filePath);
            }

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                filePath = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);

                // Only dependency files that exist are parsed and merged.
                if (File.Exists(filePath))
                {
                    this.log.AppendLine($"Loading Mod File: {filePath}");
                    characterSettings.AddCharacterSettings(CharacterSettings.ParseXML(filePath));
                }
            }
        }
        void ReadGoblinSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\goblinSettings";
            // The mod's goblinSettings.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                goblinSettings = GnomanEmpire.Instance.Content.Load<GoblinSettings>(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                goblinSettings = GoblinSettings.ParseXML(filePath);
            }

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                filePath = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);

                // Only dependency files that exist are parsed and merged.
                if (File.Exists(filePath))
                {
                    this.log.AppendLine($"Loading Mod File: {filePath}");
                    goblinSettings.AddGoblinSettings(GoblinSettings.ParseXML(filePath));
                }
            }
        }

        void ReadMantSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\mantSettings";
            // The mod's mantSettings.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                mantSettings = GnomanEmpire.Instance.Content.Load<MantSettings>(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                mantSettings = MantSettings.ParseXML(filePath);
            }

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                filePath = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);

                // Only dependency files that exist are parsed and merged.
                if (File.Exists(filePath))
                {
                    this.log.AppendLine($"Loading Mod File: {filePath}");
                    mantSettings.AddMantSettings(MantSettings.ParseXML(filePath));
                }
            }
        }

        void ReadGolemSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\golemSettings";
            // Golem settings supply the CoreItemID used by IsGolemOrAutomatonCore.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                golemSettings = GnomanEmpire.Instance.Content.Load<GolemSettings>(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                golemSettings = GolemSettings.ParseXML(filePath);
            }

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                filePath = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);

                // Only dependency files that exist are parsed and merged.
                if (File.Exists(filePath))
                {
                    this.log.AppendLine($"Loading Mod File: {filePath}");
                    golemSettings.AddGolemSettings(GolemSettings.ParseXML(filePath));
                }
            }
        }

        /// <summary>
        /// Automaton settings take no dependency files; only the selected mod or vanilla is read.
        /// </summary>
        void ReadAutomatonSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\automatonSettings";
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                automatonSettings = GnomanEmpire.Instance.Content.Load<AutomatonSettings>(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                automatonSettings = AutomatonSettings.ParseXML(filePath); // diff function overload provide the xml read capability
            }
        }

        void ReadGrassSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\grassSettings";
            // The mod's grassSettings.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                grassSettings = GnomanEmpire.Instance.Content.Load<GrassSettings>(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                grassSettings = GrassSettings.ParseXML(filePath);
            }

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                filePath = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);

                // Only dependency files that exist are parsed and merged.
                if (File.Exists(filePath))
                {
                    this.log.AppendLine($"Loading Mod File: {filePath}");
                    grassSettings.AddGrassSettings(GrassSettings.ParseXML(filePath));
                }
            }
        }

        void ReadBloodSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\bloodSettings";
            // The mod's bloodSettings.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                bloodSettings = GnomanEmpire.Instance.Content.Load<BloodSettings>(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                bloodSettings = BloodSettings.ParseXML(filePath);
            }

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                filePath = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);

                // Only dependency files that exist are parsed and merged.
                if (File.Exists(filePath))
                {
                    this.log.AppendLine($"Loading Mod File: {filePath}");
                    bloodSettings.AddBloodSettings(BloodSettings.ParseXML(filePath));
                }
            }
        }

        void ReadTerrainSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\terrainSettings";
            // terrainSettings keeps the instance created in the constructor and is refilled here.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                terrainSettings.ReadDefsVanilla(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                terrainSettings.ReadDefsMod(filePath); // diff function overload provide the xml read capability
            }

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // The log is passed so the merge can record each dependency file it reads.
                terrainSettings.AddDefsMod(GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID), log);
            }
        }

        void ReadJobSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\jobSettings";
            // jobSettings keeps the instance created in the constructor and is refilled here.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                jobSettings.ReadDefsVanilla(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                jobSettings.ReadDefsMod(filePath); // diff function overload provide the xml read capability
            }

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // Unlike the other settings merges, no log is passed here.
                jobSettings.AddDefsMod(GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID));
            }
        }

        void ReadNewGameSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\newGameSettings";
            // The mod's newGameSettings.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                newGameSettings = GnomanEmpire.Instance.Content.Load<NewGameSettings>(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                newGameSettings = NewGameSettings.ParseXML(filePath);
            }

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                filePath = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);

                // Only dependency files that exist are parsed and merged.
                if (File.Exists(filePath))
                {
                    this.log.AppendLine($"Loading Mod File: {filePath}");
                    newGameSettings.AddNewGameSettings(NewGameSettings.ParseXML(filePath));
                }
            }
        }

        void ReadPlantSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\plantSettings";
            // Plant settings supply the material-to-plant map used by PlantDefFromMaterial.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                plantSettings = GnomanEmpire.Instance.Content.Load<PlantSettings>(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                plantSettings = PlantSettings.ParseXML(filePath);
            }

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                filePath = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);

                // Only dependency files that exist are parsed and merged.
                if (File.Exists(filePath))
                {
                    this.log.AppendLine($"Loading Mod File: {filePath}");
                    plantSettings.AddPlantSettings(PlantSettings.ParseXML(filePath));
                }
            }
        }

        void ReadLiquidSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\liquidSettings";
            // Liquid settings supply the material-to-liquid map used by LiquidDefFromMaterial.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                liquidSettings = GnomanEmpire.Instance.Content.Load<LiquidSettings>(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                liquidSettings = LiquidSettings.ParseXML(filePath);
            }

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                filePath = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);

                // Only dependency files that exist are parsed and merged.
                if (File.Exists(filePath))
                {
                    this.log.AppendLine($"Loading Mod File: {filePath}");
                    liquidSettings.AddLiquidSettings(LiquidSettings.ParseXML(filePath));
                }
            }
        }

        void ReadMechanismSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\mechanismSettings";
            // Mechanism settings supply the mechanism-to-trap map used by TrapDefFromMechanismID.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                mechanismSettings.ReadDefsVanilla(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                mechanismSettings.ReadDefsMod(filePath); // diff function overload provide the xml read capability
            }

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // The log is passed so the merge can record each dependency file it reads.
                mechanismSettings.AddDefsMod(GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID), log);
            }
        }

        void ReadLanguageSettings()
        {
            // A fresh instance each load, so language data from a previous mod is dropped.
            languageSettings = new LanguageSettings();
            // Process vanilla file 
            String vanillaXnb = "settings\\languageSettings";
            // Four files feed this one object in turn: languages, names, words, then name rules,
            // each with its own vanilla-or-mod choice.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                languageSettings.ReadLanguageDefsVanilla(vanillaXnb);
            }
            else
                languageSettings.ReadLanguageDefsMod(filePath, log); // diff function overload provide the xml read capability

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                languageSettings.ReadLanguageDefsMod(GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID), log);
            }

            // Process vanilla file 
            vanillaXnb = "settings\\nameSettings";
            // filePath is reused and overwritten by each IsVanillaFile call.
            if (IsVanillaFile(vanillaXnb, out filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                languageSettings.ReadNameDefsVanilla(vanillaXnb);
            }
            else
                languageSettings.ReadNameDefsMod(filePath, log);

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                languageSettings.ReadNameDefsMod(GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID), log);
            }

            // Process vanilla file 
            vanillaXnb = "settings\\languageWordSettings";
            if (IsVanillaFile(vanillaXnb, out filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                languageSettings.ReadWordDefsVanilla(vanillaXnb);
            }
            else
                languageSettings.ReadWordDefsMod(filePath, log);

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                languageSettings.ReadWordDefsMod(GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID), log);
            }

            // Process vanilla file 
            vanillaXnb = "settings\\nameRuleSettings";
            if (IsVanillaFile(vanillaXnb, out filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                languageSettings.ReadNameRulesVanilla(vanillaXnb);
            }
            else
                languageSettings.ReadNameRulesMod(filePath, log);

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                // Name rules are merged with AddNameRulesMod for dependencies, while the other
                // three files reuse their Read...Mod methods.
                languageSettings.AddNameRulesMod(GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID), log);
            }

        }

        void ReadProfessionMenuSettings()
        {
            // Process vanilla file 
            String vanillaXnb = "settings\\professionMenuSettings";
            // The mod's professionMenuSettings.xml replaces the vanilla base when present.
            if (IsVanillaFile(vanillaXnb, out string filePath)) // process vanilla item file first 
            {
                this.log.AppendLine($"Loading Vanilla Game File: {vanillaXnb} located => {filePath}");
                professionMenuSettings = GnomanEmpire.Instance.Content.Load<ProfessionMenuSettings>(vanillaXnb);
            }
            else
            {
                this.log.AppendLine($"Loading Mod File: {filePath}");
                professionMenuSettings = ProfessionMenuSettings.ParseXML(filePath);
            }

            //parse mods that modify the items 
            foreach (var item in installedModList)
            {
                filePath = GenerateFilePath(vanillaXnb, item, true, steamWorkshopItemID);

                // Only dependency files that exist are parsed and merged.
                if (File.Exists(filePath))
                {
                    this.log.AppendLine($"Loading Mod File: {filePath}");
                    professionMenuSettings.AddProfessionMenuSettings(ProfessionMenuSettings.ParseXML(filePath));
                }
            }
        }
    }
}
