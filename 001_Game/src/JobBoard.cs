/*
 * Holds jobs and moves each one through its life: open jobs sit in one list, claimed jobs in an
 * in-progress list, and mining and build jobs are handed out in order by groups. ClaimJob moves an
 * open job to in progress and CancelJob moves it back. RemoveJob and CompleteJob take a job off
 * the board, and each falls back to the groups for ordered jobs. Serialize and the reader
 * constructor write and read the lists in the same order, and OnSerializationComplete then prunes
 * restored jobs whose targets are gone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameLibrary;
using Microsoft.Xna.Framework;

namespace Game
{
	public sealed class JobBoard
	{
		public JobBoard()
		{
			this.mJobList = new List<Job>();
			this.mInProgressJobList = new List<Job>();
			this.mUnlistedJobs = new List<Job>();
			this.mGroupedMiningJobs = new List<OrderedJobGroup>();
			this.mGroupedBuildJobs = new List<OrderedJobGroup>();
		}

		/// <summary>
		/// Reads in the order Serialize writes: open jobs, in-progress jobs, unlisted jobs, then
		/// the two group lists. Entries that CreateJob cannot build are skipped, so a list may end
		/// up shorter than its stored count.
		/// </summary>
		public JobBoard(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			this.mJobList = new List<Job>(count);
			for (int i = 0; i < count; i++)
			{
				Job job = JobBoard.CreateJob(reader);
				if (job != null)
				{
					this.mJobList.Add(job);
				}
			}
			count = reader.ReadInt32();
			this.mInProgressJobList = new List<Job>(count);
			for (int i = 0; i < count; i++)
			{
				Job job = JobBoard.CreateJob(reader);
				if (job != null)
				{
					this.mInProgressJobList.Add(job);
				}
			}
			count = reader.ReadInt32();
			// Unlisted jobs are not kept on the board. Each claimed one is handed back to the
			// character that claimed it, and unclaimed ones are dropped.
			this.mUnlistedJobs = new List<Job>();
			for (int i = 0; i < count; i++)
			{
				Job job = JobBoard.CreateJob(reader);
				if (job != null && job.Claimed)
				{
					job.ClaimedBy.UnlistedJobSerializationComplete(job);
				}
			}
			// Saves older than version 6 carry no group data, so both group lists start empty.
			if (GnomanEmpire.Instance.LoadingSaveVersion >= 6u)
			{
				count = reader.ReadInt32();
				this.mGroupedMiningJobs = new List<OrderedJobGroup>(count);
				for (int i = 0; i < count; i++)
				{
					this.mGroupedMiningJobs.Add(new OrderedJobGroup(reader));
				}
				count = reader.ReadInt32();
				this.mGroupedBuildJobs = new List<OrderedJobGroup>(count);
				for (int i = 0; i < count; i++)
				{
					this.mGroupedBuildJobs.Add(new OrderedJobGroup(reader));
				}
			}
			else
			{
				this.mGroupedMiningJobs = new List<OrderedJobGroup>();
				this.mGroupedBuildJobs = new List<OrderedJobGroup>();
			}
		}

		public List<Job> Jobs
		{
			get
			{
				return this.mJobList;
			}
		}

		public List<Job> InProgressJobs
		{
			get
			{
				return this.mInProgressJobList;
			}
		}

		/// <summary>
		/// Drops reset-trap jobs that have lost their trap and refuel jobs whose automaton is no
		/// longer valid. The index advances only when a job is kept, because RemoveJob shifts the
		/// later jobs down into the current slot.
		/// </summary>
		public void OnSerializationComplete()
		{
			int i = 0;
			while (i < this.mJobList.Count)
			{
				if (this.mJobList[i] is ResetTrapJob)
				{
					TrapJobData trapJobData = this.mJobList[i].Data as TrapJobData;
					if (trapJobData == null || trapJobData.Trap == null)
					{
						this.RemoveJob(this.mJobList[i]);
					}
					else
					{
						i++;
					}
				}
				else if (this.mJobList[i] is RefuelAutomatonJob)
				{
					if (!(this.mJobList[i] as RefuelAutomatonJob).ValidAutomaton())
					{
						this.RemoveJob(this.mJobList[i]);
					}
					else
					{
						i++;
					}
				}
				else
				{
					i++;
				}
			}
			int j = 0;
			while (j < this.mInProgressJobList.Count)
			{
				// Butcher jobs are dropped from the in-progress list directly rather than through
				// RemoveJob, so Clear is not called on them.
				if (this.mInProgressJobList[j] is ButcherJob || this.mInProgressJobList[j] is ButcherLiveAnimalJob)
				{
					this.mInProgressJobList.RemoveAt(j);
				}
				else if (this.mInProgressJobList[j] is ResetTrapJob)
				{
					TrapJobData trapJobData = this.mInProgressJobList[j].Data as TrapJobData;
					if (trapJobData == null || trapJobData.Trap == null)
					{
						this.RemoveJob(this.mInProgressJobList[j]);
					}
					else
					{
						j++;
					}
				}
				else if (this.mInProgressJobList[j] is RefuelAutomatonJob)
				{
					if (!(this.mInProgressJobList[j] as RefuelAutomatonJob).ValidAutomaton())
					{
						this.RemoveJob(this.mInProgressJobList[j]);
					}
					else
					{
						j++;
					}
				}
				else
				{
					j++;
				}
			}
		}

		/// <summary>
		/// Reads the type tag written by SerializeJob and builds the matching job, which then reads
		/// its own fields. The switch is on the tag minus one, so tag 1 builds a MineJob and tag 34
		/// a FellTreeJob. A tag with no case, such as 19, returns null, and the loaders here skip
		/// it.
		/// </summary>
		public static Job CreateJob(BinaryReader reader)
		{
			JobType jobType = (JobType)reader.ReadInt32();
			switch ((int)jobType - 1)
			{
			case  0:
				return new MineJob(reader);
			case  1:
				return new MineStairsUp(reader);
			case  2:
				return new MineRampUp(reader);
			case  3:
				return new DigFloorJob(reader);
			case  4:
				return new DigRampDownJob(reader);
			case  5:
				return new DigStairsDown(reader);
			case  6:
				return new RemoveFloorJob(reader);
			case  7:
				return new FlattenJob(reader);
			case  8:
				return new BuildWallJob(reader);
			case  9:
				return new BuildFloorJob(reader);
			case  10:
				return new BuildStairsUpJob(reader);
			case  11:
				return new BuildStairsDownJob(reader);
			case  12:
				return new BuildRampUpJob(reader);
			case  13:
				return new BuildRampDownJob(reader);
			case  14:
				return new BuildDoorJob(reader);
			case  15:
				return new BuildWellJob(reader);
			case  16:
				return new BuildConstructionJob(reader);
			case  17:
				return new DeconstructJob(reader);
			case  19:
				return new StockItemJob(reader);
			case  21:
				return new BuildWorkshopJob(reader);
			case  22:
				return new BuildMechanismJob(reader);
			case  23:
				return new CraftItemJob(reader);
			case  24:
				return new ButcherJob(reader);
			case  25:
				return new ButcherLiveAnimalJob(reader);
			case  26:
				return new TinkerJob(reader);
			case  27:
				return new TurnCrankJob(reader);
			case  28:
				return new ToggleEngineJob(reader);
			case  29:
				return new RefuelJob(reader);
			case  30:
				return new FlipLeverJob(reader);
			case  31:
				return new ReversePressurePlateJob(reader);
			case  32:
				return new ResetTrapJob(reader);
			case  33:
				return new FellTreeJob(reader);
			case  34:
				return new TakeClippingJob(reader);
			case  35:
				return new PlantTreeJob(reader);
			case  37:
				return new TillSoilJob(reader);
			case  38:
				return new PlantSeedJob(reader);
			case  40:
				return new PastureAnimalJob(reader);
			case  41:
				return new FarmAnimalJob(reader);
			case  42:
				return new ForageJob(reader);
			case  48:
				return new DefendOrder(reader);
			case  49:
				return new AttackOrder(reader);
			case  57:
				return new ReplaceWallJob(reader);
			case  58:
				return new ReplaceFloorJob(reader);
			case  59:
				return new TrainOrder(reader);
			case  61:
				return new HealPatientJob(reader);
			case  62:
				return new FeedPatientJob(reader);
			case  63:
				return new MakeCocoonJob(reader);
			case  64:
				return new LeaveRegionJob(reader);
			case  68:
				return new SmeltItemJob(reader);
			case  69:
				return new FillHoleJob(reader);
			case  70:
				return new BuildTroughJob(reader);
			case  71:
				return new FillTroughJob(reader);
			case  73:
				return new StockMultiple(reader);
			case  74:
				return new ClearTileJob(reader);
			case  75:
				return new ProspectJob(reader);
			case  76:
				return new SoundAlarm(reader);
			case  77:
				return new ForeignTradeJob(reader);
			case  78:
				return new BuildWallFloorJob(reader);
			case  79:
				return new BuildFloorStairsUpJob(reader);
			case  80:
				return new BuildScaffoldingJob(reader);
			case  81:
				return new StealItemJob(reader);
			case  82:
				return new SendTributeJob(reader);
			case  83:
				return new SendInsultJob(reader);
			case  84:
				return new StockResourcePileJob(reader);
			case  86:
				return new InstallLimbJob(reader);
			case  87:
				return new RemoveLimbJob(reader);
			case  88:
				return new RefuelAutomatonJob(reader);
			case  89:
				return new RepairAutomatonJob(reader);
			case  90:
				return new DisassembleAutomatonJob(reader);
			case  91:
				return new RebuildAutomatonJob(reader);
			}
			return null;
		}

		public static void SerializeJob(BinaryWriter writer, Job job)
		{
			// The tag comes first so that CreateJob can pick the class before the job reads its
			// own data.
			writer.Write((int)job.Type);
			job.Serialize(writer);
		}

		public void Serialize(BinaryWriter writer)
		{
			writer.Write(this.mJobList.Count);
			foreach (Job job in this.mJobList)
			{
				JobBoard.SerializeJob(writer, job);
			}
			writer.Write(this.mInProgressJobList.Count);
			foreach (Job job in this.mInProgressJobList)
			{
				JobBoard.SerializeJob(writer, job);
			}
			writer.Write(this.mUnlistedJobs.Count);
			foreach (Job job in this.mUnlistedJobs)
			{
				JobBoard.SerializeJob(writer, job);
			}
			// Unlisted jobs are written only once, because the queue is emptied after each save. A
			// job must be queued again through SerializeUnlistedJob before the next save.
			this.mUnlistedJobs.Clear();
			// The group lists are written on every save, matching the version 6 branch of the
			// reader.
			writer.Write(this.mGroupedMiningJobs.Count);
			foreach (OrderedJobGroup group in this.mGroupedMiningJobs)
			{
				group.Serialize(writer);
			}
			writer.Write(this.mGroupedBuildJobs.Count);
			foreach (OrderedJobGroup group in this.mGroupedBuildJobs)
			{
				group.Serialize(writer);
			}
		}

		/// <summary>
		/// Queues a job to be written in the unlisted section of the next Serialize. Ordered jobs
		/// are never queued; they reach the early return instead.
		/// </summary>
		public void SerializeUnlistedJob(Job job)
		{
			if (job is OrderedJob)
			{
				OrderedJob orderedJob = job as OrderedJob;
				bool found = false;
				foreach (OrderedJobGroup group in this.mGroupedMiningJobs)
				{
					if (group.IsInProgress(orderedJob))
					{
						found = true;
						break;
					}
				}
				if (!found)
				{
					foreach (OrderedJobGroup group in this.mGroupedBuildJobs)
					{
						if (group.IsInProgress(orderedJob))
						{
							break;
						}
					}
				}
				return;
			}
			this.mUnlistedJobs.Add(job);
		}

		/// <summary>
		/// Only mining, flattening, wall building and floor digging are grouped; any other type is
		/// ignored.
		/// </summary>
		public void AddGroupJobs(Rectangle rect, int z, JobType jobType, string constructionID = "CONSTRUCTIONID_NONE", CameraOrientation orientation = CameraOrientation.FrontLeft, List<JobComponent> components = null)
		{
			// Mine and RemoveRamp go to mining groups, which ignore the construction arguments.
			// BuildWall and DigHole go to build groups along with those arguments. Any other type
			// adds nothing.
			if (jobType == JobType.Mine || jobType == JobType.RemoveRamp)
			{
				this.AddGroupedMiningJob(rect, z, jobType);
				return;
			}
			if (jobType == JobType.BuildWall || jobType == JobType.DigHole)
			{
				this.AddBuildOrderedGroupJob(rect, z, jobType, constructionID, orientation, components);
			}
		}

		private void AddGroupedMiningJob(Rectangle rect, int z, JobType jobType)
		{
			this.mGroupedMiningJobs.Add(new OrderedJobGroup(rect, z, jobType, "CONSTRUCTIONID_NONE", CameraOrientation.FrontLeft, null));
		}

		private void AddBuildOrderedGroupJob(Rectangle rect, int z, JobType jobType, string constructionID, CameraOrientation orientation, List<JobComponent> components )
		{
			this.mGroupedBuildJobs.Add(new OrderedJobGroup(rect, z, jobType, constructionID, orientation, components));
		}

		/// <summary>
		/// Collects at most one job per mining group, the one that group offers this character;
		/// groups that offer none are skipped.
		/// </summary>
		public List<Job> GetGroupedMiningJobs(Character character)
		{
			List<Job> jobs = new List<Job>();
			foreach (OrderedJobGroup group in this.mGroupedMiningJobs)
			{
				Job job = group.GetJob(character);
				if (job != null)
				{
					jobs.Add(job);
				}
			}
			return jobs;
		}

		public List<Job> GetGroupedBuildJobs(Character character)
		{
			List<Job> jobs = new List<Job>();
			foreach (OrderedJobGroup group in this.mGroupedBuildJobs)
			{
				Job job = group.GetJob(character);
				if (job != null)
				{
					jobs.Add(job);
				}
			}
			return jobs;
		}

		public void AddJob(Job job)
		{
			this.mJobList.Add(job);
		}

		public bool HasJobs()
		{
			return this.mJobList.Count > 0;
		}

		/// <summary>
		/// Returns false for null. An open job moves to in progress and is claimed. Otherwise an
		/// ordered job is offered to the mining groups and then the build groups, stopping at the
		/// first group that accepts. A job found nowhere is not claimed.
		/// </summary>
		public bool ClaimJob(Job job, Character character)
		{
			if (job == null)
			{
				return false;
			}
			if (this.mJobList.Remove(job))
			{
				this.mInProgressJobList.Add(job);
				job.Claim(character);
				return true;
			}
			OrderedJob orderedJob = job as OrderedJob;
			if (orderedJob != null)
			{
				using (List<OrderedJobGroup>.Enumerator enumerator = this.mGroupedMiningJobs.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						OrderedJobGroup group = enumerator.Current;
						if (group.ClaimJob(orderedJob, character))
						{
							return true;
						}
					}
				}
				using (List<OrderedJobGroup>.Enumerator enumerator2 = this.mGroupedBuildJobs.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						OrderedJobGroup group = enumerator2.Current;
						if (group.ClaimJob(orderedJob, character))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		public int OpenIndex(Job job)
		{
			return this.mJobList.IndexOf(job);
		}

		public int InProgressIndex(Job job)
		{
			return this.mInProgressJobList.IndexOf(job);
		}

		/// <summary>
		/// An in-progress job returns to the open list so someone else can claim it, while an
		/// ordered job that is not in that list is handed back to its group. Cancel runs in every
		/// case, after the lists are updated.
		/// </summary>
		public void CancelJob(Job job)
		{
			if (this.mInProgressJobList.Remove(job))
			{
				this.AddJob(job);
			}
			else
			{
				OrderedJob orderedJob = job as OrderedJob;
				if (orderedJob != null)
				{
					foreach (OrderedJobGroup group in this.mGroupedMiningJobs)
					{
						if (group.CancelJob(orderedJob))
						{
							break;
						}
					}
					foreach (OrderedJobGroup group in this.mGroupedBuildJobs)
					{
						if (group.CancelJob(orderedJob))
						{
							break;
						}
					}
				}
			}
			job.Cancel();
		}

		/// <summary>
		/// Removes the job from the open list, or else the in-progress list, or else its group, and
		/// then clears it whether or not it was found.
		/// </summary>
		public void RemoveJob(Job job)
		{
			if (!this.mJobList.Remove(job) && !this.mInProgressJobList.Remove(job))
			{
				OrderedJob orderedJob = job as OrderedJob;
				if (orderedJob != null)
				{
					foreach (OrderedJobGroup group in this.mGroupedMiningJobs)
					{
						if (group.RemoveJob(orderedJob))
						{
							break;
						}
					}
					foreach (OrderedJobGroup group in this.mGroupedBuildJobs)
					{
						if (group.RemoveJob(orderedJob))
						{
							break;
						}
					}
				}
			}
			job.Clear();
		}

		/// <summary>
		/// Only the in-progress list and the ordered groups are searched, and Complete runs on the
		/// job even when neither holds it.
		/// </summary>
		public void CompleteJob(Job job, Character character)
		{
			if (!this.mInProgressJobList.Remove(job))
			{
				OrderedJob orderedJob = job as OrderedJob;
				if (orderedJob != null)
				{
					foreach (OrderedJobGroup group in this.mGroupedMiningJobs)
					{
						if (group.CompleteJob(orderedJob))
						{
							break;
						}
					}
					foreach (OrderedJobGroup group in this.mGroupedBuildJobs)
					{
						if (group.CompleteJob(orderedJob))
						{
							break;
						}
					}
				}
			}
			job.Complete(character);
		}

		/// <summary>
		/// Completes a job by its position in the in-progress list, the index InProgressIndex
		/// reports. An index past the end does nothing, and this path never consults the groups.
		/// </summary>
		public void CompleteJob(int index, Character character)
		{
			Job inProgressJobAtIndex = this.GetInProgressJobAtIndex(index, this.mInProgressJobList);
			if (inProgressJobAtIndex != null)
			{
				this.mInProgressJobList.RemoveAt(index);
				inProgressJobAtIndex.Complete(character);
			}
		}

		/// <summary>
		/// Returns null for an index at or past the end, and prints an error only when the list is
		/// not empty.
		/// </summary>
		private Job GetInProgressJobAtIndex(int index, List<Job> jobList)
		{
			if (jobList.Count > index)
			{
				return jobList[index];
			}
			if (jobList.Count > 0)
			{
				Console.WriteLine("ERROR: JobBoard::GetInProgressJobAtIndex -> Attempting to get element at index '{0}' out of '{1}'", jobList.Count, index);
			}
			return null;
		}

		/// <summary>
		/// Open jobs waiting to be claimed through ClaimJob.
		/// </summary>
		private List<Job> mJobList;

		/// <summary>
		/// Claimed jobs; CancelJob returns them to the open list.
		/// </summary>
		private List<Job> mInProgressJobList;

		/// <summary>
		/// Jobs queued by SerializeUnlistedJob for the next Serialize, which clears this list when
		/// it finishes.
		/// </summary>
		private List<Job> mUnlistedJobs;

		/// <summary>
		/// Ordered groups for mining jobs, searched before the build groups when claiming,
		/// cancelling, removing and completing.
		/// </summary>
		private List<OrderedJobGroup> mGroupedMiningJobs;

		private List<OrderedJobGroup> mGroupedBuildJobs;
	}
}
