/*
 * Holds the settings for one slot in a squad: a name, an optional uniform, a combat perk, several
 * behaviour flags and a perk cooldown timer. It is built with defaults or read from a save stream
 * whose field layout depends on the save version, while Serialize always writes the newest layout.
 * The uniform is stored as an index into the military's uniform list and resolved back on load.
 * Update counts the cooldown down and reports when it expires, and changing the perk restarts it
 * through ResetPerkCooldown. Static helpers turn a perk into a display name and description text.
 */
using System;
using System.IO;

namespace Game
{
    public sealed class SquadPosition
    {
        private string mName;

        private Uniform mUniform;

        private SquadPositionPerk mPerk;
        private bool mAttackSquadLeaderTarget;
        private bool mPursueEnemies;
        private bool mStayAtMaxRange;
        private bool mRetreatWhenBleeding;
        private bool mRetreatToEquip;
        private bool mRetreatToFillAmmo;

        /// <summary>
        /// Remaining cooldown in seconds. A value of zero or below means the perk is ready.
        /// </summary>
        private float mPerkCooldownTimeInSeconds;

        /// <summary>
        /// A new position has no uniform and no perk, follows the leader's target, neither pursues
        /// nor holds at maximum range, retreats for bleeding, equipment and ammo, and has its perk
        /// ready.
        /// </summary>
        public SquadPosition(string name)
        {
            mName = name;
            mUniform = null;
            mPerk = SquadPositionPerk.None;
            mAttackSquadLeaderTarget = true;
            mPursueEnemies = false;
            mStayAtMaxRange = false;
            mRetreatWhenBleeding = true;
            mRetreatToEquip = true;
            mRetreatToFillAmmo = true;
            mPerkCooldownTimeInSeconds = 0.0f;
        }

        public SquadPosition(BinaryReader reader, Military military)
        {
            mName = reader.ReadString();
            // The stored index is -1 when the position had no uniform at save time. Any index
            // outside the passed military's uniform list also loads as no uniform.
            int uniformIndex = reader.ReadInt32();
            if (uniformIndex >= 0 && uniformIndex < military.Uniforms.Count)
                mUniform = military.Uniforms[uniformIndex];
            else
                mUniform = null;

            // Provide save game version compatibility from Squads v1
            if (GnomanEmpire.Instance.LoadingSaveVersion < GnomanEmpire.SquadsV2_SaveVersion)
            {
                mPerk = SquadPositionPerk.None;
                mAttackSquadLeaderTarget = true;
                mPursueEnemies = false;
                mStayAtMaxRange = false;
                mRetreatWhenBleeding = true;
                mRetreatToEquip = true;
                mRetreatToFillAmmo = true;
            }
            else
            {
                mPerk = (SquadPositionPerk)reader.ReadInt32();
                mAttackSquadLeaderTarget = reader.ReadBoolean();
                mPursueEnemies = reader.ReadBoolean();
                mStayAtMaxRange = reader.ReadBoolean();
                mRetreatWhenBleeding = reader.ReadBoolean();
                // A Blind perk loaded from a save older than Squads_2_3_1 is dropped to None.
                // Every other perk loads unchanged.
                if (GnomanEmpire.Instance.LoadingSaveVersion < GnomanEmpire.Squads_2_3_1_SaveVersion &&
                    mPerk == SquadPositionPerk.Blind)
                {
                    mPerk = SquadPositionPerk.None;
                }
            }

            // Provide save game version compatibility from Squads v1.1
            if (GnomanEmpire.Instance.LoadingSaveVersion >= GnomanEmpire.Squads_1_1_SaveVersion)
            {
                mRetreatToEquip = reader.ReadBoolean();
                mRetreatToFillAmmo = reader.ReadBoolean();
            }

            // Provide compatibility loading SquadPosition state from previous save formats
            if (GnomanEmpire.Instance.LoadingSaveVersion >= GnomanEmpire.Squads_1_2_SaveVersion)
            {
                mPerkCooldownTimeInSeconds = reader.ReadSingle();
            }
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public Uniform Uniform
        {
            get { return mUniform; }
        }

        public SquadPositionPerk Perk
        {
            get { return mPerk; }
            set { SetPerk(value); }
        }

        public bool AttackSquadLeaderTarget
        {
            get { return mAttackSquadLeaderTarget; }
            set { mAttackSquadLeaderTarget = value; }
        }

        public bool PursueEnemies
        {
            get { return mPursueEnemies; }
            set { mPursueEnemies = value; }
        }

        public bool StayAtMaxRange
        {
            get { return mStayAtMaxRange; }
            set { mStayAtMaxRange = value; }
        }

        public bool RetreatWhenBleeding
        {
            get { return mRetreatWhenBleeding; }
            set { mRetreatWhenBleeding = value; }
        }

        public bool RetreatToEquip
        {
            get { return mRetreatToEquip; }
            set { mRetreatToEquip = value; }
        }

        public bool RetreatToFillAmmo
        {
            get { return mRetreatToFillAmmo; }
            set { mRetreatToFillAmmo = value; }
        }

        /// <summary>
        /// For example, a cooldown of 0 or -0.2 reads as ready, while 0.1 does not.
        /// </summary>
        public bool IsPerkReady
        {
            get { return mPerkCooldownTimeInSeconds <= 0.0 ? true : false; }
        }

        /// <summary>
        /// The uniform is written as its index in the fortress military's uniform list, which is -1
        /// when there is no uniform or it is not in that list. All flags and the cooldown are
        /// written unconditionally, in the order the newest load path reads them.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(mName);
            writer.Write(GnomanEmpire.Instance.Fortress.Military.Uniforms.IndexOf(mUniform));
            writer.Write((int)mPerk);
            writer.Write(mAttackSquadLeaderTarget);
            writer.Write(mPursueEnemies);
            writer.Write(mStayAtMaxRange);
            writer.Write(mRetreatWhenBleeding);
            writer.Write(mRetreatToEquip);
            writer.Write(mRetreatToFillAmmo);
            writer.Write(mPerkCooldownTimeInSeconds);
        }

