/*
 * Runs a smelting workshop that hands out at most one SmeltItemJob at a time, held in selectedJob
 * along with jobSelectedIndex, the queue entry it came from. GetJob keeps or re-checks the current
 * job, then scans JobQueue in order, and finally, if AutoSmeltWornItems is set, falls back to
 * smelting the nearest worn equipment. JobComplete, MoveJob, CancelJob and RemoveJob clear that
 * shared selection so the next GetJob picks a job again. Only the index and the auto flag are
 * saved; selectedJob is recovered from the map after loading.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using GameLibrary;
using Microsoft.Xna.Framework;

namespace Game
{
	/// <summary>
	/// Used to smelt items into their material forms.
	/// </summary>
	public sealed class Smelter : Workshop
	{
		/// <summary>
		/// Index into JobQueue of the entry that produced selectedJob; -1 marks a worn-item job,
		/// and resets set it to 0.
		/// </summary>
		int jobSelectedIndex = 0;
		SmeltItemJob selectedJob = null;
		bool autoSmeltWornItems = false;
		/// <summary>
		/// Creates a smelter at the given position.
		/// </summary>
		/// <param name="pos">Position of the workshop.</param>
		/// <param name="components">Items the workshop is built from.</param>
		public Smelter(Vector3 pos, List<Item> components)
			: base(pos, GnomanEmpire.Instance.GameDefs.WorkshopSettings.SmelterID, components)
		{
			jobSelectedIndex = 0;
			selectedJob = null;
			autoSmeltWornItems = false;
		}

		/// <summary>
		/// For deserialization.
		/// </summary>
		/// <param name="reader">Reader.</param>
		public Smelter(BinaryReader reader, GameEntityManager entMan)
			: base(reader, entMan) 
		{
			jobSelectedIndex = reader.ReadInt32();
			// Older saves lack this flag, so it is read only from the milestone version on; the
			// read order must match Serialize.
			if (GnomanEmpire.Instance.LoadingSaveVersion >= Map.SERIALIZATION_MILESTONE_1_3_STARTING_AT_BUG)
			{
				autoSmeltWornItems = reader.ReadBoolean();
			}
			else
			{
				autoSmeltWornItems = false;
			}
		}

		public bool AutoSmeltWornItems
		{
			get { return autoSmeltWornItems; }
			set { autoSmeltWornItems = value; }
		}

		public override void OnSerializationComplete()
		{
			base.OnSerializationComplete();

			// selectedJob is not saved, so it is taken from the proposed job at the craft
			// position, or null if that job is not a SmeltItemJob.
			MapCell mapCell = GnomanEmpire.Instance.Map.GetCell(CraftPos());
			selectedJob = mapCell.ProposedJob as SmeltItemJob;
		}

		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);

			writer.Write(jobSelectedIndex);
			writer.Write(autoSmeltWornItems);
		}

		public override int TypeID()
		{
			return (int)GameEntityType.Smelter;
		}

		#region User Interface

		public override void ShowBuildMenu()
		{
			GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new Game.GUI.SmelterUI(GnomanEmpire.Instance.GuiManager.Manager, this));
		}
		#endregion

		protected override Color FloorColor()
		{
			// The floor is tinted orange while the current job is claimed and green otherwise.
			if (selectedJob != null)
			{
				if (selectedJob.Claimed)
				{
					return new Color(255, 160, 0, 64);//orange
				}
			}

			return new Color(0, 255, 0, 64);
		}

		public override Job GetJob(Character character)
		{
			if (IsCluttered() || Suspended)
			{
				return null;
			}

			//keep job if claimed
			if (selectedJob != null)			
			{
				// An unclaimed job is handed out again only if its components are still available;
				// otherwise it is withdrawn and the queue is scanned afresh. A claimed job yields
				// null, so only one character works here at a time.
				if (selectedJob.Claimed == false)//try to re-claim
				{
					if (TryReclaimCurrentJobForDifferentComponent())
					{
						return selectedJob;
					}

					//remove job and stop producing
					selectedJob.RemoveJob();
					selectedJob = null;
					jobSelectedIndex = 0;
				}
				else
				{
					return null;
				}				
			}

			// When the craft position is the workshop cell, a different kind of proposed job on
			// that cell blocks new smelt jobs.
			var mapCell = CraftPos() == Position ? Cell() : null;
			if (mapCell != null && mapCell.ProposedJob != null && !(mapCell.ProposedJob is SmeltItemJob))
			{
				return null;
			}

			for (var i = 0; i < JobQueue.Count; i += 1)
			{
				var workshopJob = JobQueue[i];

				// With a CraftTo target, smelting starts only while stock is above it. For
				// example, with CraftTo 5 a stock of 7 creates a job, but a stock of 5 does not. A
				// conversion material replaces the first material ID when counting.
				if (workshopJob.CraftTo > 0)
				{
					var material = workshopJob.MaterialIDs[0];
					if (workshopJob.CraftableItem.ConversionMaterial != CraftableItem.CONVERSIONMATERIAL_NONE)
					{
						material = workshopJob.CraftableItem.ConversionMaterial;
					}
					var stockManager = GnomanEmpire.Instance.Fortress.StockManager;
					var quantityInStock = 0;
					// With AtMostQuality, stock is summed from Poor up to Quality; otherwise only
					// Quality itself counts.
					for (var quality = (workshopJob.AtMostQuality ? ItemQuality.Poor : workshopJob.Quality); quality <= workshopJob.Quality; quality += 1)
					{
						quantityInStock += stockManager.QuantityInStock(workshopJob.CraftableItem.ItemID, material, quality);
					}
					if (quantityInStock > workshopJob.CraftTo)
					{
						SelectAndCreateJob(workshopJob);
					}
				}
				else
				{
					SelectAndCreateJob(workshopJob);
				}

				// The first queue entry that yields a job wins, and its index is kept for
				// JobComplete.
				if (selectedJob != null)
				{
					jobSelectedIndex = i;
					return selectedJob;
				}
			}


			// Worn items are tried only after no queued entry produced a job.
			if (autoSmeltWornItems)
			{
				Job job = getSmeltWornItemJob();
				if (job != null)
				{
                    // -1 marks a job that did not come from the queue, so JobComplete leaves the
                    // queue alone.
                    jobSelectedIndex = -1;
                    // The job is given out only if the character may use its skill and can path to
                    // it; otherwise it is withdrawn.
                    if (character.Mind.IsSkillAllowed(job.SkillUsed) && (job.PathTo(character)))
					{
						return job;
					}
					job.RemoveJob();
					selectedJob = null;
				}
			}
			return null;
		}

		public override bool IsIdle()
		{
			if (selectedJob != null)
			{
				// The workshop counts as idle unless its current job is claimed.
				return selectedJob.Claimed == false;
			}

			return true;
		}

		public void JobComplete(SmeltItemJob job)
		{
			if (job == selectedJob)
			{
				// The bounds check also skips the -1 of worn-item jobs. A non-repeating entry is
				// dropped only when it has no CraftTo target.
				if (jobSelectedIndex >= 0 && jobSelectedIndex < JobQueue.Count)
				{
					var queuedJob = JobQueue[jobSelectedIndex];
					if (queuedJob.Repeat == false)
					{
						if (queuedJob.CraftTo == 0)
						{
							JobQueue.RemoveAt(jobSelectedIndex);
						}
					}
				}
				selectedJob = null;
				jobSelectedIndex = 0;
			}
		}

		public override void MoveJob(int jobIndex, bool moveUp)
		{
			// Out-of-range indices and moves past either end are ignored.
			if (jobIndex >= JobQueue.Count || jobIndex < 0)
			{
				return;
			}
			if (moveUp && jobIndex == 0)
			{
				return;
			}
			if (moveUp == false && jobIndex == (JobQueue.Count - 1))
			{
				return;
			}

			var queuedJob = JobQueue[jobIndex];
			var newIndex = moveUp ? (jobIndex - 1) : (jobIndex + 1);

			JobQueue.RemoveAt(jobIndex);
			JobQueue.Insert(newIndex, queuedJob);

			// If the selected entry moved, or another entry moved into its slot, the pending job
			// is withdrawn so that GetJob selects again by the new order.
			if (jobIndex == jobSelectedIndex || newIndex == jobSelectedIndex)
			{
				if (selectedJob != null)
				{
					selectedJob.RemoveJob();
				}

				selectedJob = null;
				jobSelectedIndex = 0;
			}
		}

		public override void CancelJob(int jobIndex)
		{
			if (jobIndex >= JobQueue.Count)
			{
				return;
			}

			JobQueue.RemoveAt(jobIndex);

			// Cancelling the selected entry withdraws its job. Cancelling an earlier entry shifts
			// the index so it still points at the same entry; for example, a selection at 3
			// becomes 2 after cancelling entry 1.
			if (jobIndex == jobSelectedIndex)
			{
				if (selectedJob != null)
				{
					selectedJob.RemoveJob();
				}

				selectedJob = null;
				jobSelectedIndex = 0;
			}
			else if (jobIndex < jobSelectedIndex)
			{
				jobSelectedIndex -= 1;
			}
		}

		/// <summary>
		/// Goes through each worn-equipment item ID and its material groups, trying items nearest
		/// first by biased distance; the first item that yields a job is returned.
		/// </summary>
		private Job getSmeltWornItemJob()
		{
			var wornEquipment = GnomanEmpire.Instance.GameDefs.ItemSettings.WornEquipment;
			foreach (var itemID in wornEquipment.Keys)
			{
				var itemIDs = GnomanEmpire.Instance.Fortress.StockManager.ItemsByItemID(itemID);
				if (itemIDs != null)
				{
					foreach (var materialItems in itemIDs)
					{
						var orderedItems = materialItems.Value.OrderBy(i => Map.DistanceSquaredWithBias(Position, i.Position));
						foreach (var item in orderedItems)
						{
							var newJob = TrySetAndCreateJobWithExistingMaterial(item);
							if (newJob != null)
							{
								return newJob;
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a one-off WorkshopJob for the first craftable item whose ID matches the item,
		/// using the item's material, no conversion material and Poor quality.
		/// </summary>
		private Job TrySetAndCreateJobWithExistingMaterial(Item item)
		{
			var gameDefs = GnomanEmpire.Instance.GameDefs;
			var wd = gameDefs.WorkshopDef(WorkshopID);
			foreach (var craftableItem in wd.CraftableItems)
			{
				if (craftableItem.ItemID != item.ItemID)
				{
					continue;
				}
				//we've found a matching craftable item
				var smeltJob = new WorkshopJob(this, craftableItem, new List<string>() { item.MaterialID, CraftableItem.CONVERSIONMATERIAL_NONE }, ItemQuality.Poor, true);
				SelectAndCreateJob(smeltJob);
				break;
			}
			return selectedJob;
		}

		private bool IsPositionAccessibleAndCanSurvive(GameEntity ge)
		{
			var map = GnomanEmpire.Instance.Map;
			var toCell = map.GetCell(CraftPos());
			if (toCell == null || toCell.NavGraphNode == null)
			{
				return false;
			}

			var fromCell = map.GetCell(ge.Position);
			if (fromCell == null || fromCell.NavGraphNode == null)
			{
				return false;
			}

			if (toCell.WillSuffocate() || toCell.HasLava() || fromCell.WillSuffocate() || fromCell.HasLava())
			{
				return false;
			}
			if (toCell.NavGraphNode.NavGraphID != fromCell.NavGraphNode.NavGraphID)
			{
				return false;
			}

			return true;
		}

		private void SelectAndCreateJob(WorkshopJob workshopJob)
		{
			#region Checks
			var craftableItem = workshopJob.CraftableItem;
			var materialIDs = workshopJob.MaterialIDs;
			var gameDefs = GnomanEmpire.Instance.GameDefs;
			gameDefs.WorkshopDef(WorkshopID);
			gameDefs.ItemDef(craftableItem.ItemID);

			//if the level materials don't match the number of components
			if (craftableItem.Components.Length != materialIDs.Count)
			{
				// If the component count and material ID count differ, selectedJob is left as it
				// was.
				return;
			}
			#endregion

			var stockManager = GnomanEmpire.Instance.Fortress.StockManager;
			selectedJob = new SmeltItemJob(CraftPos(), ComponentsPos(), craftableItem.Difficulty, craftableItem.SkillUsed, craftableItem.RequiredSkillLevel, new SmeltItemJobData(ID, craftableItem, workshopJob.Quality, workshopJob.AtMostQuality));
			var minQuality = workshopJob.AtMostQuality ? ItemQuality.Poor : workshopJob.Quality;
			var availableQuality = false;
			// The first component may be any quality from minQuality up to Quality; the loop stops
			// at the first quality with enough items.
			for (var quality = minQuality; quality <= workshopJob.Quality; quality += 1)
			{
				if (stockManager.AreItemsAvailable(CraftPos(), craftableItem.Components[0].ItemID, craftableItem.Components[0].Quantity, materialIDs[0], quality))
				{
					availableQuality = true;
					break;
				}
			}
			if (!availableQuality)// not enough components available, remove the job
			{
				selectedJob.RemoveJob();
				selectedJob = null;
				jobSelectedIndex = 0;
				return;
			}
			
			// One JobComponent is added per unit of quantity; a quantity of 3 adds three entries.
			for (var i = 0; i < (int)craftableItem.Components[0].Quantity; i += 1)
			{
				selectedJob.RequiredComponents.Add(new JobComponent(craftableItem.Components[0].ItemID, materialIDs[0]));
			}

			for (var i = 1; i < craftableItem.Components.Length; i += 1)
			{
				// Later components need only Poor quality or better. If any of them falls short,
				// the whole job is withdrawn.
				if (stockManager.AreItemsAvailable(CraftPos(), craftableItem.Components[i].ItemID, craftableItem.Components[i].Quantity, materialIDs[i], ItemQuality.Poor))
				{
					for (var j = 0; j < (int)craftableItem.Components[i].Quantity; j += 1)
					{
						selectedJob.RequiredComponents.Add(new JobComponent(craftableItem.Components[i].ItemID, materialIDs[i]));
					}
				}
				else// not enough components available, remove the job
				{
					selectedJob.RemoveJob();
					selectedJob = null;
					jobSelectedIndex = 0;
					return;
				}
			}
		}

		private bool TryReclaimCurrentJobForDifferentComponent()
		{
			if(selectedJob == null)
			{
				return false;
			}

			var stockManager = GnomanEmpire.Instance.Fortress.StockManager;

			var data = selectedJob.Data as SmeltItemJobData;

			// Each required component is checked on its own. The first uses the quality range
			// stored in the job data, the rest use Poor, and a single miss fails the reclaim.
			for (int i = 0; i < selectedJob.RequiredComponents.Count; i += 1)
			{
				var component = selectedJob.RequiredComponents[i];
				var found = false;
				if (i == 0)
				{
					if (data.AtMostQuality)
					{
						for(var quality = ItemQuality.Poor; quality <= data.Quality; quality += 1)
						{
							if(stockManager.IsItemAvailable(CraftPos(), component.ItemID, component.MaterialID, quality))
							{
								found = true;
								break;
							}
						}
					}
					else if (stockManager.IsItemAvailable(CraftPos(), component.ItemID, component.MaterialID, data.Quality))
					{
						found = true;
					}
				}
				else if (stockManager.IsItemAvailable(CraftPos(), component.ItemID, component.MaterialID, ItemQuality.Poor))
				{
					found = true;
				}

				if (!found)
				{
					return false;
				}
			}
			return true;
		}

		protected override void RemoveJob()
		{
			if (selectedJob != null)
			{
				selectedJob.RemoveJob();
			}

			selectedJob = null;
			jobSelectedIndex = 0;
		}

		public override void OnDelete()
		{
			// The pending job is withdrawn before the base deletion runs.
			RemoveJob();
			base.OnDelete();
		}

		public override bool IsActiveJob(Job job)
		{
			// True only when the given job is the non-null current job.
			return selectedJob == job ? (job != null) : false;
		}
	}
}
