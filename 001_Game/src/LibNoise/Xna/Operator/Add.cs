/*
 * Sums the outputs of two input modules at each point; the parameterless constructor leaves both
 * slots empty, so they must be set before evaluation.
 */
namespace LibNoise.Xna.Operator
{
    public sealed class Add : ModuleBase
    {
        public Add()
            : base(2)
        {
        }

        public Add(ModuleBase lhs, ModuleBase rhs)
            : base(2)
        {
            base.m_modules[0] = lhs;
            base.m_modules[1] = rhs;
        }

        public override double GetValue(double x, double y, double z) => 
            (base.m_modules[0].GetValue(x, y, z) + base.m_modules[1].GetValue(x, y, z));
    }
}
