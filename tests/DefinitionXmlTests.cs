/*
 * Reads mod-style XML through GameLibrary's static ParseXML methods and checks the fields they
 * fill, including the defaults kept when a value is missing or not accepted. ConstructionDef and
 * AmmoDef parse an XmlNode, which Node supplies as the root element of a parsed string.
 * UniformSettings.ParseXML takes a file path instead, so its test first writes the XML to a
 * temporary file. The ammo test switches the current culture and restores it in a finally block,
 * so no later test in the process inherits it.
 */
using System.Globalization;
using System.Xml;
using GameLibrary;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Definitions read from mod XML through GameLibrary's own parsers, as the game's mod loader reads them.
    /// </summary>
    public class DefinitionXmlTests
    {
        private static XmlNode Node(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        [Fact]
        public void ConstructionDefReadsItsFieldsAndKeepsDefaultsForBadValues()
        {
            ConstructionDef def = ConstructionDef.ParseXML(Node(
                "<ItemDef><ID>StoneWall</ID><Name>Wall</Name><Value>2.5</Value><Rotates>1</Rotates>" +
                "<Destructible>true</Destructible><Properties><Flags>BlocksMovement,BlocksLOS</Flags></Properties></ItemDef>"));

            Assert.Equal("StoneWall", def.ID);
            Assert.Equal("Wall", def.Name);
            Assert.Equal(2.5f, def.Value);
            // The value "1" is not taken as true, so Rotates keeps its default of false, while
            // "true" sets Destructible.
            Assert.False(def.Rotates);
            Assert.True(def.Destructible);
            // RequiresFloor is absent from the XML and stays true.
            Assert.True(def.RequiresFloor);
            // The comma-separated flag names combine into one enum value.
            Assert.Equal(ConstructionProperty.BlocksMovement | ConstructionProperty.BlocksLOS, def.Properties.Flags);
        }

        [Fact]
        public void UniformSettingsCollectItemsPerSection()
        {
            string path = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(path,
                "<UniformSettings><DefaultUniform><Name>Guard</Name><HeadItemID>Helm</HeadItemID><RightHandItemID>Axe</RightHandItemID></DefaultUniform>" +
                "<Weapon><ItemID>Axe</ItemID><ItemID>Sword</ItemID></Weapon><Weapon><ItemID>Axe</ItemID></Weapon>" +
                "<Any1HWeapon><MaterialID>Iron</MaterialID></Any1HWeapon><Any1HWeapon/></UniformSettings>");

            UniformSettings settings = UniformSettings.ParseXML(path);

            Assert.Equal("Helm", settings.DefaultUniforms[0].HeadItemID);
            Assert.Equal("Axe", settings.DefaultUniforms[0].RightHandItemID);
            // The items of both Weapon sections form one list in document order, with the
            // duplicate Axe kept.
            Assert.Equal(new[] { "Axe", "Sword", "Axe" }, settings.Weapons);
            // Each Any1HWeapon section becomes its own list, and the empty second section still
            // counts, giving 2.
            Assert.Equal(2, settings.Any1HWeapon.Count);
            Assert.Equal(new[] { "Iron" }, settings.Any1HWeapon[0]);
        }

        [Fact]
        public void AmmoWithADecimalPointReadsTheSameWhereTheCultureUsesADecimalComma()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so "0.5" reads as 0.5 only if the
            // parser ignores the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                AmmoDef def = AmmoDef.ParseXML(Node("<ItemDef><AmmoID>Bolt</AmmoID><Point>0.5</Point></ItemDef>"));

                Assert.Equal(0.5f, def.Point);
            }
            finally
            {
                // The original culture is restored even when an assertion fails.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
