/*
 * Describes a material and how it reacts to each damage type. MaterialProperty carries the
 * material's ID, name, type, value, strength, tint and per-type modifiers, and owns an array of
 * DamageProperty indexed by DamageType. MaterialProperty.ParseXML reads one XML node and hands
 * each damage element to DamageProperty.ParseXML, whose result replaces that slot. The private
 * Slash to Poison properties expose the same slots to the content pipeline, which ignores the
 * array itself.
 */
using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System;
using System.Globalization;
using System.Xml;

namespace GameLibrary
{
	/// <summary>
	/// Per-damage-type figures for one material. Unless the XML gives a value, Blocks, Break and
	/// PercentReceived stay at 1 and PercentTransfered at 0.
	/// </summary>
	public sealed class DamageProperty
	{
		[ContentSerializer(Optional = true)]
		public float PercentTransfered;

		[ContentSerializer(Optional = true)]
		public float Blocks = 1;

		[ContentSerializer(Optional = true)]
		public float Break = 1;

		[ContentSerializer(Optional = true)]
		public float PercentReceived = 1;

		public DamageProperty()
		{
		}

		/// <summary>
		/// Starts from those defaults and overwrites only the fields whose element parses. A bad
		/// number skips to the next child: &lt;Blocks&gt;1,5&lt;/Blocks&gt; fails because
		/// NumberStyles.Float allows no thousands separator, so Blocks stays 1. Unknown elements
		/// are ignored, and a repeated element keeps the last value that parsed.
		/// </summary>
		public static DamageProperty ParseXML(XmlNode xmlNode)
		{
			var temp = new DamageProperty();

			foreach (XmlNode childNode in xmlNode.ChildNodes)
			{
				switch (childNode.Name)
				{
				    case "PercentTransfered":
				    {
				        float v;
				        // TryParse uses the invariant culture, so "0.5" reads the same on every
				        // system whatever its decimal separator.
				        if (!float.TryParse(childNode.InnerText, NumberStyles.Float,
				            CultureInfo.InvariantCulture, out v)) continue;
				        temp.PercentTransfered = v;
				    }
				        break;

				    case "Blocks":
				    {
				        float n;
				        if (!float.TryParse(childNode.InnerText, NumberStyles.Float,
				            CultureInfo.InvariantCulture, out n)) continue;
				        temp.Blocks = n;
				    }
				        break;

				    case "Break":
				    {
				        float value;
				        if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) continue;
				        temp.Break = value;
				    }
				        break;

				    case "PercentReceived":
				    {
				        float value;
				        if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) continue;
				        temp.PercentReceived = value;
				    }
				        break;
				}
			}

