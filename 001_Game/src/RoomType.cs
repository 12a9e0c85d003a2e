namespace Game
{
    /// <summary>
    /// Kind of room a Room designation is. Saved as its integer value (RoomManager), so new kinds
    /// go at the end.
    /// </summary>
    public enum RoomType
    {
        PersonalQuarters,
        GreatHall,
        DiningRoom,
        RecreationRoom,
        CommunityRoom,
        Hospital,
        Dormitory
    }
}
