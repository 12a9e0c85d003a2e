/*
 * Memoises its single source module's GetValue for the last queried point, so repeated lookups at
 * the same coordinates reuse the stored value.
 */
using LibNoise.Xna;

namespace LibNoise.Xna.Operator
{
	public sealed class Cache : ModuleBase
	{
		private double m_value;

		private bool m_valid;

		private double m_cacheX;

		private double m_cacheY;

		private double m_cacheZ;

		public override ModuleBase this[int index]
		{
			get
			{
				return base[index];
			}
			set
			{
				base[index] = value;
				// Replacing the source invalidates the stored value, so the next GetValue
				// recomputes it.
				m_valid = false;
			}
		}

		public Cache()
			: base(1)
		{
		}

		public Cache(ModuleBase input)
			: base(1)
		{
			m_modules[0] = input;
		}

		public override double GetValue(double x, double y, double z)
		{
			if (!m_valid || m_cacheX != x || m_cacheY != y || m_cacheZ != z)
			{
				m_value = m_modules[0].GetValue(x, y, z);
				m_cacheX = x;
				m_cacheY = y;
				m_cacheZ = z;
			}
			m_valid = true;
			return m_value;
		}
	}
}
