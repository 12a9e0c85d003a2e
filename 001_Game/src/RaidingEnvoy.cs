/*
 * Tracks a raid envoy's progress: each collected item adds its value to a running total, and the
 * raid counts as finished once that total reaches the goblin faction's desired value for the
 * envoy's strength, or at once if the envoy is marked as returning empty-handed. Both fields are
 * saved after the base envoy data and read back according to the save version.
 */
using System.IO;

namespace Game
{
    public sealed class RaidingEnvoy : Envoy
    {
        private bool isReturningEmptyHanded;
        private uint collectedValue;

        public RaidingEnvoy(float time, float strength, EnvoyState state = EnvoyState.Departing) : base(EnvoyType.Raid, time, strength, state)
        {
            this.isReturningEmptyHanded = false;
            this.collectedValue = 0;
        }

        public RaidingEnvoy(System.IO.BinaryReader reader) : base(reader)
        {
            // Older saves lack these fields. Before the empty-handed version neither is read, and
            // before the value version only the flag is, so the total stays at zero.
            if (GnomanEmpire.Instance.LoadingSaveVersion >= Item.SaveVersionRaidEmptyHanded)
            {
                this.isReturningEmptyHanded = reader.ReadBoolean();

                if (GnomanEmpire.Instance.LoadingSaveVersion < Item.SaveVersionRaidValue)
                {
                    this.collectedValue = 0;
                }
                else
                {
                    this.collectedValue = reader.ReadUInt32();
                }
            }
            else
            {
                this.isReturningEmptyHanded = false;
            }
        }

        public bool IsReturningEmptyHanded { get { return this.isReturningEmptyHanded; } }
        public uint CollectedValue { get { return this.collectedValue; } }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            // Written in the order the reading constructor reads them back.
            writer.Write(this.isReturningEmptyHanded);
            writer.Write(this.collectedValue);
        }

        public void ReturningEmptyHanded()
        {
            this.isReturningEmptyHanded = true;
        }

        public void Collected(Item item)
        {
            if (item == null)
                return;

            this.collectedValue += item.Value();
        }

        public bool FinishedRaiding()
        {
            // The empty-handed flag overrides the value check.
            if(!this.isReturningEmptyHanded)
                return this.collectedValue >= DesiredRaidValue();
            else
                return true;
        }

        public uint DesiredRaidValue()
        {
            return (Game.GoblinFaction.DesiredRaidValue(this.Strength));
        }

        public void RecalculateStrength()
        {
            this.mStrength = Game.GoblinFaction.AdjustedGoblinStrength();
        }
    }
}
