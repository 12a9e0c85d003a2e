/*
 * Represents a task placed on one map cell: where it is, how hard it is, how far it has
 * progressed, which skill and attribute drive that progress, which tool it needs and which items a
 * worker must bring to it. The constructors register the job as its cell's ProposedJob, and the
 * reader constructor restores fields in exactly the order Serialize writes them. Claim sets the
 * worker and reserves all required components from the stock manager, or none of them. Progress
 * then builds up scaled time until it passes the difficulty. Cancel, Clear, Complete and RemoveJob
 * each release a different mix of the cell, the claims and the linked workshop job.
 * AllComponentsExist can spawn a workshop job to craft a missing component when auto-queueing is
 * on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;		
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;
using Game.GUI;

namespace Game
{	
	/// <summary>
	/// Base job type: a worker claims it, gathers its components, works at the site until progress
	/// passes difficulty, and then completes it.
	/// </summary>
	public class Job
	{		
		/// <summary>
		/// Key for the job settings lookup, and the value JobName, JobActionName and Draw switch
		/// on.
		/// </summary>
		protected JobType mType;
		
		/// <summary>
		/// Stored as a float vector but saved as three ints, so any fractional part is lost on
		/// save.
		/// </summary>
		protected Vector3 mPosition;
		/// <summary>
		/// When true the worker stands next to Position instead of on it; AtSite, CanReach and
		/// PathTo all pass this flag through.
		/// </summary>
		protected bool mAdjacent;
		protected bool mAdjacentComponents;
		
		protected float mDifficulty; //difficulty rating for completing the job
		/// <summary>
		/// The job is finished once this is strictly greater than mDifficulty.
		/// </summary>
		protected float mProgression; //how far the desirer has gotten toward completing the job
		
		protected string mSkillUsed; //denotes which skill the character uses
		protected CharacterAttributeType mAttributeUsed; //the attribute used for the job
		protected int mRequiredSkillLevel; //A character must have a skill at this level or greater to do the job
		
		protected JobData mData;
		
		/// <summary>
		/// Null means unclaimed; Claimed is derived from this, and most component checks below need
		/// it set.
		/// </summary>
		protected Character mClaimedBy;
		/// <summary>
		/// One entry per unit needed; runs of consecutive equal entries are counted together when
		/// stock is searched.
		/// </summary>
		protected List<JobComponent> mRequiredComponents;
		/// <summary>
		/// Only ComponentGathered moves this forward, and Cancel resets it to 0.
		/// </summary>
		protected int mNextComponent; //next component in the required component array to fetch
		/// <summary>
		/// Filled in groups by ClaimAllComponents, and released and emptied by
		/// ClearClaimedComponents.
		/// </summary>
		protected List<Item> mClaimedComponents; //stores the claimed components. these are the actual item entities
		
		/// <summary>
		/// ItemDef.ITEMID_NONE means no tool; ToolRequired compares against it.
		/// </summary>
		protected string mRequiredTool;
		/// <summary>
		/// Released by ClearClaimedComponents and saved as an entity ID, or INVALID when null.
		/// </summary>
		protected Character mRequiredCharacter;
		
		/// <summary>
		/// Workshop crafting job that AllComponentsExist creates for a missing component; it is
		/// saved as the workshop's entity ID plus its index in that workshop's queue.
		/// </summary>
		private WorkshopJob mWorkShopJob;
		
		/// <summary>
		/// Controls whether AllComponentsExist may create that workshop job; it starts as the
		/// global AutoGenerateJobs setting.
		/// </summary>
		protected bool mAutoQueueCraftJobs;

		/// <summary>
		/// Transport container claimed for large loads; claimed items carried in it count as
		/// gathered.
		/// </summary>
		protected StorageContainer mWheelbarrow;
		
		/// <summary>
		/// Null-checked before every use, so the sound methods do nothing while it is unset.
		/// </summary>
		protected SFXEvent mSFX;
		
		//constructors
		protected Job( JobType type, Vector3 position, bool adjacent, float difficulty, int requiredSkillLevel )
		{
			// Builds a fresh job and always takes over the map cell at position.
			mType = type;
			// The setting may be null for a type with no entry; skill and tool then fall back to
			// the default skill ID and ITEMID_NONE.
			JobSettings jobSettings = GnomanEmpire.Instance.GameDefs.JobSettings;
			JobSetting setting = jobSettings.GetJobSetting( mType );

			//position and shape
			mPosition = position;
			mAdjacent = adjacent;
			mAdjacentComponents = false;
		
			//skill / job progression
			mDifficulty = difficulty;
			mProgression = 0;
			mSkillUsed = setting != null ? setting.SkillID : jobSettings.DefaultJobSkillID;
			mRequiredSkillLevel = requiredSkillLevel;
			// Every job starts on Fitness as the attribute that scales Progress.
			mAttributeUsed = CharacterAttributeType.Fitness;
			
			//optional data
			mData = null;
			
			//claimed / required components
			mClaimedBy = null;
			mRequiredComponents = new List<JobComponent>();
			mClaimedComponents = new List<Item>();
			mNextComponent = 0;
			
			//required tool
			mRequiredTool = setting == null ? ItemDef.ITEMID_NONE : setting.RequiredToolItemID;
			mRequiredCharacter = null;
			
			mWorkShopJob = null;
			
			mAutoQueueCraftJobs = GnomanEmpire.Instance.Settings.AutoGenerateJobs;
			
			mWheelbarrow = null;
			
			// A previous proposed job in this cell is removed first, which kills its worker's job,
			// removes its workshop job and drops it from the job board, before this job replaces
			// it.
			MapCell cell = GnomanEmpire.Instance.Map.GetCell( position );
			if ( cell.ProposedJob != null )
				cell.ProposedJob.RemoveJob();
			
			cell.ProposedJob = this;
		}
		
		protected Job( JobType type, Vector3 position, bool adjacent, float difficulty, 
			int requiredSkillLevel, JobData data, bool setInCell = true )
		{
			// Same setup as the first constructor, plus optional JobData, and the cell is taken
			// over only when setInCell is true.
			mType = type;
			JobSettings jobSettings = GnomanEmpire.Instance.GameDefs.JobSettings;
			
			JobSetting setting = jobSettings.GetJobSetting( mType );

			//position and shape
			mPosition = position;
			mAdjacent = adjacent;
			mAdjacentComponents = false;
		
			//skill / job progression
			mDifficulty = difficulty;
			mProgression = 0;
			mSkillUsed = setting != null ? setting.SkillID : jobSettings.DefaultJobSkillID;
			mRequiredSkillLevel = requiredSkillLevel;
			mAttributeUsed = CharacterAttributeType.Fitness;
			
			//optional data
			mData = data;
			
			//claimed / required components
			mClaimedBy = null;
			mRequiredComponents = new List<JobComponent>();
			mClaimedComponents = new List<Item>();
			mNextComponent = 0;
			
			//required tool
			mRequiredTool = setting == null ? ItemDef.ITEMID_NONE : setting.RequiredToolItemID;
			mRequiredCharacter = null;
			
			mWorkShopJob = null;
			
			mAutoQueueCraftJobs = GnomanEmpire.Instance.Settings.AutoGenerateJobs;
			
			mWheelbarrow = null;
			
			// With setInCell false the cell and any job already proposed there stay untouched.
			if ( setInCell )
			{
				MapCell cell = GnomanEmpire.Instance.Map.GetCell( position );
				if ( cell.ProposedJob != null )
					cell.ProposedJob.RemoveJob();
				
				cell.ProposedJob = this;
			}
		}
		
		protected Job( BinaryReader reader )
		{
			// Reads fields in the order Serialize writes them; any change on either side must be
			// mirrored or every later field reads shifted bytes.
			mType = (JobType)reader.ReadInt32();
			// Position comes back as whole numbers because Serialize truncates it to ints.
			mPosition = new Vector3( reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32() );
			mAdjacent = reader.ReadBoolean();
			mAdjacentComponents = reader.ReadBoolean();
		
			mDifficulty = reader.ReadSingle();
			mProgression = reader.ReadSingle();
			// Character skillIDs switched from array of enums to string Keys in version 23
			if ( GnomanEmpire.Instance.LoadingSaveVersion < 23 )
				mSkillUsed = ((CharacterSkillType)(reader.ReadInt32())).ToString();
			else
				mSkillUsed = reader.ReadString();
			mAttributeUsed = (CharacterAttributeType)reader.ReadInt32();
			mRequiredSkillLevel = reader.ReadInt32();
			
			GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
			// The as-cast leaves null when the stored ID does not resolve to a Character, so the
			// job loads as unclaimed.
			mClaimedBy = entityManager.Entity( reader.ReadUInt32() ) as Character;
			
			int numComponents = reader.ReadInt32();
			mRequiredComponents = new List<JobComponent>( numComponents );
			
			for ( int i = 0; i < numComponents; ++i )
				mRequiredComponents.Add( new JobComponent( reader ) );
			
			// Claimed items that no longer resolve to an Item are skipped, so this list can be
			// shorter than the count that was written.
			numComponents = reader.ReadInt32();
			mClaimedComponents = new List<Item>( numComponents );
			Item item;
			for ( int i = 0; i < numComponents; ++i )
			{
				item = entityManager.Entity( reader.ReadUInt32() ) as Item;
				if ( item != null )
					mClaimedComponents.Add( item );
			}
			
			mNextComponent = reader.ReadInt32();
			// ItemIDs switched from int to string Keys in version 23
			if ( GnomanEmpire.Instance.LoadingSaveVersion < 23 )
				mRequiredTool = Item.ConvertItemID( reader.ReadInt32(), true );
			else
				mRequiredTool = reader.ReadString();
			
			mRequiredCharacter = entityManager.Entity( reader.ReadUInt32() ) as Character;
			
			// This isn't saved anymore, but we still gotta read it in for savegame compatibility.
			if ( GnomanEmpire.Instance.LoadingSaveVersion < (int)UpdateScripts.Version.MaterialsAndQuality )
			{
				reader.ReadInt32();
			}
			
			// Unlike the building constructors, loading never removes an existing proposed job:
			// the first loaded job for a cell keeps it.
			MapCell cell = GnomanEmpire.Instance.Map.GetCell( mPosition );
			//jobs for mining /chopping might be redundant in the cell, but they will not be removed
			if ( cell.ProposedJob == null )
				cell.ProposedJob = this;
			
			// Saves older than the AutoQueueCraftJobs format take the current global setting
			// instead of a stored flag.
			if ( GnomanEmpire.Instance.LoadingSaveVersion < (int)UpdateScripts.Version.AutoQueueCraftJobs )
				mAutoQueueCraftJobs = GnomanEmpire.Instance.Settings.AutoGenerateJobs;
			else
				mAutoQueueCraftJobs = reader.ReadBoolean();
			
			if ( GnomanEmpire.Instance.LoadingSaveVersion < (int)UpdateScripts.Version.WorkShopJobs )
				mWorkShopJob = null;
			else
			{
				// The queue index follows only when the workshop ID is not INVALID, which matches
				// Serialize writing INVALID alone when there is no workshop job.
				uint workshopJobWorkshopID = reader.ReadUInt32();
				if ( workshopJobWorkshopID != GameEntity.INVALID )
				{
					int workshopJobIndex = reader.ReadInt32();
					
					Workshop w = GnomanEmpire.Instance.EntityManager.Entity( workshopJobWorkshopID ) as Workshop;
					// An index outside the workshop's queue leaves mWorkShopJob null and only logs
					// a message to the console.
					if ( workshopJobIndex > -1 &&
						workshopJobIndex < w.JobQueue.Count )
					{
						mWorkShopJob = w.JobQueue[ workshopJobIndex ];
					}
					else
					{
						Console.WriteLine( "INVALID JOB FOUND FOR JOB STACK INDEX. SAVED GAME MAY BE CORRUPT." );
					}
				}
			}
			
			if ( GnomanEmpire.Instance.LoadingSaveVersion < (int)UpdateScripts.Version.UseWheelbarrows )
				mWheelbarrow = null;
			else
				mWheelbarrow = entityManager.Entity( reader.ReadUInt32() ) as StorageContainer;
			
			// Progress divides by mDifficulty, so a stored zero is replaced with 100.
			if ( mDifficulty  == 0f )
			{
				mDifficulty = 100f;
			}
			
			// A NaN progress is set equal to the difficulty, so the next positive increment pushes
			// it over and Progress reports completion.
			if ( float.IsNaN( mProgression ) )
			{
				mProgression = mDifficulty;
			}
		}
		
		//accessors
		public JobType Type
		{
			get { return mType; }
		}
		
		public virtual Vector3 Position
		{
			get { return mPosition; } 
		}
		
		public virtual bool Adjacent
		{
			get { return mAdjacent; }
		}
		
		//denotes if the components have to be stockpiled in a place adjacent to the spot they will be used?
		public virtual bool AdjacentComponents
		{
			get { return mAdjacentComponents; }
			set { mAdjacentComponents = value; }
		}
		
		public float Difficulty
		{
			get { return mDifficulty; }
		}
		
		public float Progression
		{
			get { return mProgression; }
		}
		
		public string SkillUsed
		{
			get { return mSkillUsed; }
		}
		
		public CharacterAttributeType AttributeUsed
		{
			get { return mAttributeUsed; }
		}
		
		public int RequiredSkillLevel
		{
			get { return mRequiredSkillLevel; }
		}
		
		public JobData Data
		{
			get { return mData; }
			set { mData = value; }
		}
		
		/// <summary>
		/// True whenever a worker is recorded, whatever that worker is currently doing.
		/// </summary>
		public bool Claimed
		{
			get { return ( mClaimedBy != null ); }
		}
		
		public Character ClaimedBy
		{
			get { return mClaimedBy; }
		}
		
		//the components are required at this position
		public virtual Vector3 ComponentPosition
		{
			get { return mPosition; }
		}
		
		public List< JobComponent > RequiredComponents
		{
			get { return mRequiredComponents; }
			set { mRequiredComponents = value; }
		}
		
		public List<Item> ClaimedComponents
		{
			get { return mClaimedComponents; }
			set { mClaimedComponents = value; }
		}
		
		public string ToolID
		{
			get { return mRequiredTool; }
		}
		
		public Character RequiredCharacter
		{
			get { return mRequiredCharacter; }
		}
		
		public bool AutoQueueCraftJobs
		{
			get { return mAutoQueueCraftJobs; }
			// Goes through SetAutoQueue, so turning it off also removes a pending workshop job.
			set { SetAutoQueue( value ); }
		}
		
		/// <summary>
		/// Base jobs keep running while their worker sleeps.
		/// </summary>
		public virtual bool CancelWhenSleeping
		{
			get { return false; }
		}
		
		public virtual StorageContainer Wheelbarrow
		{
			get { return mWheelbarrow; }
		}
		
		//persistence
		public virtual void Serialize( BinaryWriter writer )
		{
			// The write order here is the contract the BinaryReader constructor reads back.
			writer.Write( (int)mType );
			
			//floats will not work with index referencing
			writer.Write( (int)mPosition.X );
			writer.Write( (int)mPosition.Y );
			writer.Write( (int)mPosition.Z );
			
			writer.Write( mAdjacent );
			writer.Write( mAdjacentComponents );
			
			writer.Write( mDifficulty );
			writer.Write( mProgression );
			
			// Always writes the string skill key, so a loaded numeric skill is saved in string
			// form from then on.
			writer.Write( mSkillUsed );
			writer.Write( (int)mAttributeUsed );
			writer.Write( mRequiredSkillLevel );
			
			// GameEntity.INVALID stands in for a null entity reference, here and for the required
			// character and wheelbarrow.
			if ( mClaimedBy == null )
				writer.Write( GameEntity.INVALID );
			else
				writer.Write( mClaimedBy.ID );
			
			writer.Write( mRequiredComponents.Count );
			foreach ( JobComponent component in mRequiredComponents )
				component.Serialize( writer );
			
			// Only item IDs are written; on load they are resolved back through the entity
			// manager.
			writer.Write( mClaimedComponents.Count );
			foreach ( Item item in mClaimedComponents )
				writer.Write( item.ID );
			
			writer.Write( mNextComponent );
			
			writer.Write( mRequiredTool );
			if ( mRequiredCharacter == null )
				writer.Write( GameEntity.INVALID );
			else
				writer.Write( mRequiredCharacter.ID );

			writer.Write( mAutoQueueCraftJobs );

			//workshop job stuff
			if ( mWorkShopJob != null )
			{
				// Saves the link as the workshop ID plus the job's position in that workshop's
				// queue, which the reader uses to find the same queue entry again.
				Workshop w = GnomanEmpire.Instance.EntityManager.Entity( mWorkShopJob.Workshop ) as Workshop;
				writer.Write( mWorkShopJob.Workshop );
				writer.Write( w.JobQueue.IndexOf( mWorkShopJob ) );
			}
			else
			{
				writer.Write( GameEntity.INVALID );
			}
			
			if ( mWheelbarrow == null )
				writer.Write( GameEntity.INVALID );
			else
				writer.Write( mWheelbarrow.ID );
		}
		
		/// <summary>
		/// Hook with no base behaviour.
		/// </summary>
		public virtual void Validate()
		{
		}
		
		//job management
		public virtual void Claim( Character character )
		{
			// Components are reserved at claim time; when stock is short the job stays claimed but
			// holds no components.
			mClaimedBy = character;

			ClaimAllComponents();
		}
		
		protected virtual void TryToClaimWheelBarrow()
		{
			// Only loads of six or more components use a wheelbarrow; with five or fewer this
			// returns without claiming anything.
			if ( mRequiredComponents.Count < 6 )
				return;
			
			if ( mClaimedBy == null )
				return;
			
			//get the list of all container types
			ItemSettings itemSettings = GnomanEmpire.Instance.GameDefs.ItemSettings;
			HashSet<string> transportContainers = itemSettings.TransportContainers;
			
			StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
			
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			
			// Takes the first transport container type, in set enumeration order, whose storage
			// def accepts every required item ID, and claims the closest free one to the worker;
			// it keeps trying other compatible types while none is found.
			foreach ( string id in transportContainers )
			{
				//get the list of items allowed in the container
				StorageDef def = gameDefs.StorageDef( itemSettings.ItemIDToStorageID( id ) );
				
				//check if these items are compatible with our load
				bool compatible = true;
				foreach ( JobComponent jobComponent in mRequiredComponents )
				{
					if ( !def.AllowedItems.IsItemAllowed( jobComponent.ItemID ) )
					{
						compatible = false;
						break;
					}
				}
				
				if ( !compatible )
					continue;
				
				//if so, find the closest entity of that type that is free
				mWheelbarrow = stockManager.FindClosestItem( mClaimedBy.Position, id, Map.ANY, ItemQuality.Any,
					true, false, true ) as StorageContainer;
				
				if ( mWheelbarrow != null )
				{
					//claim it with the worker
					mWheelbarrow.Claim( mClaimedBy );
					
					break;
				}
			}
		}
		
		protected virtual void AbandonWheelBarrow()
		{
			// Takes the wheelbarrow out of the worker's inventory, releases the claim, empties it
			// and forgets it; a second call does nothing because the field is then null.
			if ( mWheelbarrow != null )
			{
				if ( mClaimedBy != null )
					mClaimedBy.DropItem( mWheelbarrow );
				
				mWheelbarrow.Abandon();
				mWheelbarrow.DropAllItems();
				
				mWheelbarrow = null;
			}
		}
		
		protected virtual void ClaimAllComponents()
		{
			// All-or-nothing reservation; it does nothing without a worker or when components are
			// already held.
			if ( mClaimedBy == null )
				return;
			
			//if the components are already claimed or we're not required to claim any, dont do anything
			if ( mClaimedComponents.Count > 0 )
				return;
			
			Vector3 position;
			
			// Adjacent-component jobs search for stock near the worker, other jobs near the
			// component position.
			if ( AdjacentComponents )
				position = mClaimedBy.Position;
			else
				position = ComponentPosition;
			
			//for each required component, fetch the required number
			//if we don't have all the components available, then don't claim any and return
			StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
			
			int i = 0;
			// Groups runs of equal item, material and quality into one search; for example
			// [Plank/Oak, Plank/Oak, Stone] makes two searches, for 2 planks and 1 stone, while A,
			// B, A makes three searches.
			while ( i < mRequiredComponents.Count )
			{
				uint numReqComponents = 1;
				JobComponent component = mRequiredComponents[ i++ ];
				
				while ( i < mRequiredComponents.Count && component.ItemID == mRequiredComponents[ i ].ItemID
					&& component.MaterialID == mRequiredComponents[ i ].MaterialID
					&& component.Quality == mRequiredComponents[ i ].Quality )
				{
					++numReqComponents;
					++i;
				}
				
				//find the uint num of components in fortress, if we have less than num, then return
				List< Item > itemsAvailableList = GnomanEmpire.Instance.Fortress.StockManager.FindClosestItems( 
					position, component.ItemID, numReqComponents, component.MaterialID,
					component.Quality, true,
					true,
					false,
					false );
				
				// A short group releases every item claimed by earlier groups too, plus any
				// wheelbarrow and required character, so the job holds nothing.
				if ( itemsAvailableList.Count < numReqComponents )
				{
					ClearClaimedComponents();
					return;
				}
				
				//otherwise claim the components found
				foreach ( Item item in itemsAvailableList )
				{
					item.Claim( mClaimedBy );
					mClaimedComponents.Add( item );
				}
			}
		}
		
		public virtual bool Progress( Character character, float dt )
		{
			UpdateSFX();
			
			// The increment is dt times speed, skill modifier and attribute level, divided by
			// difficulty; with difficulty 100 and a product of 1 that is dt/100, so about 10000
			// time units of dt are needed to pass 100.
			dt *=( 
				GnomanEmpire.Instance.Settings.SpeedOfGameplay * 
				character.SkillModifier( mSkillUsed ) * 
				character.AttributeLevel( mAttributeUsed ) ) / mDifficulty;

			mProgression += dt;
			// Strictly greater, so progress exactly equal to the difficulty is not yet complete.
			return ( mProgression > mDifficulty );
		}
		
		public virtual void Complete( Character character )
		{
			// Releases the cell only if this job still owns it; claims and components are not
			// touched here.
			MapCell cell = GnomanEmpire.Instance.Map.GetCell( Position );
			if ( cell.ProposedJob == this )
				cell.ProposedJob = null;
		}
		
		//use this to remove the job but retain the visual representation
		public virtual void Cancel()
		{
			if ( mClaimedBy != null )
			{
				// The worker is told only if it is still on this job, so a worker that has moved
				// on is left alone.
				if ( mClaimedBy.Job == this )
					mClaimedBy.JobIsCanceling();
			}
				
			// Resets the worker, the component counter and the claimed items, but keeps the cell's
			// proposed job so the marker stays drawn.
			AbandonWheelBarrow();
			
			mClaimedBy = null;
			mNextComponent = 0;
			
			ClearClaimedComponents();

			// Pauses the sound rather than dropping it, and UpdateSFX un-pauses it on the next
			// Progress call.
			if ( mSFX != null )
				mSFX.Paused = true;
		}
		
		//use this call to remove a job and its visual representation from the world
		public virtual void Clear()
		{
			// Releases the cell, if owned, before Cancel releases the claims.
			MapCell cell = GnomanEmpire.Instance.Map.GetCell( Position );
			if ( cell.ProposedJob == this )
				cell.ProposedJob = null;
			
			Cancel();
		}
		
		public virtual void RemoveJob()
		{
			// Ends the worker's job and the linked workshop job, then takes the job off the job
			// board; it does not touch the cell.
			if ( mClaimedBy != null )
				mClaimedBy.KillJob();
			
			if ( mWorkShopJob != null )
				mWorkShopJob.RemoveJob();
			
			GnomanEmpire.Instance.Fortress.JobBoard.RemoveJob( this );
		}
		
		public virtual void ClearClaimedComponents()
		{
			// Besides the items, this releases the wheelbarrow and the required character.
			AbandonWheelBarrow();
			
			//abandon all claimed components
			foreach ( Item item in mClaimedComponents )
				item.Abandon();
			
			if ( mRequiredCharacter != null )
				mRequiredCharacter.Abandon();
			
			mClaimedComponents.Clear();
		}
		
		//functionality
		public virtual Item NextComponent()
		{
			// Returns the first claimed item that is neither at the site nor in a wheelbarrow the
			// worker is carrying, or null when all are.
			foreach ( Item item in mClaimedComponents )
			{
				if ( !ComponentInPosition( item ) && !ComponentInWheelbarrow( item ) )
					return item;
			}
			
			return null;
		}
		
		public virtual Item NextComponentToDrop()
		{
			// Unlike NextComponent, an item riding in the wheelbarrow is still returned until it
			// is actually placed.
			foreach ( Item item in mClaimedComponents )
			{
				if ( !ComponentInPosition( item ) )
					return item;
			}
			
			return null;
		}
		
		public JobComponent NextJobComponent()
		{
			// Null once the counter reaches the number of required components.
			if ( mNextComponent >= mRequiredComponents.Count )
				return null;
			
			return mRequiredComponents[ mNextComponent ];
		}
		
		/// <summary>
		/// Hook with no base behaviour.
		/// </summary>
		public virtual void PickingUpComponent( Item item )
		{}
		
		/// <summary>
		/// Hook with no base behaviour.
		/// </summary>
		public virtual void ClaimNextComponent()
		{
		}
		
		protected virtual bool ComponentInPosition( Item item )
		{
			// The item must lie on the component position, or beside it when AdjacentComponents is
			// set.
			if ( item.Position != ComponentPosition && ( !AdjacentComponents || !Pathfinder.IsAdjacent( item.Position, ComponentPosition ) ) )
				return false;
			
			//either
			if ( item.Parent != null )
			{
				//outside a resource pile without a gnome claiming it
				if ( item.Parent is ResourcePile )
					return true;
				else
					return false;
			}
			
			//or within a wheelbarrow 'adjacent' to where we need it
			if ( mWheelbarrow != null )
				if ( mWheelbarrow.ContainedResources.Contains( item ) )
					return true;
				
			//or in our inventory
			return mClaimedBy.HasItem( item );
		}
		
		protected virtual bool ComponentInWheelbarrow( Item item )
		{
			if ( mWheelbarrow == null )
				return false;
			
			// Counts only while the worker is carrying the wheelbarrow itself.
			if ( mClaimedBy.HasItem( mWheelbarrow ) )
				return mWheelbarrow.ContainedResources.Contains( item );
		
			return false;
		}
		
		public virtual bool ComponentGathered( Item item )
		{
			// Returns true and advances the counter only while components remain, the item lies at
			// or, when allowed, beside the component position, and it is still the first item
			// NextComponent reports.
			if ( mNextComponent >= mRequiredComponents.Count )
				return false;
			
			if ( item.Position != ComponentPosition && ( !AdjacentComponents || !Pathfinder.IsAdjacent( item.Position, ComponentPosition ) ) )
				return false;
			
			if ( NextComponent() == item )
			{
				mNextComponent += 1;
				return true;
			}
			
			return false;
		}
		
		public virtual bool AreComponentsGathered()
		{
			// True for an empty claimed list, so jobs that need nothing count as gathered.
			foreach ( Item item in mClaimedComponents )
			{
				if ( !ComponentInPosition( item ) && !ComponentInWheelbarrow( item ) )
					return false;
			}
			
			return true;
		}
		
		protected virtual void SetNextComponent( Item item )
		{
			// Null is ignored.
			if ( item != null )
				mClaimedComponents.Add( item );
		}

		public virtual bool ToolRequired()
		{
			// Compares against the no-item sentinel.
			return ( mRequiredTool != ItemDef.ITEMID_NONE );
		}
		
		public virtual Item FindTool()
		{
			if ( !ToolRequired() )
				return null;
			
			// Searches outward from the job's position, not the worker's, for any material or
			// quality of the tool.
			return GnomanEmpire.Instance.Fortress.StockManager.FindClosestItem( Position, mRequiredTool, Map.ANY, 
				ItemQuality.Any, true, false, false );
		}
		
		public virtual bool CanReach( Character character )
		{
			return character.CanReach( Position, mAdjacent );
		}
		
		public virtual bool PathTo( Character character )
		{
			return character.PathTo( Position, mAdjacent ); 
		}
		
		/// <summary>
		/// Adjacent jobs accept any neighbouring position; other jobs need an exact match.
		/// </summary>
		public virtual bool AtSite( Vector3 position )
		{
			if ( mAdjacent )
				return Pathfinder.IsAdjacent( position, Position );
			
			return ( position == Position );
		}
		
		/// <summary>
		/// Base jobs are never suspended.
		/// </summary>
		public virtual bool IsSuspended()
		{
			return false;
		}
		
		/// <summary>
		/// Uses the same run grouping as ClaimAllComponents but only checks availability from the
		/// character's position, without claiming anything.
		/// </summary>
		public virtual bool AllComponentsExist( Character character )
		{
			StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
			
			int i = 0;
			while ( i < mRequiredComponents.Count )
			{
				uint numReqComponents = 1;
				JobComponent component = mRequiredComponents[ i++ ];
				
				while ( i < mRequiredComponents.Count && component.ItemID == mRequiredComponents[ i ].ItemID
					&& component.MaterialID == mRequiredComponents[ i ].MaterialID
					&& component.Quality == mRequiredComponents[ i ].Quality )
				{
					++numReqComponents;
					++i;
				}
				
				if ( !stockManager.AreItemsAvailable( character.Position, component.ItemID, numReqComponents,
					component.MaterialID, component.Quality, true ) )
				{
					// Adjacent jobs queue the craft job near the worker, other jobs at the job
					// position.
					Vector3 acquireableJobPosition = mAdjacent ? character.Position : Position;
					
					// At most one linked workshop job exists at a time, and it is made for the
					// first group found short.
					if ( mWorkShopJob == null && mAutoQueueCraftJobs )
					{
						mWorkShopJob = GnomanEmpire.Instance.Fortress.GenerateWorkshopJob( acquireableJobPosition,
							component.ItemID, component.MaterialID );
						
						if ( mWorkShopJob != null )
						{
							mWorkShopJob.AutoQueue = true;
							mWorkShopJob.SetJobParent( this );
						}
					}
					
					return false;
				}
			}
			
			// Once every group is available, a pending workshop job is no longer needed, so it is
			// removed and unlinked.
			if ( mWorkShopJob != null )
			{
				mWorkShopJob.RemoveJob();
				ChildJobComplete();
			}
			
			return true;
		}
		
		/// <summary>
		/// Only drops the link; the workshop job itself is not touched here.
		/// </summary>
		public void ChildJobComplete()
		{
			mWorkShopJob = null;
		}
		
		protected virtual void SetAutoQueue( bool autoQueue )
		{
			// Turning auto-queue off removes any pending workshop job; setting the current value
			// again changes nothing.
			if ( autoQueue != mAutoQueueCraftJobs )
			{
				mAutoQueueCraftJobs = autoQueue;
				
				if ( !mAutoQueueCraftJobs && mWorkShopJob != null )
				{
					mWorkShopJob.RemoveJob();
					ChildJobComplete();
				}
			}
		}
		
		protected void IncreaseSkills( Character character )
		{
			// Without a setting the scale is 0.05, so a difficulty-100 job raises the main skill
			// by 5; additional skills come only from the setting.
			JobSetting setting = GnomanEmpire.Instance.GameDefs.JobSettings.GetJobSetting( mType );
			float scale = ( setting != null ) ? setting.SkillIncreaseScale : 0.05f;
			
			character.IncreaseSkill( mSkillUsed, scale * Difficulty );
			if ( setting != null )
			{
				foreach ( ScaledSkill additionalSkill in setting.AdditionalSkillIDs )
					character.IncreaseSkill( additionalSkill.SkillID, additionalSkill.SkillIncreaseScale * Difficulty );
			}
		}
		
		protected void UpdateSFX()
		{
			// Pauses with the world and resumes once it is unpaused.
			if ( mSFX == null )
				return;
			
			mSFX.Update();
			
			if ( GnomanEmpire.Instance.World.Paused.Value )
				mSFX.Paused = true;
			else if ( mSFX.Paused )
				mSFX.Paused = false;
		}
		
		public virtual void Draw( SpriteBatch spriteBatch, Vector3 position )
		{
			GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;

			Vector2 screenCoords = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords( position );
			
			// Both colours are semi-transparent; a claimed job is tinted red.
			Color jobColor = ( Claimed == true ) ? new Color( 255, 128, 128, 128 ) : new Color( 128, 128, 128, 128 );

			//use the spritedef found in the JobsSettings
			JobSettings jobSettings = gameDefs.JobSettings;
			// The default sprites apply only when the job type has no setting.
			SpriteDesc[] spriteIDs = jobSettings.DefaultJobSprite;
			
			JobSetting setting = jobSettings.GetJobSetting( mType );
			if ( setting != null )
			{
				spriteIDs = setting.Sprites;
			}

			// Each sprite is drawn at the same screen position, in list order, so later ones draw
			// over earlier ones.
			foreach ( SpriteDesc spriteDesc in spriteIDs )
			{
				entityManager.DrawObjectIsoTile( spriteBatch, gameDefs.SpriteDef( spriteDesc.SpriteID ), screenCoords, jobColor );
			}
		}

		public virtual void ShowUI()
		{
			GuiManager manager = GnomanEmpire.Instance.GuiManager;
			// Opens a ViewJobUI window for this job in the HUD.
			manager.HUD.ShowWindow(
				new ViewJobUI( manager.Manager, this ),
				false
			);
		}
		
		public virtual string JobName()
		{
			// Display name for the type; types not listed return an empty string.
			switch ( mType )
			{
			case JobType.Mine:
				return "Mine";
			case JobType.MiningByOrder:
				return "Mine (by order)";
			case JobType.FellTree:
				return "Chop";
			case JobType.Forage:
				return "Forage";
			case JobType.ButcherLiveAnimal:
				return "Hunt";
			case JobType.Brawl:
				return "Brawl";
			case JobType.TrainOrder:
				return "Melee Train";
			case JobType.Herbalist:
				return "Collect Herbs";
			case JobType.Harvest:
				return "Harvest";
			case JobType.PlantSeed:
				return "Sow";
			case JobType.TillSoil:
				return "Plow Field";
			case JobType.StockItem:
			case JobType.StockMultiple:
				return "Haul Item";
			case JobType.BuildConstruction:
				return "Construct";
			case JobType.BuildWall:
				return "Build Wall";
			case JobType.CraftItem:
				return "Craft";
			case JobType.JobSmith:
				return "Work at Forge";
			case JobType.JobCarpenter:
				return "Work at Carpenter";
			case JobType.JobFletcher:
				return "Work at Fletcher";
			case JobType.JobMason:
				return "Work at Masonry Shop";
			case JobType.JobKiln:
				return "Work at Kiln";
			case JobType.JobMetalsmith:
				return "Work at Metalsmith";
			case JobType.JobCook:
				return "Work at Kitchen";
			case JobType.JobBarmaid:
				return "Work as Barmaid";
			case JobType.JobBrewer:
				return "Work as Brewer";
			case JobType.JobBowyer:
				return "Work at Bowyer";
			case JobType.JobLeatherworker:
				return "Work at Leatherworker";
			case JobType.JobClothier:
				return "Work at Clothier";
			case JobType.JobStonecarver:
				return "Work at Stonecarver";
			case JobType.JobHiveMaid:
				return "Work as Hive Maid";
			case JobType.SoldierRangeTraining:
				return "Training for the Mark";
			case JobType.SoldierMeleeTrainingFixedRate:
				return "Exercise";
			case JobType.RepairAutomaton:
				return "Repair";
			case JobType.Forbidden:
				return "Forbidden";
			case JobType.DigHole:
				return "Dig";
			case JobType.DigInfuseAndCrawl:
				return "Dig (infuse portal)";
			case JobType.RainWater:
				return "Gather Rainwater";
			default:
				return "";
			}
		}

		public virtual string JobActionName()
		{
			// Progress-tense label shown while working; types not listed return an empty string.
			switch ( mType )
			{
			case JobType.Mine:
				return "Mine";
			case JobType.MiningByOrder:
				return "Mining Stone (by order)";
			case JobType.FellTree:
				return "Chopping";
			case JobType.Forage:
				return "Foraging";
			case JobType.ButcherLiveAnimal:
				return "Hunting";
			case JobType.Brawl:
				return "Brawling";
			case JobType.TrainOrder:
				return "Melee Training";
			case JobType.SoldierMeleeTrainingFixedRate:
				return "Exercising";
			case JobType.Herbalist:
				return "Collecting Herbs";
			case JobType.Harvest:
				return "Harvesting";
			case JobType.PlantSeed:
				return "Sowing Plants";
			case JobType.TillSoil:
				return "Plowing Field";
			case JobType.StockItem:
			case JobType.StockMultiple:
				return "Hauling Item";
			case JobType.BuildConstruction:
				return "Constructing";
			case JobType.BuildWall:
				return "Building Wall";
			case JobType.JobSmith:
				return "Working at Forge";
			case JobType.JobCarpenter:
				return "Working at Carpenter";
			case JobType.JobFletcher:
				return "Working at Fletcher";
			case JobType.JobMason:
				return "Working at Masonry Shop";
			case JobType.JobKiln:
				return "Working at Kiln";
			case JobType.JobMetalsmith:
			   return "Working at Metalsmith";
			case JobType.JobCook:
				return "Working at Kitchen";
			case JobType.JobBarmaid:
				return "working as Barmaid";
			case JobType.JobBrewer:
				return "Working as Brewer";
			case JobType.JobBowyer:
				return "Working at Bowyer";
			case JobType.JobLeatherworker:
				return "Working at Leatherworker";
			case JobType.JobClothier:
				return "Working at Clothier";
			case JobType.JobStonecarver:
				return "Working at Stonecarver";
			case JobType.JobHiveMaid:
				return "Working as Hive Maid";
			case JobType.SoldierRangeTraining:
				return "Training for the Mark";
			case JobType.CraftItem:
				return "Crafting";
			case JobType.RepairAutomaton:
				return "Repairing";
			case JobType.Forbidden:
				return "Forbidden";
			case JobType.DigHole:
				return "Digging";
			case JobType.DigInfuseAndCrawl:
				return "Digging";
			case JobType.RainWater:
				return "Gathering Rainwater";
			default:
				return "";
			}
		}
	}
}
