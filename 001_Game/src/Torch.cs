using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;

namespace Game
{
	/// <summary>
	/// Light source that adds visibility to the cells it reaches and remembers each amount so it
	/// can be taken back exactly.
	/// </summary>
	public sealed class Torch : Construction
	{
		/// <summary>
		/// Per-cell light added by this torch; a cell appears at most once, so its light is counted
		/// once per torch.
		/// </summary>
		Dictionary<MapCell, float> mCellsLit;

		public Torch(Vector3 position, string constructionID, List<Item> components)
			: base(position, constructionID, components)
		{
			mCellsLit = new Dictionary<MapCell, float>();

			CalculateLight();
		} // end of Constructor()

		public Torch(BinaryReader reader, GameEntityManager entMan)
			: base(reader, entMan)
		{
			// Lit cells are not saved, so the map is relit once loading has finished rather than
			// here.
			mCellsLit = new Dictionary<MapCell, float>();
		} // end of Constructor()

		public override void OnSerializationComplete()
		{
			base.OnSerializationComplete();

			// Recast after the base has restored position and definition, since the lit cells are
			// not saved.
			CalculateLight();
		} // end of OnSerializationComplete()

		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);

			// Note:  We are intentionally not serializing the cells that are lit directly
			//        because it would require too much data.  Basically, to have another
			//        option for saving and loading would be more work than just having
			//        this, and slightly increasing the load times.
		} // end of Serialize()

		public override void PrepareForDeletion( bool cleanUp = false )
		{
			base.PrepareForDeletion(cleanUp);

			// Removes this torch's light so the cell totals don't keep light from a torch that is
			// gone.
			UndoCellLighting();
		} // end of PrepareForDeletion()

		public override int TypeID()
		{
			return (int)GameEntityType.Torch;
		} // end of TypeID()

		public override void OnSpawn()
		{
			base.OnSpawn();
		}

		public void CellChanged(Vector3 pos)
		{
			// Get torch effects
			var data = GnomanEmpire.Instance.GameDefs.ConstructionDef(ConstructionID);
			// FuelPerSecond serves here as the light radius; a change is handled only if it lies
			// within it, e.g. radius 5 covers squared distances up to 25.
			var range = (int)data.EffectAmount(ItemEffectType.LightSource);

			var dist = (pos - Position).LengthSquared();

			if(dist <= range * range)
			{
				// Undo before recasting, or each cell would gain this torch's light a second time.
				UndoCellLighting();
				CalculateLight();
			}
		} // end of CellChanged()

		public void CalculateLight()
		{
			var data = GnomanEmpire.Instance.GameDefs.ConstructionDef(ConstructionID);
			// FuelCapacity is the cast distance, which may differ from the FuelPerSecond radius
			// used for strength and change checks.
			CastLight((int)data.EffectAmount(ItemEffectType.LightSource));
		} // end of CalculateLight()

		protected override void VisibleCell(MapCell cell, Vector3 position)
		{
			if(cell == null)
			{
				return;
			}

			// Increase visibility of the tile
			if(!mCellsLit.ContainsKey(cell))
			{
				// Get torch effects
				var data = GnomanEmpire.Instance.GameDefs.ConstructionDef(ConstructionID);
				var light = CalculateVisibility(position, (int)data.EffectAmount(ItemEffectType.LightSource));
				mCellsLit.Add(cell, light);
				cell.Visibility += light;
			}

			cell.IsVisible = true;
		} // end of VisibleCell()

		void UndoCellLighting()
		{
			foreach(var lit in mCellsLit)
			{
				lit.Key.Visibility -= lit.Value;
			}

			mCellsLit.Clear();
		} // end of UndoCellLighting()

		/// <summary>
		/// Called when the wall supporting this torch is deconstructed or gets removed somehow
		/// </summary>
		public override void OnWallRemoved(MapCell cell)
		{
			base.OnWallRemoved(cell);

			// Only torches needing a wall check for support; others stay when a neighbouring wall
			// goes.
			if(mConstructionDef.RequiresSupportWall)
			{
				// The support wall lies one cell along the torch's facing, rotated to map space by
				// its orientation.
				Vector2 offset = GnomanEmpire.Instance.Camera.InverseRotateMapVector(new Vector2(0.0f, 1.0f), this.Orientation);
				MapCell wallCell = GnomanEmpire.Instance.Map.GetCell(Position + new Vector3(offset, 0.0f));
				if(wallCell == null || !wallCell.HasSupport())
				{
					Deconstruct();
				}
			}
		} // end of OnWallRemoved()
	} // end of class Torch
} // end of namespace Game
