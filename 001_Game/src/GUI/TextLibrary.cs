/*
 * Holds fixed English strings as constants for the mechanism and training grounds windows; those
 * containing {0} are format patterns that need one argument.
 */
namespace Game.GUI
{
    /// <summary>
    /// Text of the mechanism and training grounds windows.
    /// </summary>
    public static class TextLibrary
    {
        public const string ControlOverview = "Overview";
        /// <summary>
        /// {0} is filled by string.Format with the power value; if the text is shown without
        /// formatting, the braces appear literally.
        /// </summary>
        public const string ControlPower = "Power: {0}";
        public const string SystemPower = "Power required: {0}";
        public const string ControlEngaged = "Engaged";
        public const string ControlDisengaged = "Disengaged";
        public const string ControlReversed = "Reversed";
        public const string ControlUnreversed = "Not reversed";
        public const string SwitchToggleJob = "Toggle";
        public const string SwitchToggleReverseJob = "Toggle reverse";
        public const string CancelJob = "Cancel job";
        public const string ControlGoTo = "Go to";
        public const string TrainingGroundsSwords = "Swords";
        public const string TrainingGroundsShields = "Shields";
        public const string TrainingGroundsLogCombat = "Log combat";
        public const string TrainingGroundsSwingers = "Swingers";
        public const string TrainingGroundsDeflectors = "Deflectors";
        public const string TrainingGroundsTargetPractice = "Target practice";
        public const string SquadUnassigned = "Unassigned";
    }
}
