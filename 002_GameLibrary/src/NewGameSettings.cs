using System;
using System.Globalization;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Dynamic;
using System.Runtime.CompilerServices;
using System.Xml;
using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#if ANDROID
using Point = Microsoft.Xna.Framework.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
#endif

namespace GameLibrary
{
    public sealed class WeightedItem
    {
        public string ItemID;
        [ContentSerializerAttribute(Optional = true)]
        public float Weight = 1;
        public WeightedItem(){}
        public static WeightedItem ParseXML(XmlNode xmlNode)
        {
            WeightedItem result = new WeightedItem();
            foreach(XmlNode childNode in xmlNode.ChildNodes)
            {
                switch(childNode.Name)
                {
                    case "ItemID": result.ItemID = childNode.InnerText; break;
                    case "Weight":
                        {
                            float factor;
                            if (float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out factor))
                            {
                                result.Weight = factor;
                            }
                            break;
                        }
                }
            }
            return result;
        }
    }

    public sealed class NewGameSettings
    {
        [ContentSerializerAttribute(CollectionItemName="EnemyRaceIDGroup")]
        public List<EnemyRaceGroup> EnemyRaceOptions;
        [ContentSerializerAttribute(FlattenContent=true, CollectionItemName="Profession")]
        public List<DefaultProfession> DefaultProfessions = new List<DefaultProfession>();
        [ContentSerializerAttribute(FlattenContent=true, CollectionItemName="Settler")]
        public List<Settler> Settlers = new List<Settler>();
        [ContentSerializerAttribute(FlattenContent=true, CollectionItemName="FarmAnimal")]
        public List<FarmAnimal> FarmAnimals = new List<FarmAnimal>();
        [ContentSerializerAttribute(Optional=true, FlattenContent=true, CollectionItemName="ItemToGenerate")]
        public List<ItemGenSettings> Items = new List<ItemGenSettings>();
        [ContentSerializerAttribute(Optional=true, FlattenContent=true, CollectionItemName="Container")]
        public List<ContainerGenSettings> Containers = new List<ContainerGenSettings>();
        [ContentSerializerAttribute(Optional=true, FlattenContent=true, CollectionItemName="Pile")]
        public List<ItemGenSettings> Piles = new List<ItemGenSettings>();

        public void AddNewGameSettings(NewGameSettings newGameSettings)
        {
            EnemyRaceOptions.AddRange(newGameSettings.EnemyRaceOptions);
            DefaultProfessions.AddRange(newGameSettings.DefaultProfessions);
            Settlers.AddRange(newGameSettings.Settlers);
            FarmAnimals.AddRange(newGameSettings.FarmAnimals);
            Items.AddRange(newGameSettings.Items);
            Containers.AddRange(newGameSettings.Containers);
            Piles.AddRange(newGameSettings.Piles);
        }

        public static NewGameSettings ParseXML(string path)
        {
            NewGameSettings result = new NewGameSettings
            {
                EnemyRaceOptions = new List<EnemyRaceGroup>(),
                DefaultProfessions = new List<DefaultProfession>(),
                Settlers = new List<Settler>(),
                FarmAnimals = new List<FarmAnimal>(),
                Items = new List<ItemGenSettings>(),
                Containers = new List<ContainerGenSettings>(),
                Piles = new List<ItemGenSettings>()
            };
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
foreach (XmlNode curNode in doc.DocumentElement.ChildNodes)
{
switch (curNode.Name)
{
case "EnemyRace":
    foreach (XmlNode childNode in curNode.ChildNodes)
    {
        if (childNode.Name == "EnemyRaceID") { result.EnemyRaceOptions.Add(EnemyRaceGroup.ParseXML(childNode)); }
    }
    break;
case "DefaultProfession":
    result.DefaultProfessions.Add(DefaultProfession.ParseXML(curNode));
    break;
case "Settler":
    result.Settlers.Add(Settler.ParseXML(curNode));
    break;
case "FarmAnimal":
    result.FarmAnimals.Add(FarmAnimal.ParseXML(curNode));
    break;
case "Item":
    result.Items.Add(ItemGenSettings.ParseXML(curNode));
    break;
case "Container":
    result.Containers.Add(ContainerGenSettings.ParseXML(curNode));
    break;
case "Pile":
    result.Piles.Add(ItemGenSettings.ParseXML(curNode));
    break;
}
}
            return result;
        }

        public sealed class EnemyRaceGroup
        {
            public string Name;
            [ContentSerializerAttribute(FlattenContent=true, CollectionItemName="RaceID")]
            public List<string> RaceIDs;
            public EnemyRaceGroup(){}
            public static EnemyRaceGroup ParseXML(XmlNode xmlNode)
            {
                EnemyRaceGroup result = new EnemyRaceGroup();
                result.RaceIDs = new List<string>();
                foreach(XmlNode childNode in xmlNode.ChildNodes)
                {
                    switch(childNode.Name)
                    {
                        case "Name": result.Name = childNode.InnerText; break;
                        case "RaceID": result.RaceIDs.Add(childNode.InnerText); break;
                    }
                }
                return result;
            }
        }

        public sealed class DefaultProfession
        {
            public string Name;
            [ContentSerializerAttribute(FlattenContent=true, CollectionItemName="Skill")]
            public List<string> SkillIDs;
            public DefaultProfession(){}
            public static DefaultProfession ParseXML(XmlNode xmlNode)
            {
                DefaultProfession result = new DefaultProfession();
                result.SkillIDs = new List<string>();
                foreach(XmlNode childNode in xmlNode.ChildNodes)
                {
                    switch(childNode.Name)
                    {
                        case "Name": result.Name = childNode.InnerText; break;
                        case "Skill": result.SkillIDs.Add(childNode.InnerText); break;
                    }
                }
                return result;
            }
        }

        public sealed class Settler
        {
            public Vector2 Offset;
            public string RaceID;
            public string Profession;
            [ContentSerializerAttribute(FlattenContent=true, CollectionItemName="HeldItem")]
            public List<ItemSettings> HeldItems;
            public Settler(){}
            public static Settler ParseXML(XmlNode xmlNode)
            {
                Settler result = new Settler();
                result.HeldItems = new List<ItemSettings>();
                foreach(XmlNode childNode in xmlNode.ChildNodes)
                {
                    switch(childNode.Name)
                    {
                        case "Offset":
                            {
                                Vector2 parsed;
                                if(ParseXMLHelper.Vector2(childNode, out parsed))
                                {
                                    result.Offset = parsed;
                                }
                                break;
                            }
                        case "RaceID": result.RaceID = childNode.InnerText; break;
                        case "Profession": result.Profession = childNode.InnerText; break;
                        case "HeldItem": result.HeldItems.Add(ItemSettings.ParseXML(childNode)); break;
                    }
                }
                return result;
            }
        }

        public sealed class FarmAnimal
        {
            public Vector2 Offset;
            public string RaceID;
            public GenderType Gender;
            public FarmAnimal(){}
            public static FarmAnimal ParseXML(XmlNode xmlNode)
            {
                FarmAnimal result = new FarmAnimal();
                foreach(XmlNode childNode in xmlNode.ChildNodes)
                {
                    switch(childNode.Name)
                    {
                        case "Offset":
                            {
                                Vector2 parsed;
                                if(ParseXMLHelper.Vector2(childNode, out parsed))
                                {
                                    result.Offset = parsed;
                                }
                                break;
                            }
                        case "RaceID": result.RaceID = childNode.InnerText; break;
                        case "Gender":
                            {
                                GenderType parsed;
                                if(Enum.TryParse(childNode.InnerText, out parsed))
                                {
                                    result.Gender = parsed;
                                }
                                break;
                            }
                    }
                }
                return result;
            }
        }

        public class ItemSettings
        {
            [ContentSerializerAttribute(FlattenContent=true)]
            public List<WeightedItem> Items;
            [ContentSerializerAttribute(Optional=true)]
            public string MaterialID = "";
            [ContentSerializerAttribute(Optional=true)]
            public int Quantity = 0;
            public ItemSettings(){}
            public static ItemSettings ParseXML(XmlNode xmlNode)
            {
                ItemSettings result = new ItemSettings();
                result.Items = new List<WeightedItem>();
                foreach (XmlNode childNode in xmlNode.ChildNodes)
                {
                    switch (childNode.Name)
                    {
                        case "WeightedItem":
                            result.Items.Add(WeightedItem.ParseXML(childNode));
                            break;
                        case "MaterialID":
                            result.MaterialID = childNode.InnerText;
                            break;
                        case "Quantity":
                            {
                                int parsed;
                                if (int.TryParse(childNode.InnerText, out parsed))
                                {
                                    result.Quantity = parsed;
                                }
                                break;
                            }
                    }
                }
                return result;
            }

            public string SelectItem(Random rand)
            {
                if (Items.Count == 0) { return ""; }
                float total = 0;
                foreach (WeightedItem weightedItem in Items) { total += weightedItem.Weight; }
                float target = (float)rand.NextDouble() * total;
                float additive = 0;
                foreach (WeightedItem weightedItem in Items)
                {
                    additive += weightedItem.Weight;
                    if (target < additive) { return weightedItem.ItemID; }
                }
                return "";
            }
        }

        public class ItemGenSettings : ItemSettings
        {
            public Vector2 Offset = Vector2.Zero;

            public ItemGenSettings() : base()
            {
            }

            public static new ItemGenSettings ParseXML(XmlNode xmlNode)
            {
                ItemGenSettings result = new ItemGenSettings();
                result.Items = new List<WeightedItem>();
                foreach(XmlNode childNode in xmlNode.ChildNodes)
                {
                    switch(childNode.Name)
                    {
                        case "WeightedItem":
                            result.Items.Add(WeightedItem.ParseXML(childNode));
                            break;
                        case "MaterialID":
                            result.MaterialID = childNode.InnerText;
                            break;
                        case "Quantity":
                        {
                            int parsed;
                            if(int.TryParse(childNode.InnerText, out parsed))
                            {
                                result.Quantity = parsed;
                            }
                            break;
                        }
                        case "Offset":
                        {
                            Vector2 parsed;
                            if(ParseXMLHelper.Vector2(childNode, out parsed))
                            {
                                result.Offset = parsed;
                            }
                            break;
                        }
                    }
                }
                return result;
            }
        }

        public sealed class ContainerGenSettings : ItemGenSettings
        {
            public List<ItemSettings> Contents;

            public ContainerGenSettings() : base()
            {

            }

            public static new ContainerGenSettings ParseXML(XmlNode xmlNode)
            {
                ContainerGenSettings result = new ContainerGenSettings();
                result.Items = new List<WeightedItem>();
                result.Contents = new List<ItemSettings>();
                foreach(XmlNode childNode in xmlNode.ChildNodes)
                {
                    switch(childNode.Name)
                    {
                        case "WeightedItem":
                            result.Items.Add(WeightedItem.ParseXML(childNode));
                            break;
                        case "MaterialID":
                            result.MaterialID = childNode.InnerText;
                            break;
                        case "Quantity":
                        {
                            int parsed;
                            if(int.TryParse(childNode.InnerText, out parsed))
                            {
                                result.Quantity = parsed;
                            }
                            break;
                        }
                        case "Offset":
                        {
                            Vector2 parsed;
                            if(ParseXMLHelper.Vector2(childNode, out parsed))
                            {
                                result.Offset = parsed;
                            }
                            break;
                        }
                        case "Contents":
                            foreach(XmlNode contentsNode in childNode.ChildNodes)
                            {
                                if(contentsNode.Name == "WeightedItem")
                                {
                                    result.Contents.Add(ItemSettings.ParseXML(contentsNode));
                                }
                            }
                            break;
                    }
                }
                return result;
            }
        }
    }
}
