/*
 * Fells the tree embedded in a map cell and turns it into items. The position constructor creates
 * a new job and the reader constructor restores a saved one after the base has read its state.
 * Cancel releases the cell's proposed job. Complete plays the break sound, may yield a clipping
 * and fruit, spawns the plant's harvested items, deletes the tree and trains the character.
 */
using GameLibrary;
using Microsoft.Xna.Framework;
using System.IO;

namespace Game
{
	public sealed class FellTreeJob : Job
	{
		public FellTreeJob(Vector3 position) : base(JobType.FellTree, position, true, 0.5f, 3)
		{
			mAttributeUsed = CharacterAttributeType.Fitness;
			mSFX = new SFXEvent("axe-cut-1new", mPosition);
		}

		public FellTreeJob(BinaryReader reader) : base(reader)
		{
			mSFX = new SFXEvent("axe-cut-1new", mPosition);
		}

		public override void Cancel()
		{
			base.Cancel();
			Map map = GnomanEmpire.Instance.Map;
			MapCell cell = map.GetCell(Position);
			// Only a cell that still carries a designation has its proposed job released; any
			// other cell is left as it is.
			if (cell.HasDesignation())
			{
				cell.ProposedJob = null;
			}
		}

		public override void Complete(Character character)
		{
			base.Complete(character);
			GnomanEmpire.Instance.AudioManager.FireSFXEvent3D("tree-break-1", mPosition);
			GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
			Map map = GnomanEmpire.Instance.Map;
			MapCell cell = map.GetCell(Position);
			Tree tree = cell.EmbeddedWall as Tree;
			if (tree != null)
			{
				// NextDouble returns a value in [0,1), so a tree with a clipping yields one about
				// one time in twenty.
				if (tree.HasClipping && GnomanEmpire.Instance.Rand.NextDouble() < 0.05000000074505806)
				{
					tree.SpawnClipping();
					tree.SpawnFruit();
				}
				GameLibrary.PlantDef plantDef = GnomanEmpire.Instance.GameDefs.PlantDefFromMaterial(tree.MaterialID);
				PlantDef.HarvestedItem[] harvestedItems = plantDef.HarvestedItems;
				for (int i = 0; i < harvestedItems.Length; i++)
				{
					PlantDef.HarvestedItem harvestedItem = harvestedItems[i];
                    GnomanEmpire.Instance.Fortress.CreateItem(new Item(Position, harvestedItem.ItemID, harvestedItem.MaterialID));
				}
				entityManager.DeleteEntityImmediate(tree);
				// Training happens only when a tree was present; for example, a difficulty of 2
				// raises Nimbleness by 1.0.
				character.IncreaseAttribute(CharacterAttributeType.Nimbleness, 0.5f * mDifficulty);
				IncreaseSkills(character);
			}
		}
	}
}
