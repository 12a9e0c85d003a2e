/*
 * Holds a named squad formation: five slots that refer to SquadPosition objects owned by the
 * fortress military, a chosen perk, and three behaviour flags. Slots are saved as indexes into the
 * military's position list and turned back into objects when loading, so saving and loading depend
 * on that list keeping its order. The loading constructor fills in defaults for saves older than
 * 0.8 and renumbers perks for saves older than 0.9. Static helpers turn a perk into display text.
 */
#region Using Statements
using System;
using System.IO;


using GUI = Game.GUI;
using GUIC = Game.GUI.Controls;
#endregion

namespace Game
{
    public sealed class Formation
    {
        #region Fields

        /// <summary>
        /// Fixed slot count, and every slot index is checked against it, so valid indexes are 0 to
        /// 4.
        /// </summary>
        public const uint NumberOfPositions = 5;
        private string mName;
        private SquadPosition[] mPositions;
        private FormationPerk mPerk;
        private bool mDefendGnomes;
        private bool mCarryOutAttackOrders;
        private bool mAvoidEnemies;

        #endregion

        #region Constructors

        /// <summary>
        /// A new formation starts with all slots empty, the Firing Squad perk, attack orders on,
        /// and the defend and avoid flags off.
        /// </summary>
        public Formation(string name)
        {
            mName = name;
            mPositions = new SquadPosition[NumberOfPositions];
            mPerk = FormationPerk.FiringSquad;
            mDefendGnomes = false;
            mCarryOutAttackOrders = true;
            mAvoidEnemies = false;
        }

        /// <summary>
        /// Reads fields in the order Serialize writes them; each slot's int is an index into the
        /// given military's Positions, and a negative value leaves the slot empty.
        /// </summary>
        public Formation(BinaryReader reader, Game.Military military)
        {
            mName = reader.ReadString();
            mPositions = new SquadPosition[NumberOfPositions];
            for (int j = 0; j < mPositions.Length; j += 1)
            {
                int index = reader.ReadInt32();
                if (index >= 0)
                    mPositions[j] = military.Positions[index];
                else mPositions[j] = null;
            }

            // Saves older than 0.8 end after the slot indexes, so the remaining fields get the
            // same defaults as the name-only constructor and nothing more is read.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 0.8)
            {
                mPerk = FormationPerk.FiringSquad;
                mDefendGnomes = false;
                mCarryOutAttackOrders = true;
                mAvoidEnemies = false;
                return;
            }
            
            mPerk = (FormationPerk)reader.ReadInt32();
            mDefendGnomes = reader.ReadBoolean();
            mCarryOutAttackOrders = reader.ReadBoolean();
            mAvoidEnemies = reader.ReadBoolean();
            // For saves older than 0.9, a stored perk ordered after FireAtWill is moved down two
            // enum values before use.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 0.9 && mPerk > FormationPerk.FireAtWill)
                mPerk -= 2;
        }

        #endregion

        #region Properties

        public string Name { get { return mName; } set { mName = value; } }
        public SquadPosition[] Positions { get { return mPositions; } }
        public FormationPerk Perk { get { return mPerk; } set { mPerk = value; } }

        // Determines if the squad should defend residents when possible
        public bool DefendGnomes { get { return mDefendGnomes; } set { mDefendGnomes = value; } }
        // Determines if this military should carry out attack orders or make long range defensive fire
        public bool CarryOutAttackOrders { get { return mCarryOutAttackOrders; } set { mCarryOutAttackOrders = value; } }
        // Determines if the squad should avoid enemies instead of fighting them
        public bool AvoidEnemies { get { return mAvoidEnemies; } set { mAvoidEnemies = value; } }

        #endregion

        #region Methods

        /// <summary>
        /// Writes the name, one position index per slot taken from the fortress military's list,
        /// the perk as an int and the three flags, in the order the reading constructor expects.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            Game.Military military = GnomanEmpire.Instance.Fortress.Military;
            writer.Write(mName);
            for (int j = 0; j < mPositions.Length; j += 1)
                writer.Write(military.Positions.IndexOf(mPositions[j]));
            writer.Write((int)mPerk);
            writer.Write(mDefendGnomes);
            writer.Write(mCarryOutAttackOrders);
            writer.Write(mAvoidEnemies);
        }

        /// <summary>
        /// An index of NumberOfPositions or more is ignored without error; for example, 5 leaves
        /// the formation unchanged.
        /// </summary>
        public void SetPosition(uint positionIndex, SquadPosition position)
        {
            if (positionIndex >= NumberOfPositions)
                return;
            mPositions[positionIndex] = position;
        }

        public void RemovePosition(uint positionIndex)
        {
            if (positionIndex >= NumberOfPositions)
                return;
            mPositions[positionIndex] = null;
        }

        /// <summary>
        /// Returns display text for a perk, and a value without a case gives an empty string.
        /// </summary>
        public static string PerkName(FormationPerk perk)
        {
            switch (perk)
            {
            case FormationPerk.None: return "None";
            case FormationPerk.KeepYourEyesOpen: return "Keep Your Eyes Open";
            case FormationPerk.ShieldWall: return "Shield Wall";
            case FormationPerk.BestDefense: return "Best Defense";
            case FormationPerk.FiringSquad: return "Firing Squad";
            case FormationPerk.FireAtWill: return "Fire At Will";
            case FormationPerk.SuppressiveFire: return "Suppressive Fire";
            }
            return "";
        }

        /// <summary>
        /// None has no case here, so it yields an empty description, as does any other unlisted
        /// value.
        /// </summary>
        public static string PerkDescription(FormationPerk perk)
        {
            switch (perk)
            {
            case FormationPerk.KeepYourEyesOpen: return "Greatly increases the spotting range of gnomes in this formation.";
            case FormationPerk.ShieldWall: return "Reduces the chances for gnomes in this formation to be knocked over by providing a physical barrier.\nOnly gnomes who carry or wield a shield will provide a means for this to function.  The more shields, the better.";
            case FormationPerk.BestDefense: return "Increases melee damage inflicted on anything attacking adjacent to a gnome in this formation.";
            case FormationPerk.FiringSquad: return "Increases damage on targets in range of two or more gnomes in this formation by one hundred percent.";
            case FormationPerk.FireAtWill: return "This formation will fire on detected hostiles remesure of how they are being engaged.\n No gnomes in this formation will participate in melee.";
            case FormationPerk.SuppressiveFire: return "Reduces the actions per turn of all hostile gnomes who are in range of two or more gnomes in this formation.";
            }
            return "";
        }
        #endregion
    }
}
