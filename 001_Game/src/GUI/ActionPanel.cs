/*
 * Builds a bottom-anchored bar of 16×16 icon buttons that walks a fixed tree of ActionButton
 * entries. BuildMenu assembles the tree once, and SetMenu shows one level of it at a time. Each
 * shown button either runs its HUD handler or, when it has no handler but has children, swaps the
 * bar to those children. Below the root, a back button is appended that returns to the parent
 * level. ActionBar, CurrentMenu, CancelButton and ActionBarHotKeyLables are rebuilt together by
 * SetMenu, and UpdateInput and UpdateHotKeyText address buttons and labels by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Game.GUI.Controls;

namespace Game.GUI
{
    /// <summary>
    /// Holds the whole menu tree in ActionMenu but creates controls only for the level currently
    /// shown.
    /// </summary>
    public sealed class ActionPanel : Game.GUI.Controls.Panel
    {
        /// <summary>
        /// Root level of the menu tree; SetMenu compares against this exact list reference to
        /// decide whether a back button is needed.
        /// </summary>
        List<ActionButton> ActionMenu;
        /// <summary>
        /// Buttons currently shown, in the same order as CurrentMenu, so hotkey slot i clicks
        /// ActionBar[i]; the back button is kept apart in CancelButton.
        /// </summary>
        List<Game.GUI.Controls.Button> ActionBar;
        /// <summary>
        /// Level currently displayed; OnMenuBack_Click reads its first entry to find the parent
        /// level.
        /// </summary>
        List<ActionButton> CurrentMenu;
        /// <summary>
        /// Back button, present only while a submenu is shown and null at the root; UpdateInput and
        /// UpdateHotKeyText test it for null before use.
        /// </summary>
        Game.GUI.Controls.Button CancelButton;
        /// <summary>
        /// One hotkey label per shown button, in creation order; when CancelButton exists its label
        /// is the last entry.
        /// </summary>
        List<Game.GUI.Controls.Label> ActionBarHotKeyLables;

        public ActionPanel(Game.GUI.Controls.Manager manager)
            : base(manager)
        {
            Init();

            // 51 slots of 16 pixels give a width of 816; the height is 64 + 12 + 2 = 78.
            Width = 51 * 16;
            Height = 4 * 16 + 12 + 2;
            // Visibility follows the ShowActionBar setting at creation; while hidden, UpdateInput
            // ignores all hotkeys.
            Visible = GnomanEmpire.Instance.Settings.ShowActionBar;
            Color = Color.Transparent;
            Anchor = Anchors.Bottom; // Must be done after setting initial height so it doesn't screw up
            StayOnBack = true;
            Passive = true;
            CanFocus = false;

            // Positioning must be done after all initial sizes are set, but before any children are added
            Left = (Manager.ScreenWidth - Width) / 2;
            // Centred horizontally, e.g. a 1280-wide screen gives Left = (1280 - 816) / 2 = 232,
            // and placed Margins.Bottom above the bottom edge.
            Top = Manager.ScreenHeight - Height - Margins.Bottom;

            //Init Body
            ImageBox body = new ImageBox(Manager);
            body.Init();
            // The background image is looked up in the skin by a pooled string key and stretched
            // over the panel.
            body.Image = Manager.Skin.Images[A.StringPool.GetString(30851)].Resource;
            body.SizeMode = SizeMode.Stretched;
            // The body is added before BuildMenu, so it precedes every button and label among the
            // panel's children.
            Add(body);

            BuildMenu();
        }

        /// <summary>
        /// Converts fired hotkey actions into click messages on the shown buttons, so keys reach
        /// the same Click handlers that AddMenuButton attached.
        /// </summary>
        public void UpdateInput(float dt)
        {
            if (!Visible)
            {
                return;
            }

            InputManager inputManager = GnomanEmpire.Instance.InputManager;

            // Checks 3 * 16 = 48 consecutive actions starting at KeyboardActions.BuildMenu; action
            // BuildMenu + i maps to the i-th shown button.
            for (int i = 0; i < 3 * 16; i += 1)
            {
                if (inputManager.IsActionFired(KeyboardActions.BuildMenu + i))
                {
                    // Slots beyond the current level's button count are ignored, e.g. a level of 4
                    // buttons reacts only to the first 4 actions.
                    if (ActionBar.Count > i)
                    {
                        // The message carries a left button, default mouse state and Point.Zero as
                        // the position.
                        ActionBar[i].SendMessage(Message.Click, new MouseEventArgs(new MouseState(), MouseButton.Left, 0, Point.Zero));
                    }
                }
            }

            // The cancel key has no effect at the root, where there is no back button.
            if (CancelButton != null)
            {
                if (inputManager.IsActionFired(KeyboardActions.CancelAction))
                {
                    CancelButton.SendMessage(Message.Click, new MouseEventArgs(new MouseState(), MouseButton.Left, 0, Point.Zero));
                }
            }
        }

        /// <summary>
        /// Assembles the full tree into ActionMenu, then displays its root. Group nodes have no
        /// handler and open their children; leaves carry a HUD handler. The fourth constructor
        /// argument is given only to the first child of each group and is the list of the level
        /// holding that group, matching OnMenuBack_Click, which reads PreviousButtons from
        /// CurrentMenu[0]. The other children pass null.
        /// </summary>
        void BuildMenu()
        {
            // Init            
            ActionMenu = new List<ActionButton>();
            ActionBar = new List<Game.GUI.Controls.Button>();
            ActionBarHotKeyLables = new List<Label>();
            // Reset so the first SetMenu call finds no back button to dispose.
            CancelButton = null;

            // Each SourceRect picks a 16×16 cell of the glyph image; AddMenuButton takes the
            // pressed image from the cell directly below it.
            ActionButton clear = new ActionButton(A.StringPool.GetString(30185), new Rectangle(0, 16, 16, 16), null, null);
                ActionButton deconstruct = new ActionButton(A.StringPool.GetString(30200), new Rectangle(32, 16, 16, 16), null, ActionMenu);
                    // clear.ChildButtons is handed over here although clear's own children are
                    // only added further down this method.
                    deconstruct.AddChild(new ActionButton(A.StringPool.GetString(25393), new Rectangle(0, 112, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnMine), clear.ChildButtons));
                    deconstruct.AddChild(new ActionButton(A.StringPool.GetString(25412), new Rectangle(0, 96, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnMineStairsUp), null));
                    deconstruct.AddChild(new ActionButton(A.StringPool.GetString(25441), new Rectangle(0, 80, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnMineRampUp), null));
                ActionButton remove = new ActionButton(A.StringPool.GetString(30209), new Rectangle(64, 16, 16, 16), null, ActionMenu);
                    remove.AddChild(new ActionButton(A.StringPool.GetString(25466), new Rectangle(0, 112, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnDigFloor), clear.ChildButtons));
                    remove.AddChild(new ActionButton(A.StringPool.GetString(25510), new Rectangle(0, 96, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnDigStairsDown), null));
                    remove.AddChild(new ActionButton(A.StringPool.GetString(25483), new Rectangle(0, 80, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnDigRampDown), null));
            // deconstruct and remove become clear's first two children, so deconstruct, created
            // with ActionMenu, is the first entry of clear's level.
            clear.AddChild(deconstruct);
            clear.AddChild(remove);
                clear.AddChild(new ActionButton(A.StringPool.GetString(25541), new Rectangle(32, 128, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnRemoveFloor), null));
                clear.AddChild(new ActionButton(A.StringPool.GetString(30216), new Rectangle(32, 80, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnFlatten), null));
                clear.AddChild(new ActionButton(A.StringPool.GetString(26437), new Rectangle(48, 96, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnReplaceWall), null));
                clear.AddChild(new ActionButton(A.StringPool.GetString(26462), new Rectangle(32, 96, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnReplaceFloor), null));
                clear.AddChild(new ActionButton(A.StringPool.GetString(26596), new Rectangle(0, 128, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnFillHole), null));
            ActionMenu.Add(clear);

            // jobs follows the same pattern: its first child carries ActionMenu, the level jobs is
            // shown on.
            ActionButton jobs = new ActionButton(A.StringPool.GetString(30239), new Rectangle(0, 0, 16, 16), null, null);
                jobs.AddChild(new ActionButton(A.StringPool.GetString(30262), new Rectangle(16, 0, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnFarm), ActionMenu));
                jobs.AddChild(new ActionButton(A.StringPool.GetString(30271), new Rectangle(32, 0, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnUndergroundFarm), null));
                jobs.AddChild(new ActionButton(A.StringPool.GetString(30304), new Rectangle(48, 64, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnPasture), null));
                jobs.AddChild(new ActionButton(A.StringPool.GetString(30319), new Rectangle(48, 0, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnGrove), null));
                jobs.AddChild(new ActionButton(A.StringPool.GetString(30330), new Rectangle(16, 16, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnPlantTree), null));
                jobs.AddChild(new ActionButton(A.StringPool.GetString(30353), new Rectangle(32, 16, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnFellTree), null));
                jobs.AddChild(new ActionButton(A.StringPool.GetString(30374), new Rectangle(32, 112, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnTakeClipping), null));
                jobs.AddChild(new ActionButton(A.StringPool.GetString(26367), new Rectangle(16, 112, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnForage), null));
            ActionMenu.Add(jobs);

            ActionButton build = new ActionButton(A.StringPool.GetString(24874), new Rectangle(16, 32, 16, 16), null, null);
                build.AddChild(new ActionButton(A.StringPool.GetString(30401), new Rectangle(32, 112, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnBuild_Workshops), ActionMenu));
                build.AddChild(new ActionButton(A.StringPool.GetString(30418), new Rectangle(48, 0, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnBuild_Mechanisms), null));
                build.AddChild(new ActionButton(A.StringPool.GetString(1171), new Rectangle(48, 112, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnBuild_Furniture), null));
                build.AddChild(new ActionButton(A.StringPool.GetString(30437), new Rectangle(16, 128, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnBuild_Containers), null));
                // structures is a nested group; its first child carries build.ChildButtons, so
                // going back from it returns to the build level rather than the root.
                ActionButton structures = new ActionButton(A.StringPool.GetString(30185), new Rectangle(16, 16, 16, 16), null, null);
                    structures.AddChild(new ActionButton(A.StringPool.GetString(30452), new Rectangle(16, 96, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnBuild_Wall), build.ChildButtons));
                    structures.AddChild(new ActionButton(A.StringPool.GetString(30461), new Rectangle(16, 80, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnBuild_Floor), null));
                    structures.AddChild(new ActionButton(A.StringPool.GetString(30472), new Rectangle(16, 16, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnBuild_StairsUp), null));
                    structures.AddChild(new ActionButton(A.StringPool.GetString(30491), new Rectangle(16, 32, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnBuild_StairsDown), null));
                    structures.AddChild(new ActionButton(A.StringPool.GetString(30514), new Rectangle(48, 64, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnBuild_RampUp), null));
                    structures.AddChild(new ActionButton(A.StringPool.GetString(30529), new Rectangle(32, 0, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnBuild_RampDown), null));
                    structures.AddChild(new ActionButton(A.StringPool.GetString(30548), new Rectangle(32, 96, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnBuild_Scaffolding), null));
                build.AddChild(structures);
            ActionMenu.Add(build);

            ActionButton assign = new ActionButton(A.StringPool.GetString(30571), new Rectangle(16, 64, 16, 16), null, null);
                assign.AddChild(new ActionButton(A.StringPool.GetString(30600), new Rectangle(48, 80, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnStockpile), ActionMenu));
                // work is a group under assign whose leaves reuse the farm, pasture and grove
                // handlers also found under jobs, one level deeper.
                ActionButton work = new ActionButton(A.StringPool.GetString(30239), new Rectangle(48, 16, 16, 16), null, null);
                    work.AddChild(new ActionButton(A.StringPool.GetString(30262), new Rectangle(16, 0, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnFarm), assign.ChildButtons));
                        work.AddChild(new ActionButton(A.StringPool.GetString(30271), new Rectangle(32, 0, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnUndergroundFarm), null));
                        work.AddChild(new ActionButton(A.StringPool.GetString(30304), new Rectangle(48, 64, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnPasture), null));
                        work.AddChild(new ActionButton(A.StringPool.GetString(30319), new Rectangle(48, 0, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnGrove), null));
                assign.AddChild(work);
                ActionButton rooms = new ActionButton(A.StringPool.GetString(30619), new Rectangle(0, 80, 16, 16), null, null);
                    rooms.AddChild(new ActionButton(A.StringPool.GetString(30628), new Rectangle(0, 96, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnBedroom), assign.ChildButtons));
                    rooms.AddChild(new ActionButton(A.StringPool.GetString(30663), new Rectangle(32, 80, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnDormitory), null));
                    rooms.AddChild(new ActionButton(A.StringPool.GetString(30682), new Rectangle(16, 112, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnDiningRoom), null));
                    rooms.AddChild(new ActionButton(A.StringPool.GetString(30705), new Rectangle(48, 64, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnHospital), null));
                assign.AddChild(rooms);
                assign.AddChild(new ActionButton(A.StringPool.GetString(30722), new Rectangle(32, 32, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnSquadStation), null));
                assign.AddChild(new ActionButton(A.StringPool.GetString(30743), new Rectangle(48, 16, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnPatrolRoute), null));
            ActionMenu.Add(assign);

            // The last four root entries are leaves with handlers, giving 8 root entries: four
            // groups and four direct actions.
            ActionMenu.Add(new ActionButton(A.StringPool.GetString(26686), new Rectangle(64, 80, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnClearTile), null));
            ActionMenu.Add(new ActionButton(A.StringPool.GetString(25801), new Rectangle(0, 64, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnDeconstruct), null));
            ActionMenu.Add(new ActionButton(A.StringPool.GetString(30768), new Rectangle(48, 32, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnRemoveDesignation), null));
            ActionMenu.Add(new ActionButton(A.StringPool.GetString(30805), new Rectangle(16, 48, 16, 16), new Game.GUI.Controls.EventHandler(HUD.OnCancelJob), null));            

            //Init Action Bar
            SetMenu(ActionMenu);

        }

        /// <summary>
        /// Returns to the parent level through the back-link on the first entry of the current
        /// level; this needs every non-root level's first entry to have PreviousButtons set.
        /// </summary>
        void OnMenuBack_Click(object sender, Game.GUI.Controls.EventArgs e)
        {
            SetMenu(CurrentMenu[0].PreviousButtons);
        }

        /// <summary>
        /// Tears down every control of the shown level and builds the controls for newMenu, laying
        /// buttons out left to right from x = 0, each taking the next hotkey index.
        /// </summary>
        void SetMenu(List<ActionButton> newMenu)
        {
            // Dispose and Remove run per control inside the loop; the lists themselves are cleared
            // only after each loop, so no list is changed while it is enumerated.
            foreach (Game.GUI.Controls.Button button in ActionBar)
            {
                button.Dispose();
                Remove(button);
            }
            ActionBar.Clear();
            if (CancelButton != null)
            {
                CancelButton.Dispose();
                Remove(CancelButton);
            }
            CancelButton = null;

            foreach (Game.GUI.Controls.Label ActionBarHotKeyLable in ActionBarHotKeyLables)
            {
                ActionBarHotKeyLable.Dispose();
                Remove(ActionBarHotKeyLable);
            }
            ActionBarHotKeyLables.Clear();

            CurrentMenu = newMenu;

            int x = 0;
            for (int i = 0; i < CurrentMenu.Count; i += 1)
            {
                // AddMenuButton advances x, so button i lands at Left = 16 * i, e.g. the fifth
                // button (i = 4) at 64.
                ActionBar.Add(AddMenuButton(CurrentMenu[i], i, ref x));
            }

            // Reference comparison: any list other than the root list gets a back button after its
            // last menu button.
            if (newMenu != ActionMenu)
            {
                // The back button is an ActionButton whose handler is OnMenuBack_Click, passed
                // index -1 because it has no numbered hotkey slot; UpdateHotKeyText labels it with
                // the CancelAction key.
                CancelButton = AddMenuButton(new ActionButton(A.StringPool.GetString(1425), new Rectangle(32, 48, 16, 16), OnMenuBack_Click, null), -1, ref x);
            }
        }

        /// <summary>
        /// Creates one 16×16 image button plus its hotkey label for menuItem, adds both to the
        /// panel, records the label in ActionBarHotKeyLables and advances x past the button. The
        /// caller decides where the returned button is stored.
        /// </summary>
        Game.GUI.Controls.Button AddMenuButton(ActionButton menuItem, int buttonIndex, ref int x)
        {
            ImageButton menuButton = new ImageButton(Manager);
            menuButton.Width = 16;
            menuButton.Height = 16;
            menuButton.Margins = new Game.GUI.Controls.Margins(0, 0, 0, 0);
            menuButton.Top = 4;
            // Margins are all zero, so each call places the button at the current x and adds
            // exactly 16 to it.
            menuButton.Left = x += menuButton.Margins.Left;
            x += menuButton.Width + menuButton.Margins.Right;
            menuButton.ToolTip.Text = menuItem.ToolTip;
            // A handler takes precedence over children; an item with neither gets a button that
            // does nothing when clicked.
            if (menuItem.OnClick != null)
            {
                menuButton.Click += menuItem.OnClick;
            }
            else if (menuItem.ChildButtons.Count > 0)
            {
                // The lambda captures menuItem, so a click opens whatever that item's ChildButtons
                // holds at click time.
                menuButton.Click += (s, a) =>
                {
                    SetMenu(menuItem.ChildButtons);
                };
            }

            menuButton.Glyph = new Game.GUI.Controls.Glyph(Manager.Skin.Images[A.StringPool.GetString(30826)].Resource, menuItem.SourceRect);
            menuButton.Glyph.SizeMode = SizeMode.Normal;

            Rectangle pressedSourceRect = menuItem.SourceRect;
            // e.g. a glyph cut from (32, 16) is shown pressed from (32, 32).
            pressedSourceRect.Y += 16;
            menuButton.PressedGlyph = new Game.GUI.Controls.Glyph(Manager.Skin.Images[A.StringPool.GetString(30826)].Resource, pressedSourceRect);
            menuButton.PressedGlyph.SizeMode = SizeMode.Normal;

            Add(menuButton);

            Label menuHotKeyLabel = new Game.GUI.Controls.Label(Manager);
            menuHotKeyLabel.Init();
            // Label text is the short key name for action BuildMenu + buttonIndex, the same action
            // UpdateInput checks for this slot.
            menuHotKeyLabel.Text = GnomanEmpire.Instance.Settings.GetFriendlyShortKeyString(KeyboardActions.BuildMenu + buttonIndex);
            menuHotKeyLabel.Alignment = Alignment.Left;
            menuHotKeyLabel.Width = 8;
            // The label sits 2 pixels left of and 12 pixels above its button, giving Top = 4 - 12
            // = -8 relative to the panel.
            menuHotKeyLabel.Left = menuButton.Left - 2;
            menuHotKeyLabel.Top = menuButton.Top - 12;
            Add(menuHotKeyLabel);
            ActionBarHotKeyLables.Add(menuHotKeyLabel);

            return menuButton;
        }

        /// <summary>
        /// Rewrites every label's text from the current key settings without rebuilding the
        /// buttons.
        /// </summary>
        public void UpdateHotKeyText()
        {
            GameSettings settings = GnomanEmpire.Instance.Settings;
            // The upper bound is 2 * 16 + 27 - 13 = 46; the loop returns earlier once i reaches
            // the number of labels.
            for (int i = 0; i < 2 * 16 + 27 - 13; i += 1)
            {
                if (i >= ActionBarHotKeyLables.Count)
                {
                    return;
                }
                // While a back button is shown its label is the last one, so that slot shows the
                // CancelAction key instead of a numbered slot.
                if (CancelButton != null && i == ActionBarHotKeyLables.Count - 1)
                {
                    ActionBarHotKeyLables[i].Text = settings.GetFriendlyShortKeyString(KeyboardActions.CancelAction);
                    continue;
                }
                ActionBarHotKeyLables[i].Text = settings.GetFriendlyShortKeyString(KeyboardActions.BuildMenu + i);
            }
        }
    }
}
