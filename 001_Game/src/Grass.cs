/*
 * Grass is an entity that claims the embedded floor of its cell and draws a randomly chosen,
 * weighted sprite group with detail sprites on top. On a ramp it also claims the cell offset by
 * Constants.Map.HALF_CELL_HEIGHT in Z, and drawing is left to DrawGrassRamp. Under a roof it stays
 * on the update list and loses care time in daylight outside winter until it deletes itself.
 * Nearby floor and wall changes put it back on the update list. Loading matches old per-layer tile
 * IDs to sprite groups by name, then waits for OnSerializationComplete to drop any grass its cell
 * no longer points to.
 */
using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.IO;

namespace Game
{
	public sealed partial class Grass : GameEntity
	{
		/// <summary>
		/// Countdown that starts at Constants.GrassCareThreshold and is reduced by dt in Update,
		/// but only in daylight and outside winter. Once it falls below zero the grass deletes
		/// itself.
		/// </summary>
		private float m_GrassCare;
		/// <summary>
		/// Base sprite group, drawn tinted with the grass material colour.
		/// </summary>
		private SpriteDesc[] m_SpriteIDs;
		/// <summary>
		/// Detail sprite group, drawn with the shadow colour and m_Effects. Entries whose ID is
		/// "Clear" are skipped.
		/// </summary>
		private SpriteDesc[] m_Details;
		/// <summary>
		/// Horizontal flip with a 50% chance. It is not serialized, so it is rolled again on every
		/// load.
		/// </summary>
		private SpriteEffects m_Effects;

		public Grass(Vector3 position)
			: base(position)
		{
			m_GrassCare = Constants.GrassCareThreshold;
			m_Effects = SpriteEffects.None;

			if (GnomanEmpire.Instance.Rand.NextDouble() > 0.5)
			{
				m_Effects = SpriteEffects.FlipHorizontally;
			}

			GrassSettings settings = GnomanEmpire.Instance.GameDefs.GrassSettings;
			m_SpriteIDs = PickSprites(settings.SpriteIDs);
			m_Details = PickSprites(settings.Details);
		}

		/// <summary>
		/// Reads must follow the order Serialize writes: base data, care value, then the sprite
		/// group and the detail group, each as a count followed by its entries. Saves older than
		/// Grass_WeightedSpriteRefactor hold a single int per group instead.
		/// </summary>
		public Grass(BinaryReader reader, GameEntityManager entMan)
			: base(reader, entMan)
		{
			m_GrassCare = reader.ReadSingle();

			// Older saves stored one tile ID per layer. The matching weighted sprite group is
			// found by its name; if none matches, a group is picked as for new grass.
			if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)SaveFlag.Grass_WeightedSpriteRefactor)
			{
				GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
				m_SpriteIDs = null;
				// The stored int is cast to TileID, and its enum name is matched against the
				// sprite IDs of each weighted group. The whole group containing the first match is
				// taken.
				string spriteID = ((TileID)reader.ReadInt32()).ToString();
				foreach (WeightedSprite weightedSprite in gameDefs.GrassSettings.SpriteIDs)
				{
					foreach (SpriteDesc sprite in weightedSprite.Sprites)
					{
						if (sprite.SpriteID == spriteID)
						{
							m_SpriteIDs = weightedSprite.Sprites;
							break;
						}
					}

					// The inner break only leaves the sprite loop; this one stops the search over
					// groups once a match is found.
					if (m_SpriteIDs != null) break;
				}

				if (m_SpriteIDs == null)
				{
					// An empty array stands in when no groups exist, so Serialize and Draw can
					// still iterate.
					m_SpriteIDs = PickSprites(gameDefs.GrassSettings.SpriteIDs) ?? new SpriteDesc[0];
				}
			}
			else
			{
				int count = reader.ReadInt32();
				m_SpriteIDs = new SpriteDesc[count];
				for (int ndx = 0; ndx < count; ++ndx )
				{
					m_SpriteIDs[ndx] = new SpriteDesc(reader, GnomanEmpire.Instance.LoadingSaveVersion);
				}
			}

