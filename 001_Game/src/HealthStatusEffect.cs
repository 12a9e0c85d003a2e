/*
 * Holds one ailment whose amount decays linearly by its recovery rate, and saves and loads its
 * fields in a fixed order. Update reduces the amount and returns true once it has fallen below
 * zero.
 */
using System.IO;

namespace Game
{
    public sealed class HealthStatusEffect
    {
        private HealthStatusAilment _Ailment;

        private float _Amount;

        private float _RecoveryRate;

        public HealthStatusEffect(HealthStatusAilment ailment, float amount, float recoveryrate)
        {
            this._Ailment = ailment;
            this._Amount = amount;
            this._RecoveryRate = recoveryrate;
        }

        public HealthStatusEffect(BinaryReader reader)
        {
            this._Ailment = (HealthStatusAilment)reader.ReadInt32();
            this._Amount = reader.ReadSingle();
            this._RecoveryRate = reader.ReadSingle();
        }

        public HealthStatusAilment Ailment
        {
            get { return this._Ailment; }
        }

        public float Amount
        {
            get { return this._Amount; }
            set { this._Amount = value; }
        }

        public float RecoveryRate
        {
            get { return this._RecoveryRate; }
            set { this._RecoveryRate = value; }
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write((int)this._Ailment);
            writer.Write(this._Amount);
            writer.Write(this._RecoveryRate);
        }

        public bool Update(float dt)
        {
            // With amount 10, rate 2 and dt 1.5 the amount becomes 7; an amount of exactly zero
            // still returns false.
            this._Amount -= this._RecoveryRate * dt;
            if (this._Amount < 0f)
            {
                return true;
            }

            return false;
        }
    }
}
