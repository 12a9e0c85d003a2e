/*
 * Models a placed crafting station that turns a queue of craft orders into one live map job at a
 * time, and saves and restores that state. Workers call GetJob, which looks first at the
 * rebuild-automaton queue and then at the ordinary queue, builds a job only when stock covers
 * every component, and otherwise may generate a supply job in another workshop. JobComplete,
 * MoveJob and the CancelJob overloads keep the two queue indices in step with mCurrentJob, the
 * single job shared by both queues. Loading reads only component IDs; OnSerializationComplete
 * later resolves them, recovers the live job from the map cell and restores the worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameLibrary;

namespace Game {
    /// <summary>
    /// A map entity that owns its component items, reserves map cells for its footprint, and feeds
    /// craft jobs to characters from two ordered queues.
    /// </summary>
    public class Workshop : GameEntity {
        // Serialized variables
        private string mWorkshopID;
        /// <summary>
        /// Items built into the workshop; their materials colour the drawn walls, their values feed
        /// Value(), and they return to the map on Deconstruct.
        /// </summary>
        private List<Item> mComponents;
        /// <summary>
        /// Holds item IDs only between the loading constructor and OnSerializationComplete, which
        /// turns them into mComponents and sets this back to null.
        /// </summary>
        private List<uint> mComponentIDs;
        /// <summary>
        /// Index in mJobQueue of the entry that produced mCurrentJob, or -1; at most one of this
        /// and mCurrentRebuildJobIndex should point at an entry at any time.
        /// </summary>
        private int mCurrentJobIndex;
        /// <summary>
        /// The one live job at the craft position, shared by both queues; null means nothing is
        /// built or waiting for a worker.
        /// </summary>
        private CraftItemJob mCurrentJob;
        private List<WorkshopJob> mJobQueue;
        protected bool mMouseHovered;
        private CameraOrientation mOrientation;
        private int mPriority;
        private bool mSuspended;
        private bool mAccepGeneratedJobs;
        private Character mCharacterWorkshopOwner;
        private uint mCharacterWorkshopOwnerID;
        /// <summary>
        /// Rebuild orders that GetJob always serves before any entry in mJobQueue.
        /// </summary>
        private List<RebuildAutomotonWorkshopJob> mRebuildAutomotonJobQueue;
        private int mCurrentRebuildJobIndex;

        /// <summary>
        /// The workshop takes ownership of the given items by setting their Parent, and both
        /// indices start at -1, meaning no queue entry is active.
        /// </summary>
        public Workshop(Microsoft.Xna.Framework.Vector3 position, string workshopID, List<Item> components)
            : base(position) {
            // Serialized variables
            mWorkshopID = workshopID;
            mComponents = components;
            mComponentIDs = null;
            foreach( Item item in mComponents ) {
                item.Parent = this;
            }
            mJobQueue = new List<WorkshopJob>();
            mCurrentJobIndex = -1;
            mCurrentJob = null;
            mMouseHovered = false;
            mOrientation = CameraOrientation.BackLeft;
            mPriority = 0;
            mSuspended = false;
            mAccepGeneratedJobs = false;
            mCharacterWorkshopOwner = null;
            mRebuildAutomotonJobQueue = new List<RebuildAutomotonWorkshopJob>();
            mCurrentRebuildJobIndex = -1;
        }

        /// <summary>
        /// Reads fields in the order Serialize writes them, with save-version checks for fields
        /// added over time; object references are resolved later through the callback registered at
        /// the end.
        /// </summary>
        public Workshop(System.IO.BinaryReader reader, GameEntityManager entMan)
            : base(reader, entMan) {
            // specifically check save version because WorkshopID is now stored as a string instead of an Int
            if( GnomanEmpire.Instance.LoadingSaveVersion < 18 /* 0.9.18 */ )
            {
                // Saves below version 18 store the workshop type as an integer enum, so it is
                // converted to the enum's name to match the string form used now.
                mWorkshopID = ((WorkshopID)reader.ReadInt32()).ToString();
            }
            else
            {
                mWorkshopID = reader.ReadString();
            }

            // Only the IDs are read here because the items may not be loaded yet; mComponents
            // starts empty and is filled in OnSerializationComplete.
            int count = reader.ReadInt32();
            mComponentIDs = new List<uint>( count );
            mComponents = new List<Item>( count );
            for( int i = 0; i < count; ++i ) {
                mComponentIDs.Add( reader.ReadUInt32() );
            }
            // The saved index is kept, but the live job itself is not stored and is recovered from
            // the map cell after loading.
            mCurrentJobIndex = reader.ReadInt32();
            count = reader.ReadInt32();
            mJobQueue = new List<WorkshopJob>( count );
            for( int i = 0; i < count; ++i ) {
                WorkshopJob job = new WorkshopJob( reader, entMan, this );
                mJobQueue.Add( job );
            }
            mCurrentJob = null;
            mMouseHovered = false;
            mOrientation = (CameraOrientation)reader.ReadInt32();
            mPriority = reader.ReadInt32();
            mSuspended = reader.ReadBoolean();
            if( GnomanEmpire.Instance.LoadingSaveVersion >= 18 /* 0.9.18 */ )
                mAccepGeneratedJobs = reader.ReadBoolean();
            else
                mAccepGeneratedJobs = false;
            // Saves below version 16 hold no owner, so the ID keeps its default value and
            // SetWorker later receives whatever the entity lookup returns for it.
            if( GnomanEmpire.Instance.LoadingSaveVersion >= 16 /* 0.9.16 */ )
                mCharacterWorkshopOwnerID = reader.ReadUInt32();
            // Saves below version 17 have no rebuild queue, so an empty queue with no active index
            // is used instead.
            if( GnomanEmpire.Instance.LoadingSaveVersion >= 17 /* 0.9.17 */ ) {
                count = reader.ReadInt32();
                mRebuildAutomotonJobQueue = new List<RebuildAutomotonWorkshopJob>( count );
                for( int i = 0; i < count; ++i ) {
                    RebuildAutomotonWorkshopJob job = new RebuildAutomotonWorkshopJob( reader, entMan, this );
                    mRebuildAutomotonJobQueue.Add( job );
                }
                mCurrentRebuildJobIndex = reader.ReadInt32();
            } else {
                mRebuildAutomotonJobQueue = new List<RebuildAutomotonWorkshopJob>();
                mCurrentRebuildJobIndex = -1;
            }
            // Defers OnSerializationComplete until every entity exists, so component, job and
            // worker IDs can be looked up.
            entMan.AddToSerializationFinishedCallback( this );
        }


        #region Properties

        public string WorkshopID {
            get { return mWorkshopID; }
        }

        /// <summary>
        /// Returns the live list, so callers that edit it directly bypass the index bookkeeping in
        /// MoveJob and CancelJob.
        /// </summary>
        public List<WorkshopJob> JobQueue {
            get { return mJobQueue; }
        }

        public bool MouseHover {
            get { return mMouseHovered; }
            set { mMouseHovered = value; }
        }

        public CameraOrientation Orientation {
            get { return mOrientation; }
            set {
                mOrientation = value;
            }
        }

        public int Priority {
            get { return mPriority; }
            set {
                mPriority = value;
            }
        }

        public bool Suspended {
            get { return mSuspended; }
            set { SetSuspended( value ); }
        }

        public bool AcceptGeneratedJobs {
            get { return mAccepGeneratedJobs; }
            set { SetAcceptGeneratedJobs( value ); }
        }

        public Character Worker {
            get { return mCharacterWorkshopOwner; }
        }

        /// <summary>
        /// True whenever a job has been built, whether a worker has claimed it yet or not.
        /// </summary>
        public bool ActiveCrafting { get { return mCurrentJob != null; } }

        public bool HasAssignedWorker {
            get { return !( mCharacterWorkshopOwner == null ); }
        }

        public List<RebuildAutomotonWorkshopJob> RebuildAutomatonJobQueue {
            get { return mRebuildAutomotonJobQueue; }
        }

        #endregion

        /// <summary>
        /// Runs after all entities have loaded and turns stored IDs into objects; the order matters
        /// because the current job and queue jobs need the workshop fully set up first.
        /// </summary>
        public override void OnSerializationComplete() {
            base.OnSerializationComplete();

            // A missing component does not stop the loading; the workshop is torn down only at the
            // very end, once jobs and the worker are restored.
            bool deconstructOnFinish = false;

            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            foreach( uint componentID in mComponentIDs ) {
                Item item = entityManager.Entity( componentID ) as Item;
                if( item == null ) {
                    deconstructOnFinish = true;
                    continue;
                }
                // Only saves below version 2 need the parent link set again.
                if( GnomanEmpire.Instance.LoadingSaveVersion < 2 /* 0.9.2 */ )
                    item.Parent = this;
                mComponents.Add( item );
            }
            mComponentIDs = null;

            // The live job is found through the craft position's cell; the cast yields null when
            // that cell holds some other kind of job.
            MapCell cell = GnomanEmpire.Instance.Map.GetCell( CraftPos() );
            mCurrentJob = cell.ProposedJob as CraftItemJob;

            // Ensure no drafts (texting) jobs
            if( GnomanEmpire.Instance.LoadingSaveVersion < 2 /* 0.9.2 */ ) {
                RemoveDraftJobs();
                if( mCurrentJob != null ) {
                    CraftItemJobData data = mCurrentJob.Data as CraftItemJobData;
                    if( DraftJob( data.CraftableItem.ItemID ) ) {
                        mCurrentJob.RemoveJob();
                        mCurrentJob = null;
                    }
                }
            }

            // Re-links the owner in both directions through SetWorker, so the character's own
            // workshop list is updated too.
            SetWorker( entityManager.Entity( mCharacterWorkshopOwnerID ) as Character );

            foreach( WorkshopJob job in mJobQueue ) {
                job.OnSerializationComplete();
            }
            foreach( RebuildAutomotonWorkshopJob job in mRebuildAutomotonJobQueue ) {
                job.OnSerializationComplete();
            }
            

            // Deconstruct needs the queues and the worker to be in place, since it completes jobs
            // and deletes the entity.
            if( deconstructOnFinish ) {
                Deconstruct();
            }
        }

        /// <summary>
        /// Removes matching entries in place, and the index advances only when nothing was removed
        /// so that the entry shifted into the slot is checked too.
        /// </summary>
        private void RemoveDraftJobs() {
            int itrJob = 0;
            while( itrJob < mJobQueue.Count ) {
                if( DraftJob( mJobQueue[itrJob].CraftableItem.ItemID ) ) {
                    mJobQueue.RemoveAt( itrJob );
                } else {
                    ++itrJob;
                }
            }
        }

        /// <summary>
        /// Returns true for any item ID that does not parse as an ItemID, for certain listed items
        /// in some workshop types, and for every item in the Construction, Editor and both
        /// AutomatonResurrect basic and deluxe workshops; otherwise it returns false.
        /// </summary>
        private bool DraftJob( string itemID ) {

            GameLibrary.ItemID id;
            if( System.Enum.TryParse<ItemID>( itemID, out id ) == false ) {
                return true;
            }

            if( mWorkshopID == GameLibrary.WorkshopID.Tale.ToString() ) {
                switch( id ) {
                case ItemID.Keyboard:
                    return true;
                default:
                    break;
                }
            } else if( mWorkshopID == GameLibrary.WorkshopID.Broadcaster.ToString() ) {
                switch( id ) {
                case ItemID.BroadcasterSize1:
                case ItemID.BroadcasterSize2:
                case ItemID.BroadcasterSize3:
                    return true;
                default:
                    break;
                }
            } else if ( mWorkshopID == GameLibrary.WorkshopID.AutomatonResurrect.ToString() )
            {
                switch ( id )
                {
                case ItemID.AutomatonResurrectMk1:
                    return true;
                default:
                    break;
                }
            } else if( mWorkshopID == GameLibrary.WorkshopID.Military.ToString() ) {
                switch( id )
                {
                case ItemID.MilitaryWip1:
                case ItemID.ComputerBeamController:
                    return true;
                default:
                    break;
                }
            } else if ( mWorkshopID == GameLibrary.WorkshopID.Construction.ToString() ||
                mWorkshopID == GameLibrary.WorkshopID.Editor.ToString() ||
                mWorkshopID == GameLibrary.WorkshopID.AutomatonResurrectBasic.ToString() ||
                mWorkshopID == GameLibrary.WorkshopID.AutomatonResurrectDeluxe.ToString() ) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The write order must match the loading constructor exactly; this always writes the
        /// newest layout, including the fields that older saves lack.
        /// </summary>
        public override void Serialize( BinaryWriter writer ) {
            base.Serialize( writer );
            writer.Write( mWorkshopID );
            writer.Write( mComponents.Count );
            foreach( Item component in mComponents ) {
                writer.Write( component.ID );
            }
            writer.Write( mCurrentJobIndex );
            writer.Write( mJobQueue.Count );
            foreach( WorkshopJob job in mJobQueue ) {
                job.Serialize( writer );
            }
            writer.Write( (int)mOrientation );
            writer.Write( mPriority );
            writer.Write( mSuspended );
            writer.Write( mAccepGeneratedJobs );
            // GameEntity.INVALID stands in for "no worker" so the loader always reads a fixed-size
            // ID.
            if( mCharacterWorkshopOwner != null )
                writer.Write( mCharacterWorkshopOwner.ID );
            else
                writer.Write( GameEntity.INVALID );
            writer.Write( mRebuildAutomotonJobQueue.Count );
            foreach( RebuildAutomotonWorkshopJob job in mRebuildAutomotonJobQueue ) {
                job.Serialize( writer );
            }
            writer.Write( mCurrentRebuildJobIndex );
        }

        public override int TypeID() {
            return (int)GameEntityType.Workshop;
        }

        public override string Name() {
            return GnomanEmpire.Instance.GameDefs.WorkshopDef(mWorkshopID).Name;
        }

        public override void ShowDetailsUI() {
            ShowBuildMenu();
        }

        /// <summary>
        /// Opens the workshop window, the second argument to ShowWindow being passed as true.
        /// </summary>
        public virtual void ShowBuildMenu() {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow( new Game.GUI.WorkshopUI( GnomanEmpire.Instance.GuiManager.Manager, this ), true );
        }

        /// <summary>
        /// Appends an order to the end of the queue; by default any quality up to Legendary is
        /// accepted.
        /// </summary>
        public void CraftItem( CraftableItem craftableItem, List<string> materialIDs, ItemQuality quality = ItemQuality.Legendary, bool atMostQuality = true ) {
            mJobQueue.Add( new WorkshopJob( this, craftableItem, materialIDs, quality, atMostQuality ) );
        }

        /// <summary>
        /// Builds one material per component and puts the order at the front of the queue. For
        /// example, with materialID "iron", first component allowed {copper, tin} and second
        /// unrestricted, the list becomes ["copper", "NULL"]. This expects at least one component,
        /// because Components[0] is read.
        /// </summary>
        public WorkshopJob CraftItem(CraftableItem craftableItem, string materialID) {
            List<string> materialIDs = new List<string>();

            // set the first component to the specified material
            if ( craftableItem.Components[0].AllowedMaterials.Count == 0 || craftableItem.Components[0].AllowedMaterials.Contains(materialID) )
            {
                // material ID must work for the component
                materialIDs.Add( materialID );
            }
            else
            {
                // use the first allowed material for the first component
                materialIDs.Add( craftableItem.Components[0].AllowedMaterials[0] );
            }
            // Later components never use materialID: unrestricted ones get the "NULL" placeholder
            // and restricted ones take their first allowed material.
            for (int i = 1; i < craftableItem.Components.Length; ++i)
            {

                if ( craftableItem.Components[i].AllowedMaterials.Count == 0 )
                {
                    materialIDs.Add( "NULL" );    // set non-fixed components to NULL
                }
                else
                {
                    // use the first allowed material
                    materialIDs.Add(craftableItem.Components[i].AllowedMaterials[0]);
                }
            }

            // Orders made this way are fixed at Average quality, with the true flag as the final
            // argument.
            WorkshopJob workshopJob = new WorkshopJob(this, craftableItem, materialIDs, ItemQuality.Average, true);

            // Delete current job if it is not the same as the new job
            if ( mCurrentJobIndex != -1 ) {
                if( mCurrentJob != null ) {
                    mCurrentJob.RemoveJob();
                }
                mCurrentJob = null;
                mCurrentJobIndex = -1;
            }

            // Front of the queue, so GetJob reaches this order before all other ordinary orders,
            // though still after any rebuild orders.
            mJobQueue.Insert(0, workshopJob);
            return workshopJob;
        }

        /// <summary>
        /// Appends a rebuild order tied to a specific automaton core; GetJob serves these before
        /// ordinary orders.
        /// </summary>
        public void RebuildAutomaton( CraftableItem craftableItem, List<string> materialIDs, AutomatonCore core ) {
            mRebuildAutomotonJobQueue.Add( new RebuildAutomotonWorkshopJob( this, craftableItem, materialIDs, core ) );
        }

        /// <summary>
        /// Returns the job a character should work on, or null. An existing unclaimed job is
        /// revalidated and reused; a claimed one blocks any new job; otherwise the rebuild queue
        /// and then the ordinary queue are scanned in order for the first entry whose materials are
        /// in stock.
        /// </summary>
        public virtual Job GetJob( Character character ) {
            // A full stock tile (Efficiency of zero) or a suspended workshop gives out no work at
            // all.
            if( IsCluttered() || mSuspended )
                return null;

            if( mCurrentJob != null ) {
                if( mCurrentJob.Claimed == false ) {
                    // Stock may have been used elsewhere since the job was built, so it is checked
                    // again; a stale job is removed from the map and all indices are reset.
                    if( ValidateCurrentJob() ) {
                        return mCurrentJob;
                    } else {
                        mCurrentJob.RemoveJob();
                        mCurrentJob = null;
                        mCurrentJobIndex = -1;
                        mCurrentRebuildJobIndex = -1;
                    }
                } else {
                    return null;
                }
            }


            // When the craft spot is the workshop's own origin cell, a proposed job of some other
            // kind already there blocks crafting.
            if( this.CraftPos() == this.Position ) {
                MapCell cell = Cell();
                if( cell.ProposedJob != null ) {
                    if( ( cell.ProposedJob as CraftItemJob ) == null )
                        return null;
                }
            }

            // mCurrentJob is null on reaching this point, so a non-null value after the create
            // call means a job was actually built for this entry.
            for ( int i = 0; i < mRebuildAutomotonJobQueue.Count; ++i )
            {
                RebuildAutomotonWorkshopJob job = mRebuildAutomotonJobQueue[i];

                // Skips rebuild orders whose core has already been claimed.
                if ( job.Core.Claimed == false )
                {
                    CreateRebuildAutomatonCraftJob( job.CraftableItem, job.MaterialIDs, job.Core );

                    if ( mCurrentJob != null )
                    {
                        // The materials are now available, so any supply job generated earlier for
                        // this order is removed and the order is told it finished.
                        if ( job.ChildJob != null )
                        {
                            job.ChildJob.RemoveJob();
                            job.ChildJobComplete();
                        }

                        mCurrentRebuildJobIndex = i;
                        mCurrentJobIndex = -1;
                        return mCurrentJob;
                    }
                    else
                    {
                        // Materials are missing, so this may queue a job elsewhere to produce one
                        // of them, and the scan then moves on to the next order.
                        SpawnChildJob( job );
                    }
                }
            }


            for( int i = 0; i < mJobQueue.Count; ++i ) {
                WorkshopJob job = mJobQueue[i];
                // A positive CraftTo is a stock target. For example, with CraftTo 10 and 7 in
                // stock a job is built, while with 10 in stock the order is skipped. Stock is
                // counted in the conversion material when one is set, and otherwise in the order's
                // first material.
                if( job.CraftTo > 0 ) {
                    string materialID = job.MaterialIDs[0];
                    if( job.CraftableItem.ConversionMaterial != "NULL" ) {
                        materialID = job.CraftableItem.ConversionMaterial;
                    }
                    int currentStock = GnomanEmpire.Instance.Fortress.StockManager.QuantityInStock( job.CraftableItem.ItemID, materialID );
                    if( currentStock < job.CraftTo ) {
                        CreateCraftJob(job.CraftableItem, job.MaterialIDs);
                    } else {
                        continue;
                    }
                } else {
                    CreateCraftJob( job.CraftableItem, job.MaterialIDs );
                }

                if( mCurrentJob != null ) {
                    if( job.ChildJob != null )
                    {
                        job.ChildJob.RemoveJob();
                        job.ChildJobComplete();
                    }
                    // Records which ordinary entry is live and clears the rebuild index, so
                    // JobComplete credits the right queue.
                    mCurrentJobIndex = i;
                    mCurrentRebuildJobIndex = -1;
                    return mCurrentJob;
                } else {
                    SpawnChildJob( job );
                }
            }
            return null;
        }

        /// <summary>
        /// Idle means either no job exists or the existing one still waits for a worker.
        /// </summary>
        public virtual bool IsIdle() {
            if( mCurrentJob != null ) {
                return mCurrentJob.Claimed == false;
            }
            return true;
        }

        /// <summary>
        /// Ignores completions of jobs that are not the current one. Ordinary orders stay queued
        /// when they repeat or have a stock target, and rebuild orders are always removed. The
        /// indices are range-checked because the queues may have changed since the job started.
        /// </summary>
        public void JobComplete( CraftItemJob job ) {
            if( job == mCurrentJob ) {
                if( mCurrentJobIndex >= 0 && mCurrentJobIndex < mJobQueue.Count ) {
                    WorkshopJob workshopJob = mJobQueue[mCurrentJobIndex];
                    workshopJob.JobComplete();
                    if( !workshopJob.Repeat && workshopJob.CraftTo == 0 ) {
                        mJobQueue.RemoveAt( mCurrentJobIndex );
                    }
                } else if ( mCurrentRebuildJobIndex >= 0 && mCurrentRebuildJobIndex < mRebuildAutomotonJobQueue.Count ) {
                    RebuildAutomotonWorkshopJob rebuildAutomatonWorkshopJob = mRebuildAutomotonJobQueue[mCurrentRebuildJobIndex];
                    rebuildAutomatonWorkshopJob.JobComplete();
                    mRebuildAutomotonJobQueue.RemoveAt( mCurrentRebuildJobIndex );
                }

                mCurrentJob = null;
                mCurrentJobIndex = -1;
                mCurrentRebuildJobIndex = -1;
            }
        }

        /// <summary>
        /// Builds the live job at the craft position, gathering materials at the components
        /// position. The job is kept only if every component is in stock at Average or better
        /// quality; otherwise it is removed and all indices are reset.
        /// </summary>
        private void CreateCraftJob( CraftableItem CraftableItem, List<string> MaterialIDs ) {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            gameDefs.WorkshopDef(mWorkshopID);
            gameDefs.ItemDef( CraftableItem.ItemID );

            // check all materials have been provided
            if( CraftableItem.Components.Length != MaterialIDs.Count ) {
                return;    // fail
            }

            StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;

            // create job
            mCurrentJob = new CraftItemJob( CraftPos(), ComponentsPos(), CraftableItem.Difficulty,
                CraftableItem.SkillUsed, CraftableItem.RequiredSkillLevel, new CraftItemJobData( ID, CraftableItem ) );
            for( int i = 0; i < CraftableItem.Components.Length; ++i ) {
                if( stockManager.AreItemsAvailable( CraftPos(), CraftableItem.Components[i].ItemID, CraftableItem.Components[i].Quantity, MaterialIDs[i], ItemQuality.Average, true ) == false ) {
                    // still need materials!
                    mCurrentJob.RemoveJob();
                    mCurrentJob = null;
                    mCurrentJobIndex = -1;
                    mCurrentRebuildJobIndex = -1;
                    return;
                }
                // Adds one JobComponent per unit, next to each other in order, which is the
                // grouping that ValidateCurrentJob relies on when it counts them back up.
                for( int n = 0; n < CraftableItem.Components[i].Quantity; ++n ) {
                    mCurrentJob.RequiredComponents.Add( new JobComponent( CraftableItem.Components[i].ItemID, MaterialIDs[i] ) );
                }
            }
        }

        /// <summary>
        /// Works the same way as CreateCraftJob, but builds a RebuildAutomatonJob bound to the
        /// given core.
        /// </summary>
        private void CreateRebuildAutomatonCraftJob( CraftableItem CraftableItem, List<string> MaterialIDs, AutomatonCore Core ) {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            gameDefs.WorkshopDef( mWorkshopID );
            gameDefs.ItemDef( CraftableItem.ItemID );

            // check all materials have been provided
            if( CraftableItem.Components.Length != MaterialIDs.Count ) {
                return;    // fail
            }

            StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;

            // create job
            mCurrentJob = new RebuildAutomatonJob( CraftPos(), ComponentsPos(), Core, CraftableItem.Difficulty,
                CraftableItem.SkillUsed, CraftableItem.RequiredSkillLevel, new CraftItemJobData( ID, CraftableItem ) );
            for( int i = 0; i < CraftableItem.Components.Length; ++i ) {
                if( stockManager.AreItemsAvailable( CraftPos(), CraftableItem.Components[i].ItemID, CraftableItem.Components[i].Quantity, MaterialIDs[i], ItemQuality.Average, true ) == false ) {
                    // still need materials!
                    mCurrentJob.RemoveJob();
                    mCurrentJob = null;
                    mCurrentJobIndex = -1;
                    mCurrentRebuildJobIndex = -1;
                    return;
                }
                for( int n = 0; n < CraftableItem.Components[i].Quantity; ++n ) {
                    mCurrentJob.RequiredComponents.Add( new JobComponent( CraftableItem.Components[i].ItemID, MaterialIDs[i] ) );
                }
            }
        }

        /// <summary>
        /// For an auto-queued order with no supply job yet, finds the first component that is out
        /// of stock and asks the fortress to generate a job that makes it. At most one child job is
        /// created per call; the later missing components wait for later calls.
        /// </summary>
        private void SpawnChildJob( WorkshopJob job ) {
            if( !job.HasChildJob && job.mAutoQueue ) {
                GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
                StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
                gameDefs.WorkshopDef( mWorkshopID );
                gameDefs.ItemDef( job.CraftableItem.ItemID );

                // check all materials have been provided
                if( job.CraftableItem.Components.Length != job.MaterialIDs.Count ) {
                    return;    // fail
                }

                for ( int i = 0; i < job.CraftableItem.Components.Length; ++i )
                {
                    if( stockManager.AreItemsAvailable( CraftPos(), job.CraftableItem.Components[i].ItemID, job.CraftableItem.Components[i].Quantity, job.MaterialIDs[i], ItemQuality.Average, true ) == false ) {
                        // still need materials!
                        WorkshopJob newJob = GnomanEmpire.Instance.Fortress.GenerateWorkshopJob( CraftPos(), job.CraftableItem.Components[i].ItemID, job.MaterialIDs[i] );
                        if( newJob == null ) {
                            // failed to generate job
                            return;
                        } else {
                            // The generated job is itself auto-queued, so its own missing inputs
                            // can create further child jobs, and it is linked both ways to this
                            // order and to this workshop.
                            newJob.AutoQueue = true;
                            job.SetChildJob( newJob );
                            newJob.SetWorkshopParent( this );
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Setting the same value does nothing. Turning it off cancels every queued entry that
        /// reports a parent.
        /// </summary>
        private void SetAcceptGeneratedJobs( bool value ) {
            if( value == mAccepGeneratedJobs ) {
                return;
            }

            mAccepGeneratedJobs = value;

            // if disabling, abort any auto-generate jobs
            if ( mAccepGeneratedJobs == false ) {
                int i = 0;
                // The index is not advanced after a cancel, so the loop depends on JobComplete
                // taking that entry out of mJobQueue before the same slot is checked again.
                while ( i < mJobQueue.Count ) {
                    if ( mJobQueue[i].HasParent ) {
                        WorkshopJob job = mJobQueue[i];
                        job.RemoveJob();
                        job.JobComplete();
                    } else {
                        ++i;
                    }
                }
            }
        }

        /// <summary>
        /// Checks stock for the built job again, one group at a time. For example, components
        /// [A/iron, A/iron, B/wood] are checked as 2 of A in iron and 1 of B in wood. Only
        /// neighbouring equal entries are merged, which matches the order CreateCraftJob uses to
        /// add them.
        /// </summary>
        private bool ValidateCurrentJob() {
            if ( mCurrentJob == null )
                return false;

            StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;

            for ( int i=0; i<mCurrentJob.RequiredComponents.Count; ) {
                uint quantityRequired = 1;
                JobComponent current = mCurrentJob.RequiredComponents[i++];
                while ( i<mCurrentJob.RequiredComponents.Count && 
                        ( current.ItemID == mCurrentJob.RequiredComponents[i].ItemID &&
                        current.MaterialID == mCurrentJob.RequiredComponents[i].MaterialID ) ) {
                    ++quantityRequired;
                    ++i;
                }
                if ( stockManager.AreItemsAvailable( mCurrentJob.Position, current.ItemID, quantityRequired, current.MaterialID, ItemQuality.Average, true ) == false )
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Swaps an entry with its neighbour, so moving index 2 up places it at index 1.
        /// Out-of-range indices and moves past either end are ignored.
        /// </summary>
        public virtual void MoveJob( int jobIndex, bool moveUp ) {
            if( jobIndex >= mJobQueue.Count || jobIndex < 0 ) {
                return;
            } else if( moveUp && jobIndex == 0 ) {
                return;
            } else if( moveUp == false && jobIndex == mJobQueue.Count - 1 ) {
                return;
            }

            WorkshopJob job = mJobQueue[jobIndex];

            int newJobIndex = (moveUp) ? jobIndex - 1 : jobIndex + 1;
            mJobQueue.RemoveAt( jobIndex );
            mJobQueue.Insert( newJobIndex, job );

            // If either swapped slot held the live entry, the stored index would be stale, so the
            // live job is dropped and rebuilt on the next GetJob.
            if( jobIndex == mCurrentJobIndex || newJobIndex == mCurrentJobIndex ) {
                if( mCurrentJob != null ) {
                    mCurrentJob.RemoveJob();
                }
                mCurrentJob = null;
                mCurrentJobIndex = -1;
            }
        }

        /// <summary>
        /// Works like MoveJob, but on the rebuild queue and its index.
        /// </summary>
        public virtual void MoveRebuildAutomatonJob( int jobIndex, bool moveUp ) {
            if ( jobIndex >= mRebuildAutomotonJobQueue.Count || jobIndex < 0 ) {
                return;
            } else if ( moveUp && jobIndex == 0 ) {
                return;
            } else if ( moveUp == false && jobIndex == mRebuildAutomotonJobQueue.Count - 1 ) {
                return;
            }

            RebuildAutomotonWorkshopJob job = mRebuildAutomotonJobQueue[jobIndex];

            int newJobIndex = ( moveUp ) ? jobIndex - 1 : jobIndex + 1;
            mRebuildAutomotonJobQueue.RemoveAt( jobIndex );
            mRebuildAutomotonJobQueue.Insert( newJobIndex, job );

            if ( jobIndex == mCurrentRebuildJobIndex || newJobIndex == mCurrentRebuildJobIndex ) {
                if ( mCurrentJob != null ) {
                    mCurrentJob.RemoveJob();
                }
                mCurrentJob = null;
                mCurrentRebuildJobIndex = -1;
            }
        }

        /// <summary>
        /// Removes the entry and its own map jobs. A live job belonging to this entry is dropped,
        /// and a live index after it is moved down by one; for example, live index 3 becomes 2 when
        /// entry 1 is cancelled.
        /// </summary>
        public virtual void CancelJob( int jobIndex ) {
            if( jobIndex >= mJobQueue.Count ) {
                return;
            }

            WorkshopJob job = mJobQueue[jobIndex];
            mJobQueue.RemoveAt( jobIndex );
            job.RemoveJob();

            if( jobIndex == mCurrentJobIndex ) {
                if( mCurrentJob != null ) {
                    mCurrentJob.RemoveJob();
                }
                mCurrentJob = null;
                mCurrentJobIndex = -1;
            } else if( jobIndex < mCurrentJobIndex ) {
                --mCurrentJobIndex;
            }
        }

        /// <summary>
        /// Works like CancelJob(int), but on the rebuild queue and its index.
        /// </summary>
        public virtual void CancelRebuildAutomatonJob( int jobIndex ) {
            if ( jobIndex >= mRebuildAutomotonJobQueue.Count ) {
                return;
            }

            WorkshopJob job = mRebuildAutomotonJobQueue[jobIndex];
            mRebuildAutomotonJobQueue.RemoveAt( jobIndex );
            job.RemoveJob();

            if ( jobIndex == mCurrentRebuildJobIndex ) {
                if ( mCurrentJob != null ) {
                    mCurrentJob.RemoveJob();
                }
                mCurrentJob = null;
                mCurrentRebuildJobIndex = -1;
            } else if ( jobIndex < mCurrentRebuildJobIndex ) {
                --mCurrentRebuildJobIndex;
            }
        }

        /// <summary>
        /// Finds the entry by reference and cancels it by index; does nothing when the job is not
        /// in the queue.
        /// </summary>
        public virtual void CancelJob( WorkshopJob job ) {
            for( int i = 0; i < mJobQueue.Count; ++i ) {
                if( mJobQueue[i] == job ) {
                    CancelJob( i );
                    return;
                }
            }
        }

        public virtual void CancelRebuildAutomatonJob( RebuildAutomotonWorkshopJob job ) {
            for ( int i = 0; i < mRebuildAutomotonJobQueue.Count; ++i ) {
                if ( mRebuildAutomotonJobQueue[i] == job ) {
                    CancelRebuildAutomatonJob( i );
                    return;
                }
            }
        }

        /// <summary>
        /// Turns the definition's stock offset into map space by rotating it by the inverse of the
        /// workshop's orientation, computed as (Count - orientation) % Count. For example, if Count
        /// is 4, an orientation value of 1 gives 3 and 0 gives 0.
        /// </summary>
        public Vector3 NewItemPos() {
            WorkshopDef workshopDef = GnomanEmpire.Instance.GameDefs.WorkshopDef( mWorkshopID );

            CameraOrientation invRotation = (CameraOrientation)( ((int)CameraOrientation.Count - (int)mOrientation) % (int)CameraOrientation.Count );
            Vector3 stockPosition = new Vector3( GnomanEmpire.Instance.Camera.RotateMapVector( workshopDef.StockPosition, invRotation ), 0 );
            return Position + stockPosition;
        }

        /// <summary>
        /// The tile where crafting happens, found the same way as NewItemPos; it is also where the
        /// live job is looked up after loading.
        /// </summary>
        public Vector3 CraftPos() {
            WorkshopDef workshopDef = GnomanEmpire.Instance.GameDefs.WorkshopDef( mWorkshopID );
            CameraOrientation invRotation = (CameraOrientation)( ((int)CameraOrientation.Count - (int)mOrientation) % (int)CameraOrientation.Count );
            return Position + new Vector3( GnomanEmpire.Instance.Camera.RotateMapVector( workshopDef.CraftPosition, invRotation ), 0 );
        }

        /// <summary>
        /// The tile where a job's materials are delivered, rotated the same way.
        /// </summary>
        public Vector3 ComponentsPos() {
            WorkshopDef workshopDef = GnomanEmpire.Instance.GameDefs.WorkshopDef( mWorkshopID );
            CameraOrientation invRotation = (CameraOrientation)( ((int)CameraOrientation.Count - (int)mOrientation) % (int)CameraOrientation.Count );
            return Position + new Vector3( GnomanEmpire.Instance.Camera.RotateMapVector( workshopDef.ComponentsPosition, invRotation ), 0 );
        }

        /// <summary>
        /// Falls as items pile up on the output tile: 1 - objects / MaxCapacity, clamped to 0..1.
        /// For example, 3 objects with MaxCapacity 4 gives 0.25, and 4 or more gives 0.
        /// </summary>
        public virtual float Efficiency() {
            WorkshopDef workshopDef = GnomanEmpire.Instance.GameDefs.WorkshopDef(mWorkshopID);
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(NewItemPos());
            return MathHelper.Clamp( 1.0f - ( (float)cell.Objects.Count / workshopDef.MaxCapacity ), 0.0f, 1.0f );
        }

        /// <summary>
        /// When this is true, GetJob refuses work and Draw tints the workshop red.
        /// </summary>
        public virtual bool IsCluttered() {
            return ( Efficiency() == 0.0f );
        }

        /// <summary>
        /// Draws the one map tile at the given position. The tile's offset from the workshop origin
        /// is rotated into the definition's frame, used to find the matching tile, and that tile's
        /// parts are drawn over a shared floor.
        /// </summary>
        public override void Draw( SpriteBatch spriteBatch, Vector3 position ) {
            Map map = GnomanEmpire.Instance.Map;
            Vector2 thisTileScreen = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords( position );

            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            Camera camera = GnomanEmpire.Instance.Camera;
            Vector2 currentTile = camera.RotateMapVector( new Vector2( position.X - Position.X, position.Y - Position.Y ), mOrientation );

            GnomanEmpire empire = GnomanEmpire.Instance;
            GameDefs gameDefs = empire.GameDefs;
            WorkshopDef workshopDef = gameDefs.WorkshopDef( mWorkshopID );
            ConstructionDef constructionDef = gameDefs.ConstructionDef( workshopDef.ConstructionID );
            Color tintColor = SpriteDef.NoTintColor;
            Color floorColor = FloorColor();
            // Hover is checked last, so green wins over the red clutter tint; any tint also
            // replaces the floor colour.
            if( IsCluttered() ) {
                tintColor = new Color( 255, 0, 0, 255 );
            }
            if( mMouseHovered ) {
                tintColor = new Color( 0, 255, 0, 255 );
            }
            if( tintColor != SpriteDef.NoTintColor ) {
                floorColor = new Color( new Vector4( tintColor.ToVector3(), 255 ) );
            }

            // Floor
            SpriteDesc[] floorSprites = gameDefs.WorkshopSettings.FloorSprite;
            foreach( SpriteDesc sprite in floorSprites ) {
                entityManager.DrawObjectIsoTile( spriteBatch, gameDefs.SpriteDef( sprite.SpriteID ), thisTileScreen, floorColor );
            }

            // Walls
            foreach( WorkshopTile tile in workshopDef.Tiles ) {
                if( tile.Position == currentTile ) {
                    foreach( WorkshopTilePart tilePart in tile.TileParts ) {
                        // The material of each wall part comes from the component item chosen by
                        // the construction definition's index mapping.
                        String materialID = mComponents[constructionDef.ComponentIndex( tilePart.MaterialIndex )].MaterialID;
                        String tileId = tilePart.GetTileID( materialID );
                        if( tilePart.Orientation != CameraOrientation.None ) {
                            tileId = tileId + GnomanEmpire.Instance.Camera.RotationSpriteSuffix( ( (int)mOrientation + (int)tilePart.Orientation ) );
                        }

                        Color tint = Darken( SpriteDef.NoTintColor, Cell().LightLevel );
                        // Parts with a positive material index take the material's colour for the
                        // cell's light level; the others use their fixed colour, darkened by that
                        // light level.
                        if( tilePart.MaterialIndex > 0 ) {
                            tint = gameDefs.MaterialDef( materialID ).ConvertColor( Cell().LightLevel );
                        } else {
                            Color temp = new Color( (int)tilePart.FixedMaterialColor.X, (int)tilePart.FixedMaterialColor.Y, (int)tilePart.FixedMaterialColor.Z, (int)tilePart.FixedMaterialColor.W );
                            tint = Darken( temp, Cell().LightLevel );
                        }

                        entityManager.DrawObjectIsoTile( spriteBatch, gameDefs.SpriteDef( tileId ), thisTileScreen + tilePart.Offset, tint );
                    }
                    // Only the first tile whose position matches is drawn.
                    break;
                }
            }

            base.Draw( spriteBatch, position );
        }

        /// <summary>
        /// A brown floor shows that a worker has claimed the live job; otherwise the floor is grey.
        /// </summary>
        protected virtual Color FloorColor() {
            if( mCurrentJob != null ) {
                if( mCurrentJob.Claimed ) {
                    return new Color( 150, 100, 50, 255 );
                }
            }
            return new Color( 100, 100, 100, 255 );
        }

        /// <summary>
        /// Registers the workshop with the fortress and marks every cell in its rotated bounds as
        /// part of it. Right and Bottom are included, and the x offset is added to Position.Y while
        /// the y offset is added to Position.X.
        /// </summary>
        public override void OnSpawn() {
            GnomanEmpire.Instance.Fortress.TrackWorkshop( this );

            Map map = GnomanEmpire.Instance.Map;
            WorkshopDef workshopDef = GnomanEmpire.Instance.GameDefs.WorkshopDef( mWorkshopID );
            Rectangle bounds = GnomanEmpire.Instance.Camera.GetRotatedRect( workshopDef.Bounds, mOrientation );
            for( int x = bounds.Left; x <= bounds.Right; ++x ) {
                for( int y = bounds.Top; y <= bounds.Bottom; ++y ) {
                    map.GetCell( (int)Position.Z, (int)Position.Y + x, (int)Position.X + y ).SetInWall( this );
                }
            }
        }

        /// <summary>
        /// Drops the live job first, then stops tracking and clears the same cells OnSpawn marked,
        /// using the orientation at the time of deletion.
        /// </summary>
        public override void OnDelete() {

            if( mCurrentJob != null ) {
                mCurrentJob.RemoveJob();
            }
            mCurrentJob = null;
            mCurrentJobIndex = -1;
            mCurrentRebuildJobIndex = -1;

            GnomanEmpire.Instance.Fortress.StopTrackingWorkshop( this );

            Map map = GnomanEmpire.Instance.Map;
            WorkshopDef workshopDef = GnomanEmpire.Instance.GameDefs.WorkshopDef( mWorkshopID );
            Rectangle bounds = GnomanEmpire.Instance.Camera.GetRotatedRect( workshopDef.Bounds, mOrientation );
            for( int x = bounds.Left; x <= bounds.Right; ++x ) {
                for( int y = bounds.Top; y <= bounds.Bottom; ++y ) {
                    map.GetCell( (int)Position.Z, (int)Position.Y + x, (int)Position.X + y ).SetInWall( null );
                }
            }
        }

        /// <summary>
        /// Does nothing when the entity is no longer valid. Nothing in the first loop removes from
        /// mJobQueue, so it depends on each job's JobComplete taking itself out of the queue.
        /// </summary>
        public virtual void Deconstruct() {
            if( !IsValid() )
                return;

            // fail any claimed jobs
            while( mJobQueue.Count > 0 ) {
                WorkshopJob job = mJobQueue[0];
                job.RemoveJob();
                job.JobComplete();
            }

            // remove self
            GnomanEmpire.Instance.EntityManager.DeleteEntity( this );
        
            // Components are released after the entity is deleted: each item loses its parent,
            // moves to the workshop origin, and is handed back to the fortress.
            Fortress fortress = GnomanEmpire.Instance.Fortress;
            foreach( Item item in mComponents ) {
                item.Parent = null;
                item.MoveTo( Position );
                fortress.AddItem( item );
            }
        }

        /// <summary>
        /// Computed as (1 + the sum of component values) × the definition's Value + 11, truncated
        /// to uint. For example, items worth 5 and 10 with a definition Value of 2 give 16 × 2 + 11
        /// = 43.
        /// </summary>
        public virtual uint Value() {
            float value = 1.0f;
            foreach( Item item in mComponents ) {
                value += item.Value();
            }
            return (uint)( value * GnomanEmpire.Instance.GameDefs.WorkshopDef( mWorkshopID ).Value + 11 );
        }

        /// <summary>
        /// Removes the live job from the map and clears both indices, so the next GetJob starts
        /// again from the queues.
        /// </summary>
        protected virtual void RemoveJob() {
            if( mCurrentJob != null )
                mCurrentJob.RemoveJob();
            mCurrentJob = null;
            mCurrentJobIndex = -1;
            mCurrentRebuildJobIndex = -1;
        }

        /// <summary>
        /// Only a change from running to suspended removes the live job; resuming just clears the
        /// flag, and GetJob then builds work again.
        /// </summary>
        private void SetSuspended( bool value ) {
            if( value == true ) {
                if( mSuspended == false ) {
                    RemoveJob();
                }
            }
            mSuspended = value;
        }

        /// <summary>
        /// Unlinks the workshop from the previous owner before linking the new one, so a character
        /// never stays linked to a workshop it lost; passing null leaves the workshop with no
        /// worker.
        /// </summary>
        public void SetWorker( Character owner ) {
            // release from old owner
            if( mCharacterWorkshopOwner != null )
                mCharacterWorkshopOwner.RemoveWorkshop( this );

            // assign to new owner
            mCharacterWorkshopOwner = owner;
            if( mCharacterWorkshopOwner != null ) {
                owner.AddWorkshop( this );
            }
        }

        /// <summary>
        /// A null argument never matches, even when there is no live job.
        /// </summary>
        public virtual bool IsActiveJob( Job job ) {
            return ( (mCurrentJob == job) && job != null );
        }
    }
}
