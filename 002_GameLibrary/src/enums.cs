/*
 * Declares the enumerations shared across the game library: attack and damage kinds, blueprints,
 * constructions, body functions and parts, skills and attributes, equipment slots, factions and
 * item effects. Many end in a Count member equal to the number of entries before it, which can
 * size arrays indexed by the enum; members placed after Count fall outside such arrays. The two
 * Flags enums give each member its own bit, so several can be combined in one value. Members
 * without explicit values number from zero in declaration order, so inserting one shifts every
 * later value, including any stored as a number.
 */
namespace GameLibrary
{
    public enum AttackType
    {
        /// <summary>
        /// PhysicalStart and PhysicalEnd are aliases sharing the values of Swing (0) and Projectile
        /// (3). A test PhysicalStart &lt;= t &amp;&amp; t &lt;= PhysicalEnd therefore picks out the
        /// four physical kinds and excludes Temperature (4), Gas (5) and Mental (6). A new kind
        /// only joins that range if it sits between the two aliases, or if PhysicalEnd is moved to
        /// it.
        /// </summary>
        PhysicalStart = 0,
        Swing = PhysicalStart,
        Thrust,
        HandToHand, // HTH/unarmed considered to be curserd mainhand item
        Projectile,
        PhysicalEnd = Projectile,

        Temperature,
        Gas,
        Mental,
    }




    public enum BlueprintID
    {
        Rod,
        Gear,
        Spring,
        Plate,
        Axle,
        MechanismBase,
        Gearbox,
        Lever,
        PressurePlate,
        MechanicalWall,
        Hatch,
        Pump,
        TrapBase,
        SpikeTrap,
        BladeTrap,
        Handcrank,
        WindmillBlade,
        Windmill,
        Cylinder,
        SteamEngine,
        Crossbow,
        CrossbowBolt,
        Quiver,
        Pistol,
        MusketRound,
        AmmoPouch,
        Blunderbuss,
        ArtificialArm,
        ArtificialHand,
        ArtificialLeg,
        ArtificialFoot,
        Automaton,
        /// <summary>
        /// Count is 32, one past Automaton (31).
        /// </summary>
        Count
    }




    public enum BodyFunction
    {
        /// <summary>
        /// None takes the value 0, so Count (16) includes it, and an array sized by Count has a
        /// slot for None.
        /// </summary>
        None,
        Thought,
        Circulation,
        Sight,
        Breathe,
        Throat,
        InternalOrgan,
        Structure,
        Motor,
        Grip,
        Stand,
        Wing,
        Aging,
        Sleep,
        Social,
        Acid,
        Count
    }




    [System.Flags]
    public enum BodyPartProperty
    {
        /// <summary>
        /// Each member is a separate bit, so properties combine with |: HasBlood | HasArtery is
        /// 0x06, and (p &amp; Maims) != 0 tests a single one. None is 0, the value of an unset
        /// field.
        /// </summary>
        None = 0x00000000,
        Splinters = 0x00000001, // shatters instead of flow/splatter when severed
        HasBlood = 0x00000002,
        HasArtery = 0x00000004,
        Nauseates = 0x00000008,
        Claw = 0x00000010,
        Maims = 0x00000020,
        Zombiable = 0x00000040,
    }




    /// <summary>
    /// Parts are grouped by creature, but the groups differ in length (Gnome has ten, Spider five),
    /// so a creature's parts can't be reached by a fixed offset from its first member.
    /// </summary>
    public enum BodyPartType
    {
        GnomeUpperBody,
        GnomeLowerBody,
        GnomeHead,
        GnomeEye,
        GnomeMouth,
        GnomeNeck,
        GnomeArm,
        GnomeLeg,
        GnomeHand,
        GnomeFoot,

        AlpacaUpperBody,
        AlpacaLowerBody,
        AlpacaHead,
        AlpacaNeck,
        AlpacaLeg,
        AlpacaHoof,

