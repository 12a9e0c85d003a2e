/*
 * Warps the coordinates fed to module 0: modules 1 to 3 each give an offset, sampled at the
 * original point, which is added to x, y and z.
 */
using LibNoise.Xna;

namespace LibNoise.Xna.Operator
{
	public sealed class Displace : ModuleBase
	{
		public ModuleBase X
		{
			get
			{
				return m_modules[1];
			}
			set
			{
				m_modules[1] = value;
			}
		}

		public ModuleBase Y
		{
			get
			{
				return m_modules[2];
			}
			set
			{
				m_modules[2] = value;
			}
		}

		public ModuleBase Z
		{
			get
			{
				return m_modules[3];
			}
			set
			{
				m_modules[3] = value;
			}
		}

		public Displace()
			: base(4)
		{
		}

		public Displace(ModuleBase input, ModuleBase x, ModuleBase y, ModuleBase z)
			: base(4)
		{
			m_modules[0] = input;
			m_modules[1] = x;
			m_modules[2] = y;
			m_modules[3] = z;
		}

		public override double GetValue(double x, double y, double z)
		{
			// Example: at (1, 2, 3) with offsets 0.5, -1 and 0, the input is sampled at (1.5, 1,
			// 3).
			double displacedX = x + m_modules[1].GetValue(x, y, z);
			double displacedY = y + m_modules[2].GetValue(x, y, z);
			double displacedZ = z + m_modules[3].GetValue(x, y, z);
			return m_modules[0].GetValue(displacedX, displacedY, displacedZ);
		}
	}
}
