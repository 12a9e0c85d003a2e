using System;

namespace Game
{
	/// <summary>
	/// Small random number generator (George Marsaglia's multiply-with-carry) with normally
	/// distributed samples by the Box-Muller method.
	/// </summary>
	public static class SimpleRNG
	{
		static uint m_w = 521288629;
		static uint m_z = 362436069;

		public static void SetSeed(uint u, uint v)
		{
			if (u != 0) m_w = u;
			if (v != 0) m_z = v;
		}

		public static void SetSeedFromSystemTime()
		{
			long x = DateTime.Now.ToFileTime();
			SetSeed((uint)(x >> 16), (uint)(x % 4294967296));
		}

		static uint GetUint()
		{
			m_z = 36969 * (m_z & 65535) + (m_z >> 16);
			m_w = 18000 * (m_w & 65535) + (m_w >> 16);
			return (m_z << 16) + m_w;
		}

		/// <summary>
		/// Uniform in the open interval (0, 1).
		/// </summary>
		public static double GetUniform()
		{
			return (GetUint() + 1.0) * 2.328306435454494e-10;
		}

		public static double GetNormal()
		{
			double r = Math.Sqrt(-2.0 * Math.Log(GetUniform()));
			double theta = 2.0 * Math.PI * GetUniform();
			return r * Math.Sin(theta);
		}

		public static double GetNormal(double mean, double standardDeviation)
		{
			return mean + standardDeviation * GetNormal();
		}
	}
}
