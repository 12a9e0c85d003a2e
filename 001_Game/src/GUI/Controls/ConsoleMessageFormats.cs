namespace Game.GUI.Controls
{
    /// <summary>
    /// What a <see cref="Console"/> line shows besides the message text.
    /// </summary>
    public enum ConsoleMessageFormats
    {
        None,
        ChannelName,
        TimeStamp,
        All,
        Message = None
    }
}
