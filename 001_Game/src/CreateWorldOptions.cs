/*
 * Holds the settings for generating a new world: map size, seed, offsets, ground-noise parameters,
 * kingdom name, difficulty, mod folder and workshop item ID. The constructor fills the defaults
 * from constant-pool entries.
 */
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
			this.SizeX = A.ConstantPool.GetInt32(52280);
			this.SizeY = A.ConstantPool.GetInt32(52284);
			this.SizeZ = A.ConstantPool.GetInt32(52288);
			// Ticks is a long, so casting it to uint keeps only its low 32 bits, and the seed
			// changes with the current time.
			this.Seed = (uint)Math.Abs(DateTime.Now.Ticks);
			this.OffsetX = A.ConstantPool.GetInt32(52292);
			this.OffsetY = A.ConstantPool.GetInt32(52296);
			this.GroundHeight = A.ConstantPool.GetDouble(52300);
			this.GroundFrequency = A.ConstantPool.GetDouble(52308);
			this.GroundOctave = A.ConstantPool.GetInt32(52316);
			this.KingdomName = null;
			this.DifficultySettings = new DifficultySetting((GameMode)A.ConstantPool.GetInt32(52320));
			this.ModFolder = "";
			this.WorkshopItemID = (ulong)A.ConstantPool.GetInt32(52324);
		}

		/// <summary>
		/// Only the three ground fields are reassigned, from pool entries other than the
		/// constructor's. Size, seed and the other settings keep their values.
		/// </summary>
		public void ResetTerrainDefaults()
		{
			this.GroundHeight = A.ConstantPool.GetDouble(52260);
			this.GroundFrequency = A.ConstantPool.GetDouble(52268);
			this.GroundOctave = A.ConstantPool.GetInt32(52276);
		}
	}
}
