/*
 * Scatters trees or crops across the ground surface from a start column, spreading randomly in X
 * and Y. Iterate steps 1 or 2 cells in each direction, using GetSurfaceGenPosition to drop each
 * column to its first cell with natural floor. CantGenerate places plants there, and it turns
 * ramps on the grass-growing material into Grass. The seeded rnd is consumed in a fixed order, so
 * the same seed on the same map reproduces the same layout.
 */
using System;

using Microsoft.Xna.Framework;

namespace Game
{
	public sealed class PlantCluster
	{
		private Random rnd;
		private string materialID;
		/// <summary>
		/// Picks whether CantGenerate spawns Tree entities (on grove floor) or Crop entities (on
		/// farm floor).
		/// </summary>
		private bool tree;

		public PlantCluster(int seed, bool isTree)
		{
			this.rnd = new Random(seed);
			this.tree = isTree;
		}

		public void Generate(Vector3 startPos, int minSize, int maxSize, string material)
		{
			int max = rnd.Next(minSize, maxSize);

			this.materialID = material;

			// Each GetIndent call draws a new offset, so the four first steps can have different
			// lengths.
			Iterate(new Vector3(startPos.X + GetIndent(), startPos.Y, startPos.Z), startPos, max);
			Iterate(new Vector3(startPos.X - GetIndent(), startPos.Y, startPos.Z), startPos, max);
			Iterate(new Vector3(startPos.X, startPos.Y + GetIndent(), startPos.Z), startPos, max);
			Iterate(new Vector3(startPos.X, startPos.Y - GetIndent(), startPos.Z), startPos, max);
		}

		private void Iterate(Vector3 pos, Vector3 origin, int iter)
		{
			Vector3 gnomePos = GetSurfaceGenPosition(pos);
			bool gen = rnd.NextDouble() > 0.6;

			// Here a true result from CantGenerate means stop; a cell with a wall, liquid or no
			// surface ends the branch.
			if (gen || iter == 0 || CantGenerate(gnomePos))
			{
				return;
			}

			Vector3[] dirs = new Vector3[]
			{
				new Vector3(pos.X - GetIndent(), pos.Y, pos.Z),
				new Vector3(pos.X + GetIndent(), pos.Y, pos.Z),
				new Vector3(pos.X, pos.Y + GetIndent(), pos.Z),
				new Vector3(pos.X, pos.Y - GetIndent(), pos.Z)
			};

			foreach (Vector3 dir in dirs)
			{
				// Offsets are redrawn, so this only blocks a step back when the same 1 or 2 is
				// drawn again.
				if (dir != origin)
				{
					Iterate(dir, pos, iter - 1);
				}
			}
		}

		private int GetIndent()
		{
			// Next(2) returns 0 or 1, so steps are 1 or 2 cells.
			return 1 + rnd.Next(2);
		}

		/// <summary>
		/// Gets a position that will be suitable to generate a plant (tree or crop) with.
		/// This is done by moving the suggested position down until it is right above material ground.
		/// </summary>
		/// <param name="pos">Initial position suggestion.</param>
		private Vector3 GetSurfaceGenPosition(Vector3 pos)
		{
			Map map = GnomanEmpire.Instance.Map;
			// Only X and Y are kept; the search always starts at Z 0 and goes up in Z.
			Vector3 genPos = new Vector3(pos.X, pos.Y, 0f);
			MapCell cell = map.GetCell(genPos);
			while (cell != null && !cell.HasNaturalFloor())
			{
				genPos.Z += 1;
				cell = map.GetCell(genPos);
			}
			if (cell == null) //too high up if it doesn't hit (probably never happens)
			{
				// If the column runs off the map, this backs up to the last valid Z.
				genPos.Z -= 1;
			}

			return genPos;
		}

		private bool CantGenerate(Vector3 pos)
		{
			Map map = GnomanEmpire.Instance.Map;
			// The position is searched again, which gives the same result because only X and Y are
			// used.
			Vector3 gnomePos = GetSurfaceGenPosition(pos);
			MapCell cell = map.GetCell(gnomePos);
			if (cell != null)
			{
				if (!cell.HasEmbeddedWall())
				{
					if (cell.Liquid == null)
					{
						GameEntityManager ge = GnomanEmpire.Instance.EntityManager;
						GameDefs gd = GnomanEmpire.Instance.GameDefs;

						// The ramp is replaced by Grass before the plant check, so the same cell
						// can also get a tree or crop.
						if (cell.HasRamp())
						{
							if (cell.Floor == gd.IndexOfMaterial(gd.GrassSettings.GrownOnMaterialID))
							{
								ge.DeleteEntityImmediate(cell.Ramp);
								ge.SpawnEntityImmediate(new Grass(gnomePos));
							}
						}

						if (tree)
						{
							if (cell.Floor == gd.IndexOfMaterial(gd.DesignationSettings.GroveMaterialID))
							{
								ge.SpawnEntityImmediate(new Tree(gnomePos, materialID));
							}
						}
						else
						{
							if (cell.Floor == gd.IndexOfMaterial(gd.DesignationSettings.FarmMaterialID))
							{
								ge.SpawnEntityImmediate(new Crop(gnomePos, materialID, false ));
							}
						}
						// Returns false for any open, dry surface cell, whether or not a plant was
						// spawned, so spreading continues.
						return false;
					}
				}
			}
			return true;
		}
	}
}
