/*
 * Holds the interface text as constants grouped by screen, with button and equipment-slot labels
 * in the nested UI class and designation labels in Designations, so callers write Strings.UI.Head
 * rather than a literal. A few texts are kept in a small dictionary keyed by a category and a name
 * instead, which Get resolves and which falls back to the bare name when nothing matches. Values
 * holding {0} or {1} are composite format strings for string.Format.
 */
using System.Collections.Generic;

namespace Game
{
    /// <summary>
    /// The game's own interface text, read by a visible name.
    /// </summary>
    public static class Strings
    {
        // New game and world set-up.
        public const string NewGameWindowStartNewKingdom = "Start a new kingdom";
        /// <summary>
        /// Identifiers and text do not always agree: this one reads "Random name", Mode_setting
        /// shows "Difficulty" and Metal shows "Metal depth", so check a constant's value rather
        /// than its identifier before reusing it.
        /// </summary>
        public const string NewGameWindowChangeKingdomName = "Random name";
        public const string ButtonStart = "Start";
        public const string ButtonAdvanced = "Advanced";
        public const string KingdomName = "Kingdom name";
        public const string Random = "Random";
        public const string World_size = "World size";
        public const string Tiny = "Tiny";
        public const string Small = "Small";
        public const string Moderate = "Moderate";
        public const string Large = "Large";
        public const string Huge = "Huge";
        public const string World_seed = "World seed";
        public const string World_offset = "World offset";
        public const string World_mods = "World mods";
        /// <summary>
        /// The @ prefix is required because default is a C# keyword, so callers also write
        /// Strings.@default.
        /// </summary>
        public const string @default = "Default";
        public const string Terrain = "Terrain";
        public const string Height = "Height";
        public const string Frequency = "Frequency";
        public const string Coarseness = "Coarseness";
        public const string Octaves = "Octaves";
        public const string Edges = "Edges";
        public const string Mode_setting = "Difficulty";
        public const string Peaceful = "Peaceful";
        public const string Easy = "Easy";
        public const string Normal = "Normal";
        public const string Hard = "Hard";
        public const string Sudden_death = "Sudden Death";
        public const string Custom = "Custom";
        public const string Metal = "Metal depth";
        public const string Ground = "Where and how much metal lies, and how the enemies come";
        public const string Sky = "Near the surface";
        public const string Amount = "Metal amount";
        public const string Sparse = "Sparse";
        public const string Plenty = "Plenty";
        public const string Enemy_strength = "Enemy strength";
        public const string Attack_rate = "Attack rate";
        public const string Attack_size = "Attack size";
        /// <summary>
        /// From here to This_applies most values are lower-case fragments without end punctuation,
        /// and Item_stackable ends in a full stop and a space, so keep their case and spacing when
        /// editing, since each reads as part of a longer phrase.
        /// </summary>
        public const string Increase = "Increase";
        public const string Over_time = "over time";
        public const string Make_those_items = "Makes those settings grow";
        public const string Enemy_attacks = "enemy attacks";
        public const string More_frequent = "become more frequent";
        public const string Make_enemy_attacks = "Enemy attacks grow";
        public const string Larger_and = "larger and";
        public const string Enemy_have = "enemies have";
        public const string Item_stackable = "better gear. ";
        public const string Delay_over = "delay between attacks";
        public const string They_grow = "shrinks as they grow";
        public const string This_applies = "This applies from the first day";
        public const string Disallow = "Disallow";
        public const string Tunnelers = "tunnelers";
        public const string If_checked = "If checked";
        public const string Will_not_be = "will not be";
        public const string Part_of_enemy = "part of enemy";
        public const string Assault_parties = "assault parties";
        public const string Cancel = "Cancel";
        public const string Make_Default = "Make Default";
        public const string Preview_World = "Preview World";
        public const string Only_supported_for_freebuilding = "Shows the world these settings make";
        public const string Start_World = "Start World";

        // Steam workshop.
        public const string Back = "Back";
        public const string Create = "Create";
        public const string Update = "Update";
        public const string Name = "Name";
        public const string Description = "Description";
        public const string Visibility = "Visibility";
        public const string Public = "Public";
        public const string FriendsOnly = "Friends only";
        public const string Private = "Private";
        public const string WorkshopSteamMod = "Mod";
        public const string ErrorCreatingOk = "The workshop item was created.";
        public const string ErrorCreatingFailed = "The workshop item could not be created.";
        public const string ErrorCreatingPrivilege = "You are not allowed to create workshop items.";
        public const string ErrorCreatingUnknown = "The workshop item could not be created for an unknown reason.";

