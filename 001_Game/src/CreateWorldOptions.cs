using Microsoft.Xna.Framework;
using System;

namespace Game
{
	public sealed class CreateWorldOptions
	{
		public int SizeX;

		public int SizeY;

		public int SizeZ;

		public uint Seed;

		public int OffsetX;

		public int OffsetY;

		public double GroundHeight;

		public double GroundFrequency;

		public int GroundOctave;

		public string KingdomName;

		public DifficultySetting DifficultySettings;

		public string ModFolder;

		public ulong WorkshopItemID;

		public CreateWorldOptions()
		{
			this.SizeX = EmbeddedConstants.ReadInt(52280);
			this.SizeY = EmbeddedConstants.ReadInt(52284);
			this.SizeZ = EmbeddedConstants.ReadInt(52288);
			// Only the low 32 bits of the tick count survive the cast, so each new options object
			// gets a time-based seed.
			this.Seed = (uint)Math.Abs(DateTime.Now.Ticks);
			this.OffsetX = EmbeddedConstants.ReadInt(52292);
			this.OffsetY = EmbeddedConstants.ReadInt(52296);
			this.GroundHeight = EmbeddedConstants.ReadDouble(52300);
			this.GroundFrequency = EmbeddedConstants.ReadDouble(52308);
			this.GroundOctave = EmbeddedConstants.ReadInt(52316);
			this.KingdomName = null;
			this.DifficultySettings = new DifficultySetting((GameMode)EmbeddedConstants.ReadInt(52320));
			this.ModFolder = "";
			this.WorkshopItemID = (ulong)EmbeddedConstants.ReadInt(52324);
		}

		/// <summary>
		/// Only height, frequency and octave are reset; size, seed, offsets, name, difficulty and
		/// mod fields keep their values.
		/// </summary>
		public void ResetTerrainDefaults()
		{
			this.GroundHeight = EmbeddedConstants.ReadDouble(52260);
			this.GroundFrequency = EmbeddedConstants.ReadDouble(52268);
			this.GroundOctave = EmbeddedConstants.ReadInt(52276);
		}
	}
}
