/*
 * Takes a clipping from the tree in a job's cell, or clears a sapling there. Construction and
 * cancellation work as in the tree-felling job, and serialization adds nothing to the base.
 * Complete acts on whatever the cell embeds and then trains the character.
 */
using System;
using GameLibrary;
using Microsoft.Xna.Framework;
using System.IO;

namespace Game
{
	public sealed class TakeClippingJob : Job
	{
		public TakeClippingJob(Vector3 position) : base(JobType.CutClipping, position, true, 0.25f, 3)
		{
			mAttributeUsed = CharacterAttributeType.Nimbleness;
			mSFX = new SFXEvent("clippings-off-1new", mPosition);
		}

		public TakeClippingJob(BinaryReader reader) : base(reader)
		{
			mSFX = new SFXEvent("clippings-off-1new", mPosition);
		}

		public override void Cancel()
		{
			base.Cancel();
			Map map = GnomanEmpire.Instance.Map;
			MapCell cell = map.GetCell(Position);
			if (cell.HasDesignation())
			{
				cell.ProposedJob = null;
			}
		}

		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);
		}

		public override void Complete(Character character)
		{
			base.Complete(character);
			Map map = GnomanEmpire.Instance.Map;
			MapCell cell = map.GetCell(Position);
			Tree tree = cell.EmbeddedWall as Tree;
			if (tree != null)
			{
				// Unlike felling, a tree with a clipping always yields one here. A tree without
				// one yields nothing, yet the training below still applies.
				if (tree.HasClipping)
				{
					tree.SpawnClipping();
					tree.SpawnFruit();
				}
			}
			else
			{
				Sapling sapling = cell.EmbeddedWall as Sapling;
				if (sapling != null)
				{
					sapling.Deconstruct();
				}
			}
			// The gain applies even when the cell holds neither a tree nor a sapling; a difficulty
			// of 2, for example, adds 1.0.
			character.IncreaseAttribute(CharacterAttributeType.Nimbleness, 0.5f * mDifficulty);
			IncreaseSkills(character);
		}
	}
}
