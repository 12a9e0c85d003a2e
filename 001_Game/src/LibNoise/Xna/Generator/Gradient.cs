using Microsoft.Xna.Framework;

namespace LibNoise.Xna.Generator
{
	/// <summary>
	///		A linear vector generator
	/// </summary>
	/// <remarks>
	///		A vector generator. Values: floating point
	///
	///		This gradient noise generator generates linear vectors along a certain, definable
	///		direction (normal vector).
	///
	///		Internally, it just uses the linear interpolation method described at
	///		<a href="http://en.wikipedia.org/wiki/Linear_interpolation">Linear interpolation
	///		(Wikipedia)</a> in three dimensions.
	///	</remarks>
	public sealed class Gradient : ModuleBase
	{
		/// <summary>
		///		Constructor.
		/// </summary>
		public Gradient() : base( 0 )
		{
		}
		/// <summary>
		///		Constructor.
		/// </summary>
		/// <param name="point1">
		///		End point 1.
		/// </param>
		/// <param name="point2">
		///		End point 2.
		/// </param>
		public Gradient( Vector3 point1, Vector3 point2 ) : base( 0 )
		{
			m_point1 = point1;
			// The difference vector and its length are computed once here, so GetValue needs only
			// one dot product per sample.
			m_diffVector = point2 - point1;
			m_diagonal = m_diffVector.Length();
		}

		/// <summary>
		///		Executes this module with the specified samples.
		/// </summary>
		/// <param name="x">
		///		X-Axis sample value.
		/// </param>
		/// <param name="y">
		///		Y-Axis sample value.
		/// </param>
		/// <param name="z">
		///		Z-Axis sample value.
		/// </param>
		/// <returns>
		///		An sample.
		/// </returns>
		public override double GetValue( double x, double y, double z )
		{
			double _x = x - m_point1.X;
			double _y = y - m_point1.Y;
			double _z = z - m_point1.Z;
			// Offsets are narrowed to float because Vector3 stores floats.
			float phi = Vector3.Dot( new Vector3( (float)_x, (float)_y, (float)_z ), m_diffVector );

			// The dot product divided by the difference vector's length is the distance along the
			// line from point1, clamped to the segment: with endpoints (0,0,0) and (2,0,0), a sample
			// at x = 0.5 gives 1 / 2 = 0.5 and one at x = 3 gives 2. Map's depth gradient runs 0..depth.
			phi = MathHelper.Clamp( phi / m_diagonal, 0f, m_diagonal );
			return MathHelper.Lerp( 0.0f, 1.0f, phi );
		}

		// Endpoint1
		Vector3 m_point1;

		// Difference vector
		Vector3 m_diffVector;

		// Diagonal of the difference vector
		float m_diagonal;
	}
}
