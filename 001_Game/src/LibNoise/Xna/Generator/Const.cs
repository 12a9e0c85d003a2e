/*
 * A noise module with no inputs that returns its stored value for every coordinate; the value is 0
 * until set through the constructor or Value.
 */
namespace LibNoise.Xna.Generator
{
    public sealed class Const : ModuleBase
    {
        private double mValue;

        public Const()
            : base(0)
        {
        }

        public Const(double value)
            : base(0)
        {
            this.Value = value;
        }

        public double Value
        {
            get => 
                this.mValue;
            set => 
                this.mValue = value;
        }

        public override double GetValue(double x, double y, double z) => 
            this.mValue;
    }
}
