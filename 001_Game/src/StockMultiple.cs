/*
 * A composite stocking job that runs several StockItemJob instances as one job. The constructor
 * copies each sub-job's required and claimed components into the base job. When a wheelbarrow is
 * claimed, Claim reorders the claimed components into a nearest-next route. Each Progress call
 * then finishes one sub-job, removes that sub-job's components from the aggregate and moves the
 * job's position to the next sub-job. Drop, gathering and component-position queries go to the
 * sub-job at the head of the list, and Serialize and the reader constructor must keep the same
 * field order.
 */
using System;
using System.Collections.Generic;
using System.IO;

using GameLibrary;

using Microsoft.Xna.Framework;

using Game;

namespace Game
{
	public sealed class StockMultiple : Job
	{
		/// <summary>
		/// Pending sub-jobs in order; Progress takes them from the pooled head index, so that entry
		/// is always the one being worked.
		/// </summary>
		private List<StockItemJob> mStockJobs;

		public StockMultiple(Vector3 position, List<StockItemJob> jobs) : base((JobType)A.ConstantPool.GetInt32(89300), position, A.ConstantPool.GetInt32(89304) != 0, A.ConstantPool.GetSingle(89308), A.ConstantPool.GetInt32(89312), null, A.ConstantPool.GetInt32(89316) != 0)
		{
			this.mStockJobs = jobs;
			// Each sub-job's claimed items are registered through SetNextComponent, so the base
			// job holds the union of all claims.
			foreach (StockItemJob job in this.mStockJobs)
			{
				foreach (JobComponent component in job.RequiredComponents)
				{
					base.RequiredComponents.Add(component);
				}
				foreach (Item claimedComponent in job.ClaimedComponents)
				{
					base.SetNextComponent(claimedComponent);
				}
			}
		}

