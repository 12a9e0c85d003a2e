using System.Linq;

namespace LibNoise.Xna.Operator
{
	/// <summary>
	/// Noise module that applies a scaling factor and a bias to the output value 
	/// from a source module.
	/// </summary>
	/// <remarks>
	/// The GetValue() method retrieves the output value from the source module, 
	/// multiplies it with a scaling factor, adds a bias to it, then outputs 
	/// the value.
	/// <para>This noise module requires one source module.</para>
	/// </remarks>
	public sealed class ScaleBias : ModuleBase
	{ 
		private double m_bias;			// The bias to apply to the scaled output value from the source module.
		/// <summary>
		/// Defaults to 1.0 and the bias to 0, so an unconfigured instance passes the source value
		/// through unchanged.
		/// </summary>
		private double m_scale = 1.0;	// The scaling factor to apply to the output value from the source module.

		/// <summary>
		/// Create a new ScaleBias instance.
		/// </summary>
		public ScaleBias() : base(1) { }

		public ScaleBias(double scale, double bias, ModuleBase input) : base(1)
		{
			m_modules[0] = input;
			m_scale = scale;
			m_bias = bias;
		}

		/// <summary>
		/// Gets or sets the bias to apply to the scaled output value from the source module.
		/// </summary>
		public double Bias
		{
			get { return this.m_bias; }
			set { this.m_bias = value; }
		}
    
		/// <summary>
		/// Gets or sets the scaling factor to apply to the output value from the source module.
		/// </summary>
		public double Scale
		{
			get { return this.m_scale; }
			set { this.m_scale = value; }
		}
		
		/// <summary>
		/// Returns the scaled output value from the source module. 
		/// </summary>
		/// <param name="x">The input coordinate on the x-axis.</param>
		/// <param name="y">The input coordinate on the y-axis.</param>
		/// <param name="z">The input coordinate on the z-axis.</param>
		/// <returns>The resultant output value.</returns>
		public override double GetValue(double x, double y, double z)
		{
			// Slot 0 must be assigned first, because the base is built with one source slot and
			// this indexes it without a check.
			return m_modules[0].GetValue(x, y, z) * m_scale + m_bias;
		}
	}
}
