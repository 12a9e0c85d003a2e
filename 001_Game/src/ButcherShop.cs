using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game {
    //workshop for butchers in fortress
    public sealed class ButcherShop : Workshop {
        /// <summary>
        /// Queue of entities waiting to be butchered, in order: BodyPartItem entries and live
        /// Character animals. Only index 0 is tied to a live job when CancelJob runs.
        /// </summary>
        private List<GameEntity> butcherList = new List<GameEntity>();

        /// <summary>
        /// Holds the saved entity IDs between the constructor and OnSerializationComplete, because
        /// the entities may not be loaded yet while this shop is being read. Set to null once they
        /// are resolved.
        /// </summary>
        private List<uint> butcherListIDs; //temporary used when loading is happening

        /// <summary>
        /// At most one of this and liveAnimalJob is restored on load, taken from the proposed job
        /// on the craft cell.
        /// </summary>
        private ButcherJob coolButcherJob = null;

        // legacy save data
        private int deadAnimalJobIndex;
        /// <summary>
        /// Read only from saves older than 0.9.16, and used only to remove that stale job from the
        /// job board after loading.
        /// </summary>
        private bool hasDeadAnimalJob;

        private ButcherLiveAnimalJob liveAnimalJob = null;

        // legacy save data
        private int liveAnimalJobIndex;
        private bool hasLiveAnimalJob;

        private bool automaticallyButcheringLivestock = false;
        private bool automaticallyButcheringCorpses = false;

        public List<GameEntity> ButcherList { get { return butcherList; } }

        public bool AutoButcherLivestock {
            get { return automaticallyButcheringLivestock; }
            set { automaticallyButcheringLivestock = value; } 
        }

        public bool AutoButcherCorpses {
            get { return automaticallyButcheringCorpses; }
            set { automaticallyButcheringCorpses = value; }
        }

        public ButcherShop(Vector3 pos, List<Item> components)
            : base(pos, GnomanEmpire.Instance.GameDefs.WorkshopSettings.ButcherShopID, components) {
            butcherList = new List<GameEntity>();
            butcherListIDs = null;
            coolButcherJob = null;
            liveAnimalJob = null;
            
            automaticallyButcheringLivestock = false;
            automaticallyButcheringCorpses = false;
        }

        public ButcherShop(System.IO.BinaryReader reader, GameEntityManager entMan)
            : base(reader, entMan) {
            // The layout must match Serialize: the count, then one uint ID per entry, then the two
            // auto flags for saves from 0.9.17 on.
            int listCnt = reader.ReadInt32();
            butcherListIDs = new List<uint>(listCnt);
            butcherList = new List<GameEntity>(listCnt);
            for (int i = 0; i < listCnt; i += 1) {
                butcherListIDs.Add(reader.ReadUInt32());
            }

            coolButcherJob = null; 
            liveAnimalJob = null;
            
            // Older saves stored job flags and job board indexes here. They must be read to keep
            // the stream aligned, even though the jobs are rebuilt afterwards.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 16 /* 0.9.16 */) {
                hasDeadAnimalJob = reader.ReadBoolean();
                deadAnimalJobIndex = reader.ReadInt32();
                hasLiveAnimalJob = reader.ReadBoolean();
                liveAnimalJobIndex = reader.ReadInt32();
            }
            // Saves older than 0.9.17 have no auto flags, so both features start switched off.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 17 /* 0.9.17 */) {
                automaticallyButcheringLivestock = false;
                automaticallyButcheringCorpses = false;
            } else {
                automaticallyButcheringLivestock = reader.ReadBoolean();
                automaticallyButcheringCorpses = reader.ReadBoolean();
            }
        }

        /// <summary>
        /// Converts butcher list IDs to references.
        /// </summary>
        public override void OnSerializationComplete() {
            base.OnSerializationComplete();

            GameEntityManager entMan = GnomanEmpire.Instance.EntityManager;
            bool nullListError = false;
            // IDs that no longer resolve are dropped, so the list can come out shorter than it was
            // saved. Only a missing first entry is flagged, because the active job belongs to that
            // entry.
            for (int i = 0; i < butcherListIDs.Count; i += 1) {
                uint id = butcherListIDs[i];
                GameEntity ent = entMan.Entity(id);
                if (ent != null) {
                    butcherList.Add(ent);
                }
                else if (i == 0) {
                    //Somehow the first butcherlist working order entity got lost.
                    nullListError = true;
                }
            }
            butcherListIDs = null;

            // The index points into the job board as it is after loading, so this relies on the
            // board being restored in the same order.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 16 /* 0.9.16 */) {
                if (hasDeadAnimalJob) {
                    JobBoard jb = GnomanEmpire.Instance.Fortress.JobBoard;
                    jb.RemoveJob(jb.Jobs[deadAnimalJobIndex]);
                }

                if (hasLiveAnimalJob) {
                    JobBoard jb = GnomanEmpire.Instance.Fortress.JobBoard;
                    jb.RemoveJob(jb.Jobs[liveAnimalJobIndex]);
                }
            }

            // The shop keeps no job reference in the save. It takes back whichever butcher job is
            // proposed on its craft cell.
            MapCell c = GnomanEmpire.Instance.Map.GetCell(CraftPos());
            if (c.ProposedJob is ButcherLiveAnimalJob) {
                liveAnimalJob = c.ProposedJob as ButcherLiveAnimalJob;
            } else {
                coolButcherJob = c.ProposedJob as ButcherJob;
            }

            // The restored job belonged to an entry that is now gone, so it is cancelled. The next
            // GetJob call then builds a new one from the list.
            if (nullListError) {
                if (coolButcherJob != null) {
                    coolButcherJob.RemoveJob();
                    coolButcherJob = null;
                }
                if (liveAnimalJob != null) {
                    liveAnimalJob.RemoveJob();
                    liveAnimalJob = null;
                }
            }
        }

        public override void Serialize(System.IO.BinaryWriter writer) {
            base.Serialize(writer);

            writer.Write(butcherList.Count);
            foreach (GameEntity e in butcherList) {
                writer.Write(e.ID);
            }
            writer.Write(automaticallyButcheringLivestock);
            writer.Write(automaticallyButcheringCorpses);
        }

        public override int TypeID() {
            return (int)GameEntityType.Butchershop;
        }

        public override void ShowBuildMenu() {
            //show build menu
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new Game.GUI.ButcherShopUI(GnomanEmpire.Instance.GuiManager.Manager, this), false);
        }

        /// <summary>
        /// Color is based on whether we have a job or not.
        /// </summary>
        protected override Color FloorColor() {
            // Green while a worker has claimed either job, yellow otherwise.
            if ((coolButcherJob != null && coolButcherJob.Claimed) || (liveAnimalJob != null && liveAnimalJob.Claimed)) {
                return new Color(50, 150, 50, 255);
            } else {
                return new Color(150, 150, 50, 255);
            }
        }

        /// <summary>
        /// Called when we want to butcher a body part.
        /// </summary>
        public void Butcher(BodyPartItem bodyPartItem) {
            // The back reference marks the part as queued, so the corpse scan in
            // CreateCorpseOrLimbButcherJob skips it.
            bodyPartItem.ButcherShop = this;
            butcherList.Add(bodyPartItem);
        }

        /// <summary>
        /// Called when we want to butcher a critter.
        /// </summary>
        public void Butcher(Character animal) {
            butcherList.Add(animal);
        }

        /// <summary>
        /// Gets a butcher job if available.
        /// </summary>
        /// <param name="character"></param>
        /// <returns></returns>
        public override Job GetJob(Character character) {
            // Existing jobs are checked first. Only one job is handed out at a time, and while it
            // is claimed no other worker gets anything from this shop.
            if (Suspended)
                return null;

            //find first job to return with a path to the character.
            if (liveAnimalJob != null) {
                if (liveAnimalJob.Claimed)
                    return null;

                // The animal died or vanished before slaughter, so its queue entry and the job are
                // dropped, and a new job is looked for below.
                if (liveAnimalJob.RequiredCharacter == null || liveAnimalJob.RequiredCharacter.Body == null || liveAnimalJob.RequiredCharacter.Body.IsDead) {
                    RemoveDeadBodyPartItem(liveAnimalJob);
                    liveAnimalJob.RemoveJob();
                    liveAnimalJob = null;
                } else {
                    if (!liveAnimalJob.RequiredCharacter.Claimed) {
                        return liveAnimalJob;
                    }
                    
                    // Another job has claimed the animal, so this job cannot go ahead and is
                    // dropped.
                    liveAnimalJob.RemoveJob();
                    liveAnimalJob = null;
                }
            } else if (coolButcherJob != null) {
                if (coolButcherJob.Claimed)
                    return null;

                // The body part has gone or was claimed elsewhere, so the job can no longer be
                // done.
                if (coolButcherJob.ClaimedComponents.Count == 0 || coolButcherJob.ClaimedComponents[0].Claimed) {
                    coolButcherJob.RemoveJob();
                    coolButcherJob = null;
                } else {
                    return coolButcherJob;
                }
            }

            // When the craft tile is the shop's own tile, another kind of job proposed there
            // blocks this shop from creating a butcher job.
            if (CraftPos() == Position) { //we don't have an extra tile for the job, so we have to check if it's empty first.
                MapCell fortCell = Cell();
                if (fortCell.ProposedJob != null && fortCell.ProposedJob is ButcherJob == false 
                    && fortCell.ProposedJob is ButcherLiveAnimalJob == false) {
                        return null;
                    }
                
            }

            if (butcherList.Count > 0) {
                //if there are components waiting to be butchered, we try to create a job from the first on in the list
                Job job;

                if ((job = CreateButcherJob()) != null) {
                    if (character.Mind.IsSkillAllowed(job.SkillUsed))
                        if (job.PathTo(character))
                            return job;

                    // Workers without the skill or a path are turned away, and the job is thrown
                    // away rather than kept for someone else. Both job references are cleared here.
                    job.RemoveJob();
                    liveAnimalJob = null;
                    coolButcherJob = null;
                }
            }
            //Automatically slaughter neutral animals.
            if (automaticallyButcheringLivestock) {
                Job job;
                // Runs only when no queued entry produced a job. The job is not added to
                // butcherList, so JobComplete for a live animal has no queue entry to remove.
                if ((job = CreateNeutralAnimalButcherJob()) != null) {
                    // Check if we have the skills
                    if (character.Mind.IsSkillAllowed(job.SkillUsed)) {
                        // Check if item is accessible; dwarf can path to
                        if (job.PathTo(character)) {
                            return job;
                        }
                    }

                    // Can't do that job anymore, so don't wait around for it
                    job.RemoveJob();
                    liveAnimalJob = null;
                }
            }
            //Automatically butcher corpses and limbs from the stockpiles.
            if (automaticallyButcheringCorpses) {
                Job job;
                // This adds the part to butcherList through Butcher before the job is made. The
                // queued entry stays there even if this worker turns the job down.
                if ((job = CreateCorpseOrLimbButcherJob()) != null) {
                    if (character.Mind.IsSkillAllowed(job.SkillUsed)) {
                        // Check if item is accessible; dwarf can path to
                        if (job.PathTo(character)) {
                            return job;
                        }
                    }

                    // Can't do that job anymore, so don't wait around for it
                    job.Clear();
                }
            }

            return null;
        }

        /// <summary>
        /// Called when the butchering is complete.
        /// </summary>
        /// <param name="job"></param>
        public void JobComplete(ButcherJob job) {
            if (coolButcherJob == job) {
                coolButcherJob = null;
                for (int i = 0; i < butcherList.Count; i += 1) {
                    // Removes only the first queue entry whose item is among the job's claimed
                    // components.
                    if (job.ClaimedComponents.Contains(butcherList[i] as Item)) {
                        butcherList.RemoveAt(i);
                        return;
                    }
                }
            }
        }

		/// <summary>
		/// Removes the job's animal from the butcher list. Returns true if it was found.
		/// </summary>
		private bool RemoveDeadBodyPartItem(ButcherLiveAnimalJob job) {
			for (int i = 0; i < butcherList.Count; i += 1) {
				if (job.RequiredCharacter == butcherList[i]) {
					butcherList.RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Job cancelled, figure out if we need to remove a job, then do so.
		/// </summary>
		public bool CancelingButcherLiveAnimalJob(ButcherLiveAnimalJob job) {
			// Clearing the field first prevents a second RemoveJob when this shop's own cleanup
			// runs.
			if (liveAnimalJob == job) { // set null so we don't rm em again
				liveAnimalJob = null;
				job.RemoveJob();

				return true;
			}

			return false;
		}

		/// <summary>
		/// Called when the butchering is complete.
		/// </summary>
		/// <param name="job"></param>
		/// <param name="bodyPart"></param>
		public void JobComplete(ButcherLiveAnimalJob job, BodyPartItem bodyPart) {
			if (liveAnimalJob == job) {
				// set null so we don't rm em again
				liveAnimalJob = null;

				// A slaughtered animal is swapped for its body part, put at the front of the queue
				// so it is butchered next.
				RemoveDeadBodyPartItem(job);

				bodyPart.ButcherShop = this;
				butcherList.Insert(0, bodyPart);
			}
		}

        // -------- aux functions -----------------------

        /// <summary>
        /// Called when a job is to be canceled.
        /// Removes the proper job.
        /// </summary>
        /// <param name="jobIndex">The job to cancel.</param>
        public override void CancelJob(int jobIndex) {
            // A negative index is not checked and would throw in the list access below.
            if (jobIndex >= butcherList.Count)
                return; //this shouldn't happen.

            BodyPartItem deadPart = butcherList[jobIndex] as BodyPartItem;
            Character character = null;

            if (deadPart != null) {
                deadPart.ButcherShop = null;
            } else {
                character = butcherList[jobIndex] as Character;
            }

            butcherList.RemoveAt(jobIndex);

            // Only the live job made for the cancelled entry is removed; jobs for other entries
            // are left alone.
            {
                if (deadPart != null) {
                    //if this is a butcher job, then remove and null it.
                    if (coolButcherJob != null && coolButcherJob.ClaimedComponents.Contains(deadPart)) {
                        coolButcherJob.RemoveJob();
                        coolButcherJob = null;
                    }
                } else if (character != null) {
                    if (liveAnimalJob != null && liveAnimalJob.RequiredCharacter == character) {
                        liveAnimalJob.RemoveJob();
                        liveAnimalJob = null;
                    }
                }
            }
        }

        private bool CanSlaughterInShop(GameEntity gameEntity) {
            Map map = GnomanEmpire.Instance.Map;
            MapCell mapCell = map.GetCell(CraftPos());

            // Check if valid position for character entities
            if (mapCell == null || mapCell.NavGraphNode == null) {
                return false;
            }

            MapCell wantedCell = map.GetCell(gameEntity.Position);
            // Check if valid position for character entities
            if (wantedCell == null || wantedCell.NavGraphNode == null) {
                return false;
            }

            // can't slaughter something standing in lava or suffocating
            if (!mapCell.WillSuffocate() && !mapCell.HasLava() && (wantedCell.WillSuffocate() || wantedCell.HasLava())) {
                return false;
            }

            // The shop and the target must be on the same navigation graph. Otherwise no worker
            // could bring one to the other.
            return mapCell.NavGraphNode.NavGraphID == wantedCell.NavGraphNode.NavGraphID;
        }

        private Job CreateButcherJob() {
            // The scan skips claimed or unreachable entries. Dead animals and parts with nothing
            // to harvest are removed, and i is stepped back so the next entry is not skipped.
            for (int i = 0; i < butcherList.Count; i += 1) {
                if (!CanSlaughterInShop(butcherList[i])) {
                    continue; // There's a snakey nav graph/lava in the way
                }

                if (butcherList[i] is BodyPartItem) {
                    BodyPartItem bodyPartItem = butcherList[i] as BodyPartItem;
                    if (bodyPartItem.Claimed) {
                        continue; //we can't butcher this body part
                    }
                    else if (bodyPartItem.HarvestableItemsCount() > 0) {
                        return InsertButcherJob(bodyPartItem);
                    } else {
                        //remove this body part from the list. Nothing to do here.
                        butcherList.RemoveAt(i);
                        i -= 1;
                    }
                } else { //can only be character at this point
                    // A Character is a neutral animal. Drop off any character that's been claimed, as we don't want 2 dudes slaughtering the same animal.
                    Character character = butcherList[i] as Character;
                    if (character == null || character.Body == null || character.Body.IsDead) {
                        butcherList.RemoveAt(i);
                        i -= 1;
                    } else if (character.Claimed) {
                        continue;
                    } else {
                        return InsertLiveAnimalSlaughterJob(character);
                    }
                }
            }

            return null;

        }

        private Job InsertLiveAnimalSlaughterJob(Character character) {
            // If the animal has no body or is dead, drop it and try the remaining entries.
            if (character.Body == null || character.Body.IsDead) {
                // Removes index 0, not necessarily this character's index. This branch cannot be
                // reached from CreateButcherJob, which has already filtered out dead characters.
                butcherList.RemoveAt(0);

                // Make sure there's another item.
                if (butcherList.Count > 0) {
                    return CreateButcherJob();
                }

                return null;
            }

            return CreateLivestockButcherAnimalJob(character);
        }

        private Job CreateLivestockButcherAnimalJob(Character character) {
            if (character == null || character.Claimed) {
                return null;
            }
            
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            GameLibrary.WorkshopDef workshopDef = gameDefs.WorkshopDef(WorkshopID);
            
            // The job goes at the craft position, raised to the workshop component height.
            liveAnimalJob = new ButcherLiveAnimalJob(Position + new Vector3(workshopDef.CraftPosition, GlobalVariables.Instance.workshopComponentZ), character, GlobalVariables.Instance.componentGatherSpeed, GlobalVariables.Instance.componentPrereqPriority, new ButcherJobData(ID));
            return liveAnimalJob;
        }

        /// <summary>
        /// Creates a butcher job for the body part, or drops the first entry if nothing can be harvested.
        /// </summary>
        /// <returns></returns>
        private Job InsertButcherJob(BodyPartItem bodyPartItem) {
            // Check to ensure we can create a disassemble job.
            if (bodyPartItem.HarvestableItemsCount() > 0) {
                return CreateButcherJob(bodyPartItem);
            }

            // As with the animal case, this removes index 0 rather than the part's own index.
            butcherList.RemoveAt(0);

            if (butcherList.Count > 0) {
                return CreateButcherJob();
            }

            return null;
        }

        private Job CreateButcherJob(BodyPartItem bodyPartItem) {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            gameDefs.WorkshopDef(WorkshopID);
            coolButcherJob = new ButcherJob(CraftPos(), ComponentsPos(), bodyPartItem, GlobalVariables.Instance.componentGatherSpeed, GlobalVariables.Instance.componentPrereqPriority, new ButcherJobData(ID));
            return coolButcherJob;
        }

        /// <summary>
        /// Searches the stockpiles for corpses and limbs that can be butchered and creates a job for the first one found.
        /// </summary>
        /// <returns></returns>
        private Job CreateCorpseOrLimbButcherJob() {
            // Must be player faction
            Faction playerFaction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;

            // The fortress stocks
            StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;

            List<string> itemTypes = new List<string>();
            itemTypes.Add(GnomanEmpire.Instance.GameDefs.ItemSettings.CorpseItemID);
            itemTypes.Add(GnomanEmpire.Instance.GameDefs.ItemSettings.LimbItemID);

            foreach (string itemId in itemTypes) {
                var itemPile = stockManager.ItemsByItemID(itemId);

                if (itemPile == null) {
                    continue;
                }

                foreach (var itemList in itemPile) {
                    // Within each pile, the closest items are tried first, ordered by biased
                    // squared distance from the shop.
                    var sortedItemsClosestFirst = itemList.Value.OrderBy(cdd => Map.DistanceSquaredWithBias(Position, cdd.Position));

                    foreach (var item in sortedItemsClosestFirst) {
                        BodyPartItem bodyPartItemFromStock = item as BodyPartItem;

                        // we can only disassemble the following item types
                        if (bodyPartItemFromStock != null) {
                            if (bodyPartItemFromStock.ButcherShop != null) {
                                continue;
                            }

                            if (bodyPartItemFromStock.HarvestableItemsCount() <= 0) {
                                continue;
                            }

                            // If it matches, force take it and put it in the list.
                            if (bodyPartItemFromStock.CharacterHistory.FactionID != Faction.PlayerFactionID // but don't slaughter native dudes!!
                                && playerFaction.FactionRelation(bodyPartItemFromStock.CharacterHistory.FactionID) <= GlobalVariables.Instance.AnimalNeutralFactionHostilityThreshold) {

                                if (CanSlaughterInShop(bodyPartItemFromStock)) {
                                    // Force a butcher job
                                    Butcher(bodyPartItemFromStock);
                                    return CreateButcherJob();
                                }

                            }
                        }
                    }

                }
            }

            return null;
        }

        /// <summary>
        /// Cycles through all the neutral animals that no pasture can take and creates a slaughter job for the first one that can be reached.
        /// </summary>
        /// <returns></returns>
        private Job CreateNeutralAnimalButcherJob() {
            PastureManager pastureManager = GnomanEmpire.Instance.Fortress.PastureManager;
            Faction neutralFaction = GnomanEmpire.Instance.World.AIDirector.NeutralFaction;

            foreach (var val in neutralFaction.Members) {
                // Only unclaimed animals that have no pasture and that no pasture could take are
                // chosen. The first reachable one is used, in dictionary order.
                if (val.Value.Pasture == null && !val.Value.Claimed && pastureManager.CanBePastured(val.Value) == false) {
                    // Basically if no pastures can take them.
                    if (CanSlaughterInShop(val.Value)) {
                        return CreateLivestockButcherAnimalJob(val.Value);
                    }
                }
            }

            return null;
        }

        protected override void RemoveJob() {
            base.RemoveJob();
            // The job references stay set after removal. Callers such as OnDelete do not expect
            // this shop to be used again.
            if (coolButcherJob != null) {
                coolButcherJob.RemoveJob();
            }
            if (liveAnimalJob != null) {
                liveAnimalJob.RemoveJob();
            }
        }

        public override void OnDelete() {
            base.OnDelete();
            RemoveJob();
        }
    }
}
