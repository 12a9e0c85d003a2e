using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;

namespace Game
{
	/// <summary>
	/// Spans two levels: this cell and the cell below, which is made walkable so the levels
	/// connect.
	/// </summary>
	public class Stairs : Construction
	{
		/// <summary>Levels between stairs and the cell they lead to.</summary>
		public const int STAIR_DIFF_Z = 1;

		public Stairs(Vector3 position, string constructionID, List<Item> components)
			: base(position, constructionID, components)
		{
		} // end of Constructor()

		public Stairs(BinaryReader reader, GameEntityManager entMan)
			: base(reader, entMan)
		{
		} // end of Constructor()

		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);
		} // end of Serialize()

		public override int TypeID()
		{
			return (int)GameEntityType.Stairs;
		} // end of TypeID()

		public override void OnSpawn()
		{
			Map map = GnomanEmpire.Instance.Map;

			MapCell cell = Cell();
			Vector3 pos = new Vector3( (int)Position.X, (int)Position.Y, (int)Position.Z - 1 );
			// The cell below is used without a null check, so stairs must not sit on the bottom
			// level.
			MapCell cellBelow = GnomanEmpire.Instance.Map.GetCell(pos);

			// Set cell as containing this object
			cellBelow.SetInWall( this );
			cell.SetInWall(this);

			// Set the walkability of the tile above this one
			if( cellBelow.NavGraphNode == null)
			{
				// The lower tile gets a node only if it has none, so an existing node is not added
				// twice.
				map.NavGraph.AddTile( pos );
			}

			// Update connections
			map.NavGraph.ReestablishConnections( Position );

			// This tile may be part of a designation
			if( cell.Designation is Room )
			{
				Room room = cell.Designation as Room;
				room.AddFurniture( this );
			}

			// Add this construction to the fortress's list of constructions
			GnomanEmpire.Instance.Fortress.TrackConstruction(this);
		} // end of OnSpawn()

		public override void OnDelete()
		{
			Map map = GnomanEmpire.Instance.Map;
			MapCell cell = Cell();

			// This tile is no longer walkable
			map.NavGraph.RemoveTile( new Vector3( Position.X, Position.Y, Position.Z - 1));

			// Update connections
			map.NavGraph.ReestablishConnections( Position );

			// This piece might not belong to a room anymore
			if( cell.Designation is Room )
			{
				Room room = cell.Designation as Room;
				room.RemoveFurniture( this );
			}

			// Remove this from the fortress's list of constructions
			GnomanEmpire.Instance.Fortress.StopTrackingConstruction(this);

			MapCell cellBelow = map.GetCell(new Vector3(Position.X, Position.Y, Position.Z - 1));
			if( cellBelow != null )
			{
				// Each MoveTo is expected to take the object out of the lower cell; otherwise this
				// loop never ends.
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

			// Reset things
			cellBelow.SetInWall(null);
			Cell().SetInWall(null);

			if(cellBelow != null)
			{
				while(cellBelow.Objects.Count > 0)
				{
					bool force = false;
					cellBelow.Objects[0].MoveTo(this.Position, force);
				}
			}

			// Base cleanup runs last, after both cells are cleared and objects moved up.
			base.PrepareForDeletion(cleanUp);
		} // end of PrepareForDeletion()

		public override void Draw( SpriteBatch spriteBatch, Vector3 position )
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
			// Drawing the lower cell uses the POWERED state sprites as the bottom half.
			if( position.Z < Position.Z )
			{
				// We want to display the sprite where the "handle" is
				spriteIDs = mConstructionDef.StateSprites[ConstructionState.POWERED];
			}

			foreach(SpriteDesc desc in spriteIDs)
			{
				var spriteID = desc.SpriteID;
				// Sprites carry a rotation suffix for orientation; Scaffolding draws without it.
				spriteID += GnomanEmpire.Instance.Camera.RotationSpriteSuffix(Orientation);
				entMan.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteID), drawPosition, desc.MaterialIndex == 0 ? constructionTintColor : constructionTransparentColor);
			}
		} // end of Draw()
	} // end of class Stairs
} // end of namespace Game