        /// <summary>
        /// Returns true only on the tick where a positive cooldown drops below zero. For example,
        /// with 0.5 seconds left and dt = 0.7, the timer reaches -0.2 and ResetPerkCooldown runs. A
        /// Highlander gets a fresh 90 seconds and true is returned. Any other perk stays at -0.2,
        /// is ready and is not counted further. Landing exactly on 0 returns false but also leaves
        /// the perk ready.
        /// </summary>
        public bool Update(float dt)
        {
            if (mPerkCooldownTimeInSeconds > 0.0f)
            {
                mPerkCooldownTimeInSeconds -= dt;
                if (mPerkCooldownTimeInSeconds < 0.0f)
                {
                    ResetPerkCooldown();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only Highlander has a cooldown, of 90 seconds. For other perks the timer is left
        /// untouched rather than zeroed.
        /// </summary>
        private void ResetPerkCooldown()
        {
            if (mPerk == SquadPositionPerk.Highlander)
            {
                mPerkCooldownTimeInSeconds = 90.0f;
            }
        }

        public void SetUniform(Uniform uniform) { mUniform = uniform; }
        public void RemoveUniform() { mUniform = null; }

        /// <summary>
        /// Assigning the current perk again does nothing, so a running cooldown is not restarted.
        /// Switching to Highlander starts a 90-second cooldown. Switching to any other perk leaves
        /// whatever time remains to keep counting down in Update.
        /// </summary>
        private void SetPerk(SquadPositionPerk perk)
        {
            if (perk != mPerk)
            {
                mPerk = perk;
                ResetPerkCooldown();
            }
        }

        /// <summary>
        /// None and any value not listed both give an empty string, so callers can show nothing for
        /// them.
        /// </summary>
        public static string PerkName(SquadPositionPerk perk)
        {
            switch (perk)
            {
                case SquadPositionPerk.None: return "";
                case SquadPositionPerk.Highlander: return "Highlander";
                case SquadPositionPerk.Frenzy: return "Frenzy";
                case SquadPositionPerk.WayOfTheGnome: return "Way of the Gnome";
                case SquadPositionPerk.Scout: return "Scout";
                case SquadPositionPerk.Guard: return "Guard";
                case SquadPositionPerk.Marksgnome: return "Marksgnome";
                case SquadPositionPerk.Sharpshooter: return "Sharpshooter";
                case SquadPositionPerk.FinishHim: return "Finish Him!";
                case SquadPositionPerk.Cripple: return "Cripple";
                case SquadPositionPerk.Disarm: return "Disarm";
                case SquadPositionPerk.Blind: return "Blind";
                case SquadPositionPerk.Taunt: return "Taunt";
                case SquadPositionPerk.Commander: return "Commander";
                case SquadPositionPerk.SurvivalInstinct: return "Survival Instinct";
                case SquadPositionPerk.Sneaky: return "Sneaky";
                case SquadPositionPerk.Conservationist: return "Conservationist";
                case SquadPositionPerk.Swashbuckler: return "Swashbuckler";
                default: return "";
            }
        }

        /// <summary>
        /// Descriptions are player-facing text. None and unlisted values give an empty string.
        /// </summary>
        public static string PerkDescription(SquadPositionPerk perk)
        {
            switch (perk)
            {
                case SquadPositionPerk.Highlander:
                    return "May become inhumanly strong in response to grievous injuries. After being nearly killed, there is a chance the holder of this position will become very strong and very resistant to attacks. He'll keep this inhuman strength for about 90 seconds.";
                case SquadPositionPerk.Frenzy:
                    return "Engages in fatally reckless offense. This creature's attacks have an increased chance to hit by decreasing his defense. He may also ignore armor with his attacks.";
                case SquadPositionPerk.WayOfTheGnome:
                    return "Maintains a calculated defense. This creature excels in melee combat, can counter, and has an increased chance for perfect takedown opportunities.";
                case SquadPositionPerk.Scout:
                    return "Observes with uncanny diligence. This creature sees everything within 20% larger area and is more likely to detect tracks.";
                case SquadPositionPerk.Guard:
                    return "Shields comrades from assault. This creature may occasionally intercept attacks directed his allies if they are within one step of him.";
                case SquadPositionPerk.Marksgnome:
                    return "Transfixes adversaries with elite accuracy. This creature is more effective at ranged attacks, and more weakens the armor of his targets; especially in their head and torso. At the lowest proficiency levels, he gets repeated shots from his bow, which then improves to better accuracy.";
                case SquadPositionPerk.Sharpshooter:
                    return "Targets his foes with deadly force. This creature can do significantly more damage with the projectiles he fires; especially in his enemies' head and torso.";
                case SquadPositionPerk.FinishHim:
                    return "Positively determined to inflict mortal wounds without hesitation. This creature has the chance for a perfect takedown against anyone proficient in a number of perks: Battle Hardened, Athletic, Danger Instinct, Second Wind, or Critical Chance. The greater the individual's skill in any of those, the less likely he is to perfectly take him down.";
                case SquadPositionPerk.Cripple:
                    return "Capitalizes on the weaknesses of their foe. This creature is more likely to apply Side Sweep, Stumble, and Bleeding; and the effects of those tactics are more severe when he carries them out.";
                case SquadPositionPerk.Disarm:
                    return "Renders their opponent weaponless. This creature is more likely to apply Disarm, and has more chance to remove the enemy's offhand weapon, if any.";
                case SquadPositionPerk.Blind:
                    return "Impairs the sight of their adversaries. Any foes within sight of this creature will suffer a penalty on their ranged attacks and spellcasting, and may also suffer a penalty on their melee attacks.";
                case SquadPositionPerk.Taunt:
                    return "Enrages their enemies. Any adversaries this creature engages receive a penalty on their melee attacks against himself, but similarly they may have an advantage against anyone else.";
                case SquadPositionPerk.Commander:
                    return "Imparts courage to their fellow squad members. Other squad members in the vicinity gain increased melee and ranged attack abilities and damage. This will not apply to the squad leader";
                case SquadPositionPerk.SurvivalInstinct:
                    return "Adept at avoiding impending damage. Individuals with this perk are more likely to move out of harm's way, and have an increased chance of escaping a grab.";
                case SquadPositionPerk.Sneaky:
                    return "Superb operative skill having to do with sneaking, stealth and inconspicuous actions.";
                case SquadPositionPerk.Conservationist:
                    return "Operative proficiency that preserves equipment in the possession of the security team.";
                case SquadPositionPerk.Swashbuckler:
                    return "Operative proficiency at melee attacks.";
                default:
                    return "";
            }
        }
    }
}