			return temp;
		}
	}

	public sealed class MaterialProperty
	{
        public const string MATERIALID_NONE = "MATERIALID_NONE";
		public string ID;

		public string Name;

		[ContentSerializer(Optional = true)]
		public string GroupName;

		[ContentSerializer(Optional = true)]
		public bool OnlyAddUniqueName;

		public MaterialType Type;

		public float Value;

		public float Strength;

		/// <summary>
		/// -1 is what Sustains holds when the XML gives no parsable value.
		/// </summary>
		[ContentSerializer(Optional = true)]
		public float Sustains = -1;

		[ContentSerializer(Optional = true)]
		public Vector4 Color = SpriteDef.NoTintVector;

		[ContentSerializerIgnore]
		public DamageProperty[] DamageProperties;

		[ContentSerializer(Optional = true)]
		public float SlashModifier = 1;

		[ContentSerializer(Optional = true)]
		public float PierceModifier = 1;

		[ContentSerializer(Optional = true)]
		public float BluntModifier = 1;

		public MaterialProperty()
		{
			// Sized DamageType.Count + 1 so every enum value up to Count has a slot, and each slot is
			// filled so a material with no damage elements still has default properties, never
			// null.
			DamageProperties = new DamageProperty[(int)DamageType.Count + 1];

			for (int i = 0; i < DamageProperties.Length; ++i)
				DamageProperties[i] = new DamageProperty();
		}

		/// <summary>
		/// The getter and setter index straight into DamageProperties, so the content pipeline
		/// reads and writes the same slots that ParseXML fills. A damage element the content omits
		/// keeps the default instance the constructor created.
		/// </summary>
		[ContentSerializer(Optional = true, ElementName = "Slash")]
		private DamageProperty Slash
		{
			set { DamageProperties[(int)DamageType.Slash] = value; }
			get { return DamageProperties[(int)DamageType.Slash]; }
		}

		[ContentSerializer(Optional = true, ElementName = "Pierce")]
		private DamageProperty Pierce
		{
			set { DamageProperties[(int)DamageType.Pierce] = value; }
			get { return DamageProperties[(int)DamageType.Pierce]; }
		}

		[ContentSerializer(Optional = true, ElementName = "Blunt")]
		private DamageProperty Blunt
		{
			set { DamageProperties[(int)DamageType.Blunt] = value; }
			get { return DamageProperties[(int)DamageType.Blunt]; }
		}

		[ContentSerializer(Optional = true, ElementName = "Heat")]
		private DamageProperty Heat
		{
			set { DamageProperties[(int)DamageType.Heat] = value; }
			get { return DamageProperties[(int)DamageType.Heat]; }
		}

		[ContentSerializer(Optional = true, ElementName = "Cold")]
		private DamageProperty Cold
		{
			set { DamageProperties[(int)DamageType.Cold] = value; }
			get { return DamageProperties[(int)DamageType.Cold]; }
		}

		[ContentSerializer(Optional = true, ElementName = "Poison")]
		private DamageProperty Poison
		{
			set { DamageProperties[(int)DamageType.Poison] = value; }
			get { return DamageProperties[(int)DamageType.Poison]; }
		}

		/// <summary>
		/// Scales red, green and blue by visibility and truncates each to int, leaving alpha
		/// unscaled. The int Color constructor reads channels on a 0–255 scale, so X = 200 at
		/// visibility 0.5 gives red 100.
		/// </summary>
		public Color ConvertColor(float visibility)
		{
			return new Color((int)(Color.X * visibility), (int)(Color.Y * visibility), (int)(Color.Z * visibility), (int)Color.W);
		}

		/// <summary>
		/// Only null falls back to Name. An empty &lt;GroupName/&gt; in the XML yields an empty
		/// string, which is returned as is.
		/// </summary>
		public string GroupNameOrName()
		{
			if (GroupName != null)
				return GroupName;
			else
				return Name;
		}

		/// <summary>
		/// Each failed parse uses continue, leaving the field at its constructor default: Sustains
		/// -1, Color SpriteDef.NoTintVector, modifiers 1 and Type the enum's zero value. Unknown
		/// elements are ignored, and repeated ones keep the last value that parsed.
		/// </summary>
		public static MaterialProperty ParseXML(XmlNode xmlNode)
		{
			var temp = new MaterialProperty();

			foreach (XmlNode childNode in xmlNode.ChildNodes)
			{
				switch (childNode.Name)
				{
                    case "Sustains":
                    {
                        float n;
				        if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out n)) continue;
				        temp.Sustains = n;
                    }
				        break;

				    case "ID":
						temp.ID = childNode.InnerText;
						break;

					case "Name":
						temp.Name = childNode.InnerText;
						break;

				    case "GroupName":
				        temp.GroupName = childNode.InnerText;
				        break;
					
                    case "OnlyAddUniqueName":
				    {
				        bool v;
				        // bool.TryParse accepts only true or false in any letter case, so 1 or yes
				        // leaves the flag false.
				        if (!bool.TryParse(childNode.InnerText,
				            out v)) continue;
				        temp.OnlyAddUniqueName = v;
				    }
				        break;

				    case "Type":
				    {
				        MaterialType v;
				        // Enum.TryParse here is case-sensitive and also accepts a numeric string,
				        // even one that names no defined MaterialType member.
				        if (!Enum.TryParse(childNode.InnerText,
				            out v)) continue;
				        temp.Type = v;
				    }
				        break;

				    case "Color":
				    {
				        Vector4 v;
				        // The helper reports success through its return value; on false the
				        // default tint is kept.
				        if (!ParseXMLHelper.Vector4(childNode,
				            out v)) continue;
				        temp.Color = v;
				    }
				        break;

				    case "Value":
				    {
				        float v;
				        if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) continue;
				        temp.Value = v;
				    }
				        break;

				    case "Strength":
				    {
				        float v;
				        if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) continue;
				        temp.Strength = v;
				    }
				        break;

				    case "SlashModifier":
				    {
				        float v;
				        if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) continue;
				        temp.SlashModifier = v;
				    }
				        break;

				    case "PierceModifier":
				    {
				        float v;
				        if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) continue;
				        temp.PierceModifier = v;
				    }
				        break;

				    case "BluntModifier":
				    {
				        float v;
				        if (!float.TryParse(childNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) continue;
				        temp.BluntModifier = v;
				    }
				        break;

				    // A damage element replaces the whole slot with a fresh DamageProperty, so
				    // fields not given inside it go back to DamageProperty's defaults rather than
				    // keeping earlier values.
				    case "Slash":
						temp.DamageProperties[(int)DamageType.Slash] = DamageProperty.ParseXML(childNode);
						break;

					case "Pierce":
						temp.DamageProperties[(int)DamageType.Pierce] = DamageProperty.ParseXML(childNode);
						break;

					case "Blunt":
						temp.DamageProperties[(int)DamageType.Blunt] = DamageProperty.ParseXML(childNode);
						break;

					case "Heat":
						temp.DamageProperties[(int)DamageType.Heat] = DamageProperty.ParseXML(childNode);
						break;

					case "Cold":
						temp.DamageProperties[(int)DamageType.Cold] = DamageProperty.ParseXML(childNode);
						break;

					case "Poison":
						temp.DamageProperties[(int)DamageType.Poison] = DamageProperty.ParseXML(childNode);
						break;
				}
			}

			return temp;
		}
	}
}
