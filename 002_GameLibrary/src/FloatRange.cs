namespace GameLibrary
{
	/// <summary>
	/// A lower and upper bound read from a def; callers roll a value between them.
	/// </summary>
	public sealed class FloatRange
	{
		public float Min;

		public float Max;

		public FloatRange()
		{}

		public static FloatRange ParseXML( System.Xml.XmlNode xmlNode )
		{
			var v_FloatRange = new FloatRange();
			foreach ( System.Xml.XmlNode v_xmlNode in xmlNode.ChildNodes )
			{
				float t_float;
				if ( !float.TryParse( v_xmlNode.InnerText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out t_float ) ) continue;
				if ( v_xmlNode.Name == "Min" ) v_FloatRange.Min = t_float;
				else if ( v_xmlNode.Name == "Max" ) v_FloatRange.Max = t_float;
			}
			return v_FloatRange;
		}
	}
}
