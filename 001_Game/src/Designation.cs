/*
 * Defines the base for player-marked zones on one map level, stored as inclusive rectangles and
 * stamped onto map cells. DivideIntoAllowedAreas carves a requested rectangle into sub-rectangles
 * of cells that the subclass accepts, marks those cells and then lets the subclass finish up.
 * Serialize and the BinaryReader constructor form a matching pair that writes and restores the
 * same fields in the same order. When loading, the constructor re-marks every covered cell, so the
 * map must already exist. Remove, Draw, RandomPosition and CenterPosition all read the same area
 * list.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;

namespace Game {
	public abstract class Designation {

		protected String mName;
		protected Color mColor;
		protected Color mAltColor;
		protected bool mMouseHovered;
		/// <summary>
		/// Each rectangle is inclusive: loops run to Right and Bottom, so a Width or Height of 0
		/// means one column or row of cells.
		/// </summary>
		protected List<Rectangle> mAreas;
		protected int mLevel;
		protected bool mAllowConstructions;

		public Designation(int level) {
			mName = "";
			mColor = new Color(1, 1, 1, 0.75f);
			mAltColor = new Color(1, 1, 1, 0.75f);
			mMouseHovered = false;
			mAreas = new List<Rectangle>();
			mLevel = level;
			mAllowConstructions = false;
		}

		/// <summary>
		/// Reads fields in exactly the order Serialize writes them, then points every covered cell
		/// back at this designation.
		/// </summary>
		public Designation(BinaryReader reader) {
			mName = reader.ReadString();
			mColor = new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
			mAltColor = new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
			mMouseHovered = false;
			int areaCount = reader.ReadInt32();
			mAreas = new List<Rectangle>(areaCount);
			for (int i = 0; i < areaCount; i += 1) {
				mAreas.Add(new Rectangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32()));
			}
			mLevel = reader.ReadInt32();
			mAllowConstructions = reader.ReadBoolean();
			Map map = GnomanEmpire.Instance.Map;
			foreach (Rectangle rec in mAreas) {
				for (int y = rec.Top; y <= rec.Bottom; y += 1) {
					for (int x = rec.Left; x <= rec.Right; x += 1) {
						MapCell cell = map.GetCell(mLevel, y, x);
						cell.Designation = this;
					}
				}
			}
		}

		public string Name {
			get {
				// An empty name is never stored as a result; GenerateName is called on each read
				// until a name is set.
				if (mName != "") return mName;
				return this.GenerateName();
			}
			set {
				mName = value;
			}
		}

		public bool MouseHover {
			get {
				return mMouseHovered;
			}
			set {
				mMouseHovered = value;
			}
		}

		public List<Rectangle> Areas {
			get {
				return mAreas;
			}
		}

		public int Level {
			get {
				return mLevel;
			}
		}

		public bool AllowConstructions {
			get {
				return mAllowConstructions;
			}
			set {
				mAllowConstructions = value;
			}
		}

		public virtual void OnSerializationComplete() { }

		/// <summary>
		/// Each colour is written as four bytes, R, G, B, A. Each rectangle is written as X, Y,
		/// Width, Height.
		/// </summary>
		public virtual void Serialize(BinaryWriter writer) {
			writer.Write(mName);
			writer.Write(mColor.R);
			writer.Write(mColor.G);
			writer.Write(mColor.B);
			writer.Write(mColor.A);
			writer.Write(mAltColor.R);
			writer.Write(mAltColor.G);
			writer.Write(mAltColor.B);
			writer.Write(mAltColor.A);
			writer.Write(mAreas.Count);
			foreach (Rectangle rec in mAreas) {
				writer.Write(rec.X);
				writer.Write(rec.Y);
				writer.Write(rec.Width);
				writer.Write(rec.Height);
			}
			writer.Write(mLevel);
			writer.Write(mAllowConstructions);
		}

		public void MouseIsHovering() {
			mMouseHovered = true;
		}

		public void DivideIntoAllowedAreas(Rectangle area) {
			DivideIntoAllowedAreasInner(area);
			this.FinishedDividingAreas();
		}

		private void DivideIntoAllowedAreasInner(Rectangle max) {
			// Rectangles with a width or height below 3 are dropped without marking any cells.
			if (max.Width < 3 || max.Height < 3) { return; }
			Map map = GnomanEmpire.Instance.Map;
			for (int y = max.Top; y <= max.Bottom; y += 1) {
				for (int x = max.Left; x <= max.Right; x += 1) {
					Vector3 pos = new Vector3(x, y, mLevel);
					MapCell cell = map.GetCell(pos);
					// On the first rejected cell, scanning row by row, the cells already passed
					// are kept: full rows above become one rectangle and the run to the left on
					// this row becomes a one-row rectangle. The rest of the row and the rows below
					// are then scanned recursively, and that branch stops.
					if (cell == null || !this.CanDesignateCell(cell, pos)) {
						// For example, with Top 10 and a block at y 13, height 13-10-1 = 2 covers
						// rows 10 to 12 inclusive.
						if (y > max.Top) mAreas.Add(new Rectangle(max.Left, max.Top, max.Right - max.Left, y - max.Top - 1));
						if (x > max.Left) mAreas.Add(new Rectangle(max.Left, y, x - max.Left - 1, 0));
						DivideIntoAllowedAreasInner(new Rectangle(x + 1, y, max.Right - x - 1, 1));
						DivideIntoAllowedAreasInner(new Rectangle(max.Left, y + 1, max.Right - max.Left, max.Bottom - y - 1));
						return;
					}
					cell.Designation = this;
					this.AddingCell(cell);
				}
			}
			// Reached only when every cell in the rectangle was accepted, so the whole rectangle
			// is kept as one area.
			mAreas.Add(max);
		}

		protected abstract String GenerateName();

		protected abstract bool CanDesignateCell(MapCell cell, Vector3 pos);

		protected abstract void FinishedDividingAreas();

		public abstract void RemoveFromManager();

		public virtual void Remove() {
			Map map = GnomanEmpire.Instance.Map;
			foreach (Rectangle rec in mAreas) {
				for (int y = rec.Top; y <= rec.Bottom; y += 1) {
					for (int x = rec.Left; x <= rec.Right; x += 1) {
						Vector3 pos = new Vector3(x, y, mLevel);
						MapCell cell = map.GetCell(pos);
						// A cell is cleared only if it still points to this designation, but
						// RemovingCell is called for every covered cell either way.
						if (cell.Designation == this) cell.Designation = null;
						this.RemovingCell(cell);
					}
				}
			}
		}

		protected abstract void AddingCell(MapCell cell);

		protected abstract void RemovingCell(MapCell cell);

		protected abstract bool ShouldDraw();

		public virtual void Draw(SpriteBatch spriteBatch, Vector3 pos, float visibility) {
			if (!this.ShouldDraw()) return;
			GameDefs GD = GnomanEmpire.Instance.GameDefs;
			// The hovered state picks the alternate colour, which is then darkened by the
			// visibility factor.
			Color finalColor = GameEntity.Darken(mMouseHovered ? mAltColor : mColor, visibility);
			GameEntityManager EM = GnomanEmpire.Instance.EntityManager;
			SpriteDesc[] sprites = GnomanEmpire.Instance.GameDefs.DesignationSettings.DesignationFloor;
			Vector2 iso_pos = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(pos);
			foreach (SpriteDesc desc in sprites) {
				EM.DrawObjectIsoTile(spriteBatch, GD.SpriteDef(desc.SpriteID), iso_pos, finalColor);
			}
		}

		public virtual void ShowUI() { }

		/// <summary>
		/// Picks an area with odds set by its cell count, then picks a uniform cell inside it. For
		/// example, areas of 3 and 4 cells give a total of 7. A draw of 4.2 passes the first tally
		/// of 3 and lands in the second area at tally 7.
		/// </summary>
		public virtual Vector3 RandomPosition() {
			Random rand = GnomanEmpire.Instance.Rand;
			float totalArea = 0;
			foreach (Rectangle rec in mAreas) totalArea += (rec.Width + 1) * (rec.Height + 1);
			float randArea = (float)rand.NextDouble() * totalArea;
			float areaTally = 0f;
			foreach (Rectangle rec in mAreas) {
				areaTally += (rec.Width + 1) * (rec.Height + 1);
				if (randArea < areaTally) {
					return new Vector3(rec.X + rand.Next(rec.Width + 1), rec.Y + rand.Next(rec.Height + 1), mLevel);
				}
			}
			Rectangle last = mAreas[mAreas.Count - 1];
			return new Vector3(last.Left, last.Right, mLevel);
		}

		/// <summary>
		/// Grows the first rectangle into the bounding box of all areas and returns its centre on
		/// this level.
		/// </summary>
		public virtual Vector3 CenterPosition() {
			if (mAreas.Count == 0) return Vector3.Zero;
			Rectangle allArea = new Rectangle(mAreas[0].Left, mAreas[0].Top, mAreas[0].Width, mAreas[0].Height);
			foreach (Rectangle rec in mAreas) {
				if (rec.Left < allArea.Left) allArea.X = rec.Left;
				if (rec.Right > allArea.Right) allArea.Width = rec.Right - allArea.Left;
				if (rec.Top < allArea.Top) allArea.Y = rec.Top;
				if (rec.Bottom > allArea.Bottom) allArea.Height = rec.Bottom - allArea.Top;
			}
			return new Vector3(allArea.Center.X, allArea.Center.Y, mLevel);
		}
	}

}
