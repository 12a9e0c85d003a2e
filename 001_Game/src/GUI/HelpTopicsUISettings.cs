namespace Game.GUI
{
    /// <summary>
    /// Layout sizes of the help window's topic list and content panel.
    /// </summary>
    internal static class HelpTopicsUISettings
    {
        /// <summary>Width of the topic list on the left of the 720 pixel wide help window.</summary>
        public const int TOPIC_ORGANIZER_WIDTH = 200;

        /// <summary>Height of one topic entry: one line of text.</summary>
        public const int OPTION_BUTTON_HEIGHT = 20;

        /// <summary>Gap above the first item of a topic's body.</summary>
        public const int CONTENT_PANEL_TOP_MARGIN = 4;

        /// <summary>Height a body text starts with before it is fitted to its full text.</summary>
        public const int CONTENT_TEXT_INITIAL_HEIGHT = 16;
    }
}
