namespace Game
{
    /// <summary>
    /// The slots of a formation: the leader's, then the warriors'.
    /// </summary>
    public enum ESquadAssignment : uint
    {
        Leader,
        Warrior0,
        Warrior1,
        Warrior2,
        Warrior3
    }
}
