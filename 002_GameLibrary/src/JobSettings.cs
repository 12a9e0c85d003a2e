/*
 * Loads job configuration from an XML file. JobSettings.ParseXML opens the file, walks the root
 * element's children and hands each Job element to JobSetting.ParseXML, which in turn hands each
 * IncreaseAdditionalSkill element to ScaledSkill.ParseXML. The three types nest in that order and
 * are also laid out for the XNA content serializer, whose flattened collections match the repeated
 * elements the hand parser reads. Sprite arrays, state sprite tables and colours are read through
 * ParseXMLHelper. Unknown element names are ignored, and numbers or enum names that fail to parse
 * leave the field's initial value.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GameLibrary
{
    /// <summary>
    /// Pairs a skill ID with a scale factor; in the XML each instance is one
    /// IncreaseAdditionalSkill element inside a Job.
    /// </summary>
    public sealed class ScaledSkill
    {
        public string SkillID;
        [ContentSerializer(Optional = true)]
        public float SkillIncreaseScale = 1f;        

        public ScaledSkill()
        {
        }

        public static ScaledSkill ParseXML(XmlNode xmlNode)
        {
            ScaledSkill ScaledSkill = new ScaledSkill();

            // Enumerating an XmlNode directly walks its child nodes, so this is the same loop as
            // the ChildNodes form used in AmmoDef.
            foreach (XmlNode childNode in xmlNode)
            {
                if (childNode.Name != null)
                {
                    switch (childNode.Name)
                    {
                        case "SkillID":
                            ScaledSkill.SkillID = childNode.InnerText;
                            break;

                        case "SkillIncreaseScale":
                            float skillIncreaseScale;
                            if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out skillIncreaseScale))
                                continue;
                            ScaledSkill.SkillIncreaseScale = skillIncreaseScale;
                            break;

                    }
                }
            }

            // SkillID is left null if the element had no SkillID child; nothing here checks for
            // that.
            return ScaledSkill;
        }
    }

    public sealed class JobSetting
    {
        public JobType Type;
        [ContentSerializer(Optional = true)]
        public string SkillID = CharacterSkillType.Count.ToString();
        [ContentSerializer(Optional = true)]
        public float SkillIncreaseScale = 1f;
        /// <summary>
        /// Flattened, so each additional skill is a separate IncreaseAdditionalSkill element
        /// directly inside the Job, with no wrapper element.
        /// </summary>
        [ContentSerializer(Optional = true, FlattenContent=true, CollectionItemName="IncreaseAdditionalSkill")]
        public List<ScaledSkill> AdditionalSkillIDs;
        [ContentSerializer(Optional=true, CollectionItemName = "SpriteID")]
        public SpriteDesc[] Sprites;
        [ContentSerializer(Optional = true)]
        public string RequiredToolItemID = ItemDef.ITEMID_NONE;
        [ContentSerializer(Optional = true, FlattenContent=true, CollectionItemName = "StateSprite")]
        public Dictionary<String, SpriteDesc[]> StateSprites;
        [ContentSerializer(Optional = true, FlattenContent=true, CollectionItemName="ConstructionID")]
        public List<string> ConstructionIDs;
        /// <summary>
        /// Work a build job takes (its difficulty), read through GameDefs.JobDef.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public float Time = 1f;

        public JobSetting()
        {
        }

        public static JobSetting ParseXML(XmlNode xmlNode)
        {
            JobSetting jobSetting = new JobSetting();

            // The three collections are created before the loop so repeated elements can be
            // appended, and so a job with none of them still gets empty collections instead of
            // null. Sprites is not created here and stays null unless a Sprites element is
            // present.
            jobSetting.AdditionalSkillIDs = new List<ScaledSkill>();
            jobSetting.StateSprites = new Dictionary<string, SpriteDesc[]>();
            jobSetting.ConstructionIDs = new List<string>();

            foreach (XmlNode childNode in xmlNode)
            {
                if (childNode.Name != null)
                {
                    switch (childNode.Name)
                    {
                        case "Type":
                            JobType type;
                            if (!Enum.TryParse<JobType>(childNode.InnerText, out type))
                                continue;
                            jobSetting.Type = type;
                            break;

                        case "SkillID":
                            jobSetting.SkillID = childNode.InnerText;
                            break;

                        case "SkillIncreaseScale":
                            float skillIncreaseScale;
                            if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out skillIncreaseScale))
                                continue;
                            jobSetting.SkillIncreaseScale = skillIncreaseScale;
                            break;

                        case "IncreaseAdditionalSkill":
                            jobSetting.AdditionalSkillIDs.Add(ScaledSkill.ParseXML(childNode));
                            break;

                        case "RequiredToolItemID":
                            jobSetting.RequiredToolItemID = childNode.InnerText;
                            break;

                        case "Sprites":
                            jobSetting.Sprites = ParseXMLHelper.SpriteDescArray(childNode);
                            break;

                        case "StateSprites":
                            // The helper receives the dictionary created above instead of
                            // returning one, so every StateSprites element writes into that same
                            // table.
                            ParseXMLHelper.StateSprite(childNode, jobSetting.StateSprites);
                            break;

                        case "ConstructionID":
                            // Each ConstructionID element appends one entry in document order, and
                            // duplicates are kept.
                            jobSetting.ConstructionIDs.Add(childNode.InnerText);
                            break;

                        case "Time":
                            float time;
                            if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out time))
                                continue;
                            jobSetting.Time = time;
                            break;
                    }
                }
            }

            return jobSetting;
        }
    }

    public sealed class JobSettings
    {
        /// <summary>
        /// Unlike most JobSetting fields, this is not marked Optional for the content serializer.
        /// </summary>
        [ContentSerializer(CollectionItemName="SpriteID")]
        public SpriteDesc[] DefaultSprite;

        public string DefaultJobSkillID;

        public string HeightIndicatorSpriteID;
        /// <summary>
        /// Left as the default zero vector if the element is missing or ParseXMLHelper.Vector4
        /// reports failure.
        /// </summary>
        public Vector4 HeightIndicatorColor;

        [ContentSerializer(FlattenContent=true, CollectionItemName="Job")]
        public List<JobSetting> Jobs;

        public JobSettings()
        {
        }

        public static JobSettings ParseXML(string path)
        {
            JobSettings jobsSettings = new JobSettings();

            jobsSettings.Jobs = new List<JobSetting>();

            XmlDocument document = new XmlDocument();
            // A null XmlResolver stops Load from fetching external resources, such as DTDs or
            // entities that the file references.
            document.XmlResolver = null;
            // Load throws if the file cannot be opened or the XML is malformed, and nothing in
            // this method catches it.
            document.Load(path);

            // Only direct children of the root are read, and the root element's own name is not
            // checked.
            foreach (XmlNode childNode in document.DocumentElement.ChildNodes)
            {
                if (childNode.Name != null)
                {
                    switch (childNode.Name)
                    {
                        case "DefaultSprites":
                            jobsSettings.DefaultSprite = ParseXMLHelper.SpriteDescArray(childNode);
                            break;

                        case "DefaultJobSkillID":
                            jobsSettings.DefaultJobSkillID = childNode.InnerText;
                            break;

                        case "HeightIndicatorSpriteID":
                            jobsSettings.HeightIndicatorSpriteID = childNode.InnerText;
                            break;

                        case "HeightIndicatorColor":
                            Vector4 color;
                            if (!ParseXMLHelper.Vector4(childNode, out color))
                                continue;
                            jobsSettings.HeightIndicatorColor = color;
                            break;

                        case "Job":
                            // Jobs keep file order, and two Job elements with the same Type are
                            // both kept.
                            jobsSettings.Jobs.Add(JobSetting.ParseXML(childNode));
                            break;
                    }
                }
            }

            return jobsSettings;
        }
    }
}
