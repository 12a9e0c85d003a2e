/*
 * Holds a character's body: its sections, equipment slots, held and equipped items, weapons,
 * status effects and need levels. It can be built in three ways. The character constructor rolls
 * race visuals and colours and builds sections from the race's body definition. The reader
 * constructor restores what Serialize wrote, in the same order, leaving character and item
 * references as IDs for OnSerializationComplete. The copy constructor takes the character, natural
 * weapons and body-function dictionary from another body, sharing those instances. The remaining
 * members expose fields and look up or match sections by name, within one body or across two.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Game
{
    public sealed partial class Body
    {
        /// <summary>
        /// Field initializers run in every constructor, the reader one included, so each Body
        /// construction draws one value from the game's shared Rand.
        /// </summary>
        private Random m_Random = new Random(GnomanEmpire.Instance.Rand.Next());

        private Character m_Character;
        
        /// <summary>
        /// Holds the character ID read from a save. It is used only to resolve m_Character in
        /// OnSerializationComplete.
        /// </summary>
        private uint m_LoadIndex;
        private List<BodySection> m_BodySections;

        private bool m_IsDead;
        private Dictionary<BodyFunction, int> m_BodyFunctions;
        private Dictionary<BodyFunction, int> m_BodyFunctionsModifiers;
        private Dictionary<BodyFunction, bool> m_BodyFunctionAlerts;
        private Dictionary<BodyFunction, bool> m_BodyFunctionCritical;
        private Dictionary<EquipmentType, List<BodySection>> m_EquipmentSlots;
        /// <summary>
        /// Exposed as AdditionalEquipmentSlots. Its entries are serialized as (slot, item ID) pairs
        /// with no count in front.
        /// </summary>
        private Dictionary<EquipmentType, Item> m_EquipmentSlotItems;
        /// <summary>
        /// Holds (slot, item ID) pairs from the time they are read until OnSerializationComplete
        /// resolves them and sets this to null.
        /// </summary>
        private List<KeyValuePair<EquipmentType, uint>> m_EquippedItemLoaded;
        private List<Item> m_HeldItems;
        /// <summary>
        /// These ID lists are filled only by the reader constructor and become null once resolved.
        /// The other constructors leave them null.
        /// </summary>
        private List<uint> m_HeldItemIDs;
        private List<Item> m_EquippedItems;
        private List<uint> m_EquippedItemIDs;
        private List<Item> m_ItemsToDrop;
        private List<uint> m_ItemsToDropIDs;
        private List<Weapon> m_HeldWeapons;
        /// <summary>
        /// Not serialized; the reader constructor starts it empty.
        /// </summary>
        private List<Weapon> m_NaturalWeapons;

        private Dictionary<HealthStatusAilment, HealthStatusEffect> m_StatusEffects;
        
        private int m_RaceVisualIndex;
        private Color m_SkinColor;
        private Color m_HairColor;
        private float m_BloodLevel;
        private float m_BleedingLevel;
        private float m_OxygenLevel;
        private bool m_IsSleeping;
        private float m_RestLevel;
        private float m_ThirstLevel;
        private float m_HungerLevel;
        private float m_AwakeLevelFatigued;
        private float m_DigestionLevel;
        private float m_ToxicityLevel;
        private List<float> m_ProductionLevels;
        private float m_PregnancyStage;
        /// <summary>
        /// Neither this nor the gouged-out and lynched flags are serialized, so they are false
        /// after a load.
        /// </summary>
        private bool m_WasEaten;

        /// <summary>
        /// These are not serialized and the reader constructor never sets them, so a loaded body
        /// has 0 here where a new body gets 18 temperature, 15 energy and 1 metabolism.
        /// </summary>
        private float m_Temperature;
        private float m_MetabolismRate;
        private float m_EnergyLevel;
        private float m_EnergyDrain;
        private float m_BodyHeat;

        private bool m_WasGoueledOut;
        private bool m_WasLynched;

        private bool m_ReadyToMate;
        private float m_CombatValue;
        /// <summary>
        /// Not serialized; OnSerializationComplete rebuilds both penalties by summing the equipped
        /// items' values.
        /// </summary>
        private float m_MovementPenalty;
        private float m_JobPenalty;
        private float m_DodgeRecovery;
        private float m_PickupRecovery;
        private bool m_LookingForFood;
        private bool m_LookingForDrink;
        private bool m_IsIncapacitated;
        private float m_BleedTime;
        private float m_SleepRate;
        private float m_TimeTillHealthCheck;
        private float mHealthRegainTimer;
        private float mStaminaRegainTimer;
        private List<float> m_InfectionTimers = new List<float>();

        private SFXEvent m_BreathingSfx;

        public Body(Character character)
        {
            this.m_Character = character;
            this.m_NaturalWeapons = new List<Weapon>();
            this.m_BodyFunctions = new Dictionary<BodyFunction, int>();
            this.m_BodyFunctionsModifiers = new Dictionary<BodyFunction, int>();
            // Both dictionaries are created just above, before ResetBodyFunctions fills them.
            this.ResetBodyFunctions(ref this.m_BodyFunctions);
            this.ResetBodyFunctions(ref this.m_BodyFunctionsModifiers);
            this.m_BodySections = new List<BodySection>();
            this.m_EquipmentSlots = new Dictionary<EquipmentType, List<BodySection>>();
            this.m_EquipmentSlotItems = new Dictionary<EquipmentType, Item>();

            this.m_EnergyLevel = 15.0f;
            this.m_EnergyDrain = 0.0f;
            this.m_BodyHeat = 0.0f;
            this.m_Temperature = 18.0f;
            this.m_MetabolismRate = 1.0f;

            // The visual is picked with this body's own Random. The skin colour is random for that
            // visual unless SkinColorTemplateIndex is set. In that case it is the colour of the
            // character's template material at that index.
            this.m_RaceVisualIndex = this.m_Character.RaceDef.RandomRaceVisualIndex(this.m_Random);
            RaceVisual raceVisual = this.m_Character.RaceDef.RaceVisuals[this.m_RaceVisualIndex];
            Vector4 skintColor;
            if (raceVisual.SkinColorTemplateIndex == -1)
            {
                skintColor = raceVisual.RandomSkinColor(this.m_Random);
            }
            else
            {
                string templateMaterialID = this.m_Character.TemplateMaterialIDs[raceVisual.SkinColorTemplateIndex];
                skintColor = GnomanEmpire.Instance.GameDefs.MaterialDef(templateMaterialID).Color;
            }
            // The Vector4 components are truncated to int, so colour sources are read on a 0–255
            // scale. For example, (210.9, 160.2, 120, 255) becomes (210, 160, 120, 255).
            this.m_SkinColor = new Color((int)skintColor.X, (int)skintColor.Y, (int)skintColor.Z, (int)skintColor.W);
            Vector4 hairColor = raceVisual.RandomHairColor(this.m_Random);
            this.m_HairColor = new Color((int)hairColor.X, (int)hairColor.Y, (int)hairColor.Z, (int)hairColor.W);

            BodyDef bodyDef = GnomanEmpire.Instance.GameDefs.BodyDef(this.m_Character.RaceDef.BodyID);
            // Extra equipment slots are registered before the main section is built.
            foreach (EquipmentType slotDef in bodyDef.AdditionalEquipmentSlots)
            {
                this.AddMissingEquipmentSlot(slotDef);
            }
            // The new section receives this body and is not stored in a local. m_BodySections and
            // the slot dictionaries already exist at this point, but m_StatusEffects, the item
            // lists and the alert dictionaries are still null, so section construction must not
            // touch them.
            new BodySection(this, bodyDef.MainBody, "");
            this.m_IsDead = false;
            this.m_StatusEffects = new Dictionary<HealthStatusAilment, HealthStatusEffect>();

            // IsTired, IsHungry and IsThirsty trigger when these levels fall below race
            // thresholds. A new body starts with 17.0 rest and 2.0 for hunger and thirst.
            this.m_BloodLevel = 5.0f;
            this.m_BleedingLevel = 0.0f;
            this.m_OxygenLevel = 1.0f;
            this.m_IsSleeping = false;
            this.m_RestLevel = 17.0f;
            this.m_ThirstLevel = 2.0f;
            this.m_AwakeLevelFatigued = 0.0f;
            this.m_HungerLevel = 2.0f;
            this.m_DigestionLevel = 0.0f;
            this.m_ToxicityLevel = 0;

            this.m_BodyFunctionAlerts = new Dictionary<BodyFunction, bool>();
            this.m_BodyFunctionCritical = new Dictionary<BodyFunction, bool>();

            this.m_HeldItems = new List<Item>();
            this.m_HeldWeapons = new List<Weapon>();
            this.m_EquippedItems = new List<Item>();
            this.m_ItemsToDrop = new List<Item>();

            this.m_ProductionLevels = new List<float>();
            // Adds one production level of 0.5 per farmed item in the definition, so two farmed
            // items give [0.5, 0.5].
            foreach (FarmedAnimalItemDef farmedAnimalItem in bodyDef.FarmedItems)
            {
                this.m_ProductionLevels.Add(0.5f);
            }
            this.m_PregnancyStage = 0.0f;
            this.m_WasEaten = false;
            this.m_WasGoueledOut = false;
            this.m_WasLynched = false;
        }


        public Body(Body body)
        {
            // The natural-weapon list and the body-function dictionary are the same objects as in
            // the source body, so changes made through either body show in both. Modifiers get a
            // fresh dictionary. Sections, colours, items and status effects are not copied, which
            // leaves m_StatusEffects and the item lists null.
            this.m_Character = body.m_Character;
            this.m_NaturalWeapons = body.m_NaturalWeapons;
            this.m_BodyFunctions = body.m_BodyFunctions;
            this.m_BodyFunctionsModifiers = new Dictionary<BodyFunction, int>();
            this.ResetBodyFunctions(ref this.m_BodyFunctions);
            this.ResetBodyFunctions(ref this.m_BodyFunctionsModifiers);
            this.m_BodySections = new List<BodySection>();
            this.m_EquipmentSlots = new Dictionary<EquipmentType, List<BodySection>>();
            this.m_EquipmentSlotItems = new Dictionary<EquipmentType, Item>();

            this.m_EnergyLevel = 15.0f;
            this.m_EnergyDrain = 0.0f;
            this.m_BodyHeat = 0.0f;
            this.m_Temperature = 18.0f;
            this.m_MetabolismRate = 1.0f;

            this.m_WasGoueledOut = false;
            this.m_WasLynched = false;
        }

        public Body(string bodyID, BinaryReader reader)
        {
            // The first value read is the owner's character ID. m_Character stays null until
            // OnSerializationComplete, so nothing in this constructor may use it.
            this.m_LoadIndex = reader.ReadUInt32();
            this.m_NaturalWeapons = new List<Weapon>();
            this.m_EquipmentSlots = new Dictionary<EquipmentType, List<BodySection>>();
            this.m_EquipmentSlotItems = new Dictionary<EquipmentType, Item>();
            // The body definition comes from bodyID because there is no character yet whose
            // RaceDef could supply it.
            BodyDef bodyDef = GnomanEmpire.Instance.GameDefs.BodyDef(bodyID);
            foreach (EquipmentType slotDef in bodyDef.AdditionalEquipmentSlots)
            {
                this.AddMissingEquipmentSlot(slotDef);
            }
            this.m_BodySections = new List<BodySection>();
            // Sections are read before the race visual, the same order Serialize writes them.
            new BodySection(this, bodyDef.MainBody, "", reader);

            this.m_RaceVisualIndex = reader.ReadInt32();
            this.m_SkinColor = new Color((int)reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
            this.m_HairColor = new Color((int)reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());

            this.m_IsDead = reader.ReadBoolean();
            int count = reader.ReadInt32();
            this.m_StatusEffects = new Dictionary<HealthStatusAilment, HealthStatusEffect>(count);
            for (int i = 0; i < count; i++)
            {
                HealthStatusEffect healthStatusEffect = new HealthStatusEffect(reader);
                // Each effect is keyed by its own Ailment, so a duplicate ailment in the stream
                // throws on Add.
                this.m_StatusEffects.Add(healthStatusEffect.Ailment, healthStatusEffect);
            }
            this.m_BloodLevel = reader.ReadSingle();
            this.m_BleedingLevel = reader.ReadSingle();
            this.m_OxygenLevel = reader.ReadSingle();
            this.m_IsSleeping = reader.ReadBoolean();
            this.m_RestLevel = reader.ReadSingle();
            this.m_DigestionLevel = reader.ReadSingle();
            this.m_AwakeLevelFatigued = reader.ReadSingle();
            this.m_HungerLevel = reader.ReadSingle();
            this.m_ThirstLevel = reader.ReadSingle();

            count = reader.ReadInt32();
            this.m_BodyFunctions = new Dictionary<BodyFunction, int>(count);
            for (int i = 0; i < count; i++)
            {
                // C# evaluates arguments left to right, so the key is read before its value,
                // matching how Serialize wrote them.
                this.m_BodyFunctions.Add((BodyFunction)reader.ReadInt32(), reader.ReadInt32());
            }
            count = reader.ReadInt32();
            this.m_BodyFunctionsModifiers = new Dictionary<BodyFunction, int>(count);
            for (int i = 0; i < count; i++)
            {
                this.m_BodyFunctionsModifiers.Add((BodyFunction)reader.ReadInt32(), reader.ReadInt32());
            }
            count = reader.ReadInt32();
            this.m_BodyFunctionAlerts = new Dictionary<BodyFunction, bool>(count);
            for (int i = 0; i < count; i++)
            {
                this.m_BodyFunctionAlerts.Add((BodyFunction)reader.ReadInt32(), reader.ReadBoolean());
            }
            count = reader.ReadInt32();
            this.m_BodyFunctionCritical = new Dictionary<BodyFunction, bool>(count);
            for (int i = 0; i < count; i++)
            {
                this.m_BodyFunctionCritical.Add((BodyFunction)reader.ReadInt32(), reader.ReadBoolean());
            }
            count = reader.ReadInt32();
            this.m_HeldItemIDs = new List<uint>(count);
            // The item lists start empty with capacity reserved; OnSerializationComplete fills
            // them from the IDs.
            this.m_HeldItems = new List<Item>(count);
            for (int i = 0; i < count; i++)
            {
                this.m_HeldItemIDs.Add(reader.ReadUInt32());
            }
            count = reader.ReadInt32();
            this.m_HeldWeapons = new List<Weapon>(count);
            for (int i = 0; i < count; i++)
            {
                this.m_HeldWeapons.Add(new Weapon(reader));
            }
            count = reader.ReadInt32();
            this.m_EquippedItemIDs = new List<uint>(count);
            this.m_EquippedItems = new List<Item>(count);
            for (int i = 0; i < count; i++)
            {
                this.m_EquippedItemIDs.Add(reader.ReadUInt32());
            }
            count = reader.ReadInt32();
            this.m_ItemsToDropIDs = new List<uint>(count);
            this.m_ItemsToDrop = new List<Item>(count);
            for (int i = 0; i < count; i++)
            {
                this.m_ItemsToDropIDs.Add(reader.ReadUInt32());
            }
            count = reader.ReadInt32();
            this.m_ProductionLevels = new List<float>(count);
            for (int i = 0; i < count; i++)
            {
                this.m_ProductionLevels.Add(reader.ReadSingle());
            }
            this.m_PregnancyStage = reader.ReadSingle();
            this.m_ReadyToMate = reader.ReadBoolean();
            this.m_CombatValue = reader.ReadSingle();
            this.m_DodgeRecovery = reader.ReadSingle();
            this.m_PickupRecovery = reader.ReadSingle();
            this.m_EquippedItemLoaded = new List<KeyValuePair<EquipmentType, uint>>();
            // Equipped-slot entries exist only from save version 5 on, and only when this body
            // definition adds extra slots. Version 80 and later store one entry per extra slot,
            // earlier ones store one. Changing these gates shifts every read after them.
            if (GnomanEmpire.Instance.LoadingSaveVersion >= 5U)
            {
                if (this.m_EquipmentSlotItems.Count > 0)
                {
                    int slotCount = 1;
                    if (GnomanEmpire.Instance.LoadingSaveVersion >= 80U)
                    {
                        slotCount = this.m_EquipmentSlotItems.Count;
                    }
                    for (int i = 0; i < slotCount; i++)
                    {
                        this.m_EquippedItemLoaded.Add(new KeyValuePair<EquipmentType, uint>((EquipmentType)reader.ReadInt32(), reader.ReadUInt32()));
                    }
                }
            }
            // This call is made only after m_BodyFunctions and its modifiers have been read from
            // the stream.
            if (this.AbilityLevel(BodyFunction.Thought) > 0)
            {
                this.ChangeBloodLossAlert(HealthStatusAilment.BloodLoss);
            }
            // Saves before version 38 end here. The return keeps the reader from consuming bytes
            // that were never written.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 38U)
            {
                this.m_LookingForFood = false;
                this.m_LookingForDrink = false;
                return;
            }
            this.m_LookingForFood = reader.ReadBoolean();
            this.m_LookingForDrink = reader.ReadBoolean();
        }

        public Character Character { get { return this.m_Character; } }

        public List<BodySection> BodySections { get { return this.m_BodySections; } }

        public bool IsDead { get { return this.m_IsDead; } }

        public Dictionary<EquipmentType, List<BodySection>> EquipmentSlots { get { return this.m_EquipmentSlots; } }

        public Dictionary<EquipmentType, Item> AdditionalEquipmentSlots { get { return this.m_EquipmentSlotItems; } }

        public List<Item> HeldItems { get { return this.m_HeldItems; } }

        public List<Item> EquippedItems { get { return this.m_EquippedItems; } }

        public List<Item> ItemsToDrop { get { return this.m_ItemsToDrop; } }

        public List<Weapon> HeldWeapons { get { return this.m_HeldWeapons; } }

        public List<Weapon> NaturalWeapons { get { return this.m_NaturalWeapons; } }

        public Dictionary<HealthStatusAilment, HealthStatusEffect> StatusEffects { get { return this.m_StatusEffects; } }

        public int RaceVisualIndex { get { return this.m_RaceVisualIndex; } }

        public Color SkinColor { get { return this.m_SkinColor; } }

        public Color HairColor { get { return this.m_HairColor; } }

        public float BloodLevel { get { return this.m_BloodLevel; } }

        public bool IsBleeding { get { return this.m_BleedingLevel > 0.0f; } }

        /// <summary>
        /// Any bleeding above 0 counts as bleeding, and only above 1.0 as bleeding a lot, so 0.5 is
        /// the first but not the second.
        /// </summary>
        public bool IsBleedingALot { get { return this.m_BleedingLevel > 1.0f; } }

        public bool IsSleeping { get { return this.m_IsSleeping; } }

        public float RestLevel { get { return this.m_RestLevel; } }

        /// <summary>
        /// Rest is tired below the race's TiredLevel, exhausted at or below 0, and ready to pass
        /// out at or below PassOutLevel.
        /// </summary>
        public bool IsTired { get { return this.m_RestLevel < this.m_Character.RaceDef.TiredLevel; } }

        public bool IsExhausted { get { return this.m_RestLevel <= 0.0; } }

        public bool ShouldPassOut { get { return this.m_RestLevel <= this.m_Character.RaceDef.PassOutLevel; } }

        public float HungerLevel { get { return this.m_HungerLevel; } }

        /// <summary>
        /// The definition is found through the character's race, so this needs a non-null
        /// m_Character.
        /// </summary>
        public BodyDef BodyDef() { return GnomanEmpire.Instance.GameDefs.BodyDef(this.m_Character.RaceDef.BodyID); }

        public RaceVisual GetRaceVisual() { return this.m_Character.RaceDef.RaceVisuals[this.m_RaceVisualIndex]; }

        public void SetCharacter(Character character) { this.m_Character = character; }

        /// <summary>
        /// The section already built for this definition, which a right-side twin mirrors.
        /// </summary>
        public BodySection FindRightSection(string sectionName)
        {
            // Returns the first section in list order whose name ends with sectionName, using the
            // default culture-sensitive EndsWith, or null if none does. For example, "Arm" matches
            // "LeftArm".
            return this.m_BodySections.Find(section => section.Name.EndsWith(sectionName));
        }

        public void GetBodyPartsWithFuction(BodyFunction bodyFunction, ref List<BodyPart> bodyParts)
        {
            // Every section receives the same list, which is not cleared here, so entries the
            // caller already had are kept.
            foreach (BodySection section in this.m_BodySections)
            {
                section.BodyPart.GetBodyPartsWithFuction(bodyFunction, ref bodyParts);
            }
        }

        /// <summary>
        /// Marks missing every section whose namesake is missing or severed in the other body.
        /// </summary>
        public void MatchMissingSections(Body other)
        {
            foreach (BodySection section in other.m_BodySections)
            {
                // A section in the other body counts if it has either the Missing or the Severed
                // flag.
                if ((section.Status & (BodySectionStatus.Missing | BodySectionStatus.Severed)) == 0)
                {
                    continue;
                }
                // Matching is by exact name, and only the first section with that name is marked.
                // Names with no counterpart here are ignored.
                BodySection match = this.m_BodySections.Find(s => s.Name == section.Name);
                if (match != null)
                {
                    match.SetMissing();
                }
            }
        }

        public void MatchDecorations(Body other)
        {
            // Only the hair colour is copied; skin colour and the race visual are left as they
            // are.
            this.m_HairColor = other.m_HairColor;
        }
    }
}
