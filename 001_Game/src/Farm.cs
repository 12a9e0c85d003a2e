/*
 * Manages a farm designation on one map level and hands out the next cell to till, plant or
 * harvest. Each kind of spot is cached as a tip, so a query checks that cell first and rescans
 * every area row by row only when it no longer qualifies. A surface farm plants in tilled soil on
 * outside cells, and an underground farm plants in mud on inside cells. Suspending the farm
 * cancels pending jobs, and removing a cell turns its crop wild and lets its soil decay. Save data
 * is read in the same field order it is written.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;

namespace Game
{
	public sealed class Farm : Designation
	{
		/// <summary>
		/// Starts at zero, not at the -Vector3.One sentinel; UntilledSpot reads its cell with no
		/// sentinel check, and FinishedDividingAreas moves it onto the first area.
		/// </summary>
		Vector3		mUntilTip = new Vector3();
		Vector3		mPlantTip = new Vector3();
		Vector3		mHarvestTip = new Vector3();
		/// <summary>
		/// While this equals Map.kDefaultFloor, GenerateName gives the plain name without a
		/// material.
		/// </summary>
		string		mSeedMatID = Map.kDefaultFloor;
		int			mPriority = 0;
		bool		mSuspended = false;
		bool		mUnderground = false;

		public Farm(int level, bool underground = false) :
			base(level)
		{
			mColor = new Color(152, 81, 0, 128);

			// -Vector3.One means "no spot found"; IsPlantable and HarvestSpot test for it before
			// looking up a cell.
			mPlantTip = -Vector3.One;
			mHarvestTip = -Vector3.One;
			mUnderground = underground;
		}

		public Farm(BinaryReader reader) :
			base(reader)
		{
			// Each tip is stored as three ints, matching Serialize, so any fractional coordinates
			// are truncated.
			mUntilTip = new Vector3(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
			mPlantTip = new Vector3(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
			mHarvestTip = new Vector3(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());

			// The seed id format depends on the save version: an int id before 34, then strings in
			// two older formats that are converted, and finally the id as stored.
			if (GnomanEmpire.Instance.LoadingSaveVersion < 34) {
				mSeedMatID = Map.ConvertMaterialID(reader.ReadInt32());
			}
			else if (GnomanEmpire.Instance.LoadingSaveVersion < GnomanEmpire.Full_MaterialID) {
				mSeedMatID = Map.ConvertMaterialID_Pre76(reader.ReadString());
			}
			else if (GnomanEmpire.Instance.LoadingSaveVersion < GnomanEmpire.New_RND_MaterialIDs) {
				mSeedMatID = Map.ConvertMaterialID_Pre78(reader.ReadString());
			}
			else {
				mSeedMatID = reader.ReadString();
			}
			mPriority = reader.ReadInt32();
			mSuspended = reader.ReadBoolean();

			// Only saves from version 80 carry this flag, so older saves load as surface farms
			// even though Serialize now always writes it.
			if (GnomanEmpire.Instance.LoadingSaveVersion >= 80) {
				mUnderground = reader.ReadBoolean();
			}
		}

		public string SeedMaterialID
		{
			get { return mSeedMatID; }
			set { mSeedMatID = value; }
		}

		public int Priority
		{
			get { return mPriority; }
			set { mPriority = value; }
		}

		public bool Suspended
		{
			get { return mSuspended; }
			set { SuspendFarm(value); }
		}

		public bool Underground
		{
			get { return mUnderground; }
		}

		public override void Serialize(BinaryWriter writer)
		{
			// The write order must stay in step with the reading constructor; a change on one side
			// shifts every later field on load.
			base.Serialize(writer);

			writer.Write((int)mUntilTip.X);
			writer.Write((int)mUntilTip.Y);
			writer.Write((int)mUntilTip.Z);

			writer.Write((int)mPlantTip.X);
			writer.Write((int)mPlantTip.Y);
			writer.Write((int)mPlantTip.Z);

			writer.Write((int)mHarvestTip.X);
			writer.Write((int)mHarvestTip.Y);
			writer.Write((int)mHarvestTip.Z);

			writer.Write(mSeedMatID);
			writer.Write(mPriority);
			writer.Write(mSuspended);

			writer.Write(mUnderground);
		}

		protected override bool ShouldDraw()
		{
			// The overlay shows while hovered, while the next selection job creates or removes
			// designations, or when the farm display setting is on.
			if (mMouseHovered ||
				GnomanEmpire.Instance.Region.TileSelectionManager.NextJob == JobType.RemoveDesignation ||
				GnomanEmpire.Instance.Region.TileSelectionManager.NextJob == JobType.CreateFarm ||
				GnomanEmpire.Instance.Settings.ShowFarms)
				return true;

			return false;
		}

		public override void Draw(SpriteBatch spriteBatch, Vector3 pos, float visibility)
		{
			Map map = GnomanEmpire.Instance.Map;
			MapCell cell = map.GetCell(pos);
			// Unless hovered, the overlay is not drawn over a cell whose embedded floor is a
			// FarmPlot.
			if (!mMouseHovered) {
				if (cell.EmbeddedFloor is FarmPlot) {
					return;
				}
			}
			base.Draw(spriteBatch, pos, visibility);
		}

		protected override void FinishedDividingAreas()
		{
			if (mAreas.Count > 0) {
				// Puts the until tip at the first area's X and Y so the first UntilledSpot call
				// starts from a cell inside the farm.
				mUntilTip = new Vector3(mAreas[0].X, mAreas[0].Y, mLevel);
			}

			Map map = GnomanEmpire.Instance.Map;
			foreach (Rectangle r in mAreas)
			{
				for (int y = r.Top; y <= r.Bottom; ++y)
				{
					for (int x = r.Left; x <= r.Right; ++x)
					{
						Vector3 p = new Vector3(x, y, mLevel);
						MapCell cell = map.GetCell(p);
						TilledSoil soil = cell.EmbeddedFloor as TilledSoil;
						if (soil != null) {
							// Tilled soil inside the farm stops decaying; RemovingCell starts the
							// decay again when a cell leaves.
							soil.StopDecaying();
						}
					}
				}
			}
		}

		public override void RemoveFromManager()
		{
			GnomanEmpire.Instance.Fortress.FarmManager.RemoveFarm(this);
		}

		protected override void AddingCell(MapCell cell)
		{
		}

		protected override void RemovingCell(MapCell cell)
		{
			// A departing cell keeps its crop as wild, lets its tilled soil decay and loses any
			// pending job.
			if (cell.HasEmbeddedWall()) {
				Crop crop = cell.EmbeddedWall as Crop;
				if (crop != null) {
					crop.Wild = true;
				}
			}
			if (cell.HasEmbeddedFloor()) {
				TilledSoil soil = cell.EmbeddedFloor as TilledSoil;
				if (soil != null) {
					soil.Decay();
				}
			}

			if (cell.ProposedJob != null) {
				cell.ProposedJob.RemoveJob();
			}
		}

		protected override string GenerateName()
		{
			if (mSeedMatID == Map.kDefaultFloor) {
				return "Mud Farm";
			}

			MaterialProperty mat = GnomanEmpire.Instance.GameDefs.MaterialDef(mSeedMatID);
			return string.Format("Mud Farm ({0})", mat.Name);
		}

		protected override bool CanDesignateCell(MapCell cell, Vector3 pos)
		{
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			Map map = GnomanEmpire.Instance.Map;
			// A cell must be walkable and free of walls, ramps, other designations and pending
			// jobs before the material and indoor/outdoor test below.
			if (map.IsWalkable(pos)
				&& !cell.HasWall() && !cell.HasRamp() && !cell.HasDesignation() && cell.ProposedJob == null) {
				// A cell qualifies only on the configured farm floor material, outside for a surface
				// farm (tilled soil grows only outside) and inside for an underground one (outdoor
				// mud only dries).
				if (cell.Floor == gameDefs.IndexOfMaterial(gameDefs.DesignationSettings.FarmMaterialID)
					&& cell.Outside != mUnderground)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Scans every area top to bottom, left to right, and caches the first cell without tilled
		/// soil or a pending job in mUntilTip.
		/// </summary>
		bool UntilDiggableSpot()
		{
			Map map = GnomanEmpire.Instance.Map;
			foreach (Rectangle r in mAreas)
			{
				for (int y = r.Top; y <= r.Bottom; ++y)
				{
					for (int x = r.Left; x <= r.Right; ++x)
					{
						Vector3 p = new Vector3(x, y, mLevel);
						MapCell cell = map.GetCell(p);
						if (!(cell.EmbeddedFloor is TilledSoil) && cell.ProposedJob == null) {
							mUntilTip = p;
							return true;
						}
					}
				}
			}

			return false;
		}

		public Vector3 UntilledSpot()
		{
			// Returns -Vector3.One while suspended or when no cell qualifies; otherwise the cached
			// tip is reused while it still qualifies, which skips the full scan.
			if (mSuspended) {
				return -Vector3.One;
			}

			Map map = GnomanEmpire.Instance.Map;
			MapCell tip = map.GetCell(mUntilTip);
			if (!(tip.EmbeddedFloor is TilledSoil) && tip.ProposedJob == null) {
				return mUntilTip;
			}
			else if (UntilDiggableSpot()) {
				return mUntilTip;
			}

			return -Vector3.One;
		}

		/// <summary>
		/// Same scan order as UntilDiggableSpot; the first plantable cell is cached in mPlantTip.
		/// </summary>
		bool PlantableSpot()
		{
			foreach (Rectangle r in mAreas)
			{
				for (int y = r.Top; y <= r.Bottom; ++y)
				{
					for (int x = r.Left; x <= r.Right; ++x)
					{
						Vector3 p = new Vector3(x, y, mLevel);
						if (IsPlantable(p)) {
							mPlantTip = p;
							return true;
						}
					}
				}
			}

			return false;
		}

		public Vector3 UnplantedSpot()
		{
			if (mSuspended) {
				return -Vector3.One;
			}

			if (IsPlantable(mPlantTip)) {
				return mPlantTip;
			}
			else if (PlantableSpot()) {
				return mPlantTip;
			}

			return -Vector3.One;
		}

		bool IsPlantable(Vector3 tip)
		{
			// The sentinel check must come before GetCell so that -Vector3.One is never looked up.
			if (tip == -Vector3.One) {
				return false;
			}

			Map map = GnomanEmpire.Instance.Map;
			MapCell cell = map.GetCell(tip);

			if (cell.HasWall()) {
				return false;
			}

			// Underground farms plant into Mud and surface farms into TilledSoil; either way the
			// floor needs no seed and no pending job.
			if (mUnderground) {
				Mud mud = cell.EmbeddedFloor as Mud;
				if (mud != null && cell.ProposedJob == null && mud.PlantedSeed == null) {
					return true;
				}
			}
			else {
				TilledSoil soil = cell.EmbeddedFloor as TilledSoil;
				if (soil != null && cell.ProposedJob == null && soil.PlantedSeed == null) {
					return true;
				}
			}

			return false;
		}

		bool HarvestableSpot()
		{
			Map map = GnomanEmpire.Instance.Map;
			foreach (Rectangle r in mAreas)
			{
				for (int y = r.Top; y <= r.Bottom; ++y)
				{
					for (int x = r.Left; x <= r.Right; ++x)
					{
						Vector3 p = new Vector3(x, y, mLevel);
						MapCell cell = map.GetCell(p);
						if (cell.EmbeddedWall is Crop && cell.ProposedJob == null) {
							mHarvestTip = p;
							return true;
						}
					}
				}
			}

			return false;
		}

		public Vector3 HarvestSpot()
		{
			if (mSuspended) {
				return -Vector3.One;
			}

			Map map = GnomanEmpire.Instance.Map;
			// Unlike the until tip, this tip starts as the sentinel, so it is checked before its
			// cell is read.
			if (mHarvestTip != -Vector3.One) {
				MapCell tip = map.GetCell(mHarvestTip);
				if (tip.EmbeddedWall is Crop && tip.ProposedJob == null) {
					return mHarvestTip;
				}
			}

			if (HarvestableSpot()) {
				return mHarvestTip;
			}

			return -Vector3.One;
		}

		public void CountPlots(out int total, out int tilled, out int planted, out int readyToHarvest)
		{
			// Every cell adds to total; tilled counts Mud or TilledSoil to match the farm kind,
			// planted is the seeded part of tilled, and readyToHarvest counts crops on any floor.
			// For example, six cells with four tilled, one seeded and two crops give 6, 4, 1 and
			// 2.
			total = tilled = planted = readyToHarvest = 0;

			Map map = GnomanEmpire.Instance.Map;
			foreach (Rectangle r in mAreas)
			{
				for (int y = r.Top; y <= r.Bottom; ++y)
				{
					for (int x = r.Left; x <= r.Right; ++x)
					{
						Vector3 p = new Vector3(x, y, mLevel);
						MapCell cell = map.GetCell(p);
						++total;
						if (mUnderground) {
							Mud mud = cell.EmbeddedFloor as Mud;
							if (mud != null) {
								++tilled;
								if (mud.PlantedSeed != null) {
									++planted;
								}
							}
						}
						else {
							TilledSoil soil = cell.EmbeddedFloor as TilledSoil;
							if (soil != null) {
								++tilled;
								if (soil.PlantedSeed != null) {
									++planted;
								}
							}
						}

						if (cell.EmbeddedWall is Crop) {
							++readyToHarvest;
						}
					}
				}
			}
		}

		public override void ShowUI()
		{
			GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new GUI.FarmUI(GnomanEmpire.Instance.GuiManager.Manager, this), true);
		}

		void RemoveFarmerJobs()
		{
			Map map = GnomanEmpire.Instance.Map;
			foreach (Rectangle r in mAreas)
			{
				for (int y = r.Top; y <= r.Bottom; ++y)
				{
					for (int x = r.Left; x <= r.Right; ++x)
					{
						Vector3 p = new Vector3(x, y, mLevel);
						MapCell cell = map.GetCell(p);
						// Cancels whatever job is proposed on each farm cell, whatever its kind.
						if (cell.ProposedJob != null) {
							cell.ProposedJob.RemoveJob();
						}
					}
				}
			}
		}

		void SuspendFarm(bool sus)
		{
			if (sus) {
				// Jobs are cancelled only when a running farm becomes suspended; resuming just
				// clears the flag, and the spot queries then return cells again.
				if (!mSuspended) {
					RemoveFarmerJobs();
				}
			}

			mSuspended = sus;
		}
	}
}
