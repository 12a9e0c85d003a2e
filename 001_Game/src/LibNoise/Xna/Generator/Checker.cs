using System;

namespace LibNoise.Xna.Generator
{
	/// <summary>
	///		A checkerboard pattern generator
	/// </summary>
	public sealed class Checker : ModuleBase
	{
		/// <summary>
		///		Constructor
		/// </summary>
		public Checker( ) : base(0)
		{
		}

		/// <summary>
		///		Executes this module with the specified sample.
		/// </summary>
		/// <param name="x">
		///		 X-Axis sample value.
		/// </param>
		/// <param name="y">
		///		 Y-Axis sample value.
		/// </param>
		/// <param name="z">
		///		 Z-Axis sample value.
		/// </param>
		/// <returns>
		///		A sample.
		/// </returns>
		public override double GetValue( double x, double y, double z )
		{
			// Floor is used rather than a plain cast, so -0.5 falls in cell -1 and the cells keep
			// alternating across zero.
			int ix = (int)Math.Floor( x );
			int iy = (int)Math.Floor( y );
			int iz = (int)Math.Floor( z );
			// This is the parity of ix + iy + iz, so cell (0, 1, 0) gives -1.
			return((ix & 1 ^ iy & 1 ^ iz & 1) == 0) ? 1.0 : -1.0;
		}
	}
}