        // Rooms, troughs, designations.
        public const string ContainingNumberedList = "Total worth: {0}";
        /// <summary>
        /// Each room-kind label takes its count as {0}; for example a count of 3 turns "All ({0})"
        /// into "All (3)".
        /// </summary>
        public const string GUI_RoomKind_All = "All ({0})";
        public const string GUI_RoomKind_PersonalQuarters = "Personal quarters ({0})";
        public const string GUI_RoomKind_Common = "Common rooms ({0})";
        public const string GUI_RoomKind_Dining = "Dining rooms ({0})";
        public const string GUI_RoomKind_Rec = "Recreation rooms ({0})";
        public const string Overview = "Overview";
        public const string Contents = "Contents";
        public const string Crafter = "Crafter";
        public const string ContainsR = "Value: {0}";
        /// <summary>
        /// The two differ only in the article, a or an, and both end in a space so the word that
        /// follows is not run together with it.
        /// </summary>
        public const string AddsQualityOfAnA = "Adds quality of a ";
        public const string AddsQualityOfAnX = "Adds quality of an ";
        public const string ViewTroughPosition = "View";
        public const string DLabel_Pasture = "Pasture";
        public const string DLabelF_Pasture = "Pasture ({0})";

        // Uniforms and equipment.
        public const string AnyMaterialItemName = "Any";
        public const string AnyWeaponItemName = "Any weapon";
        public const string NoneIndicator = "None";
        public const string AndAbove = "and above";
        public const string AndBelow = "and below";
        /// <summary>Indexed by ItemQuality.</summary>
        public static readonly string[] MaterialQualityDescriptions = { "Poor", "Average", "Fine", "Superior", "Masterful", "Legendary", "Any" };

        // Envoys, tribute and trade.
        public const string SelectEnvoy = "Select an envoy";
        public const string SendEnvoy = "Send envoy";
        public const string RecallEnvoy = "Recall envoy";
        public const string RetrieveCuriosity = "Retrieve";
        public const string GoblinTrade = "Tribute";
        public const string One = "1";
        public const string YouOfferAmount = "You offer: {0}";
        /// <summary>
        /// The three tribute replies run from an offer refused, to one taken grudgingly, to one
        /// taken gladly.
        /// </summary>
        public const string DefunctGoblinLife = "The goblins will not take so little.";
        public const string MarginallyAnnoyingGoblinLife = "The goblins may take it, grudgingly.";
        public const string ExpensiveGoblinLife = "The goblins will gladly take it.";
        /// <summary>Skin images of the remove and add buttons, as the threaten window's.</summary>
        public const string ButtonArrowDownTex = "arrow_left";
        public const string ButtonArrowUpTex = "arrow_right";
        public const string JOB_DEPART = "Departing to trade";
        public const string JOB_FORTRESS = "Travelling to the other kingdom";
        public const string JOB_TRADE = "Trading";
        public const string JOB_RETURN = "Returning from trade";
        /// <summary>
        /// Takes two arguments: string.Format(Notification_Trade, "The envoy", "the goblins") gives
        /// "The envoy has come back from trading with the goblins."
        /// </summary>
        public const string Notification_Trade = "{0} has come back from trading with {1}.";

        // Character spawning.
        public const string UI_Character_Spawn_Title = "Spawn character";
        public const string UI_Character_Spawn_Faction = "Faction";
        public const string UI_Character_Spawn_Class = "Class";

        public static class UI
        {
            public const string All = "All";
            public const string New = "New";
            public const string Delete = "Delete";
            public const string MoveUp = "Move up";
            public const string MoveDown = "Move down";
            public const string Uniform = "Uniform";
            public const string CreateUniform = "Create uniform";
            public const string DeleteUniform = "Delete uniform";
            public const string Head = "Head";
            public const string Cloak = "Cloak";
            public const string Body = "Body";
            public const string OffHand = "Off hand";
            public const string MainHand = "Main hand";
            public const string Hands = "Hands";
            public const string Feet = "Feet";
            public const string Legs = "Legs";
        }

        public static class Designations
        {
            public const string Grove = "Grove";
            /// <summary>
            /// Follows the same count pattern as DLabelF_Pasture, so "Grove ({0})" with 2 gives
            /// "Grove (2)".
            /// </summary>
            public const string Grove_Clipping = "Grove ({0})";
        }

        /// <summary>
        /// Keys are a category and a name joined by a slash, matched by the default ordinal,
        /// case-sensitive comparer. Each entry goes through Add, so a duplicate key here would make
        /// the type initializer fail.
        /// </summary>
        static readonly Dictionary<string, string> sByCategory = new Dictionary<string, string>
        {
            { "WindowTitles/SaveGame", "Save Game" },
            { "Button/MainMenu", "Main Menu" },
            { "Button/QuitToMenu", "Quit to Menu" },
            { "Button/OK", "OK" },
        };

        /// <summary>
        /// Text by category and name; a pair the table lacks gives the name itself.
        /// </summary>
        public static string Get(string category, string name)
        {
            // Builds the key the same way as the table: Get("Button", "OK") finds "Button/OK" and
            // returns "OK", while Get("Button", "Cancel") has no entry and returns "Cancel". A
            // null category joins as an empty string, and a null name with no match returns null.
            string text;
            return sByCategory.TryGetValue(category + "/" + name, out text) ? text : name;
        }
    }
}
