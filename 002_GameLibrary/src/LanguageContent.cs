/*
 * Declares three enums: languages, kinds of person name, and descriptor categories for words.
 */
#region Using Statements
#endregion
namespace GameLibrary
{
    public enum Language
    {
        Gnome,
        Goblin
    }

   

    public enum PersonNameType
    {
        GnomeMale,
        GnomeFemale,
        Goblin,

    }
   public enum WordDescriptor
    {
        
        Color,
        Cruel,
        Death,
        Domestic,
        Evil,
        Flowery,
        Food,
        Good,
        Magic,
        Nice,
        Peaceful,
        Pain,
        Violent,
        /// <summary>
        /// Count follows Violent, so it equals thirteen, the number of descriptors before it.
        /// </summary>
        Count
    }

    
}
