using System; 
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Point = Microsoft.Xna.Framework.Point;
 
namespace GameLibrary
{
	/// <summary>
	/// Defines different types of material.
	/// </summary>
	public enum MaterialType
	{
		/// <summary>
		/// Air is zero, so a MaterialType that was never set reads as Air.
		/// </summary>
		Air,
		Soil,
		Stone,
		Liquid,
		Wood,
		Coal,
		Metal,
		Gem,
		Plant,
		Cloth,
		Bone,
		Hide,
		Flesh,
		BodyFluid
	}

	/// <summary>
	/// Defines the various materials recognized by the game.
	/// </summary>
	public enum Material
	{
		/// <summary>
		/// Air is zero, so a Material that was never set reads as Air.
		/// </summary>
		Air,
		Grass,
		Dirt,
		Clay,
		Granite,
		Basalt,
		Marble,
		Sandstone,
		Bauxite,
		Serpentine,
		LapisLazuli,
		Obsidian,
		Brick,
		Water,
		Lava,
		Oak,
		AppleWood,
		Birch,
		Coal,
		Copper,
		Malachite,
		Tin,
		Bronze,
		Iron,
		Steel,
		Lead,
		Silver,
		Gold,
		RoseGold,
		Platinum,
		GreenGem,
		BlueGem,
		Strawberry,
		Apple,
		Wheat,
		Cotton,
		Wool,
		StandardBone,
		StandardShell,
		ThinChitin,
		ThickChitin,
		StandardSkin,
		YakHide,
		BearHide,
		StandardWeakFlesh,
		StandardStrongFlesh,
		Milk,
		Egg,
		OgreHide,
		ToughOgreHide,
		ThinMantChitin,
		ThickMantChitin,
		AlpacaHide,
		EmuHide,
		HoneyBadgerHide,
		MonitorLizardHide,
		YakFlesh,
		AlpacaFlesh,
		EmuFlesh,
		HoneyBadgerFlesh,
		MonitorLizardFlesh,
		BearFlesh,
		OgreFlesh,
		TwoHeadedOgreFlesh,
		YakBone,
		AlpacaBone,
		EmuBone,
		HoneyBadgerBone,
		MonitorLizardBone,
		BearBone,
		OgreBone,
		TwoHeadedOgreBone,
		YakSkull,
		AlpacaSkull,
		EmuSkull,
		HoneyBadgerSkull,
		MonitorLizardSkull,
		BearSkull,
		OgreSkull,
		TwoHeadedOgreSkull,
		Grape,
		Orange,
		OrangeWood,
		Mushroom,
		Silica,
		Ceramic,
		Glass,
		/// <summary>
		/// Count follows the last real material, so its value equals the number of materials and
		/// can size arrays or bound loops indexed by Material. New materials must go above it, or
		/// Count no longer matches the number of entries.
		/// </summary>
		Count
	}

