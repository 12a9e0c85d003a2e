/*
 * Moves a set of claimed items into one storage container and handles an optional wheelbarrow
 * along the way. The job registers itself with the container via AddStockJob when it is loaded,
 * and unregisters via CompleteStockJob when it is cancelled or completed, or when its container is
 * being cleared as a wheelbarrow. Serialize writes the container ID and then the item IDs, and the
 * reader constructor resolves them back through the entity manager. Complete picks a different
 * transfer path depending on whether the destination is the wheelbarrow itself and on whether one
 * or several components were claimed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameLibrary;
using Microsoft.Xna.Framework;
using Game;

namespace Game
{
	public sealed class StockResourceJob : Job
	{
		/// <summary>
		/// Destination container. It can be null, and SetWheelbarrow fills it with the wheelbarrow
		/// when it is empty.
		/// </summary>
		private StorageContainer mStockContainer;

		private List<Item> mStockItems;

		public StockResourceJob(Vector3 position, List<Item> items, StorageContainer container) : base((JobType)A.ConstantPool.GetInt32(89468), position, A.ConstantPool.GetInt32(89472) != 0, A.ConstantPool.GetSingle(89476), A.ConstantPool.GetInt32(89480), null, A.ConstantPool.GetInt32(89484) != 0)
		{
			mStockItems = items;
			mStockContainer = container;
			foreach (Item item in mStockItems)
			{
				// One requirement per item, keyed by the item's ID and material; each item is also
				// recorded as claimed.
				RequiredComponents.Add(new JobComponent(item.ItemID, item.MaterialID));
				SetNextComponent(item);
			}
		}

		public StockResourceJob(BinaryReader reader) : base(reader)
		{
			GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
			// IDs are resolved through the entity manager, so referenced entities must already be
			// loaded; an unresolved ID or a wrong type becomes null through the as-cast.
			uint iD = reader.ReadUInt32();
			mStockContainer = (entityManager.Entity(iD) as StorageContainer);
			int count = reader.ReadInt32();
			mStockItems = new List<Item>(count);
			for (int i = A.ConstantPool.GetInt32(89488); i < count; i += A.ConstantPool.GetInt32(89492))
			{
				mStockItems.Add((entityManager.Entity(reader.ReadUInt32())) as Item);
			}
			// Re-registers with the container on load, matching the registration it held before
			// saving.
			if (mStockContainer != null)
			{
				mStockContainer.AddStockJob(this);
			}
		}

		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);
			if (mStockContainer != null)
			{
				writer.Write(mStockContainer.ID);
				GnomanEmpire.Instance.EntityManager.Entity(mStockContainer.ID);
			}
			else
			{
				// A null container is written as a pooled placeholder ID.
				writer.Write((uint)A.ConstantPool.GetInt32(89328));
			}
			writer.Write(mStockItems.Count);
			foreach (Item item in mStockItems)
			{
				writer.Write(item.ID);
			}
		}

		public void RedirectPosition(Vector3 position)
		{
			mPosition = position;
		}

		public void SetWheelbarrow(StorageContainer wheelbarrow)
		{
			// Releases any wheelbarrow held so far before taking the new one.
			AbandonWheelBarrow();
			mWheelbarrow = wheelbarrow;
			if (mStockContainer == null)
			{
				mStockContainer = mWheelbarrow;
			}
		}

		public void ClearingWheelbarrow(StorageContainer wheelbarrow)
		{
			if (wheelbarrow != null)
			{
				// Only acts when the container being cleared is this job's destination. It
				// abandons the destination if this job's claimant holds it, unregisters the job,
				// and forgets the container.
				if (wheelbarrow == mStockContainer)
				{
					if (mStockContainer.ClaimedBy == mClaimedBy)
					{
						mStockContainer.Abandon();
					}
					mStockContainer.CompleteStockJob(this);
					mStockContainer = null;
				}
			}
		}

		public override void Claim(Character character)
		{
			base.Claim(character);
			// The job gives up when nothing is claimed, or when the component at the pooled index
			// is already claimed by another character. It clears its claimant and removes itself.
			if (mClaimedComponents.Count == 0 || (mClaimedComponents[A.ConstantPool.GetInt32(89332)].Claimed && mClaimedComponents[A.ConstantPool.GetInt32(89336)].ClaimedBy != character))
			{
				mClaimedBy = null;
				RemoveJob();
				return;
			}
			foreach (Item mClaimedComponent in mClaimedComponents)
			{
				CheckMemberJobs(character, mClaimedComponent);
				mClaimedComponent.Claim(character);
			}
		}

		private void CheckMemberJobs(Character character, Item item)
		{
			Faction playerFaction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;
			foreach (KeyValuePair<uint, Character> member in playerFaction.Members)
			{
				if (member.Value != character)
				{
					Job job = character.Job;
				}
			}
		}

		public override bool Progress(Character character, float dt)
		{
			mProgression = mDifficulty + dt;
			return A.ConstantPool.GetInt32(89340) != 0;
		}

		public override void Cancel()
		{
			if (mStockContainer != null)
			{
				// Releases one reservation per claimed component and unregisters from the
				// container before base cancellation.
				mStockContainer.CancelReservations(mClaimedComponents.Count);
				mStockContainer.CompleteStockJob(this);
			}
			base.Cancel();
			MapCell cell = GnomanEmpire.Instance.Map.GetCell(mPosition);
			if (cell.ProposedJob == this)
			{
				cell.ProposedJob = null;
			}
		}

		public override void Clear()
		{
			base.Clear();
		}

		protected override bool ComponentInPosition(Item item)
		{
			// Not in position when the item is away from the component position and adjacency is
			// either disallowed or not met. An item inside anything other than a resource pile is
			// also out of position. Otherwise the result depends on whether the claimant is
			// carrying the item.
			if (item.Position != ComponentPosition && (!AdjacentComponents || !Pathfinder.IsAdjacent(item.Position, ComponentPosition)))
			{
				return A.ConstantPool.GetInt32(89344) != 0;
			}
			if (item.Parent != null && !(item.Parent is ResourcePile))
			{
				return A.ConstantPool.GetInt32(89348) != 0;
			}
			return (mClaimedBy.HasItem(item) ? 1 : 0) == A.ConstantPool.GetInt32(89352);
		}

		public override bool AreComponentsGathered()
		{
			// With no destination, the result for claimed components past the pooled threshold is
			// a pooled constant, not the base check.
			if (mStockContainer == null && mClaimedComponents.Count > A.ConstantPool.GetInt32(89356))
			{
				return A.ConstantPool.GetInt32(89360) != 0;
			}
			return base.AreComponentsGathered();
		}

		public override void Complete(Character character)
		{
			base.Complete(character);
			MapCell cell = GnomanEmpire.Instance.Map.GetCell(Position);
			// The wheelbarrow is dropped first so its contents can be transferred on this cell.
			character.DropItem(mWheelbarrow);
			// The first branch handles a destination different from the wheelbarrow; the else
			// branch handles a destination that is the wheelbarrow, including the case where both
			// are null.
			if (mStockContainer != mWheelbarrow)
			{
				if (mClaimedComponents.Count == A.ConstantPool.GetInt32(89364))
				{
					ResourcePile resourcePile = mClaimedComponents[A.ConstantPool.GetInt32(89368)].Parent as ResourcePile;
					// If the container is not valid, the item and its pile are marked InStockpile
					// and the pile itself is added to the cell's stockpile.
					if (!mStockContainer.IsValid())
					{
						mClaimedComponents[A.ConstantPool.GetInt32(89372)].InStockpile = (A.ConstantPool.GetInt32(89376) != 0);
						resourcePile.InStockpile = (A.ConstantPool.GetInt32(89380) != 0);
						(cell.Designation as Stockpile).AddItem(resourcePile);
					}
					else
					{
						// Each item is taken from its source and any emptied pile is removed from
						// the cell. One reservation is then cancelled, and the item is added to
						// the container; if the container rejects it, the item is moved to the job
						// position instead.
						if (resourcePile != mStockContainer)
						{
							resourcePile.RemoveItem(mClaimedComponents[A.ConstantPool.GetInt32(89384)]);
							if (resourcePile.ContainedResources.Count == 0)
							{
								cell.RemoveObject(resourcePile);
							}
							mStockContainer.CancelReservation();
						}
						if (resourcePile != mStockContainer)
						{
							if (!mStockContainer.AddItem(mClaimedComponents[A.ConstantPool.GetInt32(89388)]))
							{
								mClaimedComponents[A.ConstantPool.GetInt32(89392)].MoveTo(mPosition, A.ConstantPool.GetInt32(89396) != 0);
							}
							else
							{
								mClaimedComponents[A.ConstantPool.GetInt32(89400)].InStockpile = (A.ConstantPool.GetInt32(89404) != 0);
							}
						}
					}
				}
				else
				{
					foreach (Item mClaimedComponent in mClaimedComponents)
					{
						StorageContainer storageContainer = mClaimedComponent.Parent as StorageContainer;
						if (storageContainer != mStockContainer)
						{
							storageContainer.RemoveItem(mClaimedComponent);
							// Only resource piles are removed when emptied; other containers stay
							// on the cell.
							if (storageContainer.ContainedResources.Count == 0 && storageContainer is ResourcePile)
							{
								cell.RemoveObject(storageContainer);
							}
							mStockContainer.CancelReservation();
						}
						if (storageContainer != mStockContainer)
						{
							if (!mStockContainer.AddItem(mClaimedComponent))
							{
								mClaimedComponent.MoveTo(mPosition, A.ConstantPool.GetInt32(89408) != 0);
							}
							else
							{
								mClaimedComponent.InStockpile = (A.ConstantPool.GetInt32(89412) != 0);
							}
						}
					}
				}
				if (mStockContainer.IsValid() && !mStockContainer.InStockpile)
				{
					mStockContainer.InStockpile = (A.ConstantPool.GetInt32(89416) != 0);
				}
				// An empty wheelbarrow is removed only if it is a resource pile; a wheelbarrow
				// that still holds items is picked up again.
				if (mWheelbarrow != null)
				{
					if (mWheelbarrow.ContainedResources.Count == 0)
					{
						if (mWheelbarrow is ResourcePile)
						{
							cell.RemoveObject(mWheelbarrow);
						}
					}
					else
					{
						character.PickupItem(mWheelbarrow);
					}
				}
			}
			else
			{
				StorageContainer storageContainer2 = mClaimedComponents[A.ConstantPool.GetInt32(89420)].Parent as StorageContainer;
				if (storageContainer2 != mStockContainer)
				{
					storageContainer2.RemoveItem(mClaimedComponents[A.ConstantPool.GetInt32(89424)]);
					// With no container, the first component is dropped at the job position and
					// flagged.
					if (mStockContainer == null)
					{
						mClaimedComponents[A.ConstantPool.GetInt32(89428)].MoveTo(mPosition, A.ConstantPool.GetInt32(89432) != 0);
						mClaimedComponents[A.ConstantPool.GetInt32(89436)].InStockpile = (A.ConstantPool.GetInt32(89440) != 0);
					}
					else if (!mStockContainer.AddItem(mClaimedComponents[A.ConstantPool.GetInt32(89444)]))
					{
						mClaimedComponents[A.ConstantPool.GetInt32(89448)].MoveTo(mPosition, A.ConstantPool.GetInt32(89452) != 0);
					}
					else
					{
						mClaimedComponents[A.ConstantPool.GetInt32(89456)].InStockpile = (A.ConstantPool.GetInt32(89460) != 0);
					}
				}
				// The container holding the item is flagged and registered with the cell's
				// stockpile.
				if (mStockContainer != null)
				{
					mStockContainer.InStockpile = (A.ConstantPool.GetInt32(89464) != 0);
					(cell.Designation as Stockpile).AddItem(mStockContainer);
				}
			}
			// Unregisters from the destination and then raises the character's skills.
			if (mStockContainer != null)
			{
				mStockContainer.CompleteStockJob(this);
			}
			IncreaseSkills(character);
		}
	}
}
