using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;

namespace Game
{
	/// <summary>
	/// Same thing as stairs, but build into the floor
	/// </summary>
	public sealed class Scaffolding : Stairs
	{
		public Scaffolding(Vector3 position, string constructionID, List<Item> components)
			: base(position, constructionID, components)
		{
		} // end of Constructor()

		public Scaffolding(BinaryReader reader, GameEntityManager entMan)
			: base(reader, entMan)
		{
		} // end of Constructor()

		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);
		} // end of Serialize()

		public override int TypeID()
		{
			return (int)GameEntityType.Scaffolding;
		} // end of TypeID()

		/// <summary>
		/// Same as Stairs, except the piece is set into the floor of the cell below, not its wall.
		/// </summary>
		public override void OnSpawn()
		{
			Map map = GnomanEmpire.Instance.Map;

			MapCell cell = Cell();
			// Cell below is used unchecked, so scaffolding needs a level beneath it.
			Vector3 pos = new Vector3((int)Position.X, (int)Position.Y, (int)Position.Z - 1);
			MapCell cellBelow = GnomanEmpire.Instance.Map.GetCell(pos);

			// Set cell as containing this object
			cellBelow.SetInFloor(this);
			cell.SetInWall(this);

			// Set the walkability of the tile above this one
			if(cellBelow.NavGraphNode == null)
			{
				map.NavGraph.AddTile(pos);
			}

			// Update connections
			map.NavGraph.ReestablishConnections(Position);

			// This tile may be part of a designation
			if(cell.Designation is Room)
			{
				Room room = cell.Designation as Room;
				room.AddFurniture(this);
			}

			// Add this construction to the fortress's list of constructions
			GnomanEmpire.Instance.Fortress.TrackConstruction(this);
		} // end of OnSpawn()

		public override void OnDelete()
		{
			Map map = GnomanEmpire.Instance.Map;
			MapCell cell = Cell();

			// This tile is no longer walkable
			map.NavGraph.RemoveTile(new Vector3(Position.X, Position.Y, Position.Z - 1));

			// Update connections
			map.NavGraph.ReestablishConnections(Position);

			// This piece might not belong to a room anymore
			if(cell.Designation is Room)
			{
				Room room = cell.Designation as Room;
				room.RemoveFurniture(this);
			}

			// Remove this from the fortress's list of constructions
			GnomanEmpire.Instance.Fortress.StopTrackingConstruction(this);

			MapCell cellBelow = map.GetCell(new Vector3(Position.X, Position.Y, Position.Z - 1));
			if(cellBelow != null)
			{
				while(cellBelow.Objects.Count > 0)
				{
					bool force = false;
					cellBelow.Objects[0].MoveTo(this.Position, force);
				}
			}
		} // end of OnDelete()

		public override void PrepareForDeletion(bool cleanUp = false)
		{
			Map map = GnomanEmpire.Instance.Map;

			MapCell cellBelow = map.GetCell((int)Position.Z - 1, (int)Position.Y, (int)Position.X);
			// Whatever fills the lower cell is cleared first: natural walls removed, embedded
			// constructions, tunnels or workshops deconstructed.
			if (cellBelow.HasWall())
			{
				if (cellBelow.HasNaturalWall())
				{
					GnomanEmpire.Instance.Map.RemoveWall(new Vector3(Position.X, Position.Y, Position.Z - 1));
				}
				else if (cellBelow.EmbeddedWall != null)
				{
					// Constructions are tested first; only non-constructions fall through to the
					// tunnel and workshop checks.
					Construction construction = cellBelow.EmbeddedWall as Construction;

					// Is there an embedded wall that is freestanding?
					if(construction != null)
					{
						construction.Deconstruct();
					}
					else if(cellBelow.EmbeddedWall is GoblinTunnel)
					{
						GoblinTunnel tunnel = cellBelow.EmbeddedWall as GoblinTunnel;
						tunnel.Deconstruct();
					}
					else
					{
						Workshop workshop = cellBelow.EmbeddedWall as Workshop;
						if(workshop != null) 
						{
							workshop.Deconstruct();
						}
					}
				}
			}

			// Runs before the null check below, so a missing lower cell fails on the HasWall call
			// above.
			cellBelow.SetInFloor(null);

			// Reset things
			Cell().SetInWall(null);

			if (cellBelow != null)
			{
				// Objects below are lifted to this position; each MoveTo must remove one or this
				// loops forever.
				while(cellBelow.Objects.Count > 0)
				{
					bool force = false;
					cellBelow.Objects[0].MoveTo(this.Position, force);
				}
			}

			// Base cleanup is last, once the cell below is emptied.
			base.PrepareForDeletion(cleanUp);
		} // end of PrepareForDeletion()

		public override void Draw(SpriteBatch spriteBatch, Vector3 position)
		{
			// Get data for drawing
			GameEntityManager entMan = GnomanEmpire.Instance.EntityManager;
			Map map = GnomanEmpire.Instance.Map;
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;

			// Get color to display
			float lightLevel = Cell().LightLevel;
			Color constructionTintColor = gameDefs.MaterialDef(MaterialID).ConvertColor(lightLevel);
			Color constructionTransparentColor = Darken(SpriteDef.NoTintColor, lightLevel);

			// Get draw position
			var drawPosition = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(position);

			// Get correct sprites based on whether this is the top of bottom
			SpriteDesc[] spriteIDs = mConstructionDef.SpriteIDs;
			// The lower half shows the POWERED state sprites; unlike Stairs, no rotation suffix is
			// added.
			if(position.Z < Position.Z)
			{
				// We want to display the sprite where the "handle" is
				spriteIDs = mConstructionDef.StateSprites[ConstructionState.POWERED];
			}

			foreach(SpriteDesc desc in spriteIDs)
			{
				var spriteID = desc.SpriteID;
				entMan.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteID), drawPosition, desc.MaterialIndex == 0 ? constructionTintColor : constructionTransparentColor);
			}
		} // end of Draw()
	} // end of class Scaffolding
} // end of namespace Game
