/*
 * Returns the first input's output minus the second's at each point; operand order matters, so
 * swapping lhs and rhs negates the result.
 */
namespace LibNoise.Xna.Operator
{
    public sealed class Subtract : ModuleBase
    {
        public Subtract()
            : base(2)
        {
        }

        public Subtract(ModuleBase lhs, ModuleBase rhs)
            : base(2)
        {
            base.m_modules[0] = lhs;
            base.m_modules[1] = rhs;
        }

        public override double GetValue(double x, double y, double z)
        {
            return (base.m_modules[0].GetValue(x, y, z) - base.m_modules[1].GetValue(x, y, z));
        }
    }
}