        YakUpperBody,
        YakLowerBody,
        YakHead,
        YakNeck,
        YakLeg,
        YakHoof,

        EmuUpperBody,
        EmuHead,
        EmuBeak,
        EmuNeck,
        EmuLeg,
        EmuWing,
        EmuClaw,

        HoneyBadgerUpperBody,
        HoneyBadgerLowerBody,
        HoneyBadgerHead,
        HoneyBadgerMouth,
        HoneyBadgerNeck,
        HoneyBadgerArm,
        HoneyBadgerLeg,
        HoneyBadgerHand,
        HoneyBadgerFoot,

        MonitorLizardUpperBody,
        MonitorLizardLowerBody,
        MonitorLizardHead,
        MonitorLizardMouth,
        MonitorLizardNeck,
        MonitorLizardArm,
        MonitorLizardLeg,
        MonitorLizardTail,
        MonitorLizardHand,
        MonitorLizardFoot,

        BearUpperBody,
        BearLowerBody,
        BearHead,
        BearMouth,
        BearNeck,
        BearArm,
        BearLeg,
        BearHand,
        BearFoot,

        SpiderCephalothorax,
        SpiderAbdoman,
        SpiderLeg,
        SpiderFang,
        SpiderStinger,

        GolemUpperBody,
        GolemLowerBody,
        GolemArm,
        GolemLeg,
        GolemHand,
        GolemFoot,

        OgreUpperBody,
        OgreLowerBody,
        OgreHead,
        OgreMouth,
        OgreNeck,
        OgreArm,
        OgreLeg,
        OgreHand,
        OgreFoot,

        BlueOgreUpperBody,
        BlueOgreLowerBody,
        BlueOgreHead,
        BlueOgreMouth,
        BlueOgreNeck,
        BlueOgreArm,
        BlueOgreLeg,
        BlueOgreHand,
        BlueOgreFoot,

        MantThorax,
        MantAbdomen,
        MantHead,
        MantMandibles,
        MantAntennae,
        MantArm,
        MantLeg,
        MantStinger,

        BeetleThorax,
        BeetleAbdomen,
        BeetleHead,
        BeetleMandibles,
        BeetleAntennae,
        BeetleLeg,
        BeetleCocoon,

        ZombieUpperBody,
        ZombieLowerBody,
        ZombieHead,
        ZombieMouth,
        ZombieNeck,
        ZombieArm,
        ZombieLeg,
        ZombieHand,
        ZombieFoot,

        SkeletonUpperBody,
        SkeletonHead,
        SkeletonNeck,
        SkeletonArm,
        SkeletonLeg,
        SkeletonHand,
        SkeletonFoot,

        ArtificialArm,
        ArtificialHand,
        ArtificialLeg,
        ArtificialFoot,

        AutomatonUpperBody,
        AutomatonLowerBody,
        AutomatonHead,
        AutomatonArm,
        AutomatonLeg,
        AutomatonHand,
        AutomatonFoot,

        /// <summary>
        /// Count equals the total number of part types, since it follows the last Automaton part.
        /// </summary>
        Count,
    }

    public enum CameraOrientation
    {
        FrontLeft,
        FrontRight,
        BackRight,
        BackLeft,
        /// <summary>
        /// Count is 4 and None is 5, so arrays sized by Count hold only the four real orientations,
        /// and indexing one with None would be out of range.
        /// </summary>
        Count,
        // A workshop tile part whose sprite does not turn with the workshop.
        None
    }




    public enum CharacterAttributeType
    {
        Fitness,
        Nimbleness,
        Curiosity,
        Focus,
        Charm,
        /// <summary>
        /// Count is 5.
        /// </summary>
        Count
    }




    public enum CharacterSkillType
    {
        // Tool skills resource gathering
        Mining,
        Masonry,
        Stonecarving,
        Woodcutting,
        Carpentry,
        Woodcarving,
        Smelting,
        Blacksmithing,
        Metalworking,
        WeaponCrafting,
        ArmorCrafting,
        Gemcutting,
        JewelryMaking,
        Weaving,
        Tailoring,
        Pottery,
        Leatherworking,

