namespace Game
{
    /// <summary>
    /// Which behaviour tree Character.SetBehavior builds; saved with the character as an int.
    /// </summary>
    public enum BehaviorType
    {
        None,
        PlayerCharacter,
        Default,
        ComputerNeutralAnimal,
        CreepyCrawlyNeutral,
        Mantscout,
        Termanoobtani,
        Ambassador,
        Gobraider,
        Gobsoldier,
        Goblinmachinegunner,
        Automaton
    }
}
