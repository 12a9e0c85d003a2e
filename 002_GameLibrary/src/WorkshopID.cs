namespace GameLibrary
{
    /// <summary>
    /// This is the list of Workshop types in the game.
    /// </summary>
    public enum WorkshopID
    {
        /// <summary>
        /// Values are explicit and contiguous from 0, so casting to int gives a stable index;
        /// renumbering or reordering changes the meaning of any stored or indexed workshop value.
        /// </summary>
        Stonecutter = 0,
        Woodcutter = 1,
        Forge = 2,
        Gemcutter = 3,
        Loom = 4,
        Furnace = 5,
        Kiln = 6,
        Distillery = 7,
        Butcher = 8,
        Stonemason = 9,
        Stonecarver = 10,
        Carpenter = 11,
        Woodcarver = 12,
        Blacksmith = 13,
        Metalworker = 14,
        MachineShop = 15,
        Jeweler = 16,
        Tailor = 17,
        Leatherworker = 18,
        Kitchen = 19,
        Weaponsmith = 20,
        Armorer = 21,
        TinkerBench = 22,
        Engineer = 23,
        MarketStall = 24,
        TrainingGrounds = 25,
        CrudeWorkbench = 26,
        Bonecarver = 27,
        Smelter = 28,
        Prospector = 29,
        Tannery = 30,
        InstrumentMaker = 31,
        Alchemist = 32,
        Grinder = 33,
        Tale = 34,
        Broadcaster = 35,
        AutomatonResurrect = 36,
        Military = 37,
        Construction = 38,
        Editor = 39,
        AutomatonResurrectBasic = 40,
        AutomatonResurrectDeluxe = 41,

        /// <summary>
        /// Count takes the value 42, one past AutomatonResurrectDeluxe, so it sizes per-workshop arrays; new
        /// workshops must go above it.
        /// </summary>
        Count
    }
}
