namespace Game
{
    /// <summary>
    /// Save versions at which the stock manager's and the stockpiles' save format changed, named
    /// after the game release that brought each change, oldest first. StockManager's reader tests
    /// them beside its numeric steps 4202 to 4249, which fall between V0_9_27 and V0_9_95; saves
    /// are stamped with GameSaveHeader.CurrentVersion, which is above all of them.
    /// </summary>
    public enum Version : uint
    {
        V0_9_5 = 4100,
        V0_9_8 = 4110,
        V0_9_11 = 4120,
        V0_9_15 = 4140,
        V0_9_18 = 4160,
        V0_9_19 = 4170,
        V0_9_23 = 4180,
        V0_9_27 = 4190,
        V0_9_95 = 4250,
        V0_10_0 = 4260,
        V0_10_1 = 4270,
        V0_10_2 = 4280,
        V0_11_0 = 4300,
        V0_11_2 = 4320,
    }
}
