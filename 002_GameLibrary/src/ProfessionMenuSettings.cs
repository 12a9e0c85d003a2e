/*
 * Loads profession menu definitions from XML, each a caption Text with a list of skill IDs, and
 * merges further definitions into an existing set. ParseXML reads the MenuItem elements under the
 * root. AddProfessionMenuSettings then folds another loaded set in, joining entries whose Text is
 * equal.
 */
using Microsoft.Xna.Framework.Content;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace GameLibrary
{
    public sealed class ProfessionMenuSettings
    {
        [ContentSerializer(FlattenContent = true, CollectionItemName = "MenuItem")]
        public List<ProfessionMenuSettings.MenuItem> MenuItems;
        
        public ProfessionMenuSettings()
        {
        }

        /// <summary>
        /// Both objects must have MenuItems set, as ParseXML does. For matching Text, only missing
        /// skill IDs are appended, so existing Smithing [A, B] plus new Smithing [B, C] gives [A,
        /// B, C]. Unmatched items are added as the same object, not a copy, so later changes to
        /// either set show in both.
        /// </summary>
        public void AddProfessionMenuSettings(ProfessionMenuSettings newProfessionMenuSettings)
        {
            foreach (ProfessionMenuSettings.MenuItem newMenu in newProfessionMenuSettings.MenuItems)
            {
                bool found = false;
                foreach (ProfessionMenuSettings.MenuItem menu in this.MenuItems)
                {
                    //Same profession, so lets just combine these
                    if (menu.Text == newMenu.Text)
                    {
                        foreach (string skillID in newMenu.SkillIDs)
                        {
                            if (!menu.SkillIDs.Contains(skillID))
                                menu.SkillIDs.Add(skillID);
                        }
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    this.MenuItems.Add(newMenu);
                }
            }
        }

        public static ProfessionMenuSettings ParseXML(string path)
        {            
            ProfessionMenuSettings professionMenus = new ProfessionMenuSettings();
            professionMenus.MenuItems = new List<MenuItem>();

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities the file refers
            // to.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(path);
            // Only direct children of the root are read, and other element names are skipped.
            foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
            {
                switch (node.Name)
                {
                    case "MenuItem":
                        professionMenus.MenuItems.Add(MenuItem.ParseXML(node));
                        break;
                }

            }


            return professionMenus;
        }


        public sealed class MenuItem
        {
            [ContentSerializer(Optional = true)]
            public string Text;
            [ContentSerializer(FlattenContent = true, CollectionItemName = "SkillID")]
            public List<string> SkillIDs;

            public MenuItem()
            {
            }

            /// <summary>
            /// Repeated SkillID elements keep their file order and their duplicates. Unknown
            /// elements are ignored, and Text stays null if absent.
            /// </summary>
            public static MenuItem ParseXML(XmlNode xmlNode)
            {
                MenuItem menuItem = new MenuItem();
                menuItem.SkillIDs = new List<string>();

                foreach (XmlNode node in xmlNode.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "Text":
                            menuItem.Text = node.InnerText;
                            break;
                        case "SkillID":
                            menuItem.SkillIDs.Add(node.InnerText);
                            break;                        
                    }
                }

                return menuItem;
            }
        }

    }
}