			if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)SaveFlag.Grass_WeightedSpriteRefactor)
			{
				GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
				m_Details = null;
				int detailID = reader.ReadInt32();
				string detailFlag;
				// This ID is mapped to "Clear", which Draw skips, so such saves get no visible
				// detail.
				if (detailID == (int)TileID.Recruit_Sit_S)
				{
					// no longer used
					detailFlag = "Clear";
				}
				else
				{
					detailFlag = ((TileID)detailID).ToString();
				}

				foreach (WeightedSprite weightedSprite in gameDefs.GrassSettings.Details)
				{
					foreach (SpriteDesc sprite in weightedSprite.Sprites)
					{
						if (sprite.SpriteID == detailFlag)
						{
							m_Details = weightedSprite.Sprites;
							break;
						}
					}

					if (m_Details != null) break;
				}

				if (m_Details == null)
				{
					m_Details = PickSprites(gameDefs.GrassSettings.Details) ?? new SpriteDesc[0];
				}
			}
			else
			{
				int count = reader.ReadInt32();
				m_Details = new SpriteDesc[count];
				for (int ndx = 0; ndx < count; ++ndx)
				{
					m_Details[ndx] = new SpriteDesc(reader, GnomanEmpire.Instance.LoadingSaveVersion);
				}
			}

			// The flip is rolled again because it is not part of the save data.
			if(GnomanEmpire.Instance.Rand.NextDouble() > 0.5)
			{
				m_Effects = SpriteEffects.FlipHorizontally;
			}

			// The embedded-floor check needs every loaded entity in place, so it is deferred to
			// OnSerializationComplete.
			entMan.AddToSerializationFinishedCallback(this);
		}

		public override void OnSerializationComplete()
		{
			base.OnSerializationComplete();

			// When another entity now holds this cell's embedded floor, this grass is removed at
			// once, leaving one grass per cell after a load.
			if (Cell().EmbeddedFloor != this)
			{
				// we are no longer the right grass entity
				GnomanEmpire.Instance.EntityManager.DeleteEntityImmediate(this);
			}
		}

		/// <summary>
		/// Always writes the newer format: each group as its length followed by its entries. The
		/// flip is not written.
		/// </summary>
		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);
			writer.Write(m_GrassCare);

			writer.Write(m_SpriteIDs.Length);
			foreach (SpriteDesc desc in m_SpriteIDs)
			{
				desc.Serialize(writer);
			}

			writer.Write(m_Details.Length);
			foreach (SpriteDesc desc in m_Details)
			{
				desc.Serialize(writer);
			}
		}

		public override int TypeID()
		{
			return (int)GameEntityType.Grass;
		}

		public override string Name()
		{
			return "Grass";
		}

		/// <summary>
		/// Claims the embedded floor of its own cell, plus the cell offset in Z when it stands on a
		/// ramp. PrepareForDeletion releases both.
		/// </summary>
		public override void OnSpawn()
		{
			Cell().EmbeddedFloor = this;

            Map map = GnomanEmpire.Instance.Map;
            if( map.GetCell( Position ).HasRamp() )
            {
                map.GetCell((int)Position.Z - Constants.Map.HALF_CELL_HEIGHT, (int)Position.Y, (int)Position.X).EmbeddedFloor = this;
            }

			// Grass under the open sky is not added, since it never loses care.
			if(ShouldBeInUpdateList())
			{
				GnomanEmpire.Instance.EntityManager.AddToUpdateList(this);
			}
		}

        /// <summary>
        /// Cleanup of the floor links happens in PrepareForDeletion, so nothing is left to do here.
        /// </summary>
        public override void OnDelete()
        { }

		public override void PrepareForDeletion( bool cleanUp=false )
		{
            MapCell cell = Cell();
			// Clears the link only while it still points to this grass, so a newer floor entity in
			// the cell is left alone.
			if (cell.EmbeddedFloor == this)
			{
				cell.SetInFloor(null);
			}

            Map map = GnomanEmpire.Instance.Map;
            // The offset cell is checked even without a ramp; GetCell can return null here, which
            // is tested below.
            MapCell overMapCell = map.GetCell( (int)Position.Z - Constants.Map.HALF_CELL_HEIGHT, (int)Position.Y, (int)Position.X );
            if( null != overMapCell )
            {
                if (overMapCell.EmbeddedFloor == this)
                {
                    overMapCell.SetInFloor(null);
                }
            }

			base.PrepareForDeletion(cleanUp);
		}

		public override void Draw(SpriteBatch spriteBatch, Vector3 position)
		{
			// Ramp cells are not drawn here; DrawGrassRamp draws them from state sprites.
			if (Cell().HasRamp())
			{
				return;
			}

			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			Map map = GnomanEmpire.Instance.Map;

			MaterialProperty material = gameDefs.MaterialDef(gameDefs.GrassSettings.GrassMaterialID);
			// Light is read from the cell at the position passed in, not from Cell().
			float lightLevel = map.GetCell(position).LightLevel;
			Color color = material.ConvertColor(lightLevel);
			Color shadowColor = Darken(SpriteDef.NoTintColor, lightLevel);
			Vector2 screenPos = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(position);

			GameEntityManager entMan = GnomanEmpire.Instance.EntityManager;
			foreach (SpriteDesc desc in m_SpriteIDs)
			{
				entMan.DrawObjectIsoTile(
					spriteBatch, 
					gameDefs.SpriteDef(desc.SpriteID), 
					screenPos, 
					color);
			}

			foreach(SpriteDesc desc in m_Details)
			{
				if(desc.SpriteID == "Clear")
				{
					continue;
				}

				entMan.DrawObjectIsoTile(
					spriteBatch,
					gameDefs.SpriteDef(desc.SpriteID),
					screenPos,
					shadowColor,
					m_Effects,
					0.0f);
			}

			base.Draw(spriteBatch, position);
        }

        /// <summary>
        /// Draws the sprites under StateSprites["ramp"] at the given position. Sprites with
        /// MaterialIndex 1 use the shadow colour and the rest use the grass material colour; when
        /// no prefix applies, nothing is drawn.
        /// </summary>
        public void DrawGrassRamp(SpriteBatch spriteBatch, Vector3 position)
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;
            MaterialProperty material = gameDefs.MaterialDef(gameDefs.GrassSettings.GrassMaterialID);

            float lightLevel = map.GetCell(position).LightLevel;
            Color color = material.ConvertColor(lightLevel);
            Color shadowColor = Darken(SpriteDef.NoTintColor, lightLevel);
            Vector2 screenPos = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(position);
            
            string prefix = GetGrassStatePrefix(position);
            if (prefix == "")
            {
                return;
            }
            
            GameEntityManager entMan = GnomanEmpire.Instance.EntityManager;
            foreach (SpriteDesc desc in gameDefs.GrassSettings.StateSprites[prefix])
            {
                entMan.DrawObjectIsoTile(
                    spriteBatch,
                    gameDefs.SpriteDef(desc.SpriteID),
                    screenPos,
                    desc.MaterialIndex == 1 ? shadowColor : color);
            }
        }

        public override void Update( float dt )
        {
            base.Update( dt );

			// An entity that is now outside leaves the update list until a neighbour change adds
			// it back.
			if(!ShouldBeInUpdateList())
			{
				GnomanEmpire.Instance.EntityManager.RemoveFromUpdateList(this);
				return;
			}

            if (GnomanEmpire.Instance.Region.Season() == Season.Winter)
            {
                return;
            }

            if (GnomanEmpire.Instance.Region.OutsideLight > 0)
            {
                // Example: with care at 1.0 and dt of 0.25, the fourth daylight update reaches 0,
                // which is not yet below zero, and the fifth reaches -0.25 and removes the grass.
                m_GrassCare -= dt;

                if (m_GrassCare < 0.0f)
                {
					RemoveGrass();
					GnomanEmpire.Instance.EntityManager.RemoveFromUpdateList(this);
                }
            }
        }

		/// <summary>
		/// Weighted random choice that returns the Sprites of one group, or null for an empty list.
		/// </summary>
		private SpriteDesc[] PickSprites(List<WeightedSprite> descs)
		{
			if (descs.Count == 0) return null;

			float totalWeight = 0.0f;
			foreach (WeightedSprite ws in descs)
			{
				totalWeight += ws.Weight;
			}

			// Example: weights 1 and 3 give a total of 4. A roll of 0.5 is below the running total
			// 1 and picks the first group; a roll of 2.2 passes 1 but is below 4 and picks the
			// second.
			float roll = (float)GnomanEmpire.Instance.Rand.NextDouble() * totalWeight;

			float testWeight = 0.0f;
			foreach (WeightedSprite ws in descs)
			{
				testWeight += ws.Weight;
				if (roll < testWeight)
				{
					return ws.Sprites;
				}
			}

			// Reached only when the roll is below no running total, as when every weight is zero:
			// a roll of 0 is never below 0.
			return null;
		}

		/// <summary>
		/// True only for a non-null cell that meets every condition: its floor is the grow-on
		/// material, it has no embedded floor, no natural wall, no Tree or Crop embedded wall, no
		/// ramp of another material, and no liquid.
		/// </summary>
		private bool IsValidEmbeddedFloor(MapCell cell)
		{
			if (cell == null)
			{
				return false;
			}

			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;

			if (cell.Floor != gameDefs.IndexOfMaterial(gameDefs.GrassSettings.GrownOnMaterialID) || cell.HasEmbeddedFloor())
			{
				return false;
			}

			if (cell.HasNaturalWall())
			{
				return false;
			}

			if (cell.HasEmbeddedWall())
			{
				if (cell.EmbeddedWall is Tree)
				{
					return false;
				}

				if (cell.EmbeddedWall is Crop)
				{
					return false;
				}
			}

			if (cell.HasRamp())
			{
				if (cell.Ramp.MaterialID != gameDefs.GrassSettings.GrownOnMaterialID)
				{
					return false;
				}
			}

			if (cell.Liquid != null)
			{
				return false;
			}

			return true;
		}

		public override void OnWallRemoved(MapCell cell)
		{
			base.OnWallRemoved(cell);

			// Wakes the grass only when the cell that lost a wall could now hold grass.
			if (IsValidEmbeddedFloor(cell))
			{
				GnomanEmpire.Instance.EntityManager.AddToUpdateList(this);
			}
		}

		public override void OnFloorRemoved(MapCell cell)
		{
			// Losing the floor under itself deletes the grass. Floor loss in another cell only
			// puts it back on the update list.
			if (cell == Cell())
			{
				GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
			}
			else
			{
				GnomanEmpire.Instance.EntityManager.AddToUpdateList(this);
			}

			base.OnFloorRemoved(cell);
		}

		public override void OnFloorAdded(MapCell cell)
		{
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			// Wakes the grass only when the newly added floor is the material grass grows on.
			if (cell.Floor == gameDefs.IndexOfMaterial(gameDefs.GrassSettings.GrownOnMaterialID))
			{
				GnomanEmpire.Instance.EntityManager.AddToUpdateList(this);
			}

			base.OnFloorAdded(cell);
		}

		/// <summary>
		/// Grass wears away only where no daylight reaches it, so only grass under a roof needs
		/// updates.
		/// </summary>
		private bool ShouldBeInUpdateList()
		{
			return !Cell().Outside;
		}

		private void RemoveGrass()
		{
			GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
		}

		/// <summary>
		/// Grass on a ramp is drawn with the "ramp" state sprites; elsewhere no state applies.
		/// </summary>
		private string GetGrassStatePrefix(Vector3 position)
		{
			if (GnomanEmpire.Instance.Map.GetCell(position).HasRamp() && GnomanEmpire.Instance.GameDefs.GrassSettings.StateSprites != null && GnomanEmpire.Instance.GameDefs.GrassSettings.StateSprites.ContainsKey("ramp"))
			{
				return "ramp";
			}
			return "";
		}
	}
}
