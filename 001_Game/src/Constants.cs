using Game.GUI.Controls;

namespace Game
{
    /// <summary>
    /// Layout sizes, tuning values and ids the game names by a visible name, kept in one place.
    /// </summary>
    public static class Constants
    {
        // Workshop overview panels (the values the smelter panel writes out in its own lines).
        public const int SmallLabelTabWidth = 130;
        public const int ComboReadonly = 0;
        public const int MaximumComboDropdownItems = 10;
        public const int MarginSize = 4;
        public const int ComboAnchor = (int)(Anchors.Left | Anchors.Top | Anchors.Right);
        /// <summary>Row 0 of a worker combo is the "no worker" entry; member rows follow it.</summary>
        public const int IndexOfNoGnomanSelected = 0;
        public const int OffsetForDeselectGnoman = 1;
        public const int SizeOfSelectGnomeEntry = 1;
        public const int SelectedPreviousIndex = 0;
        public const int NumericUpDownMode = (int)SpinBoxMode.Range;
        public const int SmallNumericUpDownWidth = 100;
        public const float NumericUpDownPriorityStep = 1f;
        public const float NumericUpDownPriorityMin = 1f;
        public const float NumericUpDownPriorityMax = 30f;
        public const int NumericUpDownPriorityRoundingSigFigs = 0;
        public const int NumericUpDownPriorityReverseDirection = 0;
        public const int JobPriorityLabelWidth = 140;
        public const int WINDOW_SMELTER_OVERVIEW_WIDTH = 250;
        public const int WINDOW_SMELTER_OVERVIEW_NEW_ITEM_POS_WIDTH = 400;

        // Steam engine: one fuel item gives SteamEngineFuelCost units; each burn uses
        // SteamEngineFuelBurn units and runs SteamEngineBurnTime seconds, at most
        // MechanismFuelBurntime stored.
        public const float MechanismFuelBurntime = 60f;
        public const int SteamEngineFuelCost = 1;
        public const int SteamEngineFuelBurn = 1;
        public const float SteamEngineBurnTime = 60f;

        /// <summary>Seconds a tended grass tile stays cared for.</summary>
        public const float GrassCareThreshold = 60f;

        // Food search: the flat weight numerator of a food stack.
        public const float CHARACTER_SEARCH_RADIUS = 8f;
        public const int CELL_SIZE = 8;

        public static class Map
        {
            /// <summary>Levels between a cell and the cell that holds its floor (one above).</summary>
            public const int HALF_CELL_HEIGHT = 1;
        }

        public static class Material
        {
            /// <summary>Sprite material index drawn in the untinted colour on top of the material.</summary>
            public const int ConstructionTopMaterialIndex = GameLibrary.SpriteDef.NoTintMaterialIndex;
        }

        public static class ConstructionState
        {
            public const string HalfWalls = Game.ConstructionState.HalfWalls;
        }

        public static class GUI
        {
            public const int TreeViewIndentAmount = 16;
            public const int TreeViewExpandLabelWidth = 20;
            public const int TreeViewMargins = 0;
            public const int DefaultTreeViewPassiveValue = 0;
            public const int DefaultTreeViewCanFocusValue = 0;
            public const int TreeViewDefaultExpandValue = 1;
            public const int TreeViewDefaultHeight = 0;
            public const int TreeViewButtonMargins = 2;
            public const Alignment DefaultTreeViewButtonAlignment = Alignment.MiddleCenter;
            public const int TreeViewDefaultButtonWidth = 20;
            public const string TreeViewCollapsePanelLabel = "-";
            public const string TreeViewExpandPanelLabel = "+";
            public const int DefaultTreeViewVerticalDamage = 0;
            public const int TreeViewDefaultChildCount = 0;
            public const int TreeViewDefaultLeftIndentAmount = 0;
        }

        public static class UI
        {
            public static class Military
            {
                public static class UniformName { public const int Width = 200; }
                public static class NewUniform { public const int Width = 100; }
                public static class DeleteUniform { public const int Width = 100; }
            }
        }
    }
}
