/*
 * A Mineral is an embedded-wall entity that carries a material ID string; its display name comes
 * from that material's definition. Deleting it creates an item at its position, whose type is
 * chosen from the material type, and clears the cell's embedded wall. Loading converts material
 * IDs stored by older save versions into the current string form.
 */
using Game.GUI;
using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.IO;

namespace Game
{
	public sealed class Mineral : GameEntity
	{
		/// <summary>
		/// Material ID string. It selects the name, the drawing colour, the embedded sprites and
		/// the item dropped on deletion.
		/// </summary>
		private string m_MaterialID;

		public Mineral(Vector3 position, string materialID)
			: base(position)
		{
			m_MaterialID = materialID;
		}

		public Mineral(BinaryReader reader, GameEntityManager entMan)
			: base(reader, entMan)
		{
			// Version chain: before MaterialID_Converted the ID was an int. Until
			// MaterialID_Reconverted it was a string in an older naming, converted by the Pre76 or
			// Pre78 function. Newer saves store the current string as is.
			if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)SaveFlag.MaterialID_Converted)
			{
				m_MaterialID = Map.ConvertMaterialID(reader.ReadInt32());
			}
			else if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)SaveFlag.MaterialIDStringSerialized)
			{
				m_MaterialID = Map.ConvertMaterialID_Pre76(reader.ReadString());
			}
			else if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)SaveFlag.MaterialID_Reconverted)
			{
				m_MaterialID = Map.ConvertMaterialID_Pre78(reader.ReadString());
			}
			else
			{
				m_MaterialID = reader.ReadString();
			}
		}

		public string MaterialID
		{
			get { return m_MaterialID; }
		}

		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);
			writer.Write(m_MaterialID);
		}

		public override int TypeID()
		{
			return (int)GameEntityType.Mineral;
		}

		public override string Name()
		{
			MaterialProperty material = GnomanEmpire.Instance.GameDefs.MaterialDef(m_MaterialID);
			return material.Name;
		}

		public override void OnSpawn()
		{
			Cell().EmbeddedWall = this;
		}

		public override void OnDelete()
		{
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			ItemSettings itemSettings = gameDefs.ItemSettings;
			// The item is created before the embedded-wall link is cleared, and uses the same
			// material as this mineral.
			GnomanEmpire.Instance.Fortress.CreateItem(
				new Item(Position, itemSettings.MaterialTypeToItemID(gameDefs.MaterialDef(m_MaterialID).Type), m_MaterialID));
			Cell().EmbeddedWall = null;
		}

		public override void Draw(SpriteBatch spriteBatch, Vector3 position)
		{
			Map map = GnomanEmpire.Instance.Map;
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			MapCell cell = Cell();

			Color color = gameDefs.MaterialDef(m_MaterialID).ConvertColor(cell.LightLevel);
			Color shadowColor = Darken(SpriteDef.NoTintColor, cell.LightLevel);
			Vector2 screenPos = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(Position);

			// Nothing is drawn unless the mineral's cell still has a wall, or when TerrainSettings
			// has no embedded sprites for this material.
			if (!map.GetCell(Position).HasWall())
			{
				return;
			}

			SpriteDesc[] spriteIDs = gameDefs.TerrainSettings.MaterialToEmbeddedSprite(m_MaterialID);
			if (spriteIDs == null)
			{
				return;
			}

			GameEntityManager entMan = GnomanEmpire.Instance.EntityManager;
			foreach (SpriteDesc desc in spriteIDs)
			{
				entMan.DrawObjectIsoTile(
					spriteBatch,
					gameDefs.SpriteDef(desc.SpriteID),
					screenPos,
					desc.MaterialIndex == 1 ? shadowColor : color);
			}

			base.Draw(spriteBatch, position);
		}

	}
}