        // Boss skills indirect resource gathering
        Tinkering,
        Machining,
        Engineering,
        Mechanic,
        AnimalHusbandry,
        Butchery,
        Horticulture,
        Farming,
        Cooking,
        Brewing,
        Construction,

        Hauling,

        // Combat skills
        NaturalAttack,
        Brawling,
        Sword,
        Axe,
        Hammer,
        Dodge,
        Shield,
        Armor,
        Discipline,
        Crossbow,
        Gun,

        // Utility skills
        Medic,


        // Mood/Temperature skills
        Caretaking,
        Bonecarving,
        Prospecting,

        /// <summary>
        /// Count is 44, one past Prospecting (43). The members below it run from 45 to 49, so an
        /// array sized by Count has no slot for them.
        /// </summary>
        Count,

        // Named by code that no skill def has (Accounting) or that clears skills later versions dropped;
        // after Count so the counted skills and every saved number stay as they were.
        Accounting,
        WritingMetalwork,
        WritingStoneworks,
        WritingMasonry,
        CleaningAndButchering
    }




    /// <summary>
    /// Constructions are stuff you build
    /// </summary>
    public enum ConstructionID
    {
        // Base surfaces
        SoilFloor,
        RawStoneFloor,
        LogFloor,
        BlockFloor,
        FancyBlockFloor,
        PlankFloor,
        MetalFloor,

        SoilWall,
        RawStoneWall,
        LogWall,
        BlockWall,
        FancyBlockWall,
        PlankWall,
        MetalWall,

        SoilStairs,
        RawStoneStairs,
        BlockStairs,
        MetalStairs,

        SoilRamp,
        RawStoneRamp,

        // Nature constructions
        Well,
        Tree,

        // Doors
        WoodDoor,
        StoneDoor,

        // Furniture
        Table,
        Chair,
        Bed,
        FancyBed,

        // Ornament
        Statue,
        Torch,

        // Mechanical structures
        Axle,
        VerticalAxle,
        GearBox,
        Lever,
        PressurePlate,
        MechanicalWall,
        Hatch,
        Pump,
        SpikeTrap,
        BladeTrap,
        Handcrank,
        WindMill,
        SteamEngine,

        // Crafting tools
        Stonecutter,
        Woodcutter,
        Forge,
        Gemcutter,
        Loom,
        Furnace,
        Kiln,
        Distillery,
        Butcher,

        Stonemason,
        Stonecarver,
        Carpenter,
        Woodcarver,

        Blacksmith,
        Metalworker,
        MachineShop,

        Jeweler,
        Tailor,
        Leatherworker,
        Kitchen,

        Weaponsmith,
        Armorer,
        TinkerBench,
        Engineer,

        MarketStall,

        /// <summary>
        /// These, like the later engraved, framed, ceramic and carved surfaces, sit far from the
        /// base floors and walls at the top. Floors and walls therefore don't form one contiguous
        /// range of values, and a test for them has to list members.
        /// </summary>
        ChiseledBlockFloor,
        ChiseledBlockWall,

        Crate,
        Barrel,
        Bag,

        TrainingGrounds,
        Pillar,

        CrudeWorkbench,
        Bonecarver,

        StrawBed,



        // New Floors/Walls
        StarEngravedBlockFloor,
        StarEngravedBlockWall,
        SpiralEngravedBlockFloor,
        SpiralEngravedBlockWall,
        MoonEngravedBlockFloor,
        MoonEngravedBlockWall,
        WaterEngravedBlockFloor,
        WaterEngravedBlockWall,
        EngravedBlockFloor,
        EngravedBlockWall,
        BoneFloor,
        BoneWall,
        ThatchFloor,
        ThatchWall,
        ThatchIncline,



        PlankStairs,

