/*
 * Defines data types that the content pipeline fills from XML: a help-topic tree and prospector
 * settings. ProspectorSettings can also be read straight from an XML file by ParseXML, which hands
 * each material-type block to ParseWeightData. A second loaded instance can then be merged into
 * the first with AddProspectorSettings.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace GameLibrary
{
    /*
     * Type: HelpTopic
     * Description: Single definition of the help topics. Using this type XNB can be created from XML and thanks to
     * flattening XNBs also can be concatenated together, which allows simple modding.
     */
    public sealed class HelpTopic
    {
        public string Title;
        [ContentSerializer(FlattenContent = true, CollectionItemName = "Item")]
        public HelpBodyItem[] BodyItems;
        [ContentSerializer(FlattenContent = true, CollectionItemName = "Topic")]
        public HelpTopic[] Topics;
    }

    /*
     * Type: HelpBodyItem
     * Description: A single item of type HelpBodyItemType in the body of the help topic.
     */
    public sealed class HelpBodyItem
    {
        public HelpBodyItemType Type;
        public string Body;
    }

    /*
     * Type: ProspectorSettings
     * Description: Definition of the prospector settings.
     */
    public sealed class ProspectorSettings
    {
        public string MetalSliverItemID;
        [ContentSerializer(CollectionItemName = "WeightedMaterialIDs")]
        public Dictionary<MaterialType, List<WeightedMaterial>> WeightedMaterialIDsByMaterialType;
        public string SilicaItemID;
        public string SilicaMaterialID;

        /// <summary>
        /// Merges only the material lists; the other instance's item and material ID strings are
        /// not copied. For a type already present, each incoming entry is added unless an entry
        /// with the same MaterialID exists, so the first weight wins. Example: Soil [A, B] merged
        /// with Soil [B, C] gives [A, B, C] and keeps the old B. The check runs against the growing
        /// list, so duplicates inside the incoming list are dropped too.
        /// </summary>
        public void AddProspectorSettings(ProspectorSettings newProspectorSettings)
        {
            foreach(var kvp in newProspectorSettings.WeightedMaterialIDsByMaterialType)
            {
                List<WeightedMaterial> weightedMaterialIDs;
                if (this.WeightedMaterialIDsByMaterialType.TryGetValue(kvp.Key, out weightedMaterialIDs))
                    foreach (var newWeightedMaterialID in kvp.Value)
                    {
                        bool found = false;
                        foreach (var weightedMaterialID in weightedMaterialIDs)
                            if (weightedMaterialID.MaterialID == newWeightedMaterialID.MaterialID)
                            {
                                found = true;
                                break;
                            }
                        if(!found)
                            weightedMaterialIDs.Add(newWeightedMaterialID);
                    }
                else
                    this.WeightedMaterialIDsByMaterialType.Add(kvp.Key, new List<WeightedMaterial>(kvp.Value));
            }
        }

        public static ProspectorSettings ParseXML(string path)
        {
            ProspectorSettings data = new ProspectorSettings();

            // Only the dictionary is created here; the ID strings stay null when their elements
            // are missing.
            data.WeightedMaterialIDsByMaterialType = new Dictionary<MaterialType, List<WeightedMaterial>>();

            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            xdoc.Load(path);

            foreach (XmlNode current in xdoc.DocumentElement.ChildNodes)
            {
                switch (current.Name)
                {
                    case "MetalSliver":
                        data.MetalSliverItemID = current.InnerText;
                        break;
                    case "Materials":
                        foreach (XmlNode child in current.ChildNodes)
                            if (child.Name == "Material")
                                ParseWeightData(child, data.WeightedMaterialIDsByMaterialType);
                        break;
                    case "Silica":
                        data.SilicaItemID = current.InnerText;
                        break;
                    case "SilicaMaterialID":
                        data.SilicaMaterialID = current.InnerText;
                        break;
                }
            }

            return data;
        }

        /// <summary>
        /// Adds one entry only when a Type parsed and a Materials element appeared. An empty
        /// Materials element still yields an empty list, and several Materials elements feed the
        /// same list. Dictionary.Add throws ArgumentException if the file lists the same type
        /// twice.
        /// </summary>
        private static void ParseWeightData(XmlNode node, Dictionary<MaterialType, List<WeightedMaterial>> dataByMaterialType)
        {
            bool materialTypeFound = false;
            bool weightedMaterialIDsFound = false;

            // Soil only gives the variable a definite value; the flags decide whether it is used.
            MaterialType materialType = MaterialType.Soil;
            List<WeightedMaterial> weightedMaterialIDs = new List<WeightedMaterial>();

            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.Name)
                {
                    case "Type":
                        if (!Enum.TryParse<MaterialType>(child.InnerText, out materialType))
                            continue;
                        materialTypeFound = true;
                        break;
                    case "Materials":
                        weightedMaterialIDsFound = true;
                        foreach (XmlNode materialNode in child.ChildNodes)
                            if (materialNode.Name == "Material")
                                weightedMaterialIDs.Add(WeightedMaterial.ParseXML(materialNode));
                        break;
                }
            }

            if (materialTypeFound && weightedMaterialIDsFound)
                dataByMaterialType.Add(materialType, weightedMaterialIDs);

        }

    }



}