	/// <summary>
	/// Defines the types of a Job.
	/// </summary>
	public enum JobType
	{
		/// <summary>
		/// Invalid takes the value zero, so a JobType that was never set reads as Invalid rather
		/// than as a real job.
		/// </summary>
		Invalid,
		Mine,
		MineStairsUp,
		MineRampUp,
		DigHole,
		DigRampDown,
		DigStairsDown,
		RemoveFloor,
		RemoveRamp,
		BuildWall,
		BuildFloor,
		BuildStairsUp,
		BuildStairsDown,
		BuildRampUp,
		BuildRampDown,
		BuildDoor,
		BuildWell,
		BuildConstruction,
		Deconstruct,
		CreateStockpile,
		StockItem,
		TradeItem,
		BuildWorkshop,
		BuildMechanism,
		CraftItem,
		Butcher,
		ButcherLiveAnimal,
		Tinker,
		TurnCrank,
		ToggleEngine,
		Refuel,
		FlipLever,
		ReversePressurePlate,
		ResetTrap,
		FellTree,
		CutClipping,
		PlantTree,
		CreateFarm,
		TillSoil,
		PlantSeed,
		CreatePasture,
		PastureAnimal,
		FarmAnimal,
		Forage,
		CreatePersonalQuarters,
		CreateDormitory,
		CreateDiningRoom,
		CreateGuardArea,
		CreatePatrolRoute,
		DefendOrder,
		AttackOrder,
		RemoveDesignation,
		CancelJob,
		BuildContainer,
		BuildFurniture,
		BuildContainers,
		BuildWorkshops,
		BuildMechanisms,
		ReplaceWall,
		ReplaceFloor,
		TrainOrder,
		CreateHospital,
		HealPatientJob,
		FeedPatientJob,
		MakeCocoon,
		LeaveRegion,
		CreateGrove,
		BuildInclineUp,
		BuildInclineDown,
		SmeltItem,
		FillHole,
		BuildTrough,
		FillTrough,
		CreateUndergroundFarm,
		StockMultiple,
		CleanFloor,
		Prospect,
		SoundAlarm,
		ForeignTrade,
		BuildWallFloor,
		BuildFloorStairsUp,
		BuildScaffolding,
		StealItem,
		SendTribute,
		SendInsult,
		StockResourcePile,
		StockResource, 
		InstallLimb,
		RemoveLimb,
		RefuelAutomaton,
		RepairAutomaton,
		DisassembleAutomaton,
		RebuildAutomaton,
		SpawnWater
	}

	/// <summary>
	/// Defines the sort of squad being created.
	/// </summary>
	public enum SquadType
	{
		Attack,
		MantScout,
		Merchant,
		Ambassador,
		GoblinRaider,
		GoblinTunneler,
		Automaton,
		BeetleCocoon,
		Golem
	}

	/// <summary>
	/// Defines the IDs of each mechanism.
	/// </summary>
	public enum MechanismID
	{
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
		/// <summary>
		/// Count equals the number of mechanisms because it follows the last one. New mechanisms go
		/// above it.
		/// </summary>
		Count
	}


	/// <summary>
	/// Defines the IDs of each race.
	/// </summary>
	public enum RaceID
	{
		Gnome,
		GnomeMerchant,
		Alpaca,
		Yak,
		Emu,
		HoneyBadger,
		MonitorLizard,
		Bear,
		Goblin,
		Spider,
		Golem,
		Ogre,
		BlueOgre,
		Mant,
		Beetle,
		BeetleCocoon,
		Zombie,
		Skeleton,
		Automaton,
		/// <summary>
		/// Count equals the number of races because it follows the last one. New races go above it.
		/// </summary>
		Count
	}

	/// <summary>
	/// Defines the parts of speech used in generated names.
	/// </summary>
	public enum PartOfSpeech
	{
		The,
		Of,
		Land,
		Kingdom,
		ProperNoun,
		GenericNoun,
		Noun_Singular,
		Noun_Plural,
		Noun,
		The_Noun,
		ActionNoun_Singular,
		ActionNoun_Plural,
		ActionNoun,
		Compound_Noun_Singular,
		Compound_Noun_Plural,
		Compound_ActionNoun_Singular,
		Compound_ActionNoun_Plural,
		Adjective,
		Verb,
		Verb_SimplePresent,
		Verb_SimplePast,
		Verb_PastParticiple,
		Verb_PresentParticiple,
		Compound_Verb_PresentParticiple
	}