		public StockMultiple(BinaryReader reader) : base(reader)
		{
			// Reads the count written by Serialize after the base fields, then one StockItemJob
			// per entry, in the same order.
			int count = reader.ReadInt32();
			this.mStockJobs = new List<StockItemJob>(count);
			for (int i = A.ConstantPool.GetInt32(89320); i < count; i += A.ConstantPool.GetInt32(89324))
			{
				this.mStockJobs.Add(new StockItemJob(reader));
			}
		}

		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);
			writer.Write(this.mStockJobs.Count);
			foreach (StockItemJob job in this.mStockJobs)
			{
				job.Serialize(writer);
			}
		}

		public override void Validate()
		{
			base.Validate();
			int index = A.ConstantPool.GetInt32(89224);
			// The index advances only when nothing is removed, because RemoveAt shifts the next
			// sub-job into the current slot; advancing after a removal would skip it.
			while (index < this.mStockJobs.Count)
			{
				this.mStockJobs[index].Validate();
				if (this.mStockJobs[index].ClaimedBy == null)
				{
					this.mStockJobs.RemoveAt(index);
				}
				else
				{
					index += A.ConstantPool.GetInt32(89228);
				}
			}
			// A composite with no remaining claimed sub-jobs has nothing to do, so it clears
			// itself.
			if (this.mStockJobs.Count == 0)
			{
				this.Clear();
			}
		}

		public override void Claim(Character character)
		{
			base.Claim(character);

			this.TryToClaimWheelBarrow();
			// Without a wheelbarrow the claimed components keep their original order.
			if (this.mWheelbarrow == null)
			{
				return;
			}
			// Builds a greedy route: the first stop is the component closest to the wheelbarrow,
			// and each later stop is the component closest to the previous stop. For example, with
			// B 2 units from the wheelbarrow and C 5 units away but 1 unit from B, the route is B
			// then C. Each pick is removed from the claimed list so it cannot be chosen twice.
			List<Item> route = new List<Item>();
			Item item = this.FindClosestComponent(this.mWheelbarrow.Position);
			this.mClaimedComponents.Remove(item);
			route.Add(item);
			while (this.mClaimedComponents.Count > A.ConstantPool.GetInt32(89236))
			{
				item = this.FindClosestComponent(route[route.Count - A.ConstantPool.GetInt32(89232)].Position);
				this.mClaimedComponents.Remove(item);
				route.Add(item);
			}
			this.mClaimedComponents = route;
		}

		/// <summary>
		/// Linear scan using the map's biased squared distance. It returns null if the list is
		/// empty or if no distance is below the pooled starting value.
		/// </summary>
		private Item FindClosestComponent(Vector3 position)
		{
			Item result = null;
			float closest = A.ConstantPool.GetSingle(89240);
			foreach (Item component in this.mClaimedComponents)
			{
				float distance = Map.DistanceSquaredWithBias(component.Position, position);
				if (distance < closest)
				{
					result = component;
					closest = distance;
				}
			}
			return result;
		}

		public override bool Progress(Character character, float dt)
		{
			// Handles one sub-job per call. The sub-job is removed from the list before it is
			// progressed and completed, and its components are then taken out of the aggregate;
			// its claimed items are abandoned.
			if (this.mStockJobs.Count > A.ConstantPool.GetInt32(89244))
			{
				StockItemJob stockItemJob = this.mStockJobs[A.ConstantPool.GetInt32(89248)];
				this.mStockJobs.RemoveAt(A.ConstantPool.GetInt32(89252));
				stockItemJob.Progress(character, dt);
				stockItemJob.Complete(character);
				foreach (JobComponent requiredComponent in stockItemJob.RequiredComponents)
				{
					base.RequiredComponents.Remove(requiredComponent);
				}
				foreach (Item claimedComponent in stockItemJob.ClaimedComponents)
				{
					claimedComponent.Abandon();
					this.ClaimedComponents.Remove(claimedComponent);
				}
				MapCell cell = GnomanEmpire.Instance.Map.GetCell(this.mPosition);
				// The old cell drops its proposal only if that proposal is this job, and only
				// before the job moves to the next sub-job's position, so the old cell is not left
				// pointing at a job that has moved on.
				if (this.mStockJobs.Count > A.ConstantPool.GetInt32(89256))
				{
					if (cell.ProposedJob == this)
					{
						cell.ProposedJob = null;
					}
					this.mPosition = this.mStockJobs[A.ConstantPool.GetInt32(89260)].Position;
				}
				return A.ConstantPool.GetInt32(89264) != 0;
			}
			// With no sub-jobs left, progression is set to difficulty plus dt, which puts it past
			// the difficulty for any positive dt.
			this.mProgression = this.mDifficulty + dt;
			return A.ConstantPool.GetInt32(89268) != 0;
		}

		public override void Complete(Character character)
		{
			base.Complete(character);
			foreach (StockItemJob stockItemJob in this.mStockJobs)
			{
				stockItemJob.Complete(character);
			}
		}

		public override void Cancel()
		{
			base.Cancel();
			MapCell cell = GnomanEmpire.Instance.Map.GetCell(this.mPosition);
			if (cell.ProposedJob == this)
			{
				cell.ProposedJob = null;
			}
			foreach (StockItemJob stockItemJob in this.mStockJobs)
			{
				stockItemJob.Cancel();
			}
		}

		public override void Clear()
		{
			base.Clear();
			foreach (StockItemJob stockItemJob in this.mStockJobs)
			{
				stockItemJob.Clear();
			}
		}

		/// <summary>
		/// Returns claimed components in route order, skipping any already loaded in the
		/// wheelbarrow, and returns null once all are loaded.
		/// </summary>
		public override Item NextComponent()
		{
			foreach (Item claimedComponent in this.mClaimedComponents)
			{
				if (!this.ComponentInWheelbarrow(claimedComponent))
				{
					return claimedComponent;
				}
			}
			return null;
		}

		public override Item NextComponentToDrop()
		{
			if (this.mStockJobs.Count > A.ConstantPool.GetInt32(89272))
			{
				return this.mStockJobs[A.ConstantPool.GetInt32(89276)].NextComponentToDrop();
			}
			return null;
		}

		public override bool AreComponentsGathered()
		{
			if (this.mStockJobs.Count > A.ConstantPool.GetInt32(89280))
			{
				return this.mStockJobs[A.ConstantPool.GetInt32(89284)].AreComponentsGathered();
			}
			return A.ConstantPool.GetInt32(89288) != 0;
		}

		private Vector3 GetCurrentComponentPosition()
		{
			if (this.mStockJobs.Count > A.ConstantPool.GetInt32(89292))
			{
				return this.mStockJobs[A.ConstantPool.GetInt32(89296)].ComponentPosition;
			}
			return base.ComponentPosition;
		}

		public override Vector3 ComponentPosition
		{
			get
			{
				return this.GetCurrentComponentPosition();
			}
		}
	}
}
