/*
 * Handles a character's item holding, equipment, assignments and retreat movement, and picks its
 * next job. Pickup, equip, ammo filling and dropping each go through the body first, then update
 * the item's claim, parent, cell and stockpile state so the item is tracked in exactly one place.
 * Squad, pasture, bedroom, workshop and possession lists are kept on the character, and leaving a
 * squad or pasture first notifies the other side. FindJob walks a fixed chain of gates before
 * trying the profession's job groups, and MoveToMaxRange steps away from the current target while
 * keeping line of sight and range.
 */
using System;
using System.Collections.Generic;
using GameLibrary;
using Microsoft.Xna.Framework;

namespace Game
{
    public partial class Character : GameEntity
    {
        /// <summary>
        /// Takes one step away from mCurrentTarget that keeps the target within range and in line
        /// of sight. It returns as soon as one candidate step is accepted, or false if none is. A
        /// character on stairs skips the angle search and just paths one cell along X.
        /// </summary>
        public bool MoveToMaxRange()
        {
            Stairs stairs = Cell().GetStairs();
            if (stairs != null)
            {
                // Standing on the stairs' own tile paths one cell toward -X; otherwise the step
                // goes toward +X.
                if (stairs.Position == Position)
                {
                    return PathTo(Position + new Vector3(-1f, 0, 0), false);
                }
                else
                {
                    return PathTo(Position + new Vector3(1f, 0, 0), false);
                }
            }
            
            // Points from the target to this character, so a rotation of 0 means moving straight
            // away.
            Vector2 pathVec = new Vector2((float)(Position.X - mCurrentTarget.Position.X), (float)(Position.Y - mCurrentTarget.Position.Y));
            // Candidate angles are tried in list order: straight away first, then both
            // perpendiculars in a random order, then pi and 0.75 pi in a random order. The coin
            // flips stop the character from always sidestepping to the same side.
            List<float> radians = new List<float>();
            radians.Add(0);
            if (mRand.NextDouble() < 0.5)
            {
                radians.Add((float)(Math.PI * 0.5));
                radians.Add((float)(3f / 2f * Math.PI));
            }
            else
            {
                radians.Add((float)(3f / 2f * Math.PI));
                radians.Add((float)(Math.PI * 0.5));
            }
            if (mRand.NextDouble() < 0.5)
            {
                radians.Add((float)Math.PI);
                radians.Add((float)(Math.PI * 0.75));
            }
            else
            {
                radians.Add((float)(Math.PI * 0.75));
                radians.Add((float)Math.PI);
            }
            Ramp ramp = Cell().Ramp;
            Map map = GnomanEmpire.Instance.Map;
            float distance;
            // Squared distances are used throughout, so dist and each candidate distance can be
            // compared without square roots.
            float dist = (Position - mCurrentTarget.Position).LengthSquared();
            float maxRange = mBody.MaxRange();
            foreach (float radian in radians)
            {
                // Rotates pathVec about Z by the candidate angle. Normalizing and rounding then
                // turns it into a one-cell step. For example, pathVec (3,0) at angle 0 becomes
                // (1,0), and a 45-degree result (0.707,0.707) rounds to the diagonal (1,1).
                Matrix rot = Matrix.CreateRotationZ(radian);
                Vector2 position = Vector2.Transform(pathVec, rot);
                position.Normalize();
                position.X = (float)Math.Round(position.X);
                position.Y = (float)Math.Round(position.Y);
                //If our cell type is ramp, simply try the adjacent cells rather than trying Up.
                if (ramp != null)
                {
                    Vector3 trypos = Position + new Vector3(position, 1);
                    distance = (trypos - mCurrentTarget.Position).LengthSquared();
                    // The same distance rule is applied to every candidate, so a step toward the
                    // target or out of range is never chosen; the flat step below is still tried.
                    if(distance > dist && distance <= maxRange && map.IsWalkable(trypos))
                    {
                        if (HasLOSTo(trypos, mCurrentTarget.Position))
                        {
                            // The ramp branch returns PathTo's result directly, so a failed path
                            // here also ends the search.
                            return PathTo(trypos, false);
                        }
                    }
                }

                // Checked for every angle, ramp or not. A failed distance test here skips only the
                // step up; the flat candidate for this angle is still tried.
                Vector3 upPosition = Position + new Vector3(position, 1);
                distance = (upPosition - mCurrentTarget.Position).LengthSquared();
                //The path to the next cell via moving up has to be a basic one, since otherwise moving up a ramp could
                //cause us to "move diagonally" instead of straight up between cells.
                MapCell cell = map.GetCell(upPosition);
                if (cell != null && distance > dist && distance <= maxRange)
                {
                    // The cell one level up is accepted only if it holds a ramp. Like the ramp
                    // branch, it returns whatever PathTo reports.
                    if (cell.HasRamp())
                    {
                        if (HasLOSTo(upPosition, mCurrentTarget.Position))
                        {
                            return PathTo(upPosition, false);
                        }
                    }
                }
                // Flat step on the same level, the last option for this angle.
                Vector3 newPosition = Position + new Vector3(position, 0);
                distance = (newPosition - mCurrentTarget.Position).LengthSquared();
                // Rejects a step that doesn't increase the distance or that exceeds maxRange, and
                // moves on to the next angle.
                if (distance <= dist || distance > maxRange)
                {
                    continue;
                }

                if (map.InBounds(newPosition))
                {
                    if (HasLOSTo(newPosition, mCurrentTarget.Position))
                    {
                        // Unlike the up-level candidates, a failed path here doesn't end the
                        // search, so the next angle is tried.
                        if (PathTo(newPosition, false))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when the bleeding character must leave to get treated. The squad position must
        /// enable RetreatWhenBleeding. Retreat is suppressed only while the character already has a
        /// goal entity whose need goal heals.
        /// </summary>
        bool IsRetreatingToAid()
        {
            if (!mBody.IsBleeding)
            {
                return false;
            }
            SquadPosition squadPos = SquadPosition();
            if (squadPos == null || !squadPos.RetreatWhenBleeding)
            {
                return false;
            }
            //If we're currently doing the need job to fix ourself, don't retreat.
            if (mGoalEntity == null || CurrentNeedGoal.EffectAmount(ItemEffectType.Heal) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the squad position asks to retreat when bleeding and the body bleeds.
        /// </summary>
        public bool IsRetreatingToRefill()
        {
            SquadPosition squadPos = SquadPosition();
            return squadPos != null && squadPos.RetreatWhenBleeding && mBody.IsBleeding;
        }

        /// <summary>
        /// True only when the squad position has RetreatToEquip set and the current goal entity is
        /// an Item that the uniform settings class as armor or a weapon.
        /// </summary>
        public bool IsRetreatingToEquip()
        {
            SquadPosition squadPos = SquadPosition();
            if (squadPos == null || !squadPos.RetreatToEquip)
            {
                return false;
            }
            if (mGoalEntity == null)
            {
                return false;
            }
            StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
            UniformSettings uniformSettings = GnomanEmpire.Instance.GameDefs.UniformSettings;
            Item item = mGoalEntity as Item;
            if (item != null && (uniformSettings.IsArmor(item.ItemID) || uniformSettings.IsWeapon(item.ItemID)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Like IsRetreatingToEquip, but it needs RetreatToFillAmmo and a goal item that the item
        /// settings class as ammo.
        /// </summary>
        public bool IsRetreatingToRefillAmmo()
        {
            SquadPosition squadPos = SquadPosition();
            if (squadPos == null || !squadPos.RetreatToFillAmmo)
            {
                return false;
            }
            if (mGoalEntity == null)
            {
                return false;
            }
            Item item = mGoalEntity as Item;
            if (item != null && GnomanEmpire.Instance.GameDefs.ItemSettings.IsAmmo(item.ItemID))
            {
                return true;
            }
            return false;
        }

        public bool AtEndPosition()
        {
            return mPathfinder.AtEndPosition(Position);
        }

        /// <summary>
        /// False when there is no active job; otherwise the job decides from the character's
        /// position.
        /// </summary>
        public bool AtJobSite()
        {
            if (mActiveJob == null)
            {
                return false;
            }
            return mActiveJob.AtSite(Position);
        }

        /// <summary>
        /// The Add methods for bedrooms, workshops and possessions skip an item that is already
        /// present, so each list holds no duplicates.
        /// </summary>
        public void AddPersonalQuarters(PersonalQuarters bedroom)
        {
            if (!mBedrooms.Contains(bedroom))
            {
                mBedrooms.Add(bedroom);
            }
        }

        public void RemovePersonalQuarters(PersonalQuarters bedroom)
        {
            mBedrooms.Remove(bedroom);
        }

        public void AddWorkshop(Workshop workshop)
        {
            if (!mSelectedWorkshops.Contains(workshop))
            {
                mSelectedWorkshops.Add(workshop);
            }
        }

        /// <summary>
        /// The active job is cancelled only when the workshop was actually in the list and that job
        /// belongs to it; removing an unknown workshop changes nothing.
        /// </summary>
        public void RemoveWorkshop(Workshop workshop)
        {
            if (mSelectedWorkshops.Remove(workshop))
            {
                if (workshop.IsActiveJob(mActiveJob))
                {
                    CancelJob(null);
                }
            }
        }

        public void AddPossession(Item item)
        {
            if (!mPossessions.Contains(item))
            {
                mPossessions.Add(item);
            }
        }

        public void RemovePossession(Item item)
        {
            mPossessions.Remove(item);
        }

        public bool HasItem(Item item)
        {
            return mBody.HasItem(item);
        }

        /// <summary>
        /// When the body refuses the item, a claim held by this character is released so others can
        /// take the item. On success the cleanup moves the item into the character's ownership.
        /// </summary>
        public bool PickupItem(Item item)
        {
            if (!mBody.PickupItem(item))
            {
                if (item.ClaimedBy == this)
                {
                    item.Abandon();
                }
                return false;
            }
            PickupItemCleanup(item);
            return true;
        }

        public bool PickupItem(Item item, EquipmentType equipType)
        {
            if (!mBody.PickupItem(item, equipType))
            {
                if (item.ClaimedBy == this)
                {
                    item.Abandon();
                }
                return false;
            }
            PickupItemCleanup(item);
            return true;
        }

        /// <summary>
        /// Takes the item out of any container, clears it as the goal, claims it, removes it from
        /// its map cell and parents it to this character. It also drops the item from the stockpile
        /// on its cell so the stock counts no longer include it.
        /// </summary>
        void PickupItemCleanup(Item item)
        {
            if (item.Parent != null)
            {
                StorageContainer parent = item.Parent as StorageContainer;
                if (parent != null)
                {
                    parent.RemoveItem(item);
                }
            }
            if (mGoalEntity == item)
            {
                mGoalEntity = null;
            }
            item.Claim(this);
            item.Cell().RemoveObject(item);
            item.Parent = this;
            item.InStockpile = false;
            Stockpile stockpile = item.Cell().Designation as Stockpile;
            if (stockpile != null)
            {
                stockpile.RemoveItem(item);
            }
        }

        public bool DropItem(Item item)
        {
            if (mBody.DropItem(item))
            {
                DropCleanup(item);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Drops every item in the slot and reports true if at least one item was dropped.
        /// </summary>
        public bool DropItem(EquipmentType equipSlot)
        {
            List<Item> dropped = mBody.DropItem(equipSlot);
            foreach (Item item in dropped)
            {
                DropCleanup(item);
            }
            return dropped.Count > 0;
        }

        /// <summary>
        /// Releases the claim, detaches the item from this character and places it at the
        /// character's position. Items dropped by characters outside the player faction are added
        /// to the fortress unless the stock manager already counts them.
        /// </summary>
        void DropCleanup(Item item)
        {
            item.Abandon();
            item.Parent = null;
            item.MoveTo(Position, true);
            if (FactionID != Faction.PlayerFactionID)
            {
                if (!GnomanEmpire.Instance.Fortress.StockManager.IsItemInStocks(item))
                {
                    GnomanEmpire.Instance.Fortress.AddItem(item);
                }
            }
        }

        /// <summary>
        /// Stores the ammo in the first Back-slot accessory that the item settings class as an ammo
        /// container. If that container can't take the ammo, the ammo is placed on the ground at
        /// the character's position and the method returns without claiming it.
        /// </summary>
        public void FillAmmo(Item ammo)
        {           
            //This code assumes that an ammo item currently has no other function/behavior other than being ammo,
            //so we don't have to handle any other behaviors that might be expected/known of ammunition
            if (ammo.Parent != null)
            {
                StorageContainer parent = ammo.Parent as StorageContainer;
                if (parent != null)
                {
                    parent.RemoveItem(ammo);
                }
            }

            ItemSettings settings = GnomanEmpire.Instance.GameDefs.ItemSettings;
            List<Item> accessories = Body.EquippedItemsInSlot(EquipmentType.Back);
            foreach (Item accessory in accessories)
            {
                if (settings.IsAmmoContainer(accessory.ItemID))
                {
                    StorageContainer container = accessory as StorageContainer;
                    if (!container.CanContain(ammo))
                    {
                        ammo.MoveTo(Position, true);
                        return;
                    }

                    container.AddItem(ammo);
                    break;
                }
            }
            
            // The cleanup below runs whether or not an ammo container was found, so with no such
            // container the ammo is still claimed and taken off its cell.
            if (mGoalEntity == ammo)
            {
                mGoalEntity = null;
            }
            ammo.Claim(this);
            ammo.Cell().RemoveObject(ammo);
            ammo.InStockpile = false;
            Stockpile stockpile = ammo.Cell().Designation as Stockpile;
            if (stockpile != null)
            {
                stockpile.RemoveItem(ammo);
            }
        }

        /// <summary>
        /// A CanEquip check comes first, so a rejected item keeps its container, claim and
        /// stockpile state untouched. After Equip, the same cleanup as a pickup follows.
        /// </summary>
        public void EquipItem(Item item)
        {
            if (!mBody.CanEquip(item))
            {
                return;
            }
            if (item.Parent != null)
            {
                StorageContainer parent = item.Parent as StorageContainer;
                if (parent != null)
                {
                    parent.RemoveItem(item);
                }
            }
            mBody.Equip(item);
            if (mGoalEntity == item)
            {
                mGoalEntity = null;
            }
            item.Claim(this);
            item.Cell().RemoveObject(item);
            item.Parent = this;
            item.InStockpile = false;
            Stockpile stockpile = item.Cell().Designation as Stockpile;
            if (stockpile != null)
            {
                stockpile.RemoveItem(item);
            }
        }

        /// <summary>
        /// Does nothing for an item that isn't equipped; otherwise it unequips the item and drops
        /// it at the character's feet.
        /// </summary>
        public void UnequipItem(Item item)
        {
            if (mBody.EquippedItems.Contains(item))
            {
                mBody.Unequip(item);
                DropCleanup(item);
            }
        }

        public void UnequipItem(EquipmentType equipType)
        {
            List<Item> unequipped = mBody.Unequip(equipType);
            foreach (Item item in unequipped)
            {
                DropCleanup(item);
            }
        }

        /// <summary>
        /// Drops held tools that serve none of the skills this character may use. A tool with no
        /// related skills list is always dropped, and so is one with an empty list, since found
        /// stays false.
        /// </summary>
        public void DropUnusableTools()
        {
            ItemSettings itemSettings = GnomanEmpire.Instance.GameDefs.ItemSettings;
            // Collected first and dropped afterwards, so the held items aren't changed while they
            // are being enumerated.
            List<Item> unwantedTools = new List<Item>();
            foreach (Item item in mBody.HeldItems)
            {
                if (itemSettings.IsTool(item.ItemID))
                {                
                    List<string> toolSkills = itemSettings.ToolRelatedSkills(item.ItemID);
                    if (toolSkills == null)
                    {
                        unwantedTools.Add(item);
                    }
                    else
                    {
                        bool found = false;
                        foreach (string skill in toolSkills)
                        {
                            if (mMind.IsSkillAllowed(skill))
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            unwantedTools.Add(item);
                        }
                    }
                }
            }
            foreach (Item item in unwantedTools)
            {
                DropItem(item);
            }
        }

        public void JoinSquad(Squad squad)
        {
            mSquad = squad;
        }

        /// <summary>
        /// Notifies the squad and cancels a training job. Equipment is stripped only while the
        /// character is on the map. mSquad is cleared in every case.
        /// </summary>
        public void LeaveSquad()
        {
            if (mSquad != null)
            {
                mSquad.LeavingSquad(this);
                if (mActiveJob is TrainOrder)
                {
                    CancelJob(null);
                }
                if (!IsOffMap)
                {
                    DropEverythingEquipped();
                }
            }
            mSquad = null;
        }

        public void DropEverythingEquipped()
        {
            List<Item> dropped = mBody.UnequipAllAttached();
            foreach (Item item in dropped)
            {
                DropCleanup(item);
            }
        }

        /// <summary>
        /// Null when the character has no squad; otherwise the squad resolves this character's
        /// position in it.
        /// </summary>
        public SquadPosition SquadPosition()
        {
            if (mSquad == null)
            {
                return null;
            }
            return mSquad.Position(this);
        }

        /// <summary>
        /// Leaves the current pasture first, so the animal is never registered in two pastures.
        /// Passing null just leaves.
        /// </summary>
        public void JoinPasture(Pasture pasture)
        {
            LeavePasture();
            if (pasture != null)
            {
                pasture.PastureAnimal(this);
            }
            mPasture = pasture;
        }

        public void LeavePasture()
        {
            if (mPasture != null)
            {
                mPasture.UnpastureAnimal(this);
            }
            mPasture = null;
        }

        /// <summary>
        /// Checks run in a fixed order. Unusable tools are dropped first. A held need goal finds no
        /// job, so the need goes on. A timer above 2 seconds blocks new jobs, as does being upset.
        /// Alarm jobs come before the lockdown check, so they still run during lockdown. After
        /// that, job groups are tried in the profession's order and the first group that yields a
        /// job wins.
        /// </summary>
        public bool FindJob()
        {
            DropUnusableTools();

            if (mGoalEntity != null)
            {
                return false;
            }
            // mNoTargetTime is compared in seconds; above 2 the character takes no new job this
            // call.
            if (mNoTargetTime > 2 /*seconds*/)
            {
                return false;
            }
            if (mMind.IsUpset)
            {
                return false;
            }
            // A successful alarm job returns before the gates that follow are checked.
            if (FindAlarmJob())
            {
                return true;
            }
            if (GnomanEmpire.Instance.Fortress.LockDown)//Stop work!
            {
                return false;
            }
            
            // Groups are tried in the profession's order, so reordering JobGroupOrder changes
            // which kind of work a character takes first.
            foreach (JobGroup jobGroup in mMind.Profession.JobGroupOrder)
            {
                if (FindJob(jobGroup))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps each job group to its search routine and returns true only if that routine found
        /// work. A group without a case here always yields false.
        /// </summary>
        bool FindJob(JobGroup jobGroup)
        {
            switch (jobGroup)
            {
                case JobGroup.Mining:
                    if (SeekGather())
                    {
                        return true;
                    }
                    break;
                case JobGroup.Agriculture:
                    if (SeekOutdoorWork())
                    {
                        return true;
                    }
                    break;
                case JobGroup.Build:
                    if (SeekConstruction())
                    {
                        return true;
                    }
                    break;
                case JobGroup.Mechanic:
                    if (SeekAutomatonMentalJob())
                    {
                        return true;
                    }
                    break;

                case JobGroup.Hospital:
                    if (SeekHealing())
                    {
                        return true;
                    }
                    break;
                case JobGroup.Workshop:
                    if (SeekWorkshop())
                    {
                        return true;
                    }
                    break;
                case JobGroup.Farm:
                    if (SeekFarm())
                    {
                        return true;
                    }
                    break;
                case JobGroup.Grove:
                    if (SeekGrove())
                    {
                        return true;
                    }
                    break;

                case JobGroup.Pasture:
                    if (SeekFarmAnimal())
                    {
                        return true;
                    }
                    break;
                case JobGroup.Tinker:
                    if (SeekTinkering())
                    {
                        return true;
                    }
                    break;
                // Hauling work is found through CheckForWork rather than a Seek method.
                case JobGroup.Hauling:
                    if (CheckForWork())
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Keeps, in their original order, the job types the mind allows. Empty input or no allowed
        /// types gives an empty list, never null.
        /// </summary>
        List<JobType> GetAllowedJobTypes(JobType[] jobTypes)
        {
            List<JobType> allowed = new List<JobType>();
            foreach (JobType jobType in jobTypes)
            {
                if (mMind.AllowedToPerformJobType(jobType))
                {
                    allowed.Add(jobType);
                }
            }
            return allowed;
        }
    }
}