        PostAndRailFence,
        PicketFence,

        Dresser,
        Cabinet,

        Smelter,
        Trough,
        Prospector,

        WallTorch,

        SkullPike,

        AlarmBell,

        Scaffolding,

        SmoothStoneFloor,
        SmoothStoneWall,

        FramedDirtFloor,
        FramedStoneFloor,
        FramedBlockFloor,
        FramedSmoothFloor,

        CrossFramedDirtWall,
        VFramedDirtWall,
        CrossFramedStoneWall,
        VFramedStoneWall,
        CrossFramedBlockWall,
        VFramedBlockWall,
        PanelledBlockWall,
        CrossFramedSmoothWall,
        VFramedSmoothWall,
        PanelledSmoothWall,

        CeramicFloor,
        CeramicWall,
        CarvedStoneFloor,
        /// <summary>
        /// Adding a construction just before Count keeps every earlier value and leaves Count last
        /// and equal to the number of constructions.
        /// </summary>
        CarvedStoneWall,


        // Count last
        Count
    };

    [System.Flags]
    public enum ConstructionProperty
    {
        /// <summary>
        /// Bits combine as in BodyPartProperty: BlocksMovement | BlocksLOS is 0x03, and None (0) is
        /// an unset value.
        /// </summary>
        None = 0x00000000,
        BlocksMovement = 0x00000001,
        BlocksLOS = 0x00000002,
        BlocksVerticalLOS = 0x00000004,
        DestroyOnDemolish = 0x00000008,
        Walkable = 0x00000010,
        CanSitOn = 0x00000020,
        TreatsWater = 0x00000040,
    }




    public enum DamageType
    {
        // Physical
        Slash,
        Pierce,
        Blunt,

        // Environmental
        Heat,
        Cold,

        // Gas
        Poison,

        /// <summary>
        /// Count is 6: three physical types, two environmental ones and one gas type.
        /// </summary>
        Count
    }

    public enum EquipmentType
    {
        Head,
        Body,
        Arm,
        Leg,
        Glove,
        Foot,

        LeftHand,
        RightHand,
        Back,
        Belt,
        Glasses,
        Mask,

        /// <summary>
        /// None sits after the real slots so that the slot values 0 to 11 stay contiguous for
        /// indexing.
        /// </summary>
        None, // used for UI, never to be used as an equipment slot.
        /// <summary>
        /// Count is 13, so an array sized by Count also has index 12 for None alongside the twelve
        /// real slots.
        /// </summary>
        Count
    }

    public enum FactionType
    {
        PlayerCiv,          // Same as the player
        FriendlyCiv,
        Neutral,
        Wild,
        Subteranean,        // Alwyas at war, only enemies until proven otherwise.
        EnemyCiv,
        EnemySmall,

        // Enemies
        Mant,
        Beetle,
        Undead,
        Orcs,

        // A merchant faction: Faction.Update and OnDayStart pass it by
        Merchant,

        /// <summary>
        /// Count is 12; Merchant (11) sits before it and so is counted.
        /// </summary>
        Count
    }

    public enum GenderType
    {
        /// <summary>
        /// Neuter is 0, so it is the value of an unset GenderType field.
        /// </summary>
        Neuter,
        Male,
        Female
    }

    public enum HelpBodyItemType
    {
        /// <summary>
        /// Text is 0, the default for an unset field.
        /// </summary>
        Text,
        Image
    }




    public enum ItemEffectType
    {
        Food, // yum
        Drink, // slurp
        Heal,
        Storage,
        Rots,
        Sleep,
        Sit,
        Surface, // offers a noteworthy flat surface, not just an ordinary walkable floor.
        Art,
        Scary,
        LightSource,
        Bathe,
        /// <summary>
        /// There is no Count member, and SkillImprovedByPercent (12) is the last value. The enum is
        /// not Flags, so one value names a single effect.
        /// </summary>
        SkillImprovedByPercent
    }
}