	/// <summary>
	/// Defines various types of Items.
	/// </summary>
	public enum ItemID
	{
		/// <summary>
		/// Members take implicit values by position, so inserting or reordering an entry changes
		/// every later value. Any stored or serialized number would then map to a different item.
		/// </summary>
		RawSoil,
		RawStone,
		RawWood,
		RawCoal,
		RawOre,
		RawGem,
		RawCloth,
		RawHide,
		Seed,
		Clipping,
		Wheat,
		Fruit,
		Egg,
		Bread,
		Meat,
		Sausage,
		Sandwich,
		Milk,
		Wine,
		Beer,
		Bone,
		Skull,
		Block,
		Plank,
		Bar,
		Gem,
		Bolt,
		Bandage,
		Rod,
		Gear,
		Spring,
		PetRock,
		PuzzleBox,
		CommemorativeCoin,
		Statuette,
		Ring,
		GemmedRing,
		Necklace,
		GemmedNecklace,
		Axle,
		Gearbox,
		Handcrank,
		Lever,
		PressurePlate,
		MechanicalWall,
		Hatch,
		SpikeTrap,
		BladeTrap,
		ResourcePile,
		Crate,
		Barrel,
		Bag,
		WoodDoor,
		StoneDoor,
		Table,
		Chair,
		Bed,
		FancyBed,
		Statue,
		Pickaxe,
		FellingAxe,
		Sword,
		HandAxe,
		Hammer,
		Claymore,
		BattleAxe,
		Warhammer,
		Shield,
		Torch,
		Helmet,
		Breastplate,
		Pauldron,
		Greave,
		Gauntlet,
		Boot,
		LeatherHelm,
		LeatherCuirass,
		LeatherBracer,
		LeatherGreave,
		LeatherGlove,
		LeatherBoot,
		Corpse,
		BodyPart,
		Pistol,
		Blunderbuss,
		Crossbow,
		MusketRound,
		CrossbowBolt,
		MusketRoundPile,
		CrossbowBoltPile,
		AmmoPouch,
		Quiver,
		Pillar,
		Workbench,
		Chisel,
		Stick,
		Loom,
		Hilt,
		StoneKnifeBlade,
		Knife,
		Needle,
		Sawblade,
		Hearth,
		Mold,
		Furnace,
		Bellows,
		Anvil,
		CuttingWheel,
		File,
		BallPeenHammer,
		Wrench,
		Haft,
		Mattress,
		BedFrame,
		FancyBedFrame,
		Straw,
		StrawPile,
		String,
		Padding,
		PickaxeHead,
		FellingAxeHead,
		SwordBlade,
		HandAxeHead,
		HammerHead,
		ClaymoreBlade,
		BattleAxeHead,
		WarhammerHead,
		ShieldBoss,
		ShieldBacking,
		LeatherStrap,
		LeatherArmorPanel,
		ArmorPlate,
		PistolStock,
		PistolBarrel,
		BlunderbussStock,
		BlunderbussBarrel,
		CrossbowBow,
		CrossbowStock,
		TrapBase,
		Spike,
		MechanismBase,
		WindmillBlade,
		Cylinder,
		TrainingDummy,
		Dresser,
		Cabinet,
		SkullHelmet,
		BoneShirt,
		Screw,
		WornHelmet,
		WornBreastplate,
		WornPauldron,
		WornGreave,
		WornGauntlet,
		WornBoot,
		WornSword,
		WornHandAxe,
		WornHammer,
		WornClaymore,
		WornBattleAxe,
		WornWarhammer,
		WornShield,
		MetalSliver,
		Trough,
		Mushroom,
		Cheese,
		CheeseOmelette,
		SausageOmelette,
		MushroomOmelette,
		Tea,
		Wheelbarrow,
		AlarmBell,
		WoodenShield,
		TowerShield,
		StoneSword,
		StoneHandAxe,
		StoneHammer,
		TowerShieldBacking,
		Bucket,
		Sack,
		Silica,
		SilicaPile,
		Tile,
		GlassPane,
		ArtificialArm,
		ArtificialHand,
		ArtificialLeg,
		ArtificialFoot,
		Automaton,
		GolemCore,
		AutomatonCore,
		/// <summary>
		/// Count equals the number of real item types. Any and Any2H come after it so they stay out
		/// of that count and out of arrays sized by it; they act only as match values. A new item
		/// must go above Count.
		/// </summary>
		Count,
		Any,
		Any2H,
	}

	/// <summary>
	/// Defines the quality levels of Items.
	/// </summary>
	public enum ItemQuality
	{
		Poor,
		Average,
		Fine,
		Superior,
		Masterful,
		Legendary,
		/// <summary>
		/// Any sits after Legendary so the real grades stay ordered from worst to best. A new grade
		/// should go before Any to keep that order.
		/// </summary>
		Any
	}
}
