using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.BehaviorTree;
using GameLibrary;
using Game.GUI;
namespace Game{
	public partial class Character : GameEntity{
		#region Members
		//Fields.
		private string mRaceID;
		private CharacterHistory mHistory;
		private Mind mMind;
		private Body mBody;
		private List<Item> mPossessions;
		private List<uint> mPossessionIDs;
		private List<PersonalQuarters> mBedrooms;
		private Squad mSquad;
		private Pasture mPasture;
		private Node<Character> mBehavior;
		private BehaviorType mBehaviorType;
		private Pathfinder mPathfinder;
		private float mSpeed;
		private float mStepHeight;
		private Vector3 mFallTarget;
		private Character mCurrentTarget;
		private CharacterHistory mCurrentTargetHistory;
		private uint mCurrentTargetHistoryID;
		private Vector3 mLastEnemyLocation;
		private bool mTrackEnemy;
		private bool mHasBeenSpotted;
		private float mBlockStatus;
		private float mSlideStatus;
		private List<CombatMessage> mCombatLog;
		private Dictionary<MapCell, float> mAttachedMapCells;
		private static List<Character> mNeutralCombatList = new List<Character>();
		private GameEntity mGoalEntity;
		private uint mGoalEntityID;
		private Character mClaimedBy;
		private uint mClaimedByID;
		private Job mActiveJob;
		private int mActiveJobIndex;
		protected Random mRand;
		private SpriteEffects mFacing;
		private List<Workshop> mSelectedWorkshops;
		private float mMoveProgress;
		private float mNoTargetTime;
		private float mLastSeek;
		private float mActionDelay;
		private float mLavaTimer;
		private bool mCombatAnnounced;
		public static bool DrawCharacterPaths = false;
		public static bool TeleportCharacters = false;
		#endregion
		#region Constructors.
		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="position">The Character's initial position.</param>
		public Character(Vector3 position, String raceID, uint factionID) : base(position){
			// Each character gets its own Random, seeded from the shared game generator.
			this.mRand = new Random(GnomanEmpire.Instance.Rand.Next());
			this.mRaceID = raceID;
			this.mHistory = new CharacterHistory(this.mRaceID, factionID, "");
			// Only player-faction characters get a random name from their race's language here.
			if(factionID == Faction.PlayerFactionID){
				RaceDef raceDef = GnomanEmpire.Instance.GameDefs.RaceDef(this.mRaceID);
				this.mHistory.SetName(GnomanEmpire.Instance.GameDefs.LanguageSettings.RandomPersonName(raceDef.LanguageID, this.mHistory.Gender));
			}
			this.mMind = new Mind(this);
			this.mBody = new Body(this);
			this.mPossessions = new List<Item>();
			this.mBedrooms = new List<PersonalQuarters>();
			this.mSelectedWorkshops = new List<Workshop>();
			this.mSquad = null;
			this.mPasture = null;
			this.mBehavior = null;
			this.mBehaviorType = BehaviorType.None;
			this.mPathfinder = new Pathfinder();
			this.mSpeed = 0.5f;
			this.mStepHeight = 0.6f;
			// The value -Vector3.One means "not falling". IsFalling tests against this exact
			// value.
			this.mFallTarget = -Vector3.One;
			this.mCurrentTarget = null;
			this.mCurrentTargetHistory = null;
			this.mTrackEnemy = false;
			this.mHasBeenSpotted = false;
			this.mBlockStatus = 0.0f;
			this.mSlideStatus = 0.0f;
			this.mCombatLog = null;
			this.mAttachedMapCells = new Dictionary<MapCell, float>();
			this.mClaimedBy = null;
			this.mActiveJob = null;
			this.mActiveJobIndex = -1;
			this.mFacing = SpriteEffects.None;
		}
		/// <summary>
		/// Replicating constructor from race and class data.
		/// </summary>
		/// <param name="position">The Character's initial position.</param>
		public Character(Vector3 position, GameLibrary.RaceClassDef raceClassDef, uint factionID) : base(position){
			this.mRand = new Random(GnomanEmpire.Instance.Rand.Next());
			this.mRaceID = raceClassDef.RaceID;
			this.mHistory = new CharacterHistory(this.mRaceID, factionID, raceClassDef, "");
			if(factionID == Faction.PlayerFactionID){
				RaceDef raceDef = GnomanEmpire.Instance.GameDefs.RaceDef(this.mRaceID);
				this.mHistory.SetName(GnomanEmpire.Instance.GameDefs.LanguageSettings.RandomPersonName(raceDef.LanguageID, this.mHistory.Gender));
			}
			this.mMind = new Mind(this);
			this.mBody = new Body(this);
			this.mPossessions = new List<Item>();
			this.mBedrooms = new List<PersonalQuarters>();
			this.mSelectedWorkshops = new List<Workshop>();
			this.mSquad = null;
			this.mPasture = null;
			this.mBehavior = null;
			this.mBehaviorType = BehaviorType.None;
			this.mPathfinder = new Pathfinder();
			this.mSpeed = 0.5f;
			this.mStepHeight = 0.6f;
			this.mFallTarget = -Vector3.One;
			this.mCurrentTarget = null;
			this.mCurrentTargetHistory = null;
			this.mTrackEnemy = false;
			this.mHasBeenSpotted = false;
			this.mBlockStatus = 0.0f;
			this.mSlideStatus = 0.0f;
			this.mCombatLog = null;
			this.mAttachedMapCells = new Dictionary<MapCell, float>();
			this.mClaimedBy = null;
			this.mActiveJob = null;
			this.mActiveJobIndex = -1;
			this.mFacing = SpriteEffects.None;
		}
		/// <summary>
		/// Deserializing constructor.
		/// </summary>
		/// <param name="reader">The BinaryReader to deserialize from.</param>
		public Character(BinaryReader reader, GameEntityManager entMan) : base(reader, entMan){
			// The read order below must match Serialize field for field. Reading one value more or
			// less shifts every later value and corrupts the rest of the save stream.
			this.mRand = new Random(GnomanEmpire.Instance.Rand.Next());
			int possessionsSize;
			//Read member data.
			if(GnomanEmpire.Instance.LoadingSaveVersion < SaveGame.RACEID_REWRITE_FIXED_VERSION){
				this.mRaceID = AIDirector.ConvertRaceID(reader.ReadInt32());
			}
			else{
				this.mRaceID = reader.ReadString();
			}
			this.mMind = new Mind(reader);
			// The body layout depends on the race's BodyID, so mRaceID must be read before this
			// call.
			this.mBody = new Body(GnomanEmpire.Instance.GameDefs.RaceDef(this.mRaceID).BodyID, reader);
			possessionsSize = reader.ReadInt32();
			// Only item IDs are stored. The Item objects are looked up in OnSerializationComplete,
			// once every entity exists.
			this.mPossessionIDs = new List<uint>(possessionsSize);//only to re-hook them later.
			this.mPossessions = new List<Item>(possessionsSize);
			for(int i = 0; i < possessionsSize; ++i){
				this.mPossessionIDs.Add(reader.ReadUInt32());
			}
			
			this.mBedrooms = new List<PersonalQuarters>();
			this.mSelectedWorkshops = new List<Workshop>();
			this.mSquad = null;
			this.mPasture = null;
			this.SetBehavior((BehaviorType)reader.ReadInt32());
			this.mPathfinder = new Pathfinder();
			// The reads are evaluated left to right. This matches the write order: end X, Y, Z,
			// then Adjacent, then Pathing.
			this.mPathfinder.SetPathingInfo(new Vector3(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32()), reader.ReadBoolean(), reader.ReadBoolean());
			this.mSpeed = reader.ReadSingle();
			this.mStepHeight = reader.ReadSingle();
			// The fall target is stored as whole numbers. A not-falling value of (-1,-1,-1)
			// survives this round trip unchanged.
			this.mFallTarget = new Vector3(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
			this.mCurrentTarget = null;
			this.mCurrentTargetHistory = null;
			// A value of 0 is written when there is no target history.
			this.mCurrentTargetHistoryID = reader.ReadUInt32();
			this.mLastEnemyLocation = new Vector3(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
			this.mTrackEnemy = reader.ReadBoolean();
			// Saves from before PAW_ANIMATION_CHANGES have no spotted flag. Reading one here would
			// consume the next field, so it defaults to false instead.
			if(GnomanEmpire.Instance.LoadingSaveVersion < SaveGame.PAW_ANIMATION_CHANGES){
				this.mHasBeenSpotted = false;
			}
			else{
				this.mHasBeenSpotted = reader.ReadBoolean();
			}
			this.mBlockStatus = 0.0f;
			this.mSlideStatus = 0.0f;
			this.mCombatLog = null;
			this.mAttachedMapCells = new Dictionary<MapCell, float>();
			this.mGoalEntity = null;
			this.mGoalEntityID = reader.ReadUInt32();
			this.mClaimedByID = reader.ReadUInt32();
			this.mActiveJob = null;
			this.mActiveJobIndex = reader.ReadInt32();
			this.mFacing = SpriteEffects.None;
			//Schedule the serialization complete callback.
			entMan.AddToSerializationFinishedCallback(this);
		}
		#endregion
		#region Properties.
		/// <summary>
		/// The ID of the Character's race.
		/// </summary>
		/// <value>The Character's race ID.</value>
		public string RaceID{
			get{
				return this.mRaceID;
			}
		}
		/// <summary>
		/// The properties of this Character's race.
		/// </summary>
		/// <value>The Character's race info.</value>
		public RaceDef RaceDef{
			get{
				// Falls back to a lookup by race ID while mHistory is null.
				if(this.mHistory != null){
					return this.mHistory.RaceDef;
				}
				return GnomanEmpire.Instance.GameDefs.RaceDef(this.RaceID);
			}
		}
		public RaceClassDef RaceClassDef{
			get{
				return this.mHistory.RaceClassDef;
			}
		}
		/// <summary>
		/// The faction the Character belongs to.
		/// </summary>
		/// <value>The faction.</value>
		public uint FactionID{
			get{
				return this.History.FactionID;
			}
		}
		/// <summary>
		/// The Character's history.
		/// </summary>
		/// <value>The Character's history.</value>
		public SpriteEffects Facing { get { return mFacing; } }

		public CharacterHistory History{
			get{
				return this.mHistory;
			}
			set{
				this.mHistory = value;
			}
		}
		/// <summary>
		/// The Character's mind, holding qualities and physical well-being.
		/// </summary>
		/// <value>The Character's mind.</value>
		public Mind Mind{
			get{
				return this.mMind;
			}
			set{
				this.mMind = value;
			}
		}
		/// <summary>
		/// The Character's body, holding body parts, muscle groups, and clothing.
		/// </summary>
		/// <value>The Character's body.</value>
		public Body Body{
			get{
				return this.mBody;
			}
		}
		/// <summary>
		/// A list of Items the Character is holding.
		/// </summary>
		/// <value>The Character's possessions.</value>
		public List<Item> Possessions{
			get{
				return this.mPossessions;
			}
		}
		/// <summary>
		/// The list of PersonalQuarters the Character owns.
		/// </summary>
		/// <value>The Character's bedrooms.</value>
		public List<PersonalQuarters> Bedrooms{
			get{
				return this.mBedrooms;
			}
		}
		/// <summary>
		/// The Character's current Squad, if this Character is a soldier.
		/// </summary>
		/// <value>The Character's current Squad, or null.</value>
		public Squad Squad{
			get{
				return this.mSquad;
			}
		}
		/// <summary>
		/// The Character's assigned animal Pasture.
		/// </summary>
		/// <value>The Character's pasture.</value>
		public Pasture Pasture{
			get{
				return this.mPasture;
			}
		}
		/// <summary>
		/// Reports the Character's current Behavior.
		/// </summary>
		/// <value>The Character's current Behavior.</value>
		public Node<Character> Behavior{
			get{
				return this.mBehavior;
			}
		}
		/// <summary>
		/// The Character's pathfinder.
		/// </summary>
		/// <value>The Character's pathfinder.</value>
		public Pathfinder Pathfinder{
			get{
				return this.mPathfinder;
			}
		}
		/// <summary>
		/// Gets the position the Character's pathfinder is heading for.
		/// </summary>
		/// <value>The end position of the current path.</value>
		public Vector3 DesiredPosition{
			get{
				return this.mPathfinder.EndPosition;
			}
		}
		/// <summary>
		/// Checks whether the character is currently falling.
		/// </summary>
		/// <value><c>true</c> if falling; otherwise, <c>false</c>.</value>
		public bool IsFalling{
			get{
				return (this.mFallTarget != -Vector3.One);
			}
		}
		/// <summary>
		/// Gets the Character's current target.
		/// </summary>
		/// <value>The current target.</value>
		public Character CurrentTarget{
			get{
				return this.mCurrentTarget;
			}
		}
		/// <summary>
		/// Gets the last Location the Character spotted an enemy.
		/// </summary>
		/// <value>The last enemy Location.</value>
		public Vector3 LastEnemyLocation{
			get{
				return this.mLastEnemyLocation;
			}
		}
		/// <summary>
		/// Gets or sets a value indicating whether this instance is tracking an enemy.
		/// </summary>
		/// <value><c>true</c> if tracking an enemy; otherwise, <c>false</c>.</value>
		public bool TrackEnemy{
			get{
				return this.mTrackEnemy;
			}
			set{
				this.mTrackEnemy = value;
			}
		}
		/// <summary>
		/// Gets a value indicating whether the Character has been spotted by any other Character.
		/// </summary>
		/// <value><c>true</c> if the Character has been spotted; otherwise, <c>false</c>.</value>
		public bool HasBeenSpotted{
			get{
				return this.mHasBeenSpotted;
			}
		}
		/// <summary>
		/// Gets the ordered list of template material IDs of this character.
		/// </summary>
		/// <value>Material IDs.</value>
		public virtual string[] TemplateMaterialIDs{
			get{
				return this.History.TemplateMaterialIDs;
			}
		}
		public GameEntity CurrentNeedGoal{
			get{
				return this.mGoalEntity;
			}
			// Any goal already held is released before the new one is stored. Assigning null
			// releases the goal without setting a new one.
			set{
				this.ReleaseCurrentNeedGoal();
				this.mGoalEntity = value;
			}
		}
		public bool Claimed{
			get{
				return (this.mClaimedBy != null);
			}
		}
		public Character ClaimedBy{
			get{
				return this.mClaimedBy;
			}
		}
		public Job Job{
			get{
				return this.mActiveJob;
			}
		}
		#endregion
		#region Methods.
		/// <summary>
		/// Called once after Character is completely deserialized.
		/// </summary>
		public override void OnSerializationComplete(){
			base.OnSerializationComplete();
			//Call the serialization method of everyone who needs it.
			this.mMind.OnSerializationComplete();
			this.mBody.OnSerializationComplete();
			//Hook up to everyone's Character ID's so they can be assigned to jobs!
			GameEntityManager entMan = GnomanEmpire.Instance.EntityManager;
			this.mCurrentTargetHistory = GnomanEmpire.Instance.Region.Fortress.HistoryManager.History(this.mCurrentTargetHistoryID);
			// The combat log is not written to the save file. It is taken from the notification
			// manager instead.
			this.mCombatLog = GnomanEmpire.Instance.World.NotificationManager.GetLastlog(this.mHistory);
			foreach(uint possessionID in this.mPossessionIDs){
				this.mPossessions.Add(entMan.Entity(possessionID) as Item);
			}
			
			// The path itself is not saved, only its end point and flags. It is searched again
			// from the current position.
			if(this.mPathfinder.PathingFlag){
				//Recalculate new path on load.
				this.PathTo(this.mPathfinder.EndPosition, this.mPathfinder.Adjacent);
			}
			
			// An ID of 0 marks "none". The ID fields are reset to 0 afterwards, so they mean
			// nothing once loading is finished.
			if(this.mGoalEntityID != 0){
				this.mGoalEntity = entMan.Entity(this.mGoalEntityID);
			}
			this.mGoalEntityID = 0;
			if(this.mClaimedByID != 0){
				this.mClaimedBy = entMan.Entity(this.mClaimedByID) as Character;
			}
			this.mClaimedByID = 0;
			if(this.mActiveJobIndex > -1){
				// mActiveJobIndex is a position in JobBoard.InProgressJobs. The index was written
				// by Serialize, so it only lines up if the job board is restored in the same
				// order. A value of -1 means no in-progress job. An active job that was not listed
				// on the board is handed back later through UnlistedJobSerializationComplete
				// instead.
				this.mActiveJob = GnomanEmpire.Instance.Fortress.JobBoard.InProgressJobs[this.mActiveJobIndex];
				if(this.mActiveJob != null){
					if(this.mActiveJob.ClaimedBy == null)
						this.mActiveJob.Claim(this);
				}
				// Saves older than this version get the restored job cancelled and then claimed
				// again. Cancel() may clear mActiveJob, so the reference is kept in oldJob and put
				// back before the fresh claim.
				if(GnomanEmpire.Instance.LoadingSaveVersion < SaveGame.MERCIFUL_JOB_SERIALIZATION){
					//Cancel in a JobBoard agnostic fashion.
					Job oldJob = this.mActiveJob;
					this.mActiveJob.Cancel();
					this.mActiveJob = oldJob;
					//Restore claim in a clean fashion.
					this.mActiveJob.Claim(this);
				}
			}
			//Convert Golems, which could have been saved as Characters if the Race ID was still an Int32.
			if(GnomanEmpire.Instance.LoadingSaveVersion < SaveGame.RACEID_REWRITE_FIXED_VERSION){
				// Old saves stored the race as an Int32, so a golem could have been saved as a
				// plain Character. It is converted here, after all links above are restored. The
				// old Character is then removed from its faction, the entity manager and the
				// history manager, so only the Golem remains.
				if(this.mRaceID == GameLibrary.RaceID.Golem.ToString()){
					//Convert from Character data to Golem.
					Faction faction = GnomanEmpire.Instance.World.AIDirector.Faction(this.FactionID);
					faction.ConvertCharacterToGolem(this);
					//Remove the old Character from its faction, the entity manager and the history manager.
					faction.RemoveMember(this.ID);
					GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
					GnomanEmpire.Instance.World.Region.Fortress.HistoryManager.RemoveHistory(this.ID);
				}
			}
		}
		
		/// <summary>
		/// Unlisted job serialization complete callback.
		/// </summary>
		public void UnlistedJobSerializationComplete(Job job){
			this.mActiveJob = job;
		}
		
		/// <summary>
		/// Writes the object to a BinaryWriter.
		/// </summary>
		/// <param name="writer">A BinaryWriter.</param>
		public override void Serialize(BinaryWriter writer){
			//Write member data.
			base.Serialize(writer);
			writer.Write(this.mRaceID);
			this.mMind.Serialize(writer);
			this.mBody.Serialize(writer);
			writer.Write(this.mPossessions.Count);
			foreach(Item item in this.mPossessions){
				writer.Write(item.ID);
			}
			
			writer.Write((int)this.mBehaviorType);
			
			writer.Write((int)this.mPathfinder.EndPosition.X);
			writer.Write((int)this.mPathfinder.EndPosition.Y);
			writer.Write((int)this.mPathfinder.EndPosition.Z);
			writer.Write(this.mPathfinder.Adjacent);
			writer.Write(this.mPathfinder.Pathing);
			
			writer.Write(this.mSpeed);
			writer.Write(this.mStepHeight);
			writer.Write((int)this.mFallTarget.X);
			writer.Write((int)this.mFallTarget.Y);
			writer.Write((int)this.mFallTarget.Z);
			if(this.mCurrentTargetHistory == null){
				writer.Write((uint)0);
			}
			else{
				writer.Write(this.mCurrentTargetHistory.CharacterID);
			}
			writer.Write((int)this.mLastEnemyLocation.X);
			writer.Write((int)this.mLastEnemyLocation.Y);
			writer.Write((int)this.mLastEnemyLocation.Z);
			writer.Write(this.mTrackEnemy);
			writer.Write(this.mHasBeenSpotted);
			//NO COMBAT LOG in save file.
			if(this.mGoalEntity == null){
				writer.Write(GameEntity.INVALID);
			}
			else{
				writer.Write(this.mGoalEntity.ID);
			}
			if(this.mClaimedBy == null){
				// The claimant ID is written as 0 when there is no claimant, matching the check on
				// load.
				writer.Write(GameEntity.INVALID);//cannot have 0 character ID.
			}
			else{
				writer.Write(this.mClaimedBy.ID);
			}
			// InProgressIndex gives -1 both when there is no active job and when the job is not on
			// the in-progress list. A non-null job that is not listed is written separately
			// through SerializeUnlistedJob, so it can be reattached on load.
			int jobBoardIndex = GnomanEmpire.Instance.Fortress.JobBoard.InProgressIndex(this.mActiveJob);
			writer.Write(jobBoardIndex);
			if(jobBoardIndex == -1 && this.mActiveJob != null){
				GnomanEmpire.Instance.Fortress.JobBoard.SerializeUnlistedJob(this.mActiveJob);
			}
		}
		
		/// <summary>
		/// Returns an integer representing the native type of this GameEntity implementation.
		/// </summary>
		/// <returns>Native type representation.</returns>
		public override int TypeID(){
			return (int)GameEntityType.Character;
		}
		
		/// <summary>
		/// Actual name of this character.
		/// </summary>
		/// <returns>Name instance.</returns>
		public override string Name(){
			return this.mHistory.Name();
		}
		public void SetName(string name){
			this.mHistory.SetName(name);
		}
		public bool HasUniqueName(){
			return this.mHistory.HasUniqueName();
		}
		/// <summary>
		/// Show the details window for this character.
		/// </summary>
		public override void ShowDetailsUI(){
			GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new ViewCharacterUI(GnomanEmpire.Instance.GuiManager.Manager, this), true);
		}
		
		public String Title(){
			return this.mMind.Title();
		}
		
		public String NameAndTitle(){
			StringBuilder title = new StringBuilder();
			title.Append(this.Name());
			String subtitle = this.Title();
			// The title is only added when it is not null. For example, a name plus the title
			// "Miner" gives "Name (Miner)".
			if(subtitle != null)
				title.AppendFormat(" ({0})", subtitle);
			
			return title.ToString();
		}
		
		/// <summary>
		/// Returns one "Skill: level" line per combat skill, in the order CharacterSettings lists
		/// them, separated by "\n". It returns an empty string when no combat skills are defined.
		/// </summary>
		public String FormattedCombatSkills(){
			StringBuilder skillList = new StringBuilder();
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			List<string> combatSkills = gameDefs.CharacterSettings.CombatSkills;
			foreach(string skillID in combatSkills){
				if(skillList.Length != 0)
					skillList.Append("\n");
				skillList.AppendFormat("{0}: {1}", gameDefs.SkillDef(skillID).Name, this.mHistory.SkillLevel(skillID));
			}
			
			return skillList.ToString();
		}
		#endregion
	}
}
