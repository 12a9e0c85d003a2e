/*
 * Holds terrain display and material settings taken from a GameLibrary.TerrainSettings definition:
 * sprite IDs and colors for hidden cells, darkness and borders, IDs of special materials,
 * per-material lookup tables and growth lists. ReadDefsVanilla loads the definition through the
 * content manager and ReadDefsMod parses an XML file; both hand it to ReadDefsCommon, which
 * replaces all state with copies of its collections. AddDefsMod then merges further XML files in:
 * existing dictionary keys and stone IDs are kept, and growth lists are appended. A Read call must
 * come before AddDefsMod or any lookup, since the collections are null until then.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using GameLibrary;
using Microsoft.Xna.Framework;

namespace Game
{
	public sealed class TerrainSettings
	{
		string hiddenCellSpriteID;
		Color hiddenCellColor;
		string darknessIndicatorSpriteID;
		Color darknessIndicatorColor;
		string topLeftBorderID;
		string topRightBorderID;
		string topLeftWallBorderID;
		string topRightWallBorderID;
		string leftBorderID;
		string rightBorderID;
		string leftWallBorderID;
		string rightWallBorderID;
		string bottomLeftBorderID;
		string bottomRightBorderID;
		/// <summary>
		/// Keyed by material ID, filled by ReadDefsCommon, extended by AddDefsCommon and queried by
		/// TerrainSprite; the three material dictionaries below follow the same pattern.
		/// </summary>
		Dictionary<string, TerrainSprites> terrainSprites;
		Dictionary<string, string> materialsToStairIDs;
		Dictionary<string, string> materialsToRampIDs;
		Dictionary<string, SpriteDesc[]> materialsToEmbeddedSprites;
		string airMaterialID;
		string waterMaterialID;
		string rainMaterialID;
		string lavaMaterialID;
		string obsidianMaterialID;
		string dirtMaterialID;
		string clayMaterialID;
		string mudMaterialID;
		List<string> stoneMaterialIDs;
		/// <summary>
		/// Growth entries for trees, plants and minerals; unlike the dictionaries these accept
		/// repeated entries on merge.
		/// </summary>
		List<GameLibrary.TerrainSettings.GrowthSettings> trees;
		List<GameLibrary.TerrainSettings.GrowthSettings> plants;
		List<GameLibrary.TerrainSettings.GrowthSettings> minerals;

		/// <summary>
		/// Leaves every field at its default, so the collections are null until a Read method runs.
		/// </summary>
		public TerrainSettings()
		{
		}

		public string HiddenCellSpriteID
		{
			get { return this.hiddenCellSpriteID; }
		}

		public Color HiddenCellColor
		{
			get { return this.hiddenCellColor; }
		}

		public string DarknessIndicatorSpriteID
		{
			get { return this.darknessIndicatorSpriteID; }
		}

		public Color DarknessIndicatorColor
		{
			get { return this.darknessIndicatorColor; }
		}

		public string TopLeftBorderID
		{
			get { return this.topLeftBorderID; }
		}

		public string TopRightBorderID
		{
			get { return this.topRightBorderID; }
		}

		public string TopLeftWallBorderID
		{
			get { return this.topLeftWallBorderID; }
		}

		public string TopRightWallBorderID
		{
			get { return this.topRightWallBorderID; }
		}

		public string LeftBorderID
		{
			get { return this.leftBorderID; }
		}

		public string RightBorderID
		{
			get { return this.rightBorderID; }
		}

		public string LeftWallBorderID
		{
			get { return this.leftWallBorderID; }
		}

		public string RightWallBorderID
		{
			get { return this.rightWallBorderID; }
		}

		public string BottomLeftBorderID
		{
			get { return this.bottomLeftBorderID; }
		}

		public string BottomRightBorderID
		{
			get { return this.bottomRightBorderID; }
		}

		public string AirMaterialID
		{
			get { return this.airMaterialID; }
		}

		public string WaterMaterialID
		{
			get { return this.waterMaterialID; }
		}

		public string RainMaterialID
		{
			get { return this.rainMaterialID; }
		}

		public string LavaMaterialID
		{
			get { return this.lavaMaterialID; }
		}

		public string ObsidianMaterialID
		{
			get { return this.obsidianMaterialID; }
		}

		public string DirtMaterialID
		{
			get { return this.dirtMaterialID; }
		}

		public string ClayMaterialID
		{
			get { return this.clayMaterialID; }
		}

		public string MudMaterialID
		{
			get { return this.mudMaterialID; }
		}

		/// <summary>
		/// Returns the live list, so changes made by a caller alter this object's stone set.
		/// </summary>
		public List<string> StoneMaterialIDs
		{
			get { return this.stoneMaterialIDs; }
		}

		public List<GameLibrary.TerrainSettings.GrowthSettings> Trees
		{
			get { return this.trees; }
		}

		public List<GameLibrary.TerrainSettings.GrowthSettings> Plants
		{
			get { return this.plants; }
		}

		public List<GameLibrary.TerrainSettings.GrowthSettings> Minerals
		{
			get { return this.minerals; }
		}

		public void ReadDefsVanilla(string path)
		{
			// Content.Load goes through the game's shared content manager, which may hand back a
			// cached asset; ReadDefsCommon copies its collections so later merges do not touch
			// that asset.
			this.ReadDefsCommon(GnomanEmpire.Instance.Content.Load<GameLibrary.TerrainSettings>(path));
		}

		public void ReadDefsMod(string path)
		{
			this.ReadDefsCommon(GameLibrary.TerrainSettings.ParseXML(path));
		}

		/// <summary>
		/// A path with no file is skipped without a log line or error; only existing files are
		/// logged and merged.
		/// </summary>
		public void AddDefsMod(string path, StringBuilder log)
		{
			if (File.Exists(path))
			{
				log.AppendLine(string.Format(A.StringPool.GetString(13), (object) path));
				this.AddDefsCommon(GameLibrary.TerrainSettings.ParseXML(path));
			}
		}

		/// <summary>
		/// Overwrites every field, so calling it after AddDefsMod discards anything merged earlier.
		/// </summary>
		private void ReadDefsCommon(GameLibrary.TerrainSettings terrainSettings)
		{
			this.hiddenCellSpriteID = terrainSettings.HiddenCellSpriteID;
			// The definition stores colors as four float components; each is cast to int before
			// building the Color, truncating fractions, so a component of 127.9 becomes 127.
			this.hiddenCellColor = new Color((int) terrainSettings.HiddenCellColor.X, (int) terrainSettings.HiddenCellColor.Y, (int) terrainSettings.HiddenCellColor.Z, (int) terrainSettings.HiddenCellColor.W);
			this.darknessIndicatorSpriteID = terrainSettings.DarknessIndicatorSpriteID;
			this.darknessIndicatorColor = new Color((int) terrainSettings.DarknessIndicatorColor.X, (int) terrainSettings.DarknessIndicatorColor.Y, (int) terrainSettings.DarknessIndicatorColor.Z, (int) terrainSettings.DarknessIndicatorColor.W);
			this.topLeftBorderID = terrainSettings.TopLeftBorderID;
			this.topRightBorderID = terrainSettings.TopRightBorderID;
			this.topLeftWallBorderID = terrainSettings.TopLeftWallBorderID;
			this.topRightWallBorderID = terrainSettings.TopRightWallBorderID;
			this.leftBorderID = terrainSettings.LeftBorderID;
			this.rightBorderID = terrainSettings.RightBorderID;
			this.leftWallBorderID = terrainSettings.LeftWallBorderID;
			this.rightWallBorderID = terrainSettings.RightWallBorderID;
			this.bottomLeftBorderID = terrainSettings.BottomLeftBorderID;
			this.bottomRightBorderID = terrainSettings.BottomRightBorderID;
			// The copy constructor gives this object its own dictionary, so adding mod entries
			// later never changes the source definition, though the TerrainSprites values
			// themselves stay shared.
			this.terrainSprites = new Dictionary<string, TerrainSprites>(terrainSettings.TerrainSprites);
			this.materialsToStairIDs = new Dictionary<string, string>(terrainSettings.MaterialIDsToStairIDs);
			this.materialsToRampIDs = new Dictionary<string, string>(terrainSettings.MaterialIDsToRampIDs);
			this.materialsToEmbeddedSprites = new Dictionary<string, SpriteDesc[]>(terrainSettings.MaterialIDsToEmbeddedSprites);
			this.airMaterialID = terrainSettings.AirMaterialID;
			this.waterMaterialID = terrainSettings.WaterMaterialID;
			this.rainMaterialID = terrainSettings.RainMaterialID;
			this.lavaMaterialID = terrainSettings.LavaMaterialID;
			this.obsidianMaterialID = terrainSettings.ObsidianMaterialID;
			this.dirtMaterialID = terrainSettings.DirtMaterialID;
			this.clayMaterialID = terrainSettings.ClayMaterialID;
			this.mudMaterialID = terrainSettings.MudMaterialID;
			this.stoneMaterialIDs = new List<string>(terrainSettings.StoneMaterialIDs);
			this.trees = new List<GameLibrary.TerrainSettings.GrowthSettings>(terrainSettings.Trees);
			this.plants = new List<GameLibrary.TerrainSettings.GrowthSettings>(terrainSettings.Plants);
			this.minerals = new List<GameLibrary.TerrainSettings.GrowthSettings>(terrainSettings.Minerals);
		}

		private void AddDefsCommon(GameLibrary.TerrainSettings terrainSettings)
		{
			// First definition wins: if the base maps material X to one sprite set and a mod maps
			// X to another, the base entry is kept and the mod's value is dropped without notice.
			foreach (KeyValuePair<string, TerrainSprites> keyValuePair in terrainSettings.TerrainSprites)
			{
				if (!this.terrainSprites.ContainsKey(keyValuePair.Key))
				{
					this.terrainSprites.Add(keyValuePair.Key, keyValuePair.Value);
				}
			}
			foreach (KeyValuePair<string, string> keyValuePair in terrainSettings.MaterialIDsToStairIDs)
			{
				if (!this.materialsToStairIDs.ContainsKey(keyValuePair.Key))
				{
					this.materialsToStairIDs.Add(keyValuePair.Key, keyValuePair.Value);
				}
			}
			foreach (KeyValuePair<string, string> keyValuePair in terrainSettings.MaterialIDsToRampIDs)
			{
				if (!this.materialsToRampIDs.ContainsKey(keyValuePair.Key))
				{
					this.materialsToRampIDs.Add(keyValuePair.Key, keyValuePair.Value);
				}
			}
			foreach (KeyValuePair<string, SpriteDesc[]> keyValuePair in terrainSettings.MaterialIDsToEmbeddedSprites)
			{
				if (!this.materialsToEmbeddedSprites.ContainsKey(keyValuePair.Key))
				{
					this.materialsToEmbeddedSprites.Add(keyValuePair.Key, keyValuePair.Value);
				}
			}
			// List.Contains makes this a linear scan per ID, which keeps the stone list free of
			// repeats added by mods.
			foreach (string stoneID in terrainSettings.StoneMaterialIDs)
			{
				if (!this.stoneMaterialIDs.Contains(stoneID))
				{
					this.stoneMaterialIDs.Add(stoneID);
				}
			}
			// Appended without any duplicate check, so a growth entry present in both the base and
			// a mod file appears twice in the resulting list.
			this.trees.AddRange(terrainSettings.Trees);
			this.plants.AddRange(terrainSettings.Plants);
			this.minerals.AddRange(terrainSettings.Minerals);
		}

		/// <summary>
		/// Returns null when the material has no embedded sprites, so callers must check before
		/// iterating; a null materialID makes TryGetValue throw ArgumentNullException.
		/// </summary>
		public SpriteDesc[] MaterialToEmbeddedSprite(string materialID)
		{
			SpriteDesc[] spriteDescArray;
			if (this.materialsToEmbeddedSprites.TryGetValue(materialID, out spriteDescArray))
				return spriteDescArray;
			return null;
		}

		/// <summary>
		/// Null means the material has no stair mapping.
		/// </summary>
		public string MaterialToStairID(string materialID)
		{
			string stairID;
			if (this.materialsToStairIDs.TryGetValue(materialID, out stairID))
				return stairID;
			return null;
		}

		/// <summary>
		/// Null means the material has no ramp mapping.
		/// </summary>
		public string MaterialToRampID(string materialID)
		{
			string rampID;
			if (this.materialsToRampIDs.TryGetValue(materialID, out rampID))
				return rampID;
			return null;
		}

		/// <summary>
		/// Returns null for an unknown material rather than throwing, matching the other lookups.
		/// </summary>
		public TerrainSprites TerrainSprite(string materialID)
		{
			TerrainSprites terrainSprites;
			if (this.terrainSprites.TryGetValue(materialID, out terrainSprites))
				return terrainSprites;
			return null;
		}
	}
}
