/*
 * WorkshopJob holds one crafting order queued at a workshop: the recipe, the chosen materials,
 * repeat and craft-to settings, quality limits, and links to a parent and to at most one child
 * job. A parent is either another workshop's job or a job-board Job. Saving writes the recipe as
 * its index in the workshop definition's craftable list, or as -1 followed by the whole item.
 * Links are saved as workshop entity IDs and queue indices, which the loading constructor only
 * stores and OnSerializationComplete later resolves. JobComplete, RemoveJob and SetAutoQueue keep
 * the parent and child links in step as jobs finish or are cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GameLibrary;

namespace Game
{
    public class WorkshopJob
    {
        /// <summary>
        /// Workshop type name used to look up the WorkshopDef and to pick recipe conversions;
        /// distinct from mWorkshop, which is the entity ID of the particular workshop.
        /// </summary>
        public string WorkshopID;
        /// <summary>
        /// Either one of the WorkshopDef's own CraftableItems entries or a separate instance;
        /// Serialize saves the first case as an index and the second in full.
        /// </summary>
        public CraftableItem CraftableItem;
        /// <summary>
        /// The materials used to create the CraftableItem. Check the Dummy list first to determine which material corresponds to the required dummies in the CraftableItem.
        /// </summary>
        public List<string> MaterialIDs;

        public bool Repeat;

        /// <summary>
        /// Starts at 0 for new jobs, and saves older than version 80 leave it at 0 because they do
        /// not contain it.
        /// </summary>
        public uint CraftTo;

        /// <summary>
        /// Quality and AtMostQuality are read only from version 84 saves on; older saves leave the
        /// enum's zero value and false.
        /// </summary>
        public ItemQuality Quality;
        public bool AtMostQuality;

        /// <summary>
        /// Public field: writing it directly skips SetAutoQueue, so an existing child job is not
        /// removed; the AutoQueue property is the path that does that.
        /// </summary>
        public bool mAutoQueue;
        /// <summary>
        /// Entity ID of the workshop whose job spawned this one; 0 means no workshop parent.
        /// </summary>
        private uint mParentWorkshop;
        /// <summary>
        /// Job-board job that spawned this one, or null; after loading it is rebuilt from
        /// mParentJobIndex.
        /// </summary>
        private Job mParentJob;

        //used for deserialization
        private int mParentJobIndex;
        /// <summary>
        /// mChildJobWorkshop 0 means no child; mChildJobIndex is only read from the save when the
        /// workshop ID is non-zero.
        /// </summary>
        private WorkshopJob mChildJob;
        private uint mChildJobWorkshop;
        private int mChildJobIndex;

        public uint Workshop
        {
            get { return mWorkshop; }
        }
        /// <summary>
        /// Entity ID of the workshop this job is queued at; RemoveJob resets it to 0, so a later
        /// RemoveJob call skips the cancel step.
        /// </summary>
        private uint mWorkshop;

        public bool AutoQueue
        {
            get { return mAutoQueue; }
            // Goes through SetAutoQueue so that switching off also drops the child job.
            set { SetAutoQueue(value); }
        }

        /// <summary>
        /// True if the job has a parent.
        /// </summary>
        public bool HasParent
        {
            get
            {
                // True when either link is set; with a null job and a parent workshop ID of 0 the
                // result is false.
                if (mParentJob == null) return mParentWorkshop != 0;
                return true;
            }
        }

        /// <summary>
        /// The parent workshop ID for the job.
        /// </summary>
        public uint ParentWorkshop { get { return mParentWorkshop; } }

        /// <summary>
        /// The parent job for this job.  Returns null if none.
        /// </summary>
        public Job ParentJob { get { return mParentJob; } }

        /// <summary>
        /// True if the job has a child, false if not.
        /// </summary>
        public bool HasChildJob { get { return mChildJob != null; } }

        /// <summary>
        /// The child job for this job, null if none.
        /// </summary>
        public WorkshopJob ChildJob { get { return mChildJob; } }

        /// <summary>
        /// New jobs start with no parent or child links, no repeat and a CraftTo of 0, and take
        /// their auto-queue flag from the game settings.
        /// </summary>
        public WorkshopJob(Workshop workshop, CraftableItem craftableItem, List<string> materialIDs, ItemQuality quality, bool atMostQuality)
        {
            this.WorkshopID = workshop.WorkshopID;
            this.CraftableItem = craftableItem;
            this.MaterialIDs = materialIDs;
            this.Repeat = false;
            this.CraftTo = 0;
            this.Quality = quality;
            this.AtMostQuality = atMostQuality;

            mAutoQueue = GnomanEmpire.Instance.Settings.AutoGenerateJobs;
            mParentWorkshop = 0;
            mParentJob = null;
            mChildJob = null;
            mWorkshop = workshop.ID;
        }

        /// <summary>
        /// Reads the fields in the order Serialize writes them, with version checks that skip or
        /// convert fields absent from or stored differently in older saves; links are kept as raw
        /// IDs and indices until OnSerializationComplete runs.
        /// </summary>
        public WorkshopJob(BinaryReader reader, GameEntityManager entMan, Workshop workshop)
        {
            if (GnomanEmpire.Instance.LoadingSaveVersion < 74)
            {
                // Saves before version 74 stored the workshop as an int of the WorkshopID enum,
                // which is turned into its name string here.
                this.WorkshopID = ((WorkshopID)reader.ReadInt32()).ToString();
            }
            else
            {
                this.WorkshopID = reader.ReadString();
            }

            //These ones were split into two pieces.  You can rebuild the task based on the first portion if you pass it through;
            //Really only used to fix 73's weird save "bug"
            int craftableID = reader.ReadInt32();
            if (GnomanEmpire.Instance.LoadingSaveVersion < 74)
            {
                // Tannery indices of 3 or more from pre-74 saves are first shifted up by 3, so a
                // stored 4 becomes 7 before the general conversion.
                if (this.WorkshopID == GameLibrary.WorkshopID.Tannery.ToString() && craftableID >= 3)
                {
                    craftableID += 3;
                }
            }

            // Example: a Tannery index 1 from a version 73 save is below 3 so it is not shifted;
            // Preconvert73 then maps it to 3 and the later steps leave it at 3.
            craftableID = ConvertRecipeIndex(this.WorkshopID, craftableID);

            WorkshopDef workshopDef = GnomanEmpire.Instance.GameDefs.WorkshopDef(this.WorkshopID);

            //Index in bounds?  Set it.  Otherwise, try to read it from there and load it.
            if (craftableID >= 0 && craftableID < workshopDef.CraftableItems.Length)
            {
                this.CraftableItem = workshopDef.CraftableItems[craftableID];
            }
            else if (craftableID == -1)
            {
                // Each version range has its own item reader, so the thresholds here must match
                // the formats that CraftableItem.Serialize wrote in those versions.
                if (GnomanEmpire.Instance.LoadingSaveVersion < 76)
                {
                    this.CraftableItem = CraftableItem.Construct_Pre74(reader);
                }
                else if (GnomanEmpire.Instance.LoadingSaveVersion < 77)
                {
                    this.CraftableItem = CraftableItem.Construct_Pre75(reader);
                }
                else if (GnomanEmpire.Instance.LoadingSaveVersion < 82)
                {
                    this.CraftableItem = CraftableItem.Construct_Pre79(reader);
                }
                else if (GnomanEmpire.Instance.LoadingSaveVersion < 84)
                {
                    this.CraftableItem = CraftableItem.Construct_Pre81(reader);
                }
                else if (GnomanEmpire.Instance.LoadingSaveVersion < 85)
                {
                    this.CraftableItem = CraftableItem.Construct_Pre83(reader);
                }
                else
                {
                    this.CraftableItem = CraftableItem.Construct(reader);
                }
            }

            //Construct the materials
            int materialCount = reader.ReadInt32();
            // The stored count is followed by exactly that many entries; older formats are mapped
            // to current material ID strings through the Map converters.
            this.MaterialIDs = new List<string>(materialCount);
            if (GnomanEmpire.Instance.LoadingSaveVersion < 78)
            {
                for (int j = 0; j < materialCount; j++)
                {
                    // Saves before version 78 held materials as ints rather than strings.
                    this.MaterialIDs.Add(Map.ConvertMaterialID(reader.ReadInt32()));
                }
            }
            else if (GnomanEmpire.Instance.LoadingSaveVersion < 79)
            {
                for (int j = 0; j < materialCount; j++) this.MaterialIDs.Add(Map.ConvertMaterialID_Pre76(reader.ReadString()));
            }
            else if (GnomanEmpire.Instance.LoadingSaveVersion < 80)
            {
                for (int j = 0; j < materialCount; j++) this.MaterialIDs.Add(Map.ConvertMaterialID_Pre78(reader.ReadString()));
            }
            else
            {
                for (int j = 0; j < materialCount; j++) this.MaterialIDs.Add(reader.ReadString());
            }

            //Repeat
            this.Repeat = reader.ReadBoolean();
            // Only saves from version 80 on contain CraftTo, written straight after Repeat.
            if (GnomanEmpire.Instance.LoadingSaveVersion >= 80) this.CraftTo = reader.ReadUInt32();

            if (GnomanEmpire.Instance.LoadingSaveVersion >= 84)
            {
                this.Quality = (ItemQuality)reader.ReadInt32();
                this.AtMostQuality = reader.ReadBoolean();
            }

            if (GnomanEmpire.Instance.LoadingSaveVersion >= 86)
            {
                // From version 86 the flag is stored; older saves take the current setting
                // instead.
                this.mAutoQueue = reader.ReadBoolean();
            }
            else
            {
                this.mAutoQueue = GnomanEmpire.Instance.Settings.AutoGenerateJobs;
            }

            // Link data exists from version 88 on. The child index is present only when the child
            // workshop ID is non-zero, matching the conditional write in Serialize.
            if (GnomanEmpire.Instance.LoadingSaveVersion >= 88)
            {
                mParentWorkshop = reader.ReadUInt32();
                mParentJobIndex = reader.ReadInt32();

                mChildJobWorkshop = reader.ReadUInt32();
                if (mChildJobWorkshop != 0)
                {
                    mChildJobIndex = reader.ReadInt32();
                }
            }
            else
            {
                // Older saves carry no links; the -1 indices make OnSerializationComplete set no
                // parent job and look up no child.
                mParentWorkshop = 0;
                mParentJobIndex = -1;
                mChildJobWorkshop = 0;
                mChildJobIndex = -1;
            }
            // The owning workshop comes from the caller, not from the stream.
            this.mWorkshop = workshop.ID;
        }

        /// <summary>
        /// Always writes the newest format; any change to the order or types here must be matched
        /// in the loading constructor's newest-version branches.
        /// </summary>
        public virtual void Serialize(BinaryWriter writer)
        {
            writer.Write(WorkshopID);
            bool didWrite = false;
            WorkshopDef workshopDef = GnomanEmpire.Instance.GameDefs.WorkshopDef(WorkshopID);
            // Finds the first definition entry that compares equal to CraftableItem with ==, and
            // writes its position.
            for (int i = 0; i < workshopDef.CraftableItems.Length; i++)
            {
                if (workshopDef.CraftableItems[i] == CraftableItem)
                {
                    writer.Write(i);
                    didWrite = true;
                    break;
                }
            }
            if (didWrite == false)
            {
                // The -1 marker makes the loader take its -1 branch, which reads the item back
                // with the reader for the current version.
                writer.Write(-1);
                CraftableItem.Serialize(writer);
            }

            writer.Write(MaterialIDs.Count);
            foreach (string material in MaterialIDs)
            {
                writer.Write(material);
            }

            writer.Write(Repeat);
            writer.Write(CraftTo);
            writer.Write((int)Quality);
            writer.Write(AtMostQuality);

            writer.Write(mAutoQueue);

            // The parent workshop ID is always written, followed by the parent job's
            // JobBoard.OpenIndex or -1 when there is none.
            writer.Write(mParentWorkshop);
            if (mParentJob != null)
            {
                writer.Write(GnomanEmpire.Instance.Fortress.JobBoard.OpenIndex(mParentJob));
            }
            else
            {
                writer.Write(-1);
            }

            if (mChildJob != null)
            {
                // The child is recorded as its workshop's entity ID plus its position in that
                // workshop's JobQueue, so the loader can find the same job again.
                Workshop workshop = GnomanEmpire.Instance.EntityManager.Entity(mChildJob.Workshop) as Workshop;
                writer.Write(mChildJob.Workshop);
                writer.Write(workshop.JobQueue.IndexOf(mChildJob));
            }
            else
            {
                // A uint 0 with no index after it marks that there is no child job.
                writer.Write((uint)0);
            }
        }

        /// <summary>
        /// Called once all WorkshopJobs are constructed, this helps to re-establish links between the workshop jobs created here
        /// and other objects (such as jobs or child jobs) that may already exist.
        /// </summary>
        public virtual void OnSerializationComplete()
        {
            // Call this only after every workshop queue and the job board are loaded, since the
            // stored indices point into those lists.
            if (mParentJobIndex != -1)
            {
                // The stored index is used directly as a position in JobBoard.Jobs.
                this.mParentJob = GnomanEmpire.Instance.Fortress.JobBoard.Jobs[mParentJobIndex];
            }
            else
            {
                mParentJob = null;
            }

            // A child index outside the child workshop's queue only logs a message and leaves
            // mChildJob null.
            if (mChildJobWorkshop != 0)
            {
                Workshop childWorkshop = GnomanEmpire.Instance.EntityManager.Entity(mChildJobWorkshop) as Workshop;

                //assume the WorkshopJob has been entirely constructed, so we set up links between these jobs
                if (mChildJobIndex >= 0 && mChildJobIndex < childWorkshop.JobQueue.Count)
                {
                    mChildJob = childWorkshop.JobQueue[mChildJobIndex];
                }
                else
                {
                    System.Console.WriteLine("ERROR! mChildJobWorkshop was set for a job but its child workshop did not exist!");
                }
            }
        }

        /// <summary>
        /// Set the workshop that spawned this parent job.
        /// </summary>
        /// <param name="workshop"></param>
        public void SetWorkshopParent(Workshop workshop)
        {
            // Only the ID is stored; the workshop is looked up again whenever it is needed.
            mParentWorkshop = workshop.ID;
        }

        /// <summary>
        /// Set the job that spawned this workshop job.
        /// </summary>
        /// <param name="job"></param>
        public void SetJobParent(Job job)
        {
            mParentJob = job;
        }

        /// <summary>
        /// Sets the child job for the work order.  Use with care!
        /// </summary>
        /// <param name="job"></param>
        public void SetChildJob(WorkshopJob job)
        {
            // An existing child is kept and the new one ignored; ChildJobComplete must clear the
            // link before a different child can be set.
            if (HasChildJob) return;
            mChildJob = job;
        }

        /// <summary>
        /// Called when the child job is complete.
        /// </summary>
        public void ChildJobComplete()
        {
            // Only clears the link; the child job itself is not removed from its workshop.
            mChildJob = null;
        }
        
        /// <summary>
        /// Called when the top-level job is complete
        /// </summary>
        public virtual void JobComplete()
        {
            // A matching job in the parent workshop's queue gets ChildJobComplete and the method
            // returns, so mParentJob is told only when no workshop parent claims this job or that
            // workshop no longer exists.
            if (mParentWorkshop != 0)
            {
                Workshop parentWorkshop = GnomanEmpire.Instance.EntityManager.Entity(mParentWorkshop) as Workshop;
                if (parentWorkshop != null)
                {
                    foreach (WorkshopJob workshopJob in parentWorkshop.JobQueue)
                    {
                        if (workshopJob.mChildJob == this)
                        {
                            workshopJob.ChildJobComplete();
                            return;
                        }
                    }
                }
            }
            if (mParentJob != null)
            {
                mParentJob.ChildJobComplete();
            }
        }
        
        /// <summary>
        /// Removes the job from its workshop queue, then removes its child jobs as well.
        /// </summary>
        public virtual void RemoveJob()
        {
            // The workshop ID is reset before CancelJob, so a second RemoveJob reached during the
            // cancel does not cancel again. If the entity is not a Workshop the method returns at
            // once and the child is left in place.
            if (mWorkshop != 0)
            {
                Workshop parentWorkshop = GnomanEmpire.Instance.EntityManager.Entity(mWorkshop) as Workshop;
                if (parentWorkshop == null) return;

                mWorkshop = 0;

                parentWorkshop.CancelJob(this);
            }

            // The removal cascades down the chain, since each child in turn removes its own child.
            if (mChildJob != null)
            {
                mChildJob.RemoveJob();
            }
        }

        /// <summary>
        /// Fetches a (visible) name for the parent job, if there is one.
        /// </summary>
        /// <returns></returns>
        public string ParentName()
        {
            // A job-board parent takes precedence and shows as "Job Board"; for a workshop parent
            // the name comes from the queued job whose child is this one, and an empty string is
            // returned if none matches.
            if (HasParent == false) return "";
            if (mParentJob != null) return "Job Board";

            Workshop parentWorkshop = GnomanEmpire.Instance.EntityManager.Entity(mParentWorkshop) as Workshop;
            if (parentWorkshop == null) return "";
            foreach (WorkshopJob workshopJob in parentWorkshop.JobQueue)
            {
                if (workshopJob.mChildJob == this)
                {
                    return Item.GroupName(workshopJob.CraftableItem.ItemID);
                }
            }
            return "";
        }

        /// <summary>
        /// Fetches the visible name of the child job, if it has one.
        /// </summary>
        public string ChildName()
        {
            if (mChildJob == null) return "";
            // Shows the item group name of the child's recipe.
            return Item.GroupName(mChildJob.CraftableItem.ItemID);
        }

        /// <summary>
        /// Sets whether or not the AI may add jobs (that create the required components) to the workshop queue.
        /// Setting it to false also removes the current child job.
        /// </summary>
        /// <param name="autoQueue"></param>
        private void SetAutoQueue(bool autoQueue)
        {
            // Acts only on a real change. Switching off removes the child from its workshop and
            // then clears the link; switching on changes only the flag.
            if (autoQueue != mAutoQueue)
            {
                mAutoQueue = autoQueue;
                if (!mAutoQueue && mChildJob != null)
                {
                    mChildJob.RemoveJob();
                    ChildJobComplete();
                }
            }
        }

        #region Convert Old Jobs
        /// <summary>
        /// Maps a recipe index from an older save to the current recipe list. Each step whose
        /// threshold is above the save version runs in order, and each step gets the previous
        /// step's result. Example: an InstrumentMaker index 0 from a version 85 save goes to 14 in
        /// PreConvert85 and stays 14 in PreConvert86, but from a version 86 save it goes to 3.
        /// </summary>
        public static int ConvertRecipeIndex(string workshopID, int index)
        {
            // Saves from version 87 on already use current indices.
            if (GnomanEmpire.Instance.LoadingSaveVersion >= 87)
            {
                return index;
            }

            WorkshopID workshopId;

            // A workshop name that does not parse as a WorkshopID is returned unchanged, with no
            // conversion.
            if (Enum.TryParse(workshopID, out workshopId) == false) return index;

            if (GnomanEmpire.Instance.LoadingSaveVersion < 76) index = Preconvert73(workshopId, index);
            if (GnomanEmpire.Instance.LoadingSaveVersion < 77) index = PreConvert74(workshopId, index);
            if (GnomanEmpire.Instance.LoadingSaveVersion < 78) index = PreConvert75(workshopId, index);
            if (GnomanEmpire.Instance.LoadingSaveVersion < 79) index = PreConvert76(workshopId, index);
            if (GnomanEmpire.Instance.LoadingSaveVersion < 81) index = PreConvert78(workshopId, index);
            if (GnomanEmpire.Instance.LoadingSaveVersion < 82) index = PreConvert79(workshopId, index);
            if (GnomanEmpire.Instance.LoadingSaveVersion < 84) index = PreConvert81(workshopId, index);
            if (GnomanEmpire.Instance.LoadingSaveVersion < 85) index = PreConvert83(workshopId, index);
            if (GnomanEmpire.Instance.LoadingSaveVersion < 86) index = PreConvert85(workshopId, index);
            
            // Reached by every save below version 87, so this last step always runs for them.
            return PreConvert86(workshopId, index);
        }

        /// <summary>
        /// Only InstrumentMaker index 0 moves, to 3; every other index and workshop passes through.
        /// </summary>
        private static int PreConvert86(WorkshopID workshopId, int index)
        {
            switch (workshopId)
            {
                case GameLibrary.WorkshopID.InstrumentMaker:
                    {
                        switch (index)
                        {
                            case 0: return 3;
                        }
                    }
                    break;
            }

            return index;
        }

        /// <summary>
        /// Indices and workshops not listed here are returned as they are, for example Forge 7
        /// stays 7.
        /// </summary>
        private static int PreConvert85(WorkshopID workshopId, int index)
        {
            switch (workshopId)
            {
                case GameLibrary.WorkshopID.InstrumentMaker:
                    {
                        switch (index)
                        {
                            case 0: return 14;
                            case 1: return 17;
                            case 2: return 18;
                            case 3: return 3;
                        }
                    }
                    break;
                case GameLibrary.WorkshopID.Forge:
                    {
                        switch (index)
                        {
                            case 0: return 22;
                            case 1: return 23;
                            case 2: return 24;
                            case 3: return 25;
                            case 4: return 26;
                        }
                    }
                    break;
            }

            return index;
        }

        /// <summary>
        /// Every listed Tailor index maps to itself, so each input comes back unchanged whether
        /// listed or not.
        /// </summary>
        private static int PreConvert83(WorkshopID workshopId, int index)
        {
            switch (workshopId)
            {
                case GameLibrary.WorkshopID.Tailor:
                    {
                        switch (index)
                        {
                            case 0: return 0;
                            case 1: return 1;
                            case 2: return 2;
                            case 3: return 3;
                            case 4: return 4;
                            case 5: return 5;
                            case 6: return 6;
                            case 7: return 7;
                            case 8: return 8;
                            case 9: return 9;
                            case 10: return 10;
                            case 11: return 11;
                            case 12: return 12;
                            case 13: return 13;
                            case 14: return 14;
                            case 15: return 15;
                            case 16: return 16;
                            case 17: return 17;
                            case 18: return 18;
                            case 19: return 19;
                            case 20: return 20;
                            case 21: return 21;
                            case 22: return 22;
                            case 23: return 23;
                            case 24: return 24;
                            case 25: return 25;
                            case 26: return 26;
                            case 27: return 27;
                            case 28: return 28;
                            case 29: return 29;
                            case 30: return 30;
                        }
                    }
                    break;
            }

            return index;
        }

        /// <summary>
        /// Example: Forge 22 becomes 14 and 23 becomes 15; the InstrumentMaker indices 0 to 2
        /// become 11 to 13.
        /// </summary>
        private static int PreConvert81(WorkshopID workshopId, int index)
        {
            switch (workshopId)
            {
                case GameLibrary.WorkshopID.InstrumentMaker:
                    {
                        switch (index)
                        {
                            case 0: return 11;
                            case 1: return 12;
                            case 2: return 13;
                        }
                    }
                    break;
                case GameLibrary.WorkshopID.Forge:
                    {
                        switch (index)
                        {
                            case 22: return 14;
                            case 23: return 15;
                        }
                    }
                    break;
            }

            return index;
        }

        /// <summary>
        /// Alchemist 0 moves to 8, and 1 and 2 keep their positions.
        /// </summary>
        private static int PreConvert79(WorkshopID workshopId, int index)
        {
            switch (workshopId)
            {
                case GameLibrary.WorkshopID.Alchemist:
                    {
                        switch (index)
                        {
                            case 0: return 8;
                            case 1: return 1;
                            case 2: return 2;
                        }
                    }
                    break;
            }

            return index;
        }

        /// <summary>
        /// Grinder 0 and 1 become 7 and 8; other Grinder indices are unchanged.
        /// </summary>
        private static int PreConvert78(WorkshopID workshopId, int index)
        {
            switch (workshopId)
            {
                case GameLibrary.WorkshopID.Grinder:
                    {
                        switch (index)
                        {
                            case 0: return 7;
                            case 1: return 8;
                        }
                    }
                    break;
            }

            return index;
        }

        /// <summary>
        /// Kitchen 0 to 3 move to 13 to 16, and 4 to 10 stay where they are.
        /// </summary>
        private static int PreConvert76(WorkshopID workshopId, int index)
        {
            switch (workshopId)
            {
                case GameLibrary.WorkshopID.Kitchen:
                    {
                        switch (index)
                        {
                            case 0: return 13;
                            case 1: return 14;
                            case 2: return 15;
                            case 3: return 16;
                            case 4: return 4;
                            case 5: return 5;
                            case 6: return 6;
                            case 7: return 7;
                            case 8: return 8;
                            case 9: return 9;
                            case 10: return 10;
                        }
                    }
                    break;
            }

            return index;
        }

        /// <summary>
        /// Forge 0 and 1 become 21 and 22; 2 to 5 keep their values.
        /// </summary>
        private static int PreConvert75(WorkshopID workshopId, int index)
        {
            switch (workshopId)
            {
                case GameLibrary.WorkshopID.Forge:
                    {
                        switch (index)
                        {
                            case 0: return 21;
                            case 1: return 22;
                            case 2: return 2;
                            case 3: return 3;
                            case 4: return 4;
                            case 5: return 5;
                        }
                    }
                    break;
            }

            return index;
        }

        /// <summary>
        /// Forge 0 becomes 20 with 1 to 11 unchanged; Grinder 0 to 4 become 9 to 13. Example: Forge
        /// 0 from a version 73 save becomes 20 here, and no later step changes it.
        /// </summary>
        private static int PreConvert74(WorkshopID workshopId, int index)
        {
            switch (workshopId)
            {
                case GameLibrary.WorkshopID.Forge:
                    {
                        switch (index)
                        {
                            case 0: return 20;
                            case 1: return 1;
                            case 2: return 2;
                            case 3: return 3;
                            case 4: return 4;
                            case 5: return 5;
                            case 6: return 6;
                            case 7: return 7;
                            case 8: return 8;
                            case 9: return 9;
                            case 10: return 10;
                            case 11: return 11;
                        }
                    }
                    break;
                case GameLibrary.WorkshopID.Grinder:
                    {
                        switch (index)
                        {
                            case 0: return 9;
                            case 1: return 10;
                            case 2: return 11;
                            case 3: return 12;
                            case 4: return 13;
                        }
                    }
                    break;
            }

            return index;
        }

        /// <summary>
        /// The only entry that changes a value is Tannery 1, which becomes 3; every other listed
        /// index maps to itself.
        /// </summary>
        private static int Preconvert73(WorkshopID workshopId, int index)
        {
            switch (workshopId)
            {
                case GameLibrary.WorkshopID.Tannery:
                    {
                        switch (index)
                        {
                            case 0: return 0;
                            case 1: return 3;
                        }
                    }
                    break;
                case GameLibrary.WorkshopID.Loom:
                    {
                        switch (index)
                        {
                            case 0: return 0;
                            case 1: return 1;
                            case 2: return 2;
                            case 3: return 3;
                            case 4: return 4;
                            case 5: return 5;
                            case 6: return 6;
                            case 7: return 7;
                        }
                    }
                    break;
                case GameLibrary.WorkshopID.Furnace:
                    {
                        switch (index)
                        {
                            case 0: return 0;
                            case 1: return 1;
                        }
                    }
                    break;
                case GameLibrary.WorkshopID.Forge:
                    {
                        switch (index)
                        {
                            case 0: return 0;
                            case 1: return 1;
                            case 2: return 2;
                            case 3: return 3;
                            case 4: return 4;
                        }
                    }
                    break;
                case GameLibrary.WorkshopID.MachineShop:
                    {
                        switch (index)
                        {
                            case 0: return 0;
                        }
                    }
                    break;
                case GameLibrary.WorkshopID.Stonecutter:
                    {
                        switch (index)
                        {
                            case 0: return 0;
                            case 1: return 1;
                            case 2: return 2;
                            case 3: return 3;
                            case 4: return 4;
                            case 5: return 5;
                            case 6: return 6;
                        }
                    }
                    break;
                case GameLibrary.WorkshopID.Leatherworker:
                    {
                        switch (index)
                        {
                            case 0: return 0;
                            case 1: return 1;
                            case 2: return 2;
                            case 3: return 3;
                            case 4: return 4;
                            case 5: return 5;
                            case 6: return 6;
                        }
                    }
                    break;
                case GameLibrary.WorkshopID.Kitchen:
                    {
                        switch (index)
                        {
                            case 0: return 0;
                            case 1: return 1;
                            case 2: return 2;
                            case 3: return 3;
                            case 4: return 4;
                            case 5: return 5;
                        }
                    }
                    break;
                case GameLibrary.WorkshopID.Tailor:
                    {
                        switch (index)
                        {
                            case 0: return 0;
                            case 1: return 1;
                            case 2: return 2;
                            case 3: return 3;
                            case 4: return 4;
                            case 5: return 5;
                            case 6: return 6;
                            case 7: return 7;
                            case 8: return 8;
                            case 9: return 9;
                            case 10: return 10;
                        }
                    }
                    break;
            }

            return index;
        }
        #endregion
    }
}
