/*
 * Marks cells on one map level as a grove and, when asked, picks a cell in its rectangular areas
 * for planting, clipping, harvesting or felling trees. Each kind of work keeps a cached spot,
 * which its public query method rechecks against the live map and replaces with a fresh row-by-row
 * scan when stale, returning -Vector3.One when there is no work. The Plant, Clip, Harvest and Fell
 * flags and the Suspended state gate these queries, and the clip and harvest flags also decide
 * which trees count as free to harvest or fell. The save constructor reads fields in the same
 * order Serialize writes them.
 */
using GameLibrary;
using Game.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Game
{
	public sealed class Grove : Designation
	{
		/// <summary>
		/// Cached target cells for the four kinds of work; -Vector3.One means no spot has been
		/// chosen.
		/// </summary>
		private Vector3 mPlantSpot;

		private Vector3 mClipSpot;

		private Vector3 mHarvestSpot;

		private Vector3 mFellSpot;

		private bool mPlant;

		private bool mClip;

		private bool mHarvest;

		private bool mFell;

		/// <summary>
		/// Material ID that GenerateName puts into the grove's name;
		/// MaterialProperty.MATERIALID_NONE gives the plain grove name.
		/// </summary>
		private string mClippingMaterial;

		private int mPriority;

		private bool mSuspended;

		public bool Plant
		{
			get
			{
				return this.mPlant;
			}
			set
			{
				this.mPlant = value;
			}
		}

		public bool Clip
		{
			get
			{
				return this.mClip;
			}
			set
			{
				this.mClip = value;
			}
		}

		public bool Harvest
		{
			get
			{
				return this.mHarvest;
			}
			set
			{
				this.mHarvest = value;
			}
		}

		public bool Fell
		{
			get
			{
				return this.mFell;
			}
			set
			{
				this.mFell = value;
			}
		}

		public string ClippingMaterialID
		{
			get
			{
				return this.mClippingMaterial;
			}
			set
			{
				this.mClippingMaterial = value;
			}
		}

		public int Priority
		{
			get
			{
				return this.mPriority;
			}
			set
			{
				this.mPriority = value;
			}
		}

		public bool Suspended
		{
			get
			{
				return this.mSuspended;
			}
			set
			{
				// Jobs are cleared only on the change from active to suspended, so setting true
				// while already suspended does nothing more, and resuming clears nothing.
				if (value && !this.mSuspended)
				{
					this.UncompleteAll();
				}
				this.mSuspended = value;
			}
		}

		public Grove(int level) : base(level)
		{
			this.mColor = new Color(102, 145, 55, 255);
			// Starting every spot at -Vector3.One makes the first query of each kind scan the
			// areas.
			this.mPlantSpot = -Vector3.One;
			this.mClipSpot = -Vector3.One;
			this.mHarvestSpot = -Vector3.One;
			this.mFellSpot = -Vector3.One;
			this.mPlant = true;
			this.mClip = true;
			this.mHarvest = true;
			this.mFell = false;
			this.mClippingMaterial = MaterialProperty.MATERIALID_NONE;
			this.mPriority = 3;
			this.mSuspended = false;
		}

		public Grove(BinaryReader reader) : base(reader)
		{
			// Spots are stored as three ints each, so the sentinel -1 survives a save and load;
			// this read order must match Serialize exactly.
			this.mPlantSpot = new Vector3(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
			this.mClipSpot = new Vector3(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
			this.mHarvestSpot = new Vector3(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
			this.mFellSpot = new Vector3(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
			this.mPlant = reader.ReadBoolean();
			this.mClip = reader.ReadBoolean();
			this.mHarvest = reader.ReadBoolean();
			this.mFell = reader.ReadBoolean();
			// The encoding of the clipping material depends on the save version. Before 1 it is an
			// int ID, before 76 and before 78 it is an older string form that gets converted, and
			// from 78 on it is the current string ID.
			if (GnomanEmpire.Instance.LoadingSaveVersion < 1u)
			{
				this.mClippingMaterial = Map.ConvertMaterialID(reader.ReadInt32());
			}
			else if (GnomanEmpire.Instance.LoadingSaveVersion < GnomanEmpire.Full_MaterialID)
			{
				this.mClippingMaterial = Map.ConvertMaterialID_Pre76(reader.ReadString());
			}
			else if (GnomanEmpire.Instance.LoadingSaveVersion < GnomanEmpire.New_RND_MaterialIDs)
			{
				this.mClippingMaterial = Map.ConvertMaterialID_Pre78(reader.ReadString());
			}
			else
			{
				this.mClippingMaterial = reader.ReadString();
			}
			// Priority and the suspended flag follow the material in the stream, whatever encoding
			// the material used.
			this.mPriority = reader.ReadInt32();
			this.mSuspended = reader.ReadBoolean();
		}

		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);
			// The casts drop any fractional part, which is harmless because spots are always built
			// from integer cell coordinates.
			writer.Write((int)this.mPlantSpot.X);
			writer.Write((int)this.mPlantSpot.Y);
			writer.Write((int)this.mPlantSpot.Z);
			writer.Write((int)this.mClipSpot.X);
			writer.Write((int)this.mClipSpot.Y);
			writer.Write((int)this.mClipSpot.Z);
			writer.Write((int)this.mHarvestSpot.X);
			writer.Write((int)this.mHarvestSpot.Y);
			writer.Write((int)this.mHarvestSpot.Z);
			writer.Write((int)this.mFellSpot.X);
			writer.Write((int)this.mFellSpot.Y);
			writer.Write((int)this.mFellSpot.Z);
			writer.Write(this.mPlant);
			writer.Write(this.mClip);
			writer.Write(this.mHarvest);
			writer.Write(this.mFell);
			writer.Write(this.mClippingMaterial);
			writer.Write(this.mPriority);
			writer.Write(this.mSuspended);
		}

		protected override bool ShouldDraw()
		{
			// The overlay shows while hovered, while a grove is being placed, or when the farm
			// display setting is on.
			return this.mMouseHovered || GnomanEmpire.Instance.Region.TileSelectionManager.NextJob == JobType.CreateGrove || GnomanEmpire.Instance.Settings.ShowFarms;
		}

		public override void Draw(SpriteBatch spriteBatch, Vector3 pos, float visibility)
		{
			Map map = GnomanEmpire.Instance.Map;
			MapCell cell = map.GetCell(pos);
			// Cells that already hold tilled soil are not drawn over unless the mouse hovers the
			// designation.
			if (!this.mMouseHovered && cell.EmbeddedFloor is TilledSoil)
			{
				return;
			}
			base.Draw(spriteBatch, pos, visibility);
		}

		protected override void FinishedDividingAreas()
		{
			// The plant spot starts at the first area's top-left corner; with no areas it keeps
			// its previous value.
			if (this.mAreas.Count > 0)
			{
				Rectangle firstArea = this.mAreas[0];
				this.mPlantSpot = new Vector3(firstArea.X, firstArea.Y, this.mLevel);
			}
		}

		public override void RemoveFromManager()
		{
			GnomanEmpire.Instance.Fortress.GroveManager.RemoveGrove(this);
		}

		protected override void AddingCell(MapCell cell)
		{
		}

		protected override void RemovingCell(MapCell cell)
		{
			// A cell leaving the grove loses any job proposed on it, so no grove work is left
			// pointing outside the designation.
			if (cell.ProposedJob != null)
			{
				cell.ProposedJob.RemoveJob();
			}
		}

		protected override string GenerateName()
		{
			// Comparing against MATERIALID_NONE avoids a material definition lookup when no
			// clipping material is set.
			if (this.mClippingMaterial == MaterialProperty.MATERIALID_NONE)
			{
				return Strings.Designations.Grove;
			}
			MaterialProperty materialProperty = GnomanEmpire.Instance.GameDefs.MaterialDef(this.mClippingMaterial);
			return string.Format(Strings.Designations.Grove_Clipping, materialProperty.Name);
		}

		protected override bool CanDesignateCell(MapCell cell, Vector3 pos)
		{
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			// A cell qualifies when it is walkable, empty or holding a tree or sapling, has no
			// ramp, no other designation and no proposed job, and its floor is the material
			// configured for groves.
			return GnomanEmpire.Instance.Map.IsWalkable(pos) && (!cell.HasWall() || cell.EmbeddedWall is Tree || cell.EmbeddedWall is Sapling) && !cell.HasRamp() && !cell.HasDesignation() && cell.ProposedJob == null && cell.Floor == gameDefs.IndexOfMaterial(gameDefs.DesignationSettings.GroveMaterialID);
		}

		private bool ChooseNewPlantSpot()
		{
			Map map = GnomanEmpire.Instance.Map;
			foreach (Rectangle current in this.mAreas)
			{
				// Scans areas in order and cells row by row, left to right, and stops at the first
				// match, so lower indices win.
				for (int i = current.Top; i <= current.Bottom; i++)
				{
					for (int j = current.Left; j <= current.Right; j++)
					{
						Vector3 spot = new Vector3(j, i, this.mLevel);
						MapCell cell = map.GetCell(spot);
						// A plantable cell has nothing embedded in it (no tree or sapling) and no
						// job already proposed.
						if (!cell.HasEmbeddedWall() && cell.ProposedJob == null)
						{
							this.mPlantSpot = spot;
							return true;
						}
					}
				}
			}
			return false;
		}

		public Vector3 PlantSpot()
		{
			// Suspension or a disabled plant flag yields -Vector3.One without touching the cached
			// spot.
			if (this.mSuspended || !this.mPlant)
			{
				return -Vector3.One;
			}
			Map map = GnomanEmpire.Instance.Map;
			// The cached spot is reused only if it still passes the same test the scan applies;
			// otherwise a rescan replaces it.
			if (this.mPlantSpot != -Vector3.One)
			{
				MapCell cell = map.GetCell(this.mPlantSpot);
				if (!cell.HasEmbeddedWall() && cell.ProposedJob == null)
				{
					return this.mPlantSpot;
				}
			}
			if (this.ChooseNewPlantSpot())
			{
				return this.mPlantSpot;
			}
			return -Vector3.One;
		}

		private bool ChooseNewClipSpot()
		{
			Map map = GnomanEmpire.Instance.Map;
			foreach (Rectangle current in this.mAreas)
			{
				for (int i = current.Top; i <= current.Bottom; i++)
				{
					for (int j = current.Left; j <= current.Right; j++)
					{
						Vector3 spot = new Vector3(j, i, this.mLevel);
						MapCell cell = map.GetCell(spot);
						// Only trees with a clipping ready and no pending job are chosen for
						// clipping.
						if (cell.EmbeddedWall is Tree && ((Tree)cell.EmbeddedWall).HasClipping && cell.ProposedJob == null)
						{
							this.mClipSpot = spot;
							return true;
						}
					}
				}
			}
			return false;
		}

		public Vector3 ClipSpot()
		{
			if (this.mSuspended || !this.mClip)
			{
				return -Vector3.One;
			}
			Map map = GnomanEmpire.Instance.Map;
			if (this.mClipSpot != -Vector3.One)
			{
				MapCell cell = map.GetCell(this.mClipSpot);
				Tree tree = cell.EmbeddedWall as Tree;
				if (tree != null && tree.HasClipping && cell.ProposedJob == null)
				{
					return this.mClipSpot;
				}
			}
			if (this.ChooseNewClipSpot())
			{
				return this.mClipSpot;
			}
			return -Vector3.One;
		}

		private bool ChooseNewHarvestSpot()
		{
			Map map = GnomanEmpire.Instance.Map;
			foreach (Rectangle current in this.mAreas)
			{
				for (int i = current.Top; i <= current.Bottom; i++)
				{
					for (int j = current.Left; j <= current.Right; j++)
					{
						Vector3 spot = new Vector3(j, i, this.mLevel);
						MapCell cell = map.GetCell(spot);
						Tree tree = cell.EmbeddedWall as Tree;
						// When clipping is enabled, a tree with a clipping is skipped here; with
						// clipping disabled, any fruiting tree without a pending job qualifies.
						if (tree != null && tree.HasFruit && (!tree.HasClipping || !this.mClip) && cell.ProposedJob == null)
						{
							this.mHarvestSpot = spot;
							return true;
						}
					}
				}
			}
			return false;
		}

		public Vector3 HarvestSpot()
		{
			if (this.mSuspended || !this.mHarvest)
			{
				return -Vector3.One;
			}
			Map map = GnomanEmpire.Instance.Map;
			if (this.mHarvestSpot != -Vector3.One)
			{
				MapCell cell = map.GetCell(this.mHarvestSpot);
				Tree tree = cell.EmbeddedWall as Tree;
				if (tree != null && tree.HasFruit && cell.ProposedJob == null)
				{
					return this.mHarvestSpot;
				}
			}
			if (this.ChooseNewHarvestSpot())
			{
				return this.mHarvestSpot;
			}
			return -Vector3.One;
		}

		private bool ChooseNewFellSpot()
		{
			Map map = GnomanEmpire.Instance.Map;
			foreach (Rectangle current in this.mAreas)
			{
				for (int i = current.Top; i <= current.Bottom; i++)
				{
					for (int j = current.Left; j <= current.Right; j++)
					{
						Vector3 spot = new Vector3(j, i, this.mLevel);
						MapCell cell = map.GetCell(spot);
						Tree tree = cell.EmbeddedWall as Tree;
						// A tree can be felled only if it is not holding back enabled work. For
						// example, with Clip on, a tree with a clipping is skipped; with Clip off,
						// the same tree is eligible.
						if (tree != null && cell.ProposedJob == null && (!tree.HasClipping || !this.mClip) && (!tree.HasFruit || !this.mHarvest))
						{
							this.mFellSpot = spot;
							return true;
						}
					}
				}
			}
			return false;
		}

		public Vector3 FellSpot()
		{
			if (this.mSuspended || !this.mFell)
			{
				return -Vector3.One;
			}
			Map map = GnomanEmpire.Instance.Map;
			if (this.mFellSpot != -Vector3.One)
			{
				MapCell cell = map.GetCell(this.mFellSpot);
				Tree tree = cell.EmbeddedWall as Tree;
				// The cached fell spot is held to the same clip and harvest conditions as the
				// scan, so toggling those flags can invalidate it.
				if (tree != null && cell.ProposedJob == null && (!tree.HasClipping || !this.mClip) && (!tree.HasFruit || !this.mHarvest))
				{
					return this.mFellSpot;
				}
			}
			if (this.ChooseNewFellSpot())
			{
				return this.mFellSpot;
			}
			return -Vector3.One;
		}

		/// <summary>
		/// Counts over every scanned cell: total counts each cell, planted counts saplings and
		/// trees, and trees, clipping and fruit count only trees. For example, one sapling and two
		/// trees with one fruiting give planted 3, trees 2, fruit 1.
		/// </summary>
		public void CountTrees(out int total, out int planted, out int clipping, out int fruit, out int trees)
		{
			total = 0;
			planted = 0;
			clipping = 0;
			fruit = 0;
			trees = 0;
			Map map = GnomanEmpire.Instance.Map;
			foreach (Rectangle current in this.mAreas)
			{
				for (int i = current.Top; i <= current.Bottom; i++)
				{
					for (int j = current.Left; j <= current.Right; j++)
					{
						Vector3 spot = new Vector3(j, i, this.mLevel);
						MapCell cell = map.GetCell(spot);
						total++;
						if (cell.EmbeddedWall is Sapling)
						{
							planted++;
						}
						Tree tree = cell.EmbeddedWall as Tree;
						if (tree != null)
						{
							planted++;
							trees++;
							if (tree.HasClipping)
							{
								clipping++;
							}
							if (tree.HasFruit)
							{
								fruit++;
							}
						}
					}
				}
			}
		}

		public override void ShowUI()
		{
			// Opens the grove's settings window through the HUD, passing this grove so the window
			// can edit it.
			GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new GroveUI(GnomanEmpire.Instance.GuiManager.Manager, this), false);
		}

		/// <summary>
		/// Removes the proposed job from each cell in the areas; called when the grove becomes
		/// suspended.
		/// </summary>
		private void UncompleteAll()
		{
			Map map = GnomanEmpire.Instance.Map;
			foreach (Rectangle current in this.mAreas)
			{
				for (int i = current.Top; i <= current.Bottom; i++)
				{
					for (int j = current.Left; j <= current.Right; j++)
					{
						Vector3 spot = new Vector3(j, i, this.mLevel);
						MapCell cell = map.GetCell(spot);
						if (cell.ProposedJob != null)
						{
							cell.ProposedJob.RemoveJob();
						}
					}
				}
			}
		}
	}
}
