/*
 * Gathers the XML element names as string constants in a single internal class, so only this
 * assembly can refer to them. Each field is const, so its value is copied into the code that uses
 * it at compile time. Changing a value therefore needs every user of it rebuilt as well. Most
 * constant names are the value in upper case with no separators.
 */
namespace GameLibrary
{
    /// <summary>
    /// Element names of the definition XML files, as the ParseXML readers match them.
    /// </summary>
    internal static class Strings
    {
        public const string ID = "ID";
        public const string PREFIX = "Prefix";
        public const string NAME = "Name";
        public const string DESCRIPTION = "Description";
        public const string TOOLTIP = "ToolTip";
        public const string GROUPNAME = "GroupName";
        public const string PROPERTIES = "Properties";
        public const string EFFECT = "Effect";
        public const string VALUE = "Value";
        public const string SPRITEID = "SpriteID";
        public const string STATESPRITE = "StateSprite";
        public const string ANIMFRAME = "AnimFrame";
        public const string ROTATES = "Rotates";
        public const string DESTRUCTIBLE = "Destructible";
        public const string THICKNESS = "Thickness";
        public const string BUILDADJACENT = "BuildAdjacent";
        public const string REQUIRESFLOOR = "RequiresFloor";
        public const string REQUIRESSUPPORTWALL = "RequiresSupportWall";
        public const string BLUEPRINTID = "BlueprintID";
        public const string COMPONENT = "Component";
        public const string DEFAULTUNIFORM = "DefaultUniform";
        public const string MATERIALGROUP = "MaterialGroup";
        public const string WEAPON = "Weapon";
        public const string SHIELD = "Shield";
        public const string ARMOR = "Armor";
        /// <summary>
        /// These two values differ only by their digit, so a reader must compare the full string to
        /// tell them apart.
        /// </summary>
        public const string ANY1HWEAPON = "Any1HWeapon";
        public const string ANY2HWEAPON = "Any2HWeapon";
        public const string ITEMID = "ItemID";
        public const string MATERIALID = "MaterialID";
        public const string ORDEREDMATERIALID = "OrderedMaterialID";
        public const string HEADITEMID = "HeadItemID";
        public const string BODYITEMID = "BodyItemID";
        public const string ARMITEMID = "ArmItemID";
        public const string LEGITEMID = "LegItemID";
        public const string GLOVEITEMID = "GloveItemID";
        public const string FOOTITEMID = "FootItemID";
        /// <summary>
        /// Here the constant names drop a word: LEFTITEMID holds LeftHandItemID and RIGHTITEMID
        /// holds RightHandItemID, so search by value when tracing an element.
        /// </summary>
        public const string LEFTITEMID = "LeftHandItemID";
        public const string RIGHTITEMID = "RightHandItemID";
    }
}
