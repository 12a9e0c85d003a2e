namespace Game
{
    /// <summary>
    /// In calendar order: Region counts the season as (day / days in season) % number of seasons.
    /// </summary>
    public enum Season
    {
        Spring,
        Summer,
        Fall,
        Winter
    }
}
