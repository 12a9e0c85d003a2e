using Microsoft.Xna.Framework;

namespace LibNoise.Xna.Generator
{
	/// <summary>
	///		A Fractal base module abstraction
	/// </summary>
	/// <remarks>
	///		Octaves: Min. 0, Max. 8
	///	</remarks>
	public abstract class Fractal : ModuleBase
	{
		/// <summary>
		///		Constructor.
		/// </summary>
		public Fractal() : base( 0 )
		{
		}

		/// <summary>
		///		Base frequency of the perlin noise fractal
		/// </summary>
		public double Frequency
		{
			get
			{
				return m_frequency;
			}
			set
			{
				// Stored as given, with no range check.
				m_frequency = value;
			}
		}
		/// <summary>
		///		The fractal's lacunarity.
		/// </summary>
		public double Lacunarity
		{
			get
			{
				return m_lacunarity;
			}
			set
			{
				// Stored as given, with no range check. The default is 2.
				m_lacunarity = value;
			}
		}
		/// <summary>
		///		The fractal's quality level - the default is high.
		/// </summary>
		public QualityMode Quality
		{
			get
			{
				return m_quality;
			}
			set
			{
				m_quality = value;
			}
		}
		/// <summary>
		///		Octaves(Accuracy) of the fractal as an
		///		integer value ranging from 0 to 8.
		/// </summary>
		public int OctaveCount
		{
			get
			{
				return m_octaveCount;
			}
			set
			{
				// Out-of-range counts are clamped, not rejected. 12 is stored as 8 and -3 as 0, so
				// this setter keeps the count within 0..8.
				m_octaveCount = (int)MathHelper.Clamp( value, 0f, 8f );
			}
		}
		/// <summary>
		///		The parameterized seed value associated with
		///		this fractal module.
		/// </summary>
		public int Seed
		{
			get
			{
				return m_seed;
			}
			set
			{
				// Any int is accepted as a seed.
				m_seed = value;
			}
		}

		/// <summary>
		///		The seed of the generator.
		/// </summary>
		protected int m_seed;

		/// <summary>
		///		The frequency of the noise.
		/// </summary>
		protected double m_frequency = 1D;

		/// <summary>
		///		The lacunarity of the noise.
		/// </summary>
		protected double m_lacunarity = 2D;

		/// <summary>
		///		The quality of the noise.
		/// </summary>
		protected QualityMode m_quality = QualityMode.High;

		/// <summary>
		///		The octaves the noise has.
		/// </summary>
		protected int m_octaveCount = 6;
	}
}
