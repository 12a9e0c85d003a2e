/*
 * Defines a guard area made of rectangles of walkable cells that have no wall, no proposed job and
 * no designation. FindGuardPost picks one of those cells at random, weighted by each area's cell
 * count, and wraps it in a DefendOrder. Removing the station unregisters it from the fortress
 * military manager, and ShowUI opens its window.
 */
using System;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;

namespace Game
{
    public sealed class GuardStation : MilitaryStation
    {
        public GuardStation(int level) : base(level)
        {
            //has to be after base
            mType = MilitaryStationType.GuardArea;
            // The alpha of 72 makes the overlay translucent.
            mColor = new Color(230, 149, 105, 72);
        }

        public GuardStation(System.IO.BinaryReader reader) : base(reader)
        {
            // Saves older than version 25 get the GuardArea type set here; newer saves keep what
            // the base reader restored.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 25)
            {
                mType = MilitaryStationType.GuardArea;
            }
        }

        public override void Serialize(System.IO.BinaryWriter writer)
        {
            base.Serialize(writer);
        }

        /// <summary>
        /// Every check must pass; the first failure falls through to return false.
        /// </summary>
        protected override bool CanDesignateCell(MapCell cell, Vector3 pos)
        {
                if (GnomanEmpire.Instance.Map.IsWalkable(pos))
                {
                    if (!cell.HasWall())
                    {
                        if (cell.ProposedJob == null)
                        {
                            return !cell.HasDesignation();
                        }
                    }
                }

            return false;
        }

        protected override void FinishedDividingAreas()
        {
            //makes no sense to scan out here because dividing areas only happens before it's officially placed
        }

        protected override void AddingCell(MapCell cell)
        {
            //we don't need these to actually do anything except add themselves to the defending list
        }

        public override void RemoveFromManager()
        {
            GnomanEmpire.Instance.Fortress.Military.RemoveGuardStation(this);
        }

        protected override void RemovingCell(MapCell cell)
        {
        }

        protected override bool ShouldDraw()
        {
            return !mMouseHovered && GnomanEmpire.Instance.Settings.ShowGuardArea;
        }
        protected override string GenerateName()
        {
            // Level 3 looks up the key "GuardStationLevel3Name".
            return Localization.Get("GuardStationLevel" + mLevel + "Name");
        }

        public DefendOrder FindGuardPost()
        {
            float totalSurfaces = 0;
            foreach (Rectangle area in mAreas)
            {
                // Width and Height count as inclusive spans, so a Width-2, Height-1 rectangle
                // gives 3 * 2 = 6 cells.
                totalSurfaces += (area.Width + 1) * (area.Height + 1);
            }

            // A value in [0, totalSurfaces) selects one cell across all areas.
            float random = (float)GnomanEmpire.Instance.Rand.NextDouble() * totalSurfaces;

            float total = 0;
            foreach (Rectangle area in mAreas)
            {
                total += (area.Width + 1) * (area.Height + 1);
                // With areas of 6 and 4 cells, a roll of 7.3 passes the first (total 6) and lands
                // in the second (total 10).
                if (random < total)
                {
                    // Next(Width + 1) returns 0 through Width, so edge cells can be chosen; the
                    // level becomes Z.
                    Vector3 target = new Vector3(area.X + GnomanEmpire.Instance.Rand.Next(area.Width+1), area.Y + GnomanEmpire.Instance.Rand.Next(area.Height+1), mLevel);
                    return new DefendOrder(target);
                }
            }

            // Reached when mAreas is empty, because the total stays 0 and the loop never runs.
            return null;
        }

        public override void ShowUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new Game.GUI.GuardStationUI(GnomanEmpire.Instance.GuiManager.Manager, this), true);
        }
    }
}
