/*
 * Builds a right-click menu from the game definitions' menu settings and shows it under the
 * cursor, unless the picked cell has a workshop or a designation, in which case that object's own
 * UI opens instead. Each call to Show closes the HUD window, rebuilds every menu item, then picks
 * the ground cell under the mouse. The settings tree is walked recursively, and each leaf becomes
 * an item according to its job type: a workshop, a construction, a mechanism, or a HUD handler.
 * Clicking one of the built items sets the tile selection manager's mouse action, and showing the
 * menu sets a flag on that same manager.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Game.GUI.Controls;
using GameLibrary;
using System.ComponentModel;
using Game;
using Game.GUI;

namespace Game.GUI
{
    public sealed class RightClickMenu
    {
        /// <summary>
        /// Created on the first Show and reused afterwards; its item list is cleared and refilled
        /// on every Show.
        /// </summary>
        private ContextMenu M_Menu;
        /// <summary>
        /// Ground cell picked by the latest Show; it is read only within that call.
        /// </summary>
        private Vector3 cellPos;

        public RightClickMenu()
        {
        }

        /// <summary>
        /// The menu is rebuilt before the cell is picked, so it already has items even when no cell
        /// is found. The precedence is workshop build menu, then designation UI, then the general
        /// menu.
        /// </summary>
        public void Show(Vector2 mousePos)
        {
            GnomanEmpire.Instance.GuiManager.HUD.CloseWindow();
            CreateContextMenu();

            Camera camera = GnomanEmpire.Instance.Camera;
            // Each flag is true when either the left or the right key of that pair is held down.
            cellPos = camera.PickCellToGround((Keyboard.GetState().IsKeyDown(Keys.LeftControl) || Keyboard.GetState().IsKeyDown(Keys.RightControl)), (Keyboard.GetState().IsKeyDown(Keys.LeftShift) || Keyboard.GetState().IsKeyDown(Keys.RightShift)));

            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(cellPos);

            if (cell == null)
            {
                // With no cell under the cursor, the general menu still opens, offset 3 pixels up
                // and left of the mouse instead of the 7 used at the end.
                M_Menu.Show(null, (int)mousePos.X - 3, (int)mousePos.Y - 3);
                return;
            }

            if (cell.HasEmbeddedWall())
            {
                // An embedded wall that is not a workshop gives null here and falls through to the
                // designation check.
                Workshop workshop = cell.EmbeddedWall as Workshop;

                if (workshop != null)
                {
                    workshop.ShowBuildMenu();
                    return;
                }
            }
            
            if (cell.HasDesignation())
            {
                Designation designation = cell.Designation;
                designation.ShowUI();
                return;
            }
            M_Menu.Show(null, (int)mousePos.X - 7, (int)mousePos.Y - 7);
        }

        /// <summary>
        /// The tooltip is created only for non-null text, and the handler is attached only when
        /// given, so an item built with a null handler does nothing when clicked.
        /// </summary>
        private MenuItem CreateItem(string text, string toolTip, EventHandler handler)
        {
            MenuItem item = new MenuItem();
            item.Text = text;

            if (toolTip != null)
            {
                item.CreateToolTip(M_Menu.Manager);
                item.ToolTip.Text = toolTip;
            }

            if (handler != null)
            {
                item.Click += handler;
            }

            return item;
        }

        /// <summary>
        /// VisibleChanged is subscribed only when the menu is first created. Later calls just clear
        /// the items, so the handler is never attached twice and old items never pile up.
        /// </summary>
        private void CreateContextMenu()
        {
            if (M_Menu == null)
            {
                M_Menu = new ContextMenu(GnomanEmpire.Instance.GuiManager.Manager);
                M_Menu.Init();

                M_Menu.VisibleChanged += OnMenuVisibleChanged;
            }
            else
            {
                M_Menu.Items.Clear();
            }

            RightClickMenuSettings settings = GnomanEmpire.Instance.GameDefs.RightClickMenuSettings;
            CreateItems(settings.MenuItems, M_Menu.Items);
        }

        /// <summary>
        /// Keeps the order of the settings list. Any entry with children becomes a parent item
        /// whatever its Action is. A childless entry without an Action is skipped, and a leaf whose
        /// generator returns null is dropped.
        /// </summary>
        private void CreateItems(List<RightClickMenuSettings.MenuItem> items, List<MenuItem> menuItems)
        {
            MenuItem newItem;

            foreach (RightClickMenuSettings.MenuItem item in items)
            {
                // Submenu
                if (item.Children.Count > 0)
                {
                    // Parent items get no click handler; they only open their children.
                    EventHandler clickAction = null;

                    newItem = CreateItem(item.Text, item.ToolTip, clickAction);
                    // Fills the new item's own Items list, so submenus can nest to any depth.
                    CreateItems(item.Children, newItem.Items);

                    // Enable parent buttons without children for the future.
                    if (newItem.Items.Count == 0)
                    {
                        newItem.Enabled = true;
                    }

                    // A parent is added even when every child was dropped. For example, if all of
                    // its mechanisms are still locked, it shows up with an empty submenu.
                    menuItems.Add(newItem);
                    continue;
                }

                // Not a proper menu item
                if (item.Action == null)
                {
                    continue;
                }

                // Menu item
                newItem = GenerateMenuItem(item);
                if (newItem != null)
                {
                    menuItems.Add(newItem);
                }
            }
        }

        /// <summary>
        /// The four dedicated builders take their text and tooltip from the game definitions, and
        /// the settings entry's Text and ToolTip are ignored. Every other job type uses the
        /// settings text with a handler looked up from the HUD.
        /// </summary>
        private MenuItem GenerateMenuItem(RightClickMenuSettings.MenuItem item)
        {
            JobType type = item.Action.Type;
            switch (type)
            {
                case JobType.BuildWorkshop:
                    return GenerateBuilding(item.Action.ID);

                case JobType.PlaceNormal:
                case JobType.PlaceOnTop:
                case JobType.PlaceOnWall:
                    return GenerateConstruction(item.Action);

                case JobType.BuildMechanism:
                    return GenerateMechanism(item.Action.ID);

                default:
                    // Job types that are not mapped yield a null handler, so the item still
                    // appears but has no click action.
                    EventHandler handler = GetNamedHandler(item.Action.Type);
                    return CreateItem(item.Text, item.ToolTip, handler);
            }
        }

        /// <summary>
        /// Maps a job type to a static HUD handler, which lets right-click items run the same
        /// actions as their HUD counterparts. Types not listed return null.
        /// </summary>
        private EventHandler GetNamedHandler(JobType type)
        {
            switch (type)
            {
                case JobType.Mine:
                    return HUD.OnMine;

                case JobType.MineStairsUp:
                    return HUD.OnMineStairsUp;

                case JobType.MineRampUp:
                    return HUD.OnMineRampUp;

                case JobType.DigHole:
                    return HUD.OnDigFloor;

                case JobType.DigStairsDown:
                    return HUD.OnDigStairsDown;

                case JobType.DigRampDown:
                    return HUD.OnDigRampDown;

                case JobType.RemoveFloor:
                    return HUD.OnRemoveFloor;

                case JobType.RemoveRamp:
                    return HUD.OnFlatten;

                case JobType.ReplaceWall:
                    return HUD.OnReplaceWall;

                case JobType.ReplaceFloor:
                    return HUD.OnReplaceFloor;

                case JobType.FillHole:
                    return HUD.OnFillHole;

                case JobType.CreateFarm:
                    return HUD.OnFarm;

                case JobType.CreateUndergroundFarm:
                    return HUD.OnUndergroundFarm;

                case JobType.CreatePasture:
                    return HUD.OnPasture;

                case JobType.CreateGrove:
                    return HUD.OnGrove;

                case JobType.PlantTree:
                    return HUD.OnPlantTree;

                case JobType.FellTree:
                    return HUD.OnFellTree;

                case JobType.CutClipping:
                    return HUD.OnTakeClipping;

                case JobType.Forage:
                    return HUD.OnForage;
                    
                case JobType.BuildDoor:
                    return HUD.OnBuild_Door;

                case JobType.BuildWall:
                    return HUD.OnBuild_Wall;

                case JobType.BuildFloor:
                    return HUD.OnBuild_Floor;

                case JobType.BuildStairsUp:
                    return HUD.OnBuild_StairsUp;

                case JobType.BuildStairsDown:
                    return HUD.OnBuild_StairsDown;

                case JobType.BuildInclineUp:
                    return HUD.OnBuild_InclineUp;

                case JobType.BuildInclineDown:
                    return HUD.OnBuild_InclineDown;

                case JobType.BuildRampUp:
                    return HUD.OnBuild_RampUp;

                case JobType.BuildRampDown:
                    return HUD.OnBuild_RampDown;

                case JobType.BuildScaffolding:
                    return HUD.OnBuild_Scaffolding;

                case JobType.CreateStockpile:
                    return HUD.OnStockpile;

                case JobType.CreatePersonalQuarters:
                    return HUD.OnBedroom;

                case JobType.CreateDormitory:
                    return HUD.OnDormitory;

                case JobType.CreateDiningRoom:
                    return HUD.OnDiningRoom;

                case JobType.CreateHospital:
                    return HUD.OnHospital;

                case JobType.CreateGuardArea:
                    return HUD.OnSquadStation;

                case JobType.CreatePatrolRoute:
                    return HUD.OnPatrolRoute;

                case JobType.CleanFloor:
                    return HUD.OnClearTile;

                case JobType.Deconstruct:
                    return HUD.OnDeconstruct;

                case JobType.RemoveDesignation:
                    return HUD.OnRemoveDesignation;

                case JobType.CancelJob:
                    return HUD.OnCancelJob;

                case JobType.BuildWell:
                    return HUD.OnBuild_Well;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns null for an unknown construction ID, which removes the entry from the menu. The
        /// menu text is the construction's group name.
        /// </summary>
        private MenuItem GenerateConstruction(RightClickMenuSettings.Action action)
        {
            string id = action.ID;

            GameDefs defs = GnomanEmpire.Instance.GameDefs;
            ConstructionDef conDef = defs.ConstructionDef(id);
            if (conDef == null)
            {
                return null;
            }

            MenuItem item = new MenuItem();
            item.Text = Construction.GroupName(id);
            // The ID is kept in the Tag, and the click handler reads it back from there.
            item.Tag = id;

            if (conDef.ToolTip != null)
            {
                item.CreateToolTip(M_Menu.Manager);
                item.ToolTip.Text = conDef.ToolTip;
            }

            // The definition is looked up again at click time. Every placement kind starts a
            // BuildFurniture action. PlaceOnWall uses the BackRight orientation with both
            // def-based flags false. PlaceNormal, and PlaceOnTop through the else branch, use
            // FrontLeft along with the definition's Rotates and RequiresFloor.
            item.Click += (object sender, EventArgs e) =>
            {
                string conId = (string)item.Tag;
                ConstructionDef conDef2 = defs.ConstructionDef(conId);

                TileSelectionManager manager = GnomanEmpire.Instance.Region.TileSelectionManager;
                if (action.Type == JobType.PlaceNormal)
                {
                    manager.SetMouseAction(JobType.BuildFurniture, new BuildConstructionJobData(conId, CameraOrientation.FrontLeft), false, conDef2.Rotates, conDef2.RequiresFloor);
                }
                else if (action.Type == JobType.PlaceOnWall)
                {
                    manager.SetMouseAction(JobType.BuildFurniture, new BuildConstructionJobData(conId, CameraOrientation.BackRight), false, false, false);
                }
                else
                {
                    manager.SetMouseAction(JobType.BuildFurniture, new BuildConstructionJobData(conId, CameraOrientation.FrontLeft), false, conDef2.Rotates, conDef2.RequiresFloor);
                }
            };

            return item;
        }

        /// <summary>
        /// Unlike the other builders, this one always creates a tooltip, filled from the workshop
        /// description. An unknown workshop ID returns null, and the entry is dropped.
        /// </summary>
        private MenuItem GenerateBuilding(string id)
        {
            GameDefs defs = GnomanEmpire.Instance.GameDefs;
            WorkshopDef defWorkshop = defs.WorkshopDef(id);
            if (defWorkshop == null)
            {
                return null;
            }

            MenuItem item = new MenuItem();
            item.Text = defWorkshop.Name;
            item.CreateToolTip(M_Menu.Manager);
            item.ToolTip.Text = defWorkshop.Description;

            item.Tag = id;
            item.Click += (object sender, EventArgs e) =>
            {
                TileSelectionManager manager = GnomanEmpire.Instance.Region.TileSelectionManager;
                manager.SetMouseAction(JobType.BuildWorkshop, new BuildWorkshopJobData((string)item.Tag, CameraOrientation.FrontLeft), false, false, false);
            };

            return item;
        }

        /// <summary>
        /// Needs both a mechanism definition and an unlocked blueprint for its construction.
        /// Otherwise it returns null and the leaf is left out. Because the menu is rebuilt on every
        /// Show, a blueprint unlocked later appears the next time the menu opens.
        /// </summary>
        private MenuItem GenerateMechanism(string id)
        {
            GameDefs defs = GnomanEmpire.Instance.GameDefs;
            MechanismDef mechDef = defs.MechanismDef(id);
            if (mechDef == null)
            {
                return null;
            }

            ConstructionDef conDef = defs.ConstructionDef(mechDef.ConstructionID);
            BlueprintManager blueprintManager = GnomanEmpire.Instance.Fortress.BlueprintManager;
            if(!blueprintManager.UnlockedBlueprint(conDef.BlueprintID))
            {
                return null;
            }

            MenuItem item = new MenuItem();
            // The label and tooltip come from the mechanism's construction, not from the mechanism
            // definition itself.
            item.Text = Construction.GroupName(mechDef.ConstructionID);
            if (conDef.ToolTip != null)
            {
                item.CreateToolTip(M_Menu.Manager);
                item.ToolTip.Text = conDef.ToolTip;
            }

            item.Tag = id;
            item.Click += (object sender, EventArgs e) =>
            {
                TileSelectionManager manager = GnomanEmpire.Instance.Region.TileSelectionManager;
                // The Tag holds the mechanism ID, not the construction ID, so the job data refers
                // to the mechanism.
                manager.SetMouseAction(JobType.BuildMechanism, new BuildMechanismJobData((string)item.Tag, CameraOrientation.FrontLeft), false, false, false);
            };

            return item;
        }

        /// <summary>
        /// Fires on both showing and hiding, but only showing changes state. The flag is set to
        /// true here and is never cleared by this class.
        /// </summary>
        private void OnMenuVisibleChanged(object sender, Game.GUI.Controls.EventArgs e)
        {
            if (M_Menu.Visible)
            {
                GnomanEmpire.Instance.Region.TileSelectionManager.RightClickMenuWasVisible = true;
            }
        }
    }
}
