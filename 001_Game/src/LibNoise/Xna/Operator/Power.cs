/*
 * Combines two source modules by raising the first module's value at a point to the power of the
 * second module's value.
 */
using System;

namespace LibNoise.Xna.Operator
{
	public sealed class Power : ModuleBase
	{
		public Power()
			: base(2)
		{
		}

		public Power(ModuleBase lhs, ModuleBase rhs)
			: base(2)
		{
			m_modules[0] = lhs;
			m_modules[1] = rhs;
		}

		public override double GetValue(double x, double y, double z)
		{
			return Math.Pow(m_modules[0].GetValue(x, y, z),
							 m_modules[1].GetValue(x, y, z));
		}
	}
}
