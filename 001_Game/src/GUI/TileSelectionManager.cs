/*
 * Turns mouse and keyboard input into map jobs and zone designations for the tool in hand, and
 * draws a preview of where they would go. SetMouseAction picks the tool and may open a build
 * chooser; if that chooser closes with nothing picked, the tool is dropped again. Each frame
 * HandleInput keeps an anchor cell under the mouse, opens a box of two corners on it when the left
 * button is pressed, grows the box while dragging or multiselecting, and calls MouseActionJob when
 * the action is committed. MouseActionJob passes the box to a zone manager or the job board, or
 * calls CanAddJob for each cell. Draw reads the same anchor, corners and flags to tint cells by
 * IsValidJobCell, which the preview, NumJobsInSelection and single-cell placement all share.
 * CloseDownAndStoreJobs drops the tool when the action ended a drag, and keeps it when the action
 * came from a click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameLibrary;
using Game.GUI.Controls;

namespace Game.GUI
{
    public sealed partial class TileSelectionManager
    {
        /// <summary>
        /// Starts with no tool, no open selection, no picked construction and an empty patrol list.
        /// The size label is created once, hidden, and registered with the GUI manager here; after
        /// that Draw only switches its visibility and moves it.
        /// </summary>
        public TileSelectionManager()
        {
            m_InProgress = false;
            m_Multiselect = false;
            m_Dragging = false;
            m_ShowRotatedJob = false;
            m_SnapToGround = false;
            m_GroundSelect = false;
            m_AlwaysShowTile = false;
            // Orientation starts at the enum's default value, and the rotate key in HandleInput
            // steps it through four values from there.
            m_StoredOrientation = default(GameLibrary.CameraOrientation);
            m_MouseAction = GameLibrary.JobType.Invalid;
            // Cleared to the same value ClearSelectionManager uses, which build_menu_Closing and
            // GetJobComponentsForJob treat as no construction picked.
            m_StoredSubtype = "";

            // Patrol route cells in click order. Only the patrol route branch of MouseActionJob
            // adds to this list, and ClearSelectionManager empties it.
            m_ListClickedCells = new List<Vector3>();
            m_MouseDownPos = new Vector2(0f, 0f);
            m_RightMouseDownPos = new Vector2(0f, 0f);

            // A single label is reused for the whole lifetime of the manager; Draw writes the box
            // size into it and places it beside the mouse.
            m_Coords = new Label(GnomanEmpire.Instance.GuiManager.Manager);
            m_Coords.Init();
            m_Coords.Visible = false;
            // 120 pixels is enough room for a size text such as "12x34" beside the cursor.
            m_Coords.Width = 120;
            GnomanEmpire.Instance.GuiManager.Add(m_Coords);
        }

        #region Private Fields

        // Boolean Variables
        private bool m_InProgress, m_Multiselect, m_Dragging;
        /// <summary>
        /// m_InProgress means an anchor is fixed and a box is open. m_Dragging is set only after a
        /// single-select press, and it makes the release commit the box. m_Multiselect makes a
        /// second click commit instead. m_GroundSelect moves placed cells to the ground below the
        /// camera level. m_SnapToGround makes the mouse pick the ground cell. m_ShowRotatedJob lets
        /// the rotate key turn the orientation and adds rotation suffixes to preview sprites.
        /// </summary>
        private bool m_AlwaysShowTile, m_GroundSelect, m_SnapToGround, m_ShowRotatedJob;

        // Non-Boolean Variables
        GameLibrary.CameraOrientation m_StoredOrientation;
        /// <summary>
        /// Invalid means no tool is in hand. HandleInput then only handles hover and the tile-view
        /// click, and Draw shows nothing unless AlwaysShowTile is set.
        /// </summary>
        GameLibrary.JobType m_MouseAction;
        /// <summary>
        /// Job data handed to SetMouseAction. For most construction jobs CanAddJob replaces it with
        /// new data that carries the current subtype and orientation, so it does not keep the value
        /// SetMouseAction passed in.
        /// </summary>
        JobData m_StoredJobData;
        string m_StoredSubtype;

        /// <summary>
        /// Set by the build chooser to the construction the player picked.
        /// </summary>
        public string StoredSubtype { set { m_StoredSubtype = value; } }

        /// <summary>
        /// Set by the build chooser to the material picked for each component of that
        /// construction, in component order.
        /// </summary>
        public List<string> StoredMaterials { set { m_ListMaterials = value; } }

        /// <summary>
        /// One material per component of the chosen construction, in component order. It is null
        /// until the chooser sets it, and null again after ClearSelectionManager.
        /// </summary>
        List<string> m_ListMaterials;
        /// <summary>
        /// The cell whose designation or workshop currently has MouseHover set. It is kept so the
        /// flag can be cleared when the mouse moves on or enters the GUI.
        /// </summary>
        MapCell m_CellUnderMouse;
        List<Vector3> m_ListClickedCells;
        /// <summary>
        /// Set from outside. While true, a left release with no tool does not open the tile view,
        /// and that release resets it.
        /// </summary>
        bool m_Rightclickmenuvisible;
        /// <summary>
        /// Screen positions in pixels of the last left and right press. They are compared with the
        /// release position to tell a click from a drag.
        /// </summary>
        Vector2 m_MouseDownPos, m_RightMouseDownPos;
        /// <summary>
        /// Label showing the width and height of the open box; Draw makes it visible only for boxes
        /// larger than one cell.
        /// </summary>
        Label m_Coords;

        // Variables For Dragging
        Vector3 m_BottomCorner = new Vector3();
        /// <summary>
        /// Together with the bottom corner, this holds the smallest and largest X and Y of the box.
        /// Both corners keep the anchor's Z, because only BeginSelection writes Z.
        /// </summary>
        Vector3 m_TopCorner = new Vector3();
        /// <summary>
        /// Anchor cell. It follows the mouse until a selection opens, then stays fixed until the
        /// selection ends.
        /// </summary>
        Vector3 m_MouseDownCell = new Vector3();
        /// <summary>
        /// First cell MouseActionJob works on. It is always set to the bottom corner right before
        /// each call.
        /// </summary>
        Vector3 m_ActionCell = new Vector3();

        #endregion
        #region Implementation

        /// <summary>
        /// When set, Draw shows the cursor on the picked ground cell even with no tool in hand.
        /// </summary>
        public bool AlwaysShowTile {
            get { return m_AlwaysShowTile; }
            set { m_AlwaysShowTile = value; }
        }

        /// <summary>
        /// The tool currently in hand; Invalid when there is none.
        /// </summary>
        public GameLibrary.JobType NextJob {
            get { return m_MouseAction; }
        }

        /// <summary>
        /// Lets outside code tell this manager that a right-click menu was open, so the next left
        /// release does not also open the tile view.
        /// </summary>
        public bool RightClickMenuWasVisible {
            get { return m_Rightclickmenuvisible; }
            set { m_Rightclickmenuvisible = value; }
        }

        /// <summary>
        /// True only when a tool is in hand, the middle button is up, the left button is held and
        /// no drag is under way. Every other case returns false.
        /// </summary>
        public bool HasFocus {
            get {
                if (m_MouseAction == GameLibrary.JobType.Invalid) {
                    // If we aren't even using the select tool, no we don't.
                    return false;
                }

                // Camera movement with the middle button is checked first, so it wins even while
                // the left button is also held.
                InputManager input = GnomanEmpire.Instance.InputManager;

                if (input.IsDown(MouseButtons.Middle)) {
                    // Never have focus while moving the camera
                    return false;
                } else if (input.IsDown(MouseButtons.Left) && !m_Dragging) {
                    // We always have focus while drawing the selection rectangle
                    return true;
                } else {
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs once per frame. With no tool it handles hover highlighting and the tile-view click.
        /// With a tool it keeps the anchor under the mouse until a press, then grows the box. A
        /// multiselect commits on the second click. A single select commits on the press itself,
        /// and again over the dragged box when the button is released off the anchor. A right click
        /// or Escape cancels.
        /// </summary>
        public void HandleInput(float dt)
        {
            // Ignore map clicks if we're doing stuff in the GUI.
            GuiManager guimanager = GnomanEmpire.Instance.GuiManager;
            // Hover flags are also cleared, so nothing stays highlighted while the mouse is over a
            // window.
            if (guimanager.MouseOver) {
                ClearCellUnderMouse();
                return;
            }

            // Input is read only after the GUI check, so clicks made on windows never reach the
            // map.
            InputManager input = GnomanEmpire.Instance.InputManager;

            if (m_MouseAction == GameLibrary.JobType.Invalid) {
                if (input.IsPressed(MouseButtons.Left)) {
                    // Store this position
                    m_MouseDownPos = input.MousePosition;
                } else if (input.IsReleased(MouseButtons.Left)) {

                    // A release counts as a click when the mouse moved at most 3 pixels on each
                    // axis. Pressing at (100, 50) and releasing at (103, 48) opens the tile view;
                    // releasing at (104, 50) does not.
                    if (m_Rightclickmenuvisible == false) {
                        // If we started and ended on the same point, show the tile view.
                        if (System.Math.Abs(m_MouseDownPos.X - input.MousePosition.X) <= 3 &&
                            System.Math.Abs(m_MouseDownPos.Y - input.MousePosition.Y) <= 3) {

                            Map m = GnomanEmpire.Instance.Map;
                            Camera c = GnomanEmpire.Instance.Camera;

                            // PickCellToGround gives the ground cell under the mouse, and
                            // ShowTileView returns at once when GetCell gives null.
                            ShowTileView(m.GetCell(c.PickCellToGround(true, true)));
                        }
                    }

                    // The menu flag is cleared on every left release, so it holds back the tile
                    // view for one release only.
                    m_Rightclickmenuvisible = false;
                    SelectionManagerHasNoActions();
                }

                // Hover highlighting is updated on every frame without a tool, not only on clicks.
                UpdateCellUnderMouse();
                return;
            }

            // Only the remove-designation tool highlights what the mouse is over. Every other tool
            // clears the highlight, so nothing stays marked from before.
            if (m_MouseAction == GameLibrary.JobType.RemoveDesignation) {
                UpdateCellUnderMouse();
            } else {
                ClearCellUnderMouse();
            }

            // Before a press, the anchor tracks the mouse cell each frame. SelectGameMapCell
            // leaves it where it was when the mouse is off the map.
            if (!m_InProgress) {
                SelectGameMapCell();
            } else if (m_Dragging || m_Multiselect) {
                // Ground snapping and Left Alt also apply here, so the box follows the same cell
                // the cursor shows.
                Vector3 mousePos = GetCellCoordinatesFromMousePosition();
                Map map = GnomanEmpire.Instance.Map;

                // An off-map mouse position leaves the corners as they were, so the box never
                // grows past the map edges.
                if (mousePos.X >= 0 &&
                    mousePos.Y >= 0 &&
                    mousePos.Z >= 0 &&
                    mousePos.X < map.MapWidth &&
                    mousePos.Y < map.mMapHeight &&
                    mousePos.Z < map.mMapDepth) {

                    // Each corner follows the mouse while it is on its side of the anchor cell
                    // and otherwise sits on the anchor. Mouse X 3 with anchor 5 moves the bottom X to 3, and mouse X 7 moves
                    // the top X to 7. Z is never touched here, so the box stays on the anchor
                    // level.
                    m_BottomCorner.X = Math.Min(mousePos.X, m_MouseDownCell.X);
                    m_BottomCorner.Y = Math.Min(mousePos.Y, m_MouseDownCell.Y);
                    m_TopCorner.X = Math.Max(mousePos.X, m_MouseDownCell.X);
                    m_TopCorner.Y = Math.Max(mousePos.Y, m_MouseDownCell.Y);
                }
            }

            // Rotation is only possible for tools opened as rotatable. The stored orientation is
            // kept across tools, because ClearSelectionManager does not reset it.
            if (m_ShowRotatedJob) {
                if (input.IsActionFired(KeyboardActions.RotateSelection)) {
                    // The orientation steps through four values and wraps: 3 goes to (3 + 1) % 4 =
                    // 0.
                    m_StoredOrientation = (GameLibrary.CameraOrientation)(((int)m_StoredOrientation + 1) % 4);
                }
            }

            if (input.IsPressed(MouseButtons.Left)) {

                // Save the position clicked.
                m_MouseDownPos = input.MousePosition;

                // With a multiselect box already open, this second press commits the box from its
                // bottom corner and ends the frame's handling.
                if (m_InProgress && !m_Dragging) {
                    m_ActionCell = m_BottomCorner;
                    MouseActionJob();
                    return;
                }

                // Collapses the box onto the anchor and opens the selection. For a multiselect,
                // this first press does nothing more.
                BeginSelection();

                // A single select places the job on the pressed cell at once. It then reopens a
                // box on the same anchor and marks a drag, so the release can extend the action
                // over a larger area. The second BeginSelection reopens the box whatever state
                // MouseActionJob left behind.
                if (!m_Multiselect) {
                    m_ActionCell = m_BottomCorner;
                    MouseActionJob();
                    BeginSelection();
                    // Because m_Dragging is set, the box corners now follow the mouse, and
                    // CloseDownAndStoreJobs will drop the tool after the release's action.
                    m_Dragging = true;
                    return;
                }

            } else if (input.IsReleased(MouseButtons.Left)) {

                // Releasing on the anchor ends the selection with no further job, since the press
                // already placed one. Releasing elsewhere applies the action to the whole dragged
                // box, which then includes the already-handled anchor. CloseDownAndStoreJobs then
                // drops the tool for most tools, because m_Dragging is still set.
                if (m_Dragging) {
                    // The cell is read again at release time. An off-map release cell differs from
                    // the anchor, so the box as last updated is committed.
                    Vector3 cell = GetCellCoordinatesFromMousePosition();

                    if (cell == m_MouseDownCell) {
                        SelectionManagerHasNoActions();
                        return;
                    }

                    m_ActionCell = m_BottomCorner;
                    MouseActionJob();
                    return;
                }

            } else {

                // The right button and Escape are only looked at on frames with no left press or
                // release.
                if (input.IsPressed(MouseButtons.Right)) {
                    m_RightMouseDownPos = input.MousePosition;
                    return;
                }

                // The right-click test is strict: the mouse must move less than 3 pixels on each
                // axis. A move of exactly 3 counts as a drag, which differs from the left-click
                // test.
                if (input.IsReleased(MouseButtons.Right)) {

                    // If we started and ended on the same point, cancel the action.
                    if (Math.Abs(m_RightMouseDownPos.X - input.MousePosition.X) < 3 &&
                        Math.Abs(m_RightMouseDownPos.Y - input.MousePosition.Y) < 3) {

                        // The first right click drops an open selection but keeps the tool. A
                        // right click with no selection open drops the tool itself.
                        if (m_InProgress) {
                            // Cancel the action
                            this.SelectionManagerHasNoActions();
                            return;
                        }

                        // Cancel the mode
                        ClearSelectionManager();
                        return;
                    }

                } else if (input.IsPressed(Keys.Escape)) {
                    // Easy cancel
                    ClearSelectionManager();
                }
            }
        }

        public bool AutoScrollWindow()
        {
            // Stays true unless a drag has moved the mouse off the anchor cell.
            bool onStartCell = true;

            if (m_Dragging)
            {
                Vector3 cell = GetCellCoordinatesFromMousePosition();
                onStartCell = (cell == m_MouseDownCell);
            }

            // Auto scrolling is only refused for an open selection with focus that is being
            // dragged off its anchor. In every other case it is allowed.
            if (this.HasFocus && m_InProgress)
            {
                if (m_Dragging)
                {
                    return onStartCell == false;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Drops the tool completely: the selection, every mode flag, the patrol cells, and the
        /// chosen construction and materials. The orientation, the stored job data, AlwaysShowTile
        /// and the anchor keep their values.
        /// </summary>
        private void ClearSelectionManager()
        {
            // Set the internal state back to normal
            m_Dragging = false;
            m_InProgress = false;
            m_Multiselect = false;
            m_ShowRotatedJob = false;
            m_SnapToGround = false;
            m_GroundSelect = false;
            m_MouseAction = GameLibrary.JobType.Invalid;
            m_ListClickedCells.Clear();
            m_StoredSubtype = "";
            m_ListMaterials = null;
        }

        /// <summary>
        /// Ends the current selection but keeps the tool and its settings, ready for the next
        /// press.
        /// </summary>
        private void SelectionManagerHasNoActions()
        {
            m_Dragging = false;
            m_InProgress = false;
        }

        /// <summary>
        /// Moves the anchor to the mouse cell, but only when that cell lies inside the map on all
        /// three axes.
        /// </summary>
        private void SelectGameMapCell()
        {
            // This uses the same mouse-to-cell rule as the corner tracking, including ground
            // snapping and Left Alt.
            Vector3 mousePos = GetCellCoordinatesFromMousePosition();
            Map map = GnomanEmpire.Instance.Map;

            if (mousePos.X >= 0 &&
                mousePos.Y >= 0 &&
                mousePos.Z >= 0 &&
                mousePos.X < map.MapWidth &&
                mousePos.Y < map.mMapHeight &&
                mousePos.Z < map.mMapDepth) {

                m_MouseDownCell = mousePos;
            }
        }

        /// <summary>
        /// Collapses the box onto the anchor cell, copying its Z into both corners, and marks the
        /// selection as open.
        /// </summary>
        private void BeginSelection()
        {
            m_BottomCorner = new Vector3(m_MouseDownCell.X, m_MouseDownCell.Y, m_MouseDownCell.Z);
            m_TopCorner = new Vector3(m_MouseDownCell.X, m_MouseDownCell.Y, m_MouseDownCell.Z);
            m_InProgress = true;
        }

        #region Draw Logic

        /// <summary>
        /// Each frame first makes the cursor visible and hides the size label, so both go back to
        /// normal whenever one of the early returns skips drawing. Before a selection opens, it
        /// previews the tool at the anchor, with one branch per job family that returns when done.
        /// With a selection open, it tints every cell of the box.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            GnomanEmpire.Instance.IsMouseVisible = true;
            m_Coords.Visible = false;

            // Don't draw selections if we don't want them for this job...
            if (!m_AlwaysShowTile && m_MouseAction == GameLibrary.JobType.Invalid) {
                return;
            }

            // ... and, while we're at it, don't draw them if a window is up or the mouse is over the GUI, either.
            if (GnomanEmpire.Instance.GuiManager.HUD.ActiveWindow != null || GnomanEmpire.Instance.GuiManager.MouseOver) {
                return;
            }

            // The OS cursor is hidden during a preview only if the player's setting asks for it.
            GnomanEmpire.Instance.IsMouseVisible = !GnomanEmpire.Instance.Settings.HideMouseCursorWhileSelecting;

            TileSet tiles = GnomanEmpire.Instance.Map.TileSet;

            // Cursor sprites for the tool. A tool without them gives an empty array, so the loops
            // below draw nothing.
            GameLibrary.SpriteDesc[] downarrow = GetSpritesForJob();

            // With no tool, which can only be reached when AlwaysShowTile is set, the preview sits
            // on the ground cell under the mouse. With a tool it sits on the anchor, which
            // HandleInput keeps under the mouse until a press.
            Vector3 mousePos = m_MouseAction == GameLibrary.JobType.Invalid ?
                                            GnomanEmpire.Instance.Camera.PickCellToGround(true, true) :
                                new Vector3(m_MouseDownCell.X, m_MouseDownCell.Y, m_MouseDownCell.Z);

            Camera camera = GnomanEmpire.Instance.Camera;
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            Map map = GnomanEmpire.Instance.Map;
            GameDefs defs = GnomanEmpire.Instance.GameDefs;

            if (!m_InProgress) {

                // Tint for the single preview cell: dark grey when the tool may act there, pink
                // when it may not.
                Color tileColor = GetCellHighlightColor(new Vector3(m_MouseDownCell.X, m_MouseDownCell.Y, m_MouseDownCell.Z));
                Vector2 mouseScreenPos = camera.MapIndexToScreenCoords(mousePos);

                #region WorkshopTileDraw
                // Previews the whole workshop footprint, turned to the stored orientation. Each
                // cell is tinted by its own validity, so a single blocked cell shows up on its
                // own.
                if (m_MouseAction == GameLibrary.JobType.BuildWorkshop) {

                    // The workshop tool relies on its stored data being BuildWorkshopJobData,
                    // which the workshop's def is looked up from.
                    BuildWorkshopJobData wsData = m_StoredJobData as BuildWorkshopJobData;
                    WorkshopDef workshopDef = defs.WorkshopDef(wsData.WorkshopID);

                    Rectangle bounds = GnomanEmpire.Instance.Camera.GetRotatedRect(workshopDef.Bounds, m_StoredOrientation);

                    List<MapPos> miListWorkshopPositions = new List<MapPos>();
                    // Both bounds are inclusive, so Left -1 with Width 2 walks -1, 0 and 1. The
                    // vertical index goes into map X and the horizontal index into map Y, the same
                    // mapping MouseActionJob uses when it checks the footprint, so the preview and
                    // the check cover the same cells.
                    for (int iWorkshopX = bounds.Left; iWorkshopX <= bounds.Right; ++iWorkshopX) {
                        for (int iWorkshopY = bounds.Top; iWorkshopY <= bounds.Bottom; ++iWorkshopY) {
                            miListWorkshopPositions.Add(new MapPos(new Vector3(iWorkshopY, iWorkshopX, 0) + m_MouseDownCell,
                                                                   map.mMapWidth,
                                                                   map.mMapHeight));
                        }

                    }

                    // Footprint cells are drawn in ascending mRank order.
                    foreach (MapPos iMapPos in miListWorkshopPositions.OrderBy(pos => pos.mRank)) {

                        // The cell's offset from the anchor is rotated by the stored orientation
                        // into the workshop definition's own frame, so it can be matched against
                        // the tile positions listed there.
                        Vector2 workshopTileOffset = camera.RotateMapVector(new Vector2(iMapPos.mPosition.X - m_MouseDownCell.X, iMapPos.mPosition.Y - m_MouseDownCell.Y), m_StoredOrientation);

                        Vector2 workshopScreenPos = camera.MapIndexToScreenCoords(iMapPos.mPosition);

                        // Height indicators go down first, so the cursor and workshop parts are
                        // drawn over them.
                        DrawChangeZSelectionMiddle(spriteBatch, iMapPos.mPosition);

                        foreach (GameLibrary.SpriteDesc directionSprite in downarrow) {
                            entityManager.DrawObjectIsoTile(spriteBatch,
                                                            defs.SpriteDef(directionSprite.SpriteID),
                                                            workshopScreenPos,
                                                            GetCellHighlightColor(iMapPos.mPosition));
                        }

                        foreach (var tilePart in workshopDef.Tiles) {
                            // Only the first tile entry whose position matches the offset is
                            // drawn. A part with an orientation gets a rotation suffix built from
                            // the stored orientation plus the part's own orientation.
                            if (tilePart.Position == workshopTileOffset) {
                                foreach (var wtBack in tilePart.TileParts) {
                                    string spriteWorkshop = wtBack.SpriteID;
                                    if (wtBack.Orientation != CameraOrientation.None) {
                                        spriteWorkshop += camera.RotationSpriteSuffix((int)m_StoredOrientation + (int)wtBack.Orientation);
                                    }
                                    entityManager.DrawObjectIsoTile(spriteBatch,
                                                                    defs.SpriteDef(spriteWorkshop),
                                                                    workshopScreenPos + wtBack.Offset,
                                                                    GetCellHighlightColor(iMapPos.mPosition));
                                }
                                break;
                            }
                        }
                    }

                    return;
                }
                #endregion

                // Patrol route cells picked so far
                if (m_MouseAction == GameLibrary.JobType.CreatePatrolRoute) {

                    // The hover cell gets the plain cursor in its validity tint.
                    foreach (var directionSprite in downarrow) {

                        entityManager.DrawObjectIsoTile(spriteBatch,
                                                        defs.SpriteDef(directionSprite.SpriteID),
                                                        mouseScreenPos,
                                                        tileColor);
                    }

                    // Opaque yellow marks the route cells already picked, whatever their validity
                    // is now.
                    Color routeColor = new Color(1f, 1f, 0f, 1f);
                    foreach (Vector3 routeCell in m_ListClickedCells) {
                        foreach (var directionSprite in downarrow) {
                            entityManager.DrawObjectIsoTile(spriteBatch,
                                                            defs.SpriteDef(directionSprite.SpriteID),
                                                            camera.MapIndexToScreenCoords(routeCell),
                                                            routeColor);
                        }
                    }

                    return;
                }

                // Stairs and ramps
                if (m_MouseAction == GameLibrary.JobType.MineStairsUp ||
                    m_MouseAction == GameLibrary.JobType.BuildFloorStairsUp ||
                    m_MouseAction == GameLibrary.JobType.BuildRampUp) {

                    // Stair and ramp tools that go up preview their step on the cell at Z + 1 from
                    // the hover cell.
                    Vector3 cellPos = new Vector3(mousePos.X, 
                                                  mousePos.Y, 
                                                  mousePos.Z + 1.0f);
                    MapCell cell = map.GetCell(cellPos);
                    // For mined stairs, the step sprite comes from the stair construction that
                    // matches that cell's wall material. When MaterialToStairID gives null, no
                    // step is drawn.
                    string stairID = defs.TerrainSettings.MaterialToStairID(defs.MaterialFromIndex(cell.Wall));
                    GameLibrary.SpriteDesc[] stepSprite = null;
                    if (m_MouseAction == GameLibrary.JobType.BuildFloorStairsUp ||
                        m_MouseAction == GameLibrary.JobType.BuildRampUp)
                    {
                        // Built stairs and ramps use the construction picked in the build chooser
                        // instead of the wall material.
                        stepSprite = defs.ConstructionDef(m_StoredSubtype).SpriteIDs;
                    }
                    else if (stairID != null)
                    {
                        stepSprite = defs.ConstructionDef(stairID).SpriteIDs;
                    }

                    Vector2 upOver = camera.MapIndexToScreenCoords(cellPos);
                    if (stepSprite != null) {
                        foreach (GameLibrary.SpriteDesc mapSprite in stepSprite) {
                            string spriteNameConstruct = mapSprite.SpriteID;
                            // Step sprites always carry the rotation suffix, whether or not the
                            // tool was opened as rotatable.
                            spriteNameConstruct += camera.RotationSpriteSuffix(m_StoredOrientation);
                            entityManager.DrawObjectIsoTile(spriteBatch,
                                                            defs.SpriteDef(spriteNameConstruct),
                                                            upOver,
                                                            tileColor);
                        }
                    }

                    MapCell mouseCell = GnomanEmpire.Instance.Map.GetCell(mousePos);
                    // Over a natural wall, mined stairs show the job setting's AlreadyBuilt sprite
                    // on the hover cell instead of the cursor. When there is no such sprite,
                    // nothing more is drawn.
                    if (m_MouseAction == GameLibrary.JobType.MineStairsUp) {
                        if (mouseCell.HasNaturalWall()) {
                            GameLibrary.JobSetting js = defs.JobSettings.GetJobSetting(m_MouseAction);
                            GameLibrary.SpriteDesc[] builtSprite;
                            if (js == null ||
                                !js.StateSprites.TryGetValue(ConstructionState.AlreadyBuilt, out builtSprite)) {
                                return;
                            }
                            foreach (GameLibrary.SpriteDesc mapSprite in builtSprite) {
                                entityManager.DrawObjectIsoTile(spriteBatch,
                                                                defs.SpriteDef(mapSprite.SpriteID),
                                                                mouseScreenPos,
                                                                tileColor);
                            }
                            return;
                        }
                    }

                    // Draw directional sprites
                    foreach (GameLibrary.SpriteDesc mapSprite in downarrow) {
                        entityManager.DrawObjectIsoTile(spriteBatch,
                                                        defs.SpriteDef(mapSprite.SpriteID),
                                                        mouseScreenPos,
                                                        tileColor);
                    }
                    return;
                }

                // Mining previews the same way: the AlreadyBuilt state sprite over a natural wall,
                // the plain cursor everywhere else.
                if (m_MouseAction == GameLibrary.JobType.Mine) {
                    MapCell mouseCell = GnomanEmpire.Instance.Map.GetCell(mousePos);
                    if (mouseCell.HasNaturalWall()) {
                        GameLibrary.JobSetting js = defs.JobSettings.GetJobSetting(m_MouseAction);
                        GameLibrary.SpriteDesc[] stepSprite;
                        if (js == null ||
                            !js.StateSprites.TryGetValue(ConstructionState.AlreadyBuilt, out stepSprite)) {
                            return;
                        }
                        foreach (GameLibrary.SpriteDesc mapSprite in stepSprite) {
                            entityManager.DrawObjectIsoTile(spriteBatch,
                                                            defs.SpriteDef(mapSprite.SpriteID),
                                                            mouseScreenPos,
                                                            tileColor);
                        }
                        return;
                    }
                    foreach (GameLibrary.SpriteDesc mapSprite in downarrow) {
                        entityManager.DrawObjectIsoTile(spriteBatch,
                                                        defs.SpriteDef(mapSprite.SpriteID),
                                                        mouseScreenPos,
                                                        tileColor);
                    }
                    return;
                }

                // Digging also draws height indicators for any open air between the hover cell and
                // the ground TransformCoordinate finds for it.
                if (m_MouseAction == GameLibrary.JobType.DigHole) {
                    DrawChangeZSelectionMiddle(spriteBatch, mousePos);
                    foreach (GameLibrary.SpriteDesc mapSprite in downarrow) {
                        entityManager.DrawObjectIsoTile(spriteBatch,
                                                        defs.SpriteDef(mapSprite.SpriteID),
                                                        mouseScreenPos,
                                                        tileColor);
                    }
                    return;
                }

                // Construction
                if (m_MouseAction == GameLibrary.JobType.BuildWallFloor ||
                    m_MouseAction == GameLibrary.JobType.BuildFloor ||
                    m_MouseAction == GameLibrary.JobType.FillHole ||
                    m_MouseAction == GameLibrary.JobType.BuildMechanism) {

                    // Wall, floor and fill jobs carry the construction ID in their job data. A
                    // mechanism's def is looked up first and its construction is used, so the
                    // stored data must be of the matching type.
                    ConstructionDef currDef = null;
                    bool IsAxle = false;
                    if (m_MouseAction == GameLibrary.JobType.BuildWallFloor ||
                        m_MouseAction == GameLibrary.JobType.BuildFloor ||
                        m_MouseAction == GameLibrary.JobType.FillHole) {
                        BuildConstructionJobData job = m_StoredJobData as BuildConstructionJobData;
                        currDef = defs.ConstructionDef(job.ConstructionID);
                    } else {
                        BuildMechanismJobData job = m_StoredJobData as BuildMechanismJobData;
                        MechanismDef md = defs.MechanismDef(job.MechanismID);
                        currDef = defs.ConstructionDef(md.ConstructionID);
                    }

                    DrawChangeZSelectionMiddle(spriteBatch, mousePos);

                    // The construction's own sprites stand in for the cursor, tinted by validity.
                    foreach (var mapSprite in currDef.SpriteIDs) {
                        string spriteNameConstruct = mapSprite.SpriteID;
                        // A rotation suffix is added only for tools opened as rotatable.
                        if (m_ShowRotatedJob || IsAxle) {
                            spriteNameConstruct += camera.RotationSpriteSuffix(m_StoredOrientation);
                        }
                        entityManager.DrawObjectIsoTile(spriteBatch,
                                                        defs.SpriteDef(spriteNameConstruct),
                                                        mouseScreenPos,
                                                        tileColor);
                    }
                    return;
                }

                // Designations
                MapCell cellSelected = map.GetCell(mousePos);
                // When the hover cell already holds a designation of the tool's own kind, it takes
                // a half-transparent colour for that kind in place of the validity colour. A
                // designation of any other kind leaves the tint unchanged.
                if (cellSelected.HasDesignation()) {

                    switch (m_MouseAction) {

                        default: break;

                        case GameLibrary.JobType.CreateStockpile:
                        {
                            if (cellSelected.Designation is Stockpile) {
                                tileColor = new Color(0.6f, 0.3f, 0.8f, 0.5f);
                            }
                            break;
                        }
                        case GameLibrary.JobType.CreateFarm:
                        {
                            if (cellSelected.Designation is Farm) {
                                tileColor = new Color(0.3f, 0.5f, 1f, 0.5f);
                            }
                            break;
                        }
                        case GameLibrary.JobType.CreateUndergroundFarm:
                        {
                            if (cellSelected.Designation is Farm) {
                                tileColor = new Color(0.3f, 0.5f, 1f, 0.5f);
                            }
                            break;
                        }
                        case GameLibrary.JobType.CreatePasture:
                        {
                            if (cellSelected.Designation is Pasture) {
                                tileColor = new Color(0.3f, 0.5f, 1f, 0.5f);
                            }
                            break;
                        }
                        case GameLibrary.JobType.CreateGrove:
                        {
                            if (cellSelected.Designation is Grove) {
                                tileColor = new Color(0.2f, 0.8f, 0.2f, 0.5f);
                            }
                            break;
                        }
                        case GameLibrary.JobType.CreatePersonalQuarters:
                        {
                            if (cellSelected.Designation is PersonalQuarters) {
                                tileColor = new Color(0.6f, 0.3f, 0.8f, 0.5f);
                            }
                            break;
                        }
                        // The hospital, dining room and dormitory tools all work on CommunityRoom
                        // designations, so the room type must match as well.
                        case GameLibrary.JobType.CreateHospital: {
                            if (cellSelected.Designation is CommunityRoom) {
                                CommunityRoom thisRoom = cellSelected.Designation as CommunityRoom;
                                if (thisRoom.RoomType == RoomType.Hospital) {
                                    tileColor = new Color(0.3f, 0.5f, 1f, 0.5f);
                                }
                            }
                            break;
                        }
                        case GameLibrary.JobType.CreateDiningRoom: {
                                if (cellSelected.Designation is CommunityRoom) {
                                    CommunityRoom thisRoom = cellSelected.Designation as CommunityRoom;
                                    if (thisRoom.RoomType == RoomType.DiningRoom) {
                                        tileColor = new Color(0.3f, 0.5f, 1f, 0.5f);
                                    }
                                }
                                break;
                            }
                        case GameLibrary.JobType.CreateDormitory: {
                                if (cellSelected.Designation is CommunityRoom) {
                                    CommunityRoom thisRoom = cellSelected.Designation as CommunityRoom;
                                    if (thisRoom.RoomType == RoomType.Dormitory) {
                                        tileColor = new Color(0.3f, 0.5f, 1f, 0.5f);
                                    }
                                }
                                break;
                            }
                        case GameLibrary.JobType.CreateGuardArea: {
                            if (cellSelected.Designation is GuardStation) {
                                tileColor = new Color(0.3f, 0.5f, 1f, 0.5f);
                            }
                            break;
                        }
                    }
                }

                // Designation tools finish here: height indicators first, then the cursor, rotated
                // only when the tool is rotatable.
                DrawChangeZSelectionMiddle(spriteBatch, mousePos);

                foreach (GameLibrary.SpriteDesc directionSprite in downarrow) {
                    string spriteNameDirectionalDesignation = directionSprite.SpriteID;
                    if (m_ShowRotatedJob) {
                        spriteNameDirectionalDesignation += camera.RotationSpriteSuffix(m_StoredOrientation);
                    }
                    entityManager.DrawObjectIsoTile(spriteBatch,
                                                    defs.SpriteDef(spriteNameDirectionalDesignation),
                                                    mouseScreenPos,
                                                    tileColor);
                }

                return;
            }

            #region List of Cells To Be Built

            // From here on a selection is open, and the whole box between the corners is drawn.
            InputManager inputManager = GnomanEmpire.Instance.InputManager;

            // drawoverlap is set only when exactly one existing designation of the tool's kind
            // touches the box. Invalid cells belonging to that designation are then drawn orange
            // instead of pink.
            bool drawoverlap = false;

            // The orange overlap color
            Color overlapcolor = new Color(255, 156, 32, 255);

            Designation overlapdesignation = null;

            // Sizes count cells inclusively. Corners at X 3 and 7 with equal Y give width 5 and
            // height 1, shown as "5x1".
            int width = (int)(m_TopCorner.X - m_BottomCorner.X) + 1,
                height = (int)(m_TopCorner.Y - m_BottomCorner.Y) + 1;

            // Show the selection size next to the mouse
            if (width > 1 || height > 1) {
                // The label appears only for boxes larger than one cell, placed 20 pixels right of
                // and 10 pixels above the mouse.
                m_Coords.Visible = true;
                m_Coords.Text = string.Format("{0}x{1}", width, height);

                m_Coords.Left = (int)inputManager.MousePosition.X + 20;
                m_Coords.Top = (int)inputManager.MousePosition.Y - 10;
            }

            if (m_MouseAction == GameLibrary.JobType.CreateStockpile) {

                // The rectangle's width and height are the corner differences, one less than the
                // cell counts. For corners at X 3 and 7 it gets Width 4 and Right 7, which is the
                // top corner itself. The level passed is the anchor's.
                var setStockpilesConnected = GnomanEmpire.Instance.Fortress.StockManager.ConnectedStockpiles(
                                                        new Rectangle((int)m_BottomCorner.X,
                                                                      (int)m_BottomCorner.Y,
                                                                      (int)(m_TopCorner.X - m_BottomCorner.X),       // Width
                                                                      (int)(m_TopCorner.Y - m_BottomCorner.Y)),      // Height
                                                        (int)m_TopCorner.Z);

                // Exactly one connected stockpile is needed. None, or several, leave the box in
                // the plain validity colours.
                if (setStockpilesConnected.Count == 1) {
                    drawoverlap = true;
                    overlapdesignation = setStockpilesConnected[0];
                }

            }

            #region Farm Section

            else if (m_MouseAction == GameLibrary.JobType.CreateFarm) {
                var setFarmsConnected = GnomanEmpire.Instance.Fortress.FarmManager.ConnectedFarms(
                                                        new Rectangle((int)m_BottomCorner.X,
                                                                      (int)m_BottomCorner.Y,
                                                                      (int)(m_TopCorner.X - m_BottomCorner.X),
                                                                      (int)(m_TopCorner.Y - m_BottomCorner.Y)),
                                                        (int)m_TopCorner.Z);

                // If this selection already belongs to a farm
                // and is the same "type" of farm, fill it in.
                if (setFarmsConnected.Count == 1) {
                    // A connected farm only counts when its Underground flag matches the tool,
                    // which here is a surface farm.
                    if (setFarmsConnected[0].Underground == false) {
                        drawoverlap = true;
                        overlapdesignation = setFarmsConnected[0];
                    }
                }

            } else if (m_MouseAction == GameLibrary.JobType.CreateUndergroundFarm) {
                var setFarmsConnected = GnomanEmpire.Instance.Fortress.FarmManager.ConnectedFarms(
                                                        new Rectangle((int)m_BottomCorner.X,
                                                                      (int)m_BottomCorner.Y,
                                                                      (int)(m_TopCorner.X - m_BottomCorner.X),
                                                                      (int)(m_TopCorner.Y - m_BottomCorner.Y)),
                                                        (int)m_TopCorner.Z);

                // If this selection already belongs to a farm
                // and is the same "type" of farm, fill it in.
                if (setFarmsConnected.Count == 1) {
                    // The underground tool only counts underground farms.
                    if (setFarmsConnected[0].Underground == true) {
                        drawoverlap = true;
                        overlapdesignation = setFarmsConnected[0];
                    }
                }

            }

            #endregion
            #region Pasture Section

            else if (m_MouseAction == GameLibrary.JobType.CreatePasture) {
                var setPasturesConnected = GnomanEmpire.Instance.Fortress.PastureManager.ConnectedPastures(
                                                        new Rectangle((int)m_BottomCorner.X,
                                                                      (int)m_BottomCorner.Y,
                                                                      (int)(m_TopCorner.X - m_BottomCorner.X),
                                                                      (int)(m_TopCorner.Y - m_BottomCorner.Y)),
                                                        (int)m_TopCorner.Z);

                if (setPasturesConnected.Count == 1) {
                    drawoverlap = true;
                    overlapdesignation = setPasturesConnected[0];
                }
            }

            #endregion
            #region Grove Section

            else if (m_MouseAction == GameLibrary.JobType.CreateGrove) {
                var setGrovesConnected = GnomanEmpire.Instance.Fortress.GroveManager.ConnectedGroves(
                                                        new Rectangle((int)m_BottomCorner.X,
                                                                      (int)m_BottomCorner.Y,
                                                                      (int)(m_TopCorner.X - m_BottomCorner.X),
                                                                      (int)(m_TopCorner.Y - m_BottomCorner.Y)),
                                                        (int)m_TopCorner.Z);

                if (setGrovesConnected.Count == 1) {
                    drawoverlap = true;
                    overlapdesignation = setGrovesConnected[0];
                }
            }

            #endregion
            #region Personal Quarters

            else if (m_MouseAction == GameLibrary.JobType.CreatePersonalQuarters) {
                // Rooms are matched by type as well as by position, so a dining room touching the
                // box does not count for personal quarters.
                var lstApartmentRoomsConnected = GnomanEmpire.Instance.Fortress.RoomManager.ConnectedRooms(
                                                        RoomType.PersonalQuarters,
                                                        new Rectangle((int)m_BottomCorner.X,
                                                                      (int)m_BottomCorner.Y,
                                                                      (int)(m_TopCorner.X - m_BottomCorner.X),
                                                                      (int)(m_TopCorner.Y - m_BottomCorner.Y)),
                                                        (int)m_TopCorner.Z);

                if (lstApartmentRoomsConnected.Count == 1) {
                    drawoverlap = true;
                    overlapdesignation = lstApartmentRoomsConnected[0];
                }
            }

            #endregion
            #region Apothecary Room
            else if (m_MouseAction == GameLibrary.JobType.CreateHospital) {
                var lstApothecaryConnected = GnomanEmpire.Instance.Fortress.RoomManager.ConnectedRooms(
                                                        RoomType.Hospital,
                                                        new Rectangle((int)m_BottomCorner.X,
                                                                      (int)m_BottomCorner.Y,
                                                                      (int)(m_TopCorner.X - m_BottomCorner.X),
                                                                      (int)(m_TopCorner.Y - m_BottomCorner.Y)),
                                                        (int)m_TopCorner.Z);

                if (lstApothecaryConnected.Count == 1) {
                    drawoverlap = true;
                    overlapdesignation = lstApothecaryConnected[0];
                }
            }

            #endregion
            #region Refectory Room
            else if (m_MouseAction == GameLibrary.JobType.CreateDiningRoom) {
                var lstRefectoryConnected = GnomanEmpire.Instance.Fortress.RoomManager.ConnectedRooms(
                                                        RoomType.DiningRoom,
                                                        new Rectangle((int)m_BottomCorner.X,
                                                                      (int)m_BottomCorner.Y,
                                                                      (int)(m_TopCorner.X - m_BottomCorner.X),
                                                                      (int)(m_TopCorner.Y - m_BottomCorner.Y)),
                                                        (int)m_TopCorner.Z);

                if (lstRefectoryConnected.Count == 1) {
                    drawoverlap = true;
                    overlapdesignation = lstRefectoryConnected[0];
                }
            }

            #endregion
            #region Therapy Room
            else if (m_MouseAction == GameLibrary.JobType.CreateDormitory) {
                var lstTherapyConnected = GnomanEmpire.Instance.Fortress.RoomManager.ConnectedRooms(
                                                        RoomType.Dormitory,
                                                        new Rectangle((int)m_BottomCorner.X,
                                                                      (int)m_BottomCorner.Y,
                                                                      (int)(m_TopCorner.X - m_BottomCorner.X),
                                                                      (int)(m_TopCorner.Y - m_BottomCorner.Y)),
                                                        (int)m_TopCorner.Z);

                if (lstTherapyConnected.Count == 1) {
                    drawoverlap = true;
                    overlapdesignation = lstTherapyConnected[0];
                }
            }

            #endregion
            #region Guard Station

            else if (m_MouseAction == GameLibrary.JobType.CreateGuardArea) {
                // Guard stations come from the military manager, with the same single-match rule
                // as the other zones.
                var lstGuardStationsConnected = GnomanEmpire.Instance.Fortress.Military.ConnectedGuardStations(
                                                        new Rectangle((int)m_BottomCorner.X,
                                                                      (int)m_BottomCorner.Y,
                                                                      (int)(m_TopCorner.X - m_BottomCorner.X),
                                                                      (int)(m_TopCorner.Y - m_BottomCorner.Y)),
                                                        (int)m_TopCorner.Z);

                if (lstGuardStationsConnected.Count == 1) {
                    drawoverlap = true;
                    overlapdesignation = lstGuardStationsConnected[0];
                }
            }

            #endregion

            // The box is walked level by level, then row by row. Since both corners share the
            // anchor's Z, only one level is visited.
            for (int z = (int)m_BottomCorner.Z; z <= m_TopCorner.Z; ++z) {
                for (int y = (int)m_BottomCorner.Y; y <= m_TopCorner.Y; ++y) {
                    for (int x = (int)m_BottomCorner.X; x <= m_TopCorner.X; ++x) {
                        Vector3 cell = new Vector3(x, y, z);

                        // In ground-select mode, unless Up or Down is held, each cell is taken at
                        // the camera level and moved to the ground below it. This matches where
                        // MouseActionJob will place jobs. Otherwise height indicators are drawn
                        // for the cell where it stands.
                        if (m_GroundSelect &&
                            !inputManager.IsDown(Keys.Up) &&
                            !inputManager.IsDown(Keys.Down)) {
                            cell = TransformCoordinate(new Vector3(cell.X, cell.Y, (int)camera.Level));
                        } else {
                            DrawChangeZSelectionMiddle(spriteBatch, cell);
                        }

                        // Validity is judged on the cell after any ground move, so the tint
                        // matches the cell that will actually receive the job.
                        Color color = GetCellHighlightColor(cell);

                        // Cells the tool cannot act on stay pink, unless they belong to the one
                        // connected designation found above, which turns them orange.
                        if (!IsValidJobCell(cell)) {
                            if (drawoverlap == true) {

                                // Only color it if it belongs to the connected designation
                                if (map.GetCell(cell).Designation == overlapdesignation)
                                    color = overlapcolor;
                            }
                        }

                        // All cursor sprites of the tool are stacked on each cell in the same
                        // tint.
                        Vector2 isosquarepos = camera.MapIndexToScreenCoords(cell);
                        foreach (var design in downarrow) {
                            entityManager.DrawObjectIsoTile(spriteBatch,
                                                            defs.SpriteDef(design.SpriteID),
                                                            isosquarepos,
                                                            color);
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Draws the height indicator sprite on each level from the ground TransformCoordinate
        /// finds back to the given cell, without drawing on the given cell itself. For a cell at Z
        /// 4 with ground at Z 7, it draws at 7, 6 and 5. When the transform leaves the cell where
        /// it is, nothing is drawn.
        /// </summary>
        private void DrawChangeZSelectionMiddle(SpriteBatch SpriteBatch, Vector3 vector3pass)
        {
            Vector3 position = TransformCoordinate(vector3pass);

            GameDefs defs = GnomanEmpire.Instance.GameDefs;
            JobSettings js = defs.JobSettings;
            // The colour and sprite come from the job settings, so every tool shares the same
            // indicator.
            Color shadercolor = js.HeightIndicatorColor;
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            GameLibrary.SpriteDef rampsprite = defs.SpriteDef(js.HeightIndicatorSpriteID);

            // Z counts down from the ground level and stops one short of the given level.
            while (position.Z > vector3pass.Z) {
                Vector2 vector3isopos = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(position);
                entityManager.DrawObjectIsoTile(SpriteBatch,
                                                rampsprite,
                                                vector3isopos,
                                                shadercolor);
                position.Z -= 1;
            }
        }

        // Drops an open air cell down to the first ground below it
        private Vector3 TransformCoordinate(Vector3 cellPos)
        {
            // Only an open-air cell with no proposed job and no axle is moved. Anything else,
            // including a position where GetCell gives null, comes back unchanged.
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(cellPos);
            if (cell != null) {
                if (cell.IsAir()) {
                    if (cell.ProposedJob == null) {
                        if (!cell.HasAxle()) {
                            // The search starts one step up in Z and continues while the cells are
                            // air. From Z 4, with Z 5 air and Z 6 solid, it returns Z 6.
                            Vector3 bottomcell = new Vector3(cellPos.X, cellPos.Y, cellPos.Z + 1f);
                            cell = map.GetCell(bottomcell);
                            while (cell != null && cell.IsAir()) {
                                bottomcell.Z += 1;
                                cell = map.GetCell(bottomcell);
                            }

                            // If the search ran off the map, it steps back to the last level that
                            // exists, so a column of air ends on its last in-map cell. If Z + 1
                            // was already off the map, the original Z comes back.
                            if (cell == null) {
                                bottomcell.Z -= 1;
                            }

                            return bottomcell;
                        }
                    }
                }
            }

            return cellPos;
        }

        /// <summary>
        /// Whether the tool in hand may put a job or designation on this cell: mining needs a
        /// natural wall, digging a natural floor, designating open walkable ground, removing a
        /// designation or cancelling a job needs one there, deconstructing needs something built
        /// there, a workshop needs open walkable ground; other jobs need a cell with no job.
        /// </summary>
        private bool IsValidJobCell(Vector3 pos)
        {
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(pos);
            // A position where GetCell gives null is never valid, which also keeps the switch
            // below from touching a missing cell.
            if (cell == null)
                return false;
            switch (m_MouseAction) {
                case GameLibrary.JobType.Mine:
                case GameLibrary.JobType.MineStairsUp:
                case GameLibrary.JobType.MineRampUp:
                    // Mining also refuses a wall that already has a proposed job, so the same wall
                    // is never queued twice.
                    return cell.HasNaturalWall() && cell.ProposedJob == null;
                case GameLibrary.JobType.DigHole:
                case GameLibrary.JobType.DigRampDown:
                case GameLibrary.JobType.DigStairsDown:
                case GameLibrary.JobType.RemoveFloor:
                    // Digging work also refuses walls, designated cells and cells that already
                    // have a proposed job.
                    return !cell.HasWall() && cell.HasNaturalFloor() && !cell.HasDesignation() && cell.ProposedJob == null;
                case GameLibrary.JobType.RemoveDesignation:
                    return cell.HasDesignation();
                case GameLibrary.JobType.CancelJob:
                    return cell.ProposedJob != null;
                case GameLibrary.JobType.Deconstruct:
                    // Anything built counts: a workshop or construction set into the wall, a
                    // construction set into the floor, or a construction among the cell's objects.
                    return cell.EmbeddedWall is Workshop || cell.EmbeddedWall is Construction || cell.EmbeddedFloor is Construction || cell.Objects.Exists(obj => obj is Construction);
                case GameLibrary.JobType.BuildWorkshop:
                    // Each footprint cell of a workshop is checked on its own by MouseActionJob
                    // and by the workshop preview.
                    return map.IsWalkable(pos) && !cell.HasWall() && cell.ProposedJob == null;
            }
            // The walkable-ground test applies only when the tool has neither job data nor a job
            // setting. A tool with either one only needs a cell without a proposed job.
            if (m_StoredJobData == null && GnomanEmpire.Instance.GameDefs.JobSettings.GetJobSetting(m_MouseAction) == null)
                return map.IsWalkable(pos) && !cell.HasWall() && !cell.HasDesignation();
            return cell.ProposedJob == null;
        }

        /// <summary>
        /// The cursor sprites of the tool in hand, from its job setting; none when it has none.
        /// </summary>
        private GameLibrary.SpriteDesc[] GetSpritesForJob()
        {
            JobSetting js = GnomanEmpire.Instance.GameDefs.JobSettings.GetJobSetting(m_MouseAction);
            // A job setting without a sprite list is treated the same as no setting, so callers
            // never get null.
            if (js == null || js.Sprites == null)
                return new GameLibrary.SpriteDesc[0];
            return js.Sprites;
        }

        /// <summary>
        /// Validity colours shared by every preview: opaque dark grey where the tool may act,
        /// opaque pink where it may not.
        /// </summary>
        private Color GetCellHighlightColor(Vector3 cell)
        {
            if (IsValidJobCell(cell)) {
                return new Color(52, 52, 52, 255);
            } else {
                return new Color(230, 144, 144, 255);
            }
        }

        // Button Setup
        public void SetMouseAction(GameLibrary.JobType job, bool multiselect, bool rotatable = false, bool groundSelect = false)
        {
            // No job data, and ground select also decides snapping to ground.
            SetMouseAction(job, null, multiselect, rotatable, groundSelect, groundSelect);
        }

        /// <summary>
        /// Same as above but with job data; ground select again doubles as snap to ground.
        /// </summary>
        public void SetMouseAction(GameLibrary.JobType job, JobData data, bool multiselect, bool rotatable = false, bool groundSelect = false)
        {
            SetMouseAction(job, data, multiselect, rotatable, groundSelect, groundSelect);
        }

        /// <summary>
        /// Separate ground-select and snap flags, without job data.
        /// </summary>
        public void SetMouseAction(GameLibrary.JobType job, bool multiselect, bool rotatable, bool groundSelect, bool snapToGround)
        {
            SetMouseAction(job, null, multiselect, rotatable, groundSelect, snapToGround);
        }

        /// <summary>
        /// Every overload ends up here. The fields are set first because ShowBuildChoices reads the
        /// tool and its data. It may open a chooser, or, for furniture with no unlocked
        /// construction, drop the tool at once. The anchor is then moved under the mouse, using the
        /// new snap setting, so the first preview lands there.
        /// </summary>
        public void SetMouseAction(GameLibrary.JobType job, JobData data, bool multiselect, bool rotatable, bool groundSelect, bool snapToGround)
        {
            m_MouseAction = job;
            m_StoredJobData = data;
            m_Multiselect = multiselect;
            m_ShowRotatedJob = rotatable;
            m_GroundSelect = groundSelect;
            m_SnapToGround = snapToGround;

            ShowBuildChoices();
            // An open selection or drag from an earlier tool is not closed here.
            SelectGameMapCell();
        }

        /// <summary>
        /// Moves the hover flag to whatever the mouse is over now. The old flag is cleared first,
        /// so at most one object is marked at a time, and a designation wins over a workshop in the
        /// same cell.
        /// </summary>
        private void UpdateCellUnderMouse()
        {
            ClearCellUnderMouse();

            m_CellUnderMouse = GnomanEmpire.Instance.Map.GetCell(
                GnomanEmpire.Instance.Camera.PickCellToGround(true, true));

            // A pick with no cell leaves nothing marked.
            if (m_CellUnderMouse != null) {
                if (m_CellUnderMouse.HasDesignation()) {
                    m_CellUnderMouse.Designation.MouseHover = true;
                    return;
                }
                if (m_CellUnderMouse.EmbeddedWall is Workshop) {
                    ((Workshop)m_CellUnderMouse.EmbeddedWall).MouseHover = true;
                }
            }
        }

        /// <summary>
        /// Clears the flag on the object UpdateCellUnderMouse would pick for this cell (the
        /// designation first, otherwise a workshop), then forgets the cell.
        /// </summary>
        private void ClearCellUnderMouse()
        {
            if (m_CellUnderMouse != null) {
                if (m_CellUnderMouse.HasDesignation()) {
                    m_CellUnderMouse.Designation.MouseHover = false;
                } else if (m_CellUnderMouse.EmbeddedWall is Workshop) {
                    ((Workshop)m_CellUnderMouse.EmbeddedWall).MouseHover = false;
                }
            }
            m_CellUnderMouse = null;
        }

        #endregion

        #region Directional Functions

        /// <summary>
        /// Applies the tool to the current box. Zone and room tools hand the box to their manager.
        /// The patrol route collects cells. Mining, digging and wall areas go to the job board as a
        /// group. Cancel and water loop over the box. Every other tool places one job per cell
        /// through CanAddJob. Most branches end with CloseDownAndStoreJobs.
        /// </summary>
        private void MouseActionJob()
        {
            // Stockpiles
            if (m_MouseAction == GameLibrary.JobType.CreateStockpile) {
                // Width and height are the corner differences, so Right and Bottom fall on the top
                // corner. Corners (3,2) and (7,5) give a stockpile rectangle at X 3, Y 2 with
                // Width 4 and Height 3, on the anchor's level.
                Rectangle r = new Rectangle((int)m_BottomCorner.X, 
                                            (int)m_BottomCorner.Y, 
                                            (int)(m_TopCorner.X - m_BottomCorner.X), 
                                            (int)(m_TopCorner.Y - m_BottomCorner.Y));

                // The manager gets the box as it is. IsValidJobCell is not checked for zones.
                GnomanEmpire.Instance.Fortress.StockManager.CreateStockpile(r, (int)m_TopCorner.Z);
                CloseDownAndStoreJobs();
                return;
            }

            // Farms
            else if (m_MouseAction == GameLibrary.JobType.CreateFarm) {
                Rectangle r = new Rectangle((int)m_BottomCorner.X,
                                            (int)m_BottomCorner.Y,
                                            (int)(m_TopCorner.X - m_BottomCorner.X),
                                            (int)(m_TopCorner.Y - m_BottomCorner.Y));

                GnomanEmpire.Instance.Fortress.FarmManager.CreateFarm(r, (int)m_TopCorner.Z);
                CloseDownAndStoreJobs();

            } else if (m_MouseAction == GameLibrary.JobType.CreateUndergroundFarm) {
                Rectangle r = new Rectangle((int)m_BottomCorner.X,
                                            (int)m_BottomCorner.Y,
                                            (int)(m_TopCorner.X - m_BottomCorner.X),
                                            (int)(m_TopCorner.Y - m_BottomCorner.Y));

                GnomanEmpire.Instance.Fortress.FarmManager.CreateUndergroundFarm(r, (int)m_TopCorner.Z);
                CloseDownAndStoreJobs();

            // Pastures
            } else if (m_MouseAction == GameLibrary.JobType.CreatePasture) {
                Rectangle r = new Rectangle((int)m_BottomCorner.X,
                                            (int)m_BottomCorner.Y,
                                            (int)(m_TopCorner.X - m_BottomCorner.X),
                                            (int)(m_TopCorner.Y - m_BottomCorner.Y));

                GnomanEmpire.Instance.Fortress.PastureManager.CreatePasture(r, (int)m_TopCorner.Z);
                CloseDownAndStoreJobs();

            // Groves
            } else if (m_MouseAction == GameLibrary.JobType.CreateGrove) {
                Rectangle r = new Rectangle((int)m_BottomCorner.X,
                                            (int)m_BottomCorner.Y,
                                            (int)(m_TopCorner.X - m_BottomCorner.X),
                                            (int)(m_TopCorner.Y - m_BottomCorner.Y));

                GnomanEmpire.Instance.Fortress.GroveManager.CreateGrove(r, (int)m_TopCorner.Z);
                CloseDownAndStoreJobs();

            // Rooms
            } else if (m_MouseAction == GameLibrary.JobType.CreatePersonalQuarters) {
                Rectangle r = new Rectangle((int)m_BottomCorner.X,
                                            (int)m_BottomCorner.Y,
                                            (int)(m_TopCorner.X - m_BottomCorner.X),
                                            (int)(m_TopCorner.Y - m_BottomCorner.Y));

                // All room kinds go through the same room manager call, told apart by the RoomType
                // passed in.
                GnomanEmpire.Instance.Fortress.RoomManager.CreateRoom(RoomType.PersonalQuarters, r, (int)m_TopCorner.Z);
                CloseDownAndStoreJobs();

            } else if (m_MouseAction == GameLibrary.JobType.CreateHospital) {
                Rectangle r = new Rectangle((int)m_BottomCorner.X,
                                            (int)m_BottomCorner.Y,
                                            (int)(m_TopCorner.X - m_BottomCorner.X),
                                            (int)(m_TopCorner.Y - m_BottomCorner.Y));

                GnomanEmpire.Instance.Fortress.RoomManager.CreateRoom(RoomType.Hospital, r, (int)m_TopCorner.Z);
                CloseDownAndStoreJobs();

            } else if (m_MouseAction == GameLibrary.JobType.CreateDiningRoom) {
                Rectangle r = new Rectangle((int)m_BottomCorner.X,
                                            (int)m_BottomCorner.Y,
                                            (int)(m_TopCorner.X - m_BottomCorner.X),
                                            (int)(m_TopCorner.Y - m_BottomCorner.Y));

                GnomanEmpire.Instance.Fortress.RoomManager.CreateRoom(RoomType.DiningRoom, r, (int)m_TopCorner.Z);
                CloseDownAndStoreJobs();

            } else if (m_MouseAction == GameLibrary.JobType.CreateDormitory) {
                Rectangle r = new Rectangle((int)m_BottomCorner.X,
                                            (int)m_BottomCorner.Y,
                                            (int)(m_TopCorner.X - m_BottomCorner.X),
                                            (int)(m_TopCorner.Y - m_BottomCorner.Y));

                GnomanEmpire.Instance.Fortress.RoomManager.CreateRoom(RoomType.Dormitory, r, (int)m_TopCorner.Z);
                CloseDownAndStoreJobs();

            // Create Guard Station
            } else if (m_MouseAction == GameLibrary.JobType.CreateGuardArea) {
                Rectangle r = new Rectangle((int)m_BottomCorner.X,
                                            (int)m_BottomCorner.Y,
                                            (int)(m_TopCorner.X - m_BottomCorner.X),
                                            (int)(m_TopCorner.Y - m_BottomCorner.Y));

                GnomanEmpire.Instance.Fortress.Military.CreateGuardStation(r, (int)m_TopCorner.Z);
                CloseDownAndStoreJobs();

            // Patrol route
            } else if (m_MouseAction == GameLibrary.JobType.CreatePatrolRoute) {

                // Clicking a cell already in the route closes the route: the whole list goes to
                // the military manager and is then emptied. Otherwise a valid cell is appended and
                // only the selection resets, so the tool stays for the next point. Clicking A, B,
                // C and then A again makes a route of A, B and C.
                if (m_ListClickedCells.Contains(m_ActionCell)) {
                    GnomanEmpire.Instance.Fortress.Military.CreatePatrolRoute(m_ListClickedCells);
                    CloseDownAndStoreJobs();
                    m_ListClickedCells.Clear();
                } else if (IsValidJobCell(m_ActionCell)) {
                    m_ListClickedCells.Add(m_ActionCell);
                    SelectionManagerHasNoActions();
                }

            // Remove the designation under the selection
            } else if (m_MouseAction == GameLibrary.JobType.RemoveDesignation) {

                // Only the bottom corner is looked at. The designation there is removed as a whole
                // through its manager, not cell by cell.
                if (IsValidJobCell(m_BottomCorner)) {
                    MapCell cell = GnomanEmpire.Instance.Map.GetCell(m_BottomCorner);
                    cell.Designation.RemoveFromManager();
                }

                CloseDownAndStoreJobs();

            // Build a workshop
            } else if (m_MouseAction == GameLibrary.JobType.BuildWorkshop) {
                GameDefs defs = GnomanEmpire.Instance.GameDefs;

                // The footprint is rotated by the stored orientation, and every cell must pass
                // IsValidJobCell; one failure abandons the workshop without adding a job. After
                // that, CanAddJob places a single job at the anchor, and only when materials have
                // been picked.
                BuildWorkshopJobData jobdata = m_StoredJobData as BuildWorkshopJobData;

                WorkshopDef workshopDef = defs.WorkshopDef(jobdata.WorkshopID);

                Rectangle bounds = GnomanEmpire.Instance.Camera.GetRotatedRect(workshopDef.Bounds, m_StoredOrientation);

                // check if any space is invalid
                for (int workshopX = bounds.Left; workshopX <= bounds.Right; ++workshopX) {
                    for (int workshopY = bounds.Top; workshopY <= bounds.Bottom; ++workshopY) {
                        // The same vertical-to-X and horizontal-to-Y mapping as the workshop
                        // preview in Draw.
                        if (!IsValidJobCell(new Vector3(workshopY, workshopX, 0) + m_ActionCell)) {
                            CloseDownAndStoreJobs();
                            return;
                        }
                    }
                }

                // build it
                CanAddJob(m_ActionCell);
                CloseDownAndStoreJobs();

            // Area jobs handled by the job board as a group
            } else if (m_MouseAction == GameLibrary.JobType.BuildWallArea ||
                       m_MouseAction == GameLibrary.JobType.Mine ||
                       m_MouseAction == GameLibrary.JobType.DigHole) {

                // Mining, digging and wall areas go to the job board as one rectangle on the
                // anchor level. Only the wall area carries a construction, an orientation and
                // materials, and it is placed as BuildWall jobs.
                Rectangle selection = new Rectangle((int)m_BottomCorner.X, 
                                                    (int)m_BottomCorner.Y, 
                                                    (int)(m_TopCorner.X - m_BottomCorner.X), 
                                                    (int)(m_TopCorner.Y - m_BottomCorner.Y));

                if (m_MouseAction == GameLibrary.JobType.BuildWallArea) {
                    GnomanEmpire.Instance.Fortress.JobBoard.AddGroupJobs(selection, (int)m_TopCorner.Z, GameLibrary.JobType.BuildWall, m_StoredSubtype, m_StoredOrientation, GetJobComponentsForJob());
                } else {
                    GnomanEmpire.Instance.Fortress.JobBoard.AddGroupJobs(selection, (int)m_TopCorner.Z, m_MouseAction, "", default(GameLibrary.CameraOrientation), null);
                }

                CloseDownAndStoreJobs();

            // Cancel the proposed jobs in the selection
            } else if (m_MouseAction == GameLibrary.JobType.CancelJob) {

                Rectangle selection = new Rectangle((int)m_BottomCorner.X, 
                                                    (int)m_BottomCorner.Y, 
                                                    (int)(m_TopCorner.X - m_BottomCorner.X), 
                                                    (int)(m_TopCorner.Y - m_BottomCorner.Y));

                // Rows and columns run from Top to Bottom and from Left to Right inclusive, so
                // every cell of the box is visited. Each cell holding a proposed job has that job
                // removed.
                for (int iRectY = selection.Top; iRectY <= selection.Bottom; ++iRectY) {
                    for (int iRectX = selection.Left; iRectX <= selection.Right; ++iRectX) {
                        Vector3 vecCell = new Vector3(iRectX, iRectY, m_TopCorner.Z);
                        if (IsValidJobCell(vecCell)) {
                            MapCell iCellGround = GnomanEmpire.Instance.Map.GetCell(vecCell);
                            iCellGround.ProposedJob.RemoveJob();
                        }
                    }
                }

                CloseDownAndStoreJobs();

            // Spawn water
            } else if (m_MouseAction == GameLibrary.JobType.SpawnWater) {

                Rectangle selection = new Rectangle((int)m_BottomCorner.X, 
                                                    (int)m_BottomCorner.Y, 
                                                    (int)(m_TopCorner.X - m_BottomCorner.X), 
                                                    (int)(m_TopCorner.Y - m_BottomCorner.Y));

                for (int iRectY = selection.Top; iRectY <= selection.Bottom; ++iRectY) {
                    for (int iRectX = selection.Left; iRectX <= selection.Right; ++iRectX) {
                        Vector3 vecCell = new Vector3(iRectX, iRectY, m_TopCorner.Z);
                        // Each cell passing IsValidJobCell gets a new water entity spawned on it.
                        if (IsValidJobCell(vecCell)) {
                            Liquid wtr = new Liquid(vecCell, GameLibrary.Material.Water.ToString(), 0.01f, Vector3.Zero, true, false);
                            GnomanEmpire.Instance.EntityManager.SpawnEntity(wtr);
                        }
                    }
                }

                CloseDownAndStoreJobs();

            // Single cell jobs
            } else { 
                Camera camera = GnomanEmpire.Instance.Camera;
                InputManager input = GnomanEmpire.Instance.InputManager;

                // Walks from the action cell to the top corner on every axis, inclusive. In
                // ground-select mode, unless Up or Down is held, each cell is moved to the camera
                // level and then down to the ground, the same way Draw shows it.
                for (int iJobZ = (int)m_ActionCell.Z; iJobZ <= m_TopCorner.Z; ++iJobZ) {
                    for (int iJobY = (int)m_ActionCell.Y; iJobY <= m_TopCorner.Y; ++iJobY) {
                        for (int iJobX = (int)m_ActionCell.X; iJobX <= m_TopCorner.X; ++iJobX) {
                            Vector3 cell = new Vector3(iJobX, iJobY, iJobZ);

                            if (m_GroundSelect)
                                if (!input.IsDown(Keys.Up))
                                    if (!input.IsDown(Keys.Down)) {
                                        cell.Z = (int)camera.Level;
                                        cell = TransformCoordinate(cell);
                                    }

                            // The first cell CanAddJob refuses stops the whole walk. Jobs already
                            // placed on earlier cells stay on the board.
                            if (!CanAddJob(cell)) {
                                // Bail out of everything if there's a conflict
                                CloseDownAndStoreJobs();
                                return;
                            }
                        }
                    }
                }

                CloseDownAndStoreJobs();
            }
        }

        /// <summary>
        /// Returns false only when the cell fails IsValidJobCell. A valid cell returns true even
        /// when no job is added, for example a construction job with no materials picked. Most
        /// construction jobs rebuild m_StoredJobData from the current subtype and orientation, so a
        /// rotation made between clicks applies to the next job.
        /// </summary>
        private bool CanAddJob(Vector3 vec)
        {
            if (!IsValidJobCell(vec)) {
                return false;
            }

            GameDefs defs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;

            // Null unless a construction and one material per component have been picked. Every
            // construction case below then skips its job.
            List<JobComponent> components = GetJobComponentsForJob();

            switch (m_MouseAction) {
                case GameLibrary.JobType.ReplaceWall:
                {
                    if (components != null &&
                        components.Count > 0) {

                        // Each job gets new data with the orientation in force now, and one
                        // required component for each unit of material.
                        m_StoredJobData = new BuildConstructionJobData(m_StoredSubtype, m_StoredOrientation);
                        ReplaceWallJob ReplaceJob = new ReplaceWallJob(vec, m_StoredJobData as BuildConstructionJobData);

                        foreach (JobComponent iNeed in components) {
                            ReplaceJob.RequiredComponents.Add(iNeed);
                        }
                        GnomanEmpire.Instance.Fortress.JobBoard.AddJob(ReplaceJob);
                    }
                    break;
                }
                
                case GameLibrary.JobType.ReplaceFloor:
                {
                    if (components != null &&
                        components.Count > 0) {
                        m_StoredJobData = new BuildConstructionJobData(m_StoredSubtype, m_StoredOrientation);
                        ReplaceFloorJob ReplaceJob = new ReplaceFloorJob(vec, m_StoredJobData as BuildConstructionJobData);
                        foreach (JobComponent iNeed in components) {
                            ReplaceJob.RequiredComponents.Add(iNeed);
                        }
                        GnomanEmpire.Instance.Fortress.JobBoard.AddJob(ReplaceJob);
                    }
                    break;
                }
                
                case GameLibrary.JobType.Mine:
                {
                    // Mining and the other terrain jobs need no materials and are added as soon as
                    // the cell is valid.
                    GnomanEmpire.Instance.Fortress.JobBoard.AddJob(new MineJob(vec));
                    break;
                }
                
                case GameLibrary.JobType.MineStairsUp:
                {
                    MapCell wallCell = map.GetCell(vec);
                    
                    // The stair construction is chosen from the wall material of the mined cell
                    // itself.
                    GnomanEmpire.Instance.Fortress.JobBoard.AddJob(new MineStairsUp(vec, new BuildConstructionJobData(defs.TerrainSettings.MaterialToStairID(
                                                                         defs.MaterialFromIndex(wallCell.Wall)), m_StoredOrientation)));
                    break;
                }
                
                case GameLibrary.JobType.MineRampUp:
                {
                    GnomanEmpire.Instance.Fortress.JobBoard.AddJob(new MineRampUp(vec));
                    break;
                }
                
                case GameLibrary.JobType.DigHole:
                {
                    GnomanEmpire.Instance.Fortress.JobBoard.AddJob(new DigFloorJob(vec));
                    break;
                }
                
                case GameLibrary.JobType.DigRampDown:
                {
                    GnomanEmpire.Instance.Fortress.JobBoard.AddJob(new DigRampDownJob(vec));
                    break;
                }

                case GameLibrary.JobType.DigStairsDown:
                {
                    // This GetCell overload takes Z, Y and X in that order. The stair construction
                    // comes from the wall material of the cell at Z + 1.
                    MapCell wallCellup = map.GetCell((int)vec.Z + 1, (int)vec.Y, (int)vec.X);
                    
                    GnomanEmpire.Instance.Fortress.JobBoard.AddJob(new DigStairsDown(vec, 
                                                                                     new BuildConstructionJobData(
                                                                                        defs.TerrainSettings.MaterialToStairID(
                                                                                            defs.MaterialFromIndex(wallCellup.Wall)), 
                                                                                        m_StoredOrientation)));
                    break;
                }
                
                case GameLibrary.JobType.RemoveFloor:
                {
                    GnomanEmpire.Instance.Fortress.JobBoard.AddJob(new RemoveFloorJob(vec));
                    break;
                }

                case GameLibrary.JobType.RemoveRamp:
                {
                    GnomanEmpire.Instance.Fortress.JobBoard.AddJob(new FlattenJob(vec));
                    break;
                }
                
                case GameLibrary.JobType.FellTree:
                {
                    GnomanEmpire.Instance.Fortress.JobBoard.AddJob(new FellTreeJob(vec));
                    break;
                }

                case GameLibrary.JobType.CutClipping: {
                    GnomanEmpire.Instance.Fortress.JobBoard.AddJob(new TakeClippingJob(vec));
                    break;
                }
                
                case GameLibrary.JobType.PlantTree:
                {
                    // Planting needs materials as well, taken from the chosen construction's
                    // components.
                    if (components != null && components.Count > 0) {
                        PlantTreeJob PlantTree = new PlantTreeJob(vec);
                        foreach (JobComponent iNeed in components) {
                            PlantTree.RequiredComponents.Add(iNeed);
                        }
                        GnomanEmpire.Instance.Fortress.JobBoard.AddJob(PlantTree);
                    }
                    break;
                }
                case GameLibrary.JobType.Forage: {
                        GnomanEmpire.Instance.Fortress.JobBoard.AddJob(new ForageJob(vec));
                        break;
                    }

            // Building constructions

                case GameLibrary.JobType.BuildWallFloor:
                {
                    if (components != null &&
                        components.Count > 0) {
                         
                        m_StoredJobData = new BuildConstructionJobData(m_StoredSubtype, m_StoredOrientation);
                        BuildWallFloorJob wallFloorJob = new BuildWallFloorJob(vec, m_StoredJobData as BuildConstructionJobData);
                        // This job type takes the whole component list in one call instead of one
                        // component at a time.
                        wallFloorJob.AddComponents(components);
                        GnomanEmpire.Instance.Fortress.JobBoard.AddJob(wallFloorJob);
                    }
                    break;
                }

                case GameLibrary.JobType.FillHole: {
                        if (components != null &&
                        components.Count > 0) {

                            m_StoredJobData = new BuildConstructionJobData(m_StoredSubtype, m_StoredOrientation);
                            FillHoleJob fillHoleJob = new FillHoleJob(vec, m_StoredJobData as BuildConstructionJobData);
                            foreach (JobComponent component in components) {
                                fillHoleJob.RequiredComponents.Add(component);
                            }
                            GnomanEmpire.Instance.Fortress.JobBoard.AddJob(fillHoleJob);
                        }
                        break;
                }

                case GameLibrary.JobType.BuildFloor:
                {
                    if (components != null &&
                        components.Count > 0) {

                        m_StoredJobData = new BuildConstructionJobData(m_StoredSubtype, m_StoredOrientation);
                        BuildFloorJob floorJob = new BuildFloorJob(vec, m_StoredJobData as BuildConstructionJobData, true);
                        foreach (JobComponent iNeed in components) {
                            floorJob.RequiredComponents.Add(iNeed);
                        }
                        GnomanEmpire.Instance.Fortress.JobBoard.AddJob(floorJob);
                    }
                    break;
                }

                // Floor stairs and plain stairs up share one job type.
                case GameLibrary.JobType.BuildFloorStairsUp:
                case GameLibrary.JobType.BuildStairsUp:
                {
                    if (components != null &&
                        components.Count > 0) {
                        m_StoredJobData = new BuildConstructionJobData(m_StoredSubtype, m_StoredOrientation);
                        BuildFloorStairsUpJob stairsUpJob = new BuildFloorStairsUpJob(vec, m_StoredJobData as BuildConstructionJobData);
                        stairsUpJob.AddComponents(components);
                        GnomanEmpire.Instance.Fortress.JobBoard.AddJob(stairsUpJob);
                    }
                    break;
                }
                
                case GameLibrary.JobType.BuildStairsDown:
                {
                    if (components != null &&
                        components.Count > 0) {
                        m_StoredJobData = new BuildConstructionJobData(m_StoredSubtype, m_StoredOrientation);
                        BuildStairsDownJob stairsDownJob = new BuildStairsDownJob(vec, m_StoredJobData as BuildConstructionJobData);
                        foreach (JobComponent iNeed in components) {
                            stairsDownJob.RequiredComponents.Add(iNeed);
                        }
                        GnomanEmpire.Instance.Fortress.JobBoard.AddJob(stairsDownJob);
                    }
                    break;
                }
                
                case GameLibrary.JobType.BuildScaffolding:
                {
                    if (components != null &&
                        components.Count > 0) {
                        
                        m_StoredJobData = new BuildConstructionJobData(m_StoredSubtype, m_StoredOrientation);
                        BuildScaffoldingJob scaffoldingJob = new BuildScaffoldingJob(vec, m_StoredJobData as BuildConstructionJobData, true);
                        foreach (JobComponent iNeed in components) {
                            scaffoldingJob.RequiredComponents.Add(iNeed);
                        }
                        GnomanEmpire.Instance.Fortress.JobBoard.AddJob(scaffoldingJob);
                    }
                    break;
                }

                case GameLibrary.JobType.BuildRampUp:
                {
                    if (components != null &&
                        components.Count > 0) {
                        m_StoredJobData = new BuildConstructionJobData(m_StoredSubtype, m_StoredOrientation);
                        BuildRampUpJob rampUpJob = new BuildRampUpJob(vec, m_StoredJobData as BuildConstructionJobData);
                        foreach (JobComponent iNeed in components) {
                            rampUpJob.RequiredComponents.Add(iNeed);
                        }
                        GnomanEmpire.Instance.Fortress.JobBoard.AddJob(rampUpJob);
                    }
                    break;
                }
                
                case GameLibrary.JobType.BuildRampDown:
                {
                    if (components != null &&
                        components.Count > 0) {
                        m_StoredJobData = new BuildConstructionJobData(m_StoredSubtype, m_StoredOrientation);
                        BuildRampDownJob rampDownJob = new BuildRampDownJob(vec, m_StoredJobData as BuildConstructionJobData);
                        foreach (JobComponent iNeed in components) {
                            rampDownJob.RequiredComponents.Add(iNeed);
                        }
                        GnomanEmpire.Instance.Fortress.JobBoard.AddJob(rampDownJob);
                    }
                    break;
                }

                case GameLibrary.JobType.BuildDoor:
                {
                    if (components != null &&
                        components.Count > 0) {
                        // A door takes the subtype directly and gets no job data or orientation.
                        BuildDoorJob doorJob = new BuildDoorJob(vec, m_StoredSubtype);
                        foreach (JobComponent iNeed in components) {
                            doorJob.RequiredComponents.Add(iNeed);
                        }
                        GnomanEmpire.Instance.Fortress.JobBoard.AddJob(doorJob);
                    }
                    break;
                }

                case GameLibrary.JobType.BuildTrough:
                {
                    if (components != null &&
                        components.Count > 0) {
                        m_StoredJobData = new BuildConstructionJobData(m_StoredSubtype, m_StoredOrientation);
                        BuildTroughJob troughJob = new BuildTroughJob(vec, m_StoredJobData as BuildConstructionJobData);
                        foreach (JobComponent iNeed in components) {
                            troughJob.RequiredComponents.Add(iNeed);
                        }
                        GnomanEmpire.Instance.Fortress.JobBoard.AddJob(troughJob);
                    }
                    break;
                }
                
                case GameLibrary.JobType.BuildWell:
                {
                    if (components != null &&
                        components.Count > 0) {
                        m_StoredJobData = new BuildConstructionJobData(m_StoredSubtype, m_StoredOrientation);
                        BuildWellJob wellJob = new BuildWellJob(vec, m_StoredJobData as BuildConstructionJobData);
                        foreach (JobComponent iNeed in components) {
                            wellJob.RequiredComponents.Add(iNeed);
                        }
                        GnomanEmpire.Instance.Fortress.JobBoard.AddJob(wellJob);
                    }
                    break;
                }
                
                // All remaining construction jobs
                
                case GameLibrary.JobType.BuildWall:
                {
                    if (components != null &&
                        components.Count > 0) {
                        m_StoredJobData = new BuildConstructionJobData(m_StoredSubtype, m_StoredOrientation);
                        BuildConstructionJob constructionJob = new BuildConstructionJob(vec, m_StoredJobData as BuildConstructionJobData);
                        foreach (JobComponent iNeed in components) {
                            constructionJob.RequiredComponents.Add(iNeed);
                        }
                        GnomanEmpire.Instance.Fortress.JobBoard.AddJob(constructionJob);
                    }
                    break;
                }
                
                case GameLibrary.JobType.BuildFurniture:
                {
                    if (components != null &&
                        components.Count > 0) {
                        m_StoredJobData = new BuildConstructionJobData(m_StoredSubtype, m_StoredOrientation);
                        BuildConstructionJob constructionJob = new BuildConstructionJob(vec, m_StoredJobData as BuildConstructionJobData);
                        foreach (JobComponent iNeed in components) {
                            constructionJob.RequiredComponents.Add(iNeed);
                        }
                        GnomanEmpire.Instance.Fortress.JobBoard.AddJob(constructionJob);
                    }
                    break;
                }
                
                case GameLibrary.JobType.BuildMechanism:
                {
                    if (components != null &&
                        components.Count > 0) {
                        // The mechanism ID is carried over from the current data, which must be
                        // BuildMechanismJobData, together with the current orientation.
                        m_StoredJobData = new BuildMechanismJobData((m_StoredJobData as BuildMechanismJobData).MechanismID, m_StoredOrientation);
                        BuildMechanismJob mechanismJob = new BuildMechanismJob(vec, m_StoredJobData as BuildMechanismJobData);
                        foreach (JobComponent iNeed in components) {
                            mechanismJob.RequiredComponents.Add(iNeed);
                        }
                        GnomanEmpire.Instance.Fortress.JobBoard.AddJob(mechanismJob);
                    }
                    break;
                }
                
                case GameLibrary.JobType.BuildWorkshop:
                {
                    if (components != null &&
                        components.Count > 0) {

                        // The stored workshop data is left unchanged. The job gets its own data
                        // with the same workshop and the current orientation.
                        BuildWorkshopJobData jobdata = m_StoredJobData as BuildWorkshopJobData;
                        BuildWorkshopJob workshopJob = new BuildWorkshopJob(vec, 
                                                                                       new BuildWorkshopJobData(
                                                                                            jobdata.WorkshopID, 
                                                                                            m_StoredOrientation));
                        foreach (JobComponent iNeed in components) {
                            workshopJob.RequiredComponents.Add(iNeed);
                        }
                        GnomanEmpire.Instance.Fortress.JobBoard.AddJob(workshopJob);
                    }
                    break;
                }

                // Deconstruction
                case GameLibrary.JobType.Deconstruct: {
                        MapCell cell = map.GetCell(vec);
                        
                        // For a workshop cell, the job targets the workshop's own position. It is
                        // added only when that position was clicked or the clicked cell has no
                        // proposed job yet. Any other built thing is deconstructed at the clicked
                        // cell.
                        if (cell.EmbeddedWall is Workshop) {
                            // Center tile clicked, or a workshop tile without a proposed job
                            if (cell.EmbeddedWall.Position == vec || cell.ProposedJob == null) {
                                GnomanEmpire.Instance.Fortress.JobBoard.AddJob(new DeconstructJob(cell.EmbeddedWall.Position));
                            }
                            
                        // Tile without a workshop
                        } else {
                            GnomanEmpire.Instance.Fortress.JobBoard.AddJob(new DeconstructJob(vec));
                        }

                        break;
                    }

            case GameLibrary.JobType.AttackOrder: {
                GnomanEmpire.Instance.Fortress.JobBoard.AddJob(new AttackOrder(vec));
                break;
                    }

                case GameLibrary.JobType.CleanFloor: {
                        GnomanEmpire.Instance.Fortress.JobBoard.AddJob(new ClearTileJob(vec));
                        break;
                    }
            }

            return true;
        }

        /// <summary>
        /// Counts the cells of the box, on the anchor level, that pass IsValidJobCell. Corners
        /// (2,3) and (4,3) check three cells. Ground select is not applied here.
        /// </summary>
        public uint NumJobsInSelection()
        {
            uint NumJobsList = 0;

            Rectangle r = new Rectangle((int)m_BottomCorner.X, 
                                        (int)m_BottomCorner.Y, 
                                        (int)(m_TopCorner.X - m_BottomCorner.X), 
                                        (int)(m_TopCorner.Y - m_BottomCorner.Y));

            for (int iJobY = r.Top; iJobY <= r.Bottom; ++iJobY) {
                for (int iJobX = r.Left; iJobX <= r.Right; ++iJobX) {
                    
                    Vector3 cell = new Vector3(iJobX, iJobY, m_TopCorner.Z);
                    
                    if (IsValidJobCell(cell)) {
                        ++NumJobsList;
                    }
                }
            }
            return NumJobsList;
        }

        /// <summary>
        /// Expands the chosen construction's components into one entry per unit, each carrying the
        /// material picked for that component.
        /// </summary>
        private List<JobComponent> GetJobComponentsForJob()
        {
            // Null when no materials or no construction have been chosen, and CanAddJob then adds
            // no construction job.
            if (m_ListMaterials == null || m_StoredSubtype == "") {
                return null;
            }

            GameDefs defs = GnomanEmpire.Instance.GameDefs;
            // Components are read from the construction picked in the chooser, not from the tool's
            // job data.
            ConstructionDef cDef = defs.ConstructionDef(m_StoredSubtype);
            List<JobComponent> needsList = new List<JobComponent>();
            
            // One material must have been picked for each component
            if (cDef.Components.Length != m_ListMaterials.Count) {
                return null; 
            }

            for (int i = 0; i < cDef.Components.Length; ++i) {

                string idDesired = cDef.Components[i].ItemID;
                string mat = m_ListMaterials[i];
                
                // Component i is repeated Quantity times. Two components needing 2 and 1 units,
                // with materials m0 and m1, give (item0, m0), (item0, m0), (item1, m1). A quantity
                // of 0 adds nothing.
                for (int qty = 0; qty < cDef.Components[i].Quantity; ++qty) {
                    needsList.Add(new JobComponent(idDesired, mat));
                }
            }

            return needsList;
        }

        /// <summary>
        /// Opens the build chooser with the constructions this tool can use. That is the single
        /// construction behind a wall, fill, mechanism or workshop job; the unlocked furniture from
        /// the job setting; or the job setting's own list for other tools. A tool with nothing to
        /// choose opens no window.
        /// </summary>
        private void ShowBuildChoices()
        {
            if (m_MouseAction == GameLibrary.JobType.BuildWallFloor) {
                var construction = m_StoredJobData as BuildConstructionJobData;

                var lstConstructions = new List<string>();
                lstConstructions.Add(construction.ConstructionID);

                ShowBuildChoices(lstConstructions);
                return;

            } else if (m_MouseAction == GameLibrary.JobType.FillHole) {

                var construction = m_StoredJobData as BuildConstructionJobData;

                var lstConstructions = new List<string>();
                lstConstructions.Add(construction.ConstructionID);

                ShowBuildChoices(lstConstructions);
                return;

            } else if (m_MouseAction == GameLibrary.JobType.BuildMechanism) {

                var data = m_StoredJobData as BuildMechanismJobData;
                MechanismDef mechanismDef = GnomanEmpire.Instance.GameDefs.MechanismDef(data.MechanismID);

                var lstConstructions = new List<string>();
                lstConstructions.Add(mechanismDef.ConstructionID);

                ShowBuildChoices(lstConstructions);
                return;

            } else if (m_MouseAction == GameLibrary.JobType.BuildWorkshop) {

                var data = m_StoredJobData as BuildWorkshopJobData;
                WorkshopDef workshopDef = GnomanEmpire.Instance.GameDefs.WorkshopDef(data.WorkshopID);

                var lstConstructions = new List<string>();
                lstConstructions.Add(workshopDef.ConstructionID);

                ShowBuildChoices(lstConstructions);
                return;
            }

            // A construction picked from the right-click menu is placed as picked, facing the
            // way its placement chose.
            else if (m_MouseAction == GameLibrary.JobType.BuildFurniture && m_StoredJobData is BuildConstructionJobData) {
                var construction = m_StoredJobData as BuildConstructionJobData;
                // The stored orientation is taken from the data, so placement starts facing that
                // way unless it is rotated later.
                m_StoredOrientation = construction.Orientation;

                var lstConstructions = new List<string>();
                lstConstructions.Add(construction.ConstructionID);

                ShowBuildChoices(lstConstructions);
                return;
            }

            // Only offer constructions whose blueprint is unlocked
            else if (m_MouseAction == GameLibrary.JobType.BuildFurniture) {
                var lstConstructions = new List<string>();
                GameDefs defs = GnomanEmpire.Instance.GameDefs;
                BlueprintManager bm = GnomanEmpire.Instance.Fortress.BlueprintManager;

                JobSetting js = GnomanEmpire.Instance.GameDefs.JobSettings.GetJobSetting(m_MouseAction);

                if (js != null) {
                    if (js.ConstructionIDs.Count > 0) {
                        foreach (string constructionID in js.ConstructionIDs) {
                            ConstructionDef cDef = defs.ConstructionDef(constructionID);

                            // Constructions whose blueprint is not unlocked are left out. If none
                            // remain, the tool is dropped instead of opening an empty chooser.
                            if (bm.UnlockedBlueprint(cDef.BlueprintID)) {
                                lstConstructions.Add(constructionID);
                            }
                        }
                    }
                }

                if (lstConstructions.Count > 0) {
                    ShowBuildChoices(lstConstructions);
                } else {
                    ClearSelectionManager();
                }
            } else {
                JobSetting js = GnomanEmpire.Instance.GameDefs.JobSettings.GetJobSetting(m_MouseAction);
                if (js != null) {
                    if (js.ConstructionIDs.Count > 0) {
                        ShowBuildChoices(js.ConstructionIDs);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the chooser as a HUD window and listens for it closing, so a chooser closed
        /// without a pick drops the tool.
        /// </summary>
        private void ShowBuildChoices(List<string> jobNameList)
        {
            // Show the build chooser windows
            BuildConstructionUI BuildMenu = new BuildConstructionUI(GnomanEmpire.Instance.GuiManager.Manager, jobNameList, 4);
            BuildMenu.Closing += new Game.GUI.Controls.WindowClosingEventHandler(build_menu_Closing);
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(BuildMenu, true);
        }

        void build_menu_Closing(object sender, Game.GUI.Controls.WindowClosingEventArgs e)
        {
            // An empty subtype when the chooser closes means nothing was picked, so the tool is
            // cleared. Otherwise the tool stays for placing.
            if (m_StoredSubtype == "") {
                ClearSelectionManager();
            }
        }

        /// <summary>
        /// Opens the tile view for a cell, lined up against the right edge of the screen inside its
        /// own right margin. A null cell opens nothing.
        /// </summary>
        private void ShowTileView(MapCell cell)
        {
            if (cell == null) {
                return;
            }
            GuiManager guiMan = GnomanEmpire.Instance.GuiManager;
            ViewTileUI TileView = new ViewTileUI(guiMan.Manager, cell);
            TileView.Left = guiMan.Manager.ScreenWidth - TileView.Width - TileView.Margins.Right;
            guiMan.HUD.ShowWindow(TileView, true);
        }

        /// <summary>
        /// Converts the mouse position to a cell on the camera's level. With snap to ground, or
        /// while Left Alt is held, it picks the ground cell under the mouse instead, passing
        /// ShouldRampHover and ShouldStairsHover as PickCellToGround's two flags.
        /// </summary>
        private Microsoft.Xna.Framework.Vector3 GetCellCoordinatesFromMousePosition()
        {
            InputManager input = GnomanEmpire.Instance.InputManager;
            Camera camera = GnomanEmpire.Instance.Camera;

            Vector2 mousePos = input.MousePosition;
            Vector3 cell = new Vector3(camera.ScreenCoordsToIsoMapIndex(new Vector2(mousePos.X, mousePos.Y)), (int)camera.Level);

            if (m_SnapToGround || input.IsDown(Keys.LeftAlt)) {

                cell = camera.PickCellToGround(ShouldRampHover(), ShouldStairsHover());
            }

            return cell;
        }

        /// <summary>
        /// True for the tools that mine or build ramps.
        /// </summary>
        private Boolean ShouldRampHover() {
            if (m_MouseAction == GameLibrary.JobType.MineRampUp ||
                m_MouseAction == GameLibrary.JobType.BuildRampUp ||
                m_MouseAction == GameLibrary.JobType.BuildRampDown) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True for the tools that mine or build stairs going up.
        /// </summary>
        private Boolean ShouldStairsHover()
        {
            if (m_MouseAction == GameLibrary.JobType.MineStairsUp ||
                m_MouseAction == GameLibrary.JobType.BuildFloorStairsUp ||
                m_MouseAction == GameLibrary.JobType.BuildStairsUp) {
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Ends an applied action. After a drag, the tool is dropped entirely; after a click, only
        /// the selection ends and the tool stays for the next one.
        /// </summary>
        private void CloseDownAndStoreJobs()
        {
            if (m_Dragging) {
                ClearSelectionManager();
            } else {
                SelectionManagerHasNoActions();
            }
        }

        #endregion

        #endregion
    }
}
