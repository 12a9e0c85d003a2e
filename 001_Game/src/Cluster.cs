/*
 * Grows a random blob of Mineral entities through stone from a start cell, stepping one cell at a
 * time along X and Y at a fixed Z. Generate picks the depth and stores the material, then Iterate
 * recurses outward. CantGenerate spawns each mineral and tells Iterate whether to keep spreading.
 */
using GameLibrary;
using System;

using Microsoft.Xna.Framework;

namespace Game
{
	public sealed class Cluster
	{
		private Random rnd;
		private string materialID;

		public Cluster(int seed)
		{
			this.rnd = new Random(seed);
		}

		public void Generate(Vector3 startPos, int minSize, int maxSize, string materialID)
		{
			// Random.Next excludes the upper bound, so sizes 3 and 6 give a depth of 3 to 5.
			int max = rnd.Next(minSize, maxSize);

			this.materialID = materialID;

			Iterate(new Vector3(startPos.X + 1.0f, startPos.Y, startPos.Z), startPos, max);
			Iterate(new Vector3(startPos.X - 1.0f, startPos.Y, startPos.Z), startPos, max);
			Iterate(new Vector3(startPos.X, startPos.Y + 1.0f, startPos.Z), startPos, max);
			Iterate(new Vector3(startPos.X, startPos.Y - 1.0f, startPos.Z), startPos, max);
		}

		private void Iterate(Vector3 pos, Vector3 origin, int iter)
		{
			// About 40% of calls end their branch here.
			bool gen = rnd.NextDouble() > 0.6;

			// Because of short-circuiting, CantGenerate and its spawn run only after the roll and
			// depth checks pass; a false result (out of bounds or not stone) stops the branch.
			if (gen || iter == 0 || !CantGenerate(pos))
			{
				return;
			}

			Vector3[] dirs = new Vector3[]
			{
				new Vector3(pos.X - 1.0f, pos.Y, pos.Z),
				new Vector3(pos.X + 1.0f, pos.Y, pos.Z),
				new Vector3(pos.X, pos.Y + 1.0f, pos.Z),
				new Vector3(pos.X, pos.Y - 1.0f, pos.Z)
			};

			foreach (Vector3 dir in dirs)
			{
				// This stops a branch from stepping straight back to the cell it came from.
				if (dir != origin)
				{
					Iterate(dir, pos, iter - 1);
				}
			}
		}

		private bool CantGenerate(Vector3 pos)
		{
			Map map = GnomanEmpire.Instance.Map;

			if (map.InBounds(pos))
			{
				MapCell cell = map.GetCell(pos);
				MaterialProperty wall = GnomanEmpire.Instance.GameDefs.MaterialDef(cell.Wall);
				if (wall.Type != MaterialType.Stone)
				{
					return false;
				}

				// A stone cell that already has an embedded wall gets no new mineral, but growth
				// still continues through it.
				if (!cell.HasEmbeddedWall())
				{
					GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(new Mineral(pos, materialID));
				}
			}
			else
			{
				return false;
			}

			return true;
		}
	}
}
