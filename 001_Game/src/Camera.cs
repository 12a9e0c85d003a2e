using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using System.IO;

using GameLibrary;

using Game.Common;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    /// <summary>
    /// Represents an overhead view of the game world.
    /// </summary>
    public sealed class Camera
    {
        #region Attributes

        /// <summary>
        /// The position of the screen in the game world.
        /// </summary>
        private Vector2 position = new Vector2(50, 50);

        /// <summary>
        /// The z-index of the current view.  Also determines the ground layer.
        /// </summary>
        private GameProperty<int> mLevel = new GameProperty<int>(3);

        /// <summary>
        /// The camera's transform matrix.
        /// </summary>
        private Matrix transform = new Matrix();
        
        /// <summary>
        /// The level of player zoom that is wanted.
        /// </summary>
        private int desiredZoomIdx = 4;
        
        /// <summary>
        /// Zoom bounds over which AudioManager fades sound effects, and the quietest share kept.
        /// </summary>
        public const float ZOOM_NEAR_INITIAL = 0.7f;
        public const float ZOOM_NEAR_FINAL = 0.2f;
        public const float ZOOM_FAR_INITIAL = 3.0f;
        public const float ZOOM_FAR_FINAL = 5.0f;
        public const float MIN_SFX_VOLUME_NEAR = 0.25f;
        public const float MIN_SFX_VOLUME_FAR = 0.25f;

        /// <summary>
        /// Zoom levels.
        /// </summary>
        private float[] zoomLvls =
            {
                0.2f,
                0.3f,
                0.5f,
                0.7f,
                1.0f,
                1.2f,
                1.5f,
                2.0f,
                3.0f,
                4.0f,
                5.0f,
            };

        /// <summary>
        /// The current zoom factor of the camera.
        /// </summary>
        private float zoom = 1.0f;

        /// <summary>
        /// The current orientation of the camera.
        /// </summary>
        private CameraOrientation orientation = CameraOrientation.FrontLeft;

        /// <summary>
        /// An entity being followed by the camera.
        /// </summary>
        private GameEntity followTarget = null;
#endregion
        #region Serialization
        
        public Camera()
        {
                
        }

        /// <summary>
        /// Reads the camera data from the given stream.
        /// </summary>
        /// <param name="reader">The reader from which to read from.</param>
        public Camera(BinaryReader reader)
        {
            // Fields are read in exactly the order Serialize writes them: X, Y, level, zoom index,
            // zoom, orientation. Changing either side alone breaks existing saves.
            this.position = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            this.mLevel = new GameProperty<int>(reader.ReadInt32());
            this.transform = new Matrix();
            // A saved index larger than the table is cut to the last entry so ZoomX cannot index
            // past the array. Negative values are not clamped here.
            desiredZoomIdx = Math.Min(reader.ReadInt32(), this.zoomLvls.Length - 1);
            this.zoom = reader.ReadSingle();
            this.orientation = (CameraOrientation)reader.ReadInt32();
            // The follow target is not saved, so a loaded camera always starts free.
            this.followTarget = null;
        }

        /// <summary>
        /// Writes the camera data to the given stream.
        /// </summary>
        /// <param name="writer">The writer to write to.</param>
        public void Serialize(BinaryWriter writer)
        {
            // Write order must match the BinaryReader constructor field for field.
            writer.Write(this.position.X);
            writer.Write(this.position.Y);
            writer.Write(this.mLevel.Value);
            writer.Write(desiredZoomIdx);
            writer.Write(this.zoom);
            writer.Write((int)this.orientation);
        }
        #endregion
        #region Methods

        /// <summary>
        /// Updates the current transformation matrix of the camera.
        /// </summary>
        public void Update(float dt)
        {
            // Input is read only while the game window is active, but the transform is still
            // rebuilt every frame so zoom easing and follow continue.
            if (GnomanEmpire.Instance.IsActive)
            {
                this.UpdateInput(dt);
            }
            this.UpdateTransform(dt);
        }

        /// <summary>
        /// Updates the camera's panning and zooming based off of player input.
        /// </summary>
        /// <param name="dt">The time that has elapsed since the last update.</param>
        private void UpdateInput(float dt)
        {
            // When the mouse is over GUI, all camera input is skipped, including keyboard panning,
            // zoom and rotation.
            if (GnomanEmpire.Instance.GuiManager.MouseOver)
            {
                return;
            }

            var inputManager = GnomanEmpire.Instance.InputManager;
            var settings = GnomanEmpire.Instance.Settings;

            // Kept to detect any pan this frame so the HUD window can be closed below.
            Vector2 oldPos = position;

            if (inputManager.IsActionFired(KeyboardActions.Pan_Right))
            {
                // Speed is divided by zoom so the view moves at the same screen speed at every
                // zoom. For example dt 0.016 at zoom 2 moves 16 world units, and at zoom 0.5 moves
                // 64.
                this.position.X += dt * 2000 / this.zoom;
                this.followTarget = null;
            }
            else if (inputManager.IsActionFired(KeyboardActions.Pan_Left))
            {
                this.position.X -= dt * 2000 / this.zoom;
                this.followTarget = null;
            }

            if (inputManager.IsActionFired(KeyboardActions.Pan_Up))
            {
                this.position.Y -= dt * 2000 / this.zoom;
                this.followTarget = null;
            }
            else if (inputManager.IsActionFired(KeyboardActions.Pan_Down))
            {
                this.position.Y += dt * 2000 / this.zoom;
                this.followTarget = null;
            }

            Map map = GnomanEmpire.Instance.Map;

            if (inputManager.IsPressed(MouseButtons.Left))
            {
                // A left click only writes the mouse position and the picked isometric index to
                // the console; it does not move the camera.
                Vector2 index = this.ScreenCoordsToIsoMapIndex(inputManager.MousePosition);
                Console.WriteLine("{0}, {1}, {2}, {3}", inputManager.MouseX, inputManager.MouseY, index.X, index.Y);
            }

            //Only use mouse to move camera if tile selection manager is not using it
            if (GnomanEmpire.Instance.Region.TileSelectionManager.AutoScrollWindow())
            {
                Vector2 p = inputManager.MousePosition;
                Rectangle r = new Rectangle(0, 0, settings.ScreenWidth, settings.ScreenHeight);
                // The edge scroll band is 2% of the screen, for example 38.4 pixels on a 1920 wide
                // screen.
                float rWidth = r.Width * 0.02f;
                float rHeight = r.Height * 0.02f;

                if (p.X > r.Right - rWidth)
                {
                    this.position.X += dt * 2000 / this.zoom;
                    this.followTarget = null;
                }
                else if (p.X < r.Left + rWidth)
                {
                    this.position.X -= dt * 2000 / this.zoom;
                    this.followTarget = null;
                }

                if (p.Y < r.Top + rHeight)
                {
                    this.position.Y -= dt * 2000 / this.zoom;
                    this.followTarget = null;
                }
                else if (p.Y > r.Bottom - rHeight)
                {
                    this.position.Y += dt * 2000 / this.zoom;
                    this.followTarget = null;
                }
            }
            else if (!GnomanEmpire.Instance.Region.TileSelectionManager.HasFocus && (inputManager.IsDown(MouseButtons.Middle) || inputManager.IsDown(MouseButtons.Right)))
            {
                // The mouse delta is divided by zoom so the map stays under the cursor while
                // dragging. It is subtracted because the view moves opposite to the drag.
                var ds = inputManager.MouseDelta;
                this.position.X -= ds.X / this.zoom;
                this.position.Y -= ds.Y / this.zoom;
                this.followTarget = null;
            }

            var gm = GnomanEmpire.Instance.GuiManager;
            // Any pan from keys, edge scroll or drag closes the HUD window.
            if (oldPos != this.position)
            {
                if (gm.HUD != null)
                {
                    gm.HUD.CloseWindow();
                }
            }

            if (inputManager.IsActionFired(KeyboardActions.Zoom_In))
            {
                // The lower bound is 1, not 0, because UpdateTransform reads
                // zoomLvls[desiredZoomIdx - 1] when easing in.
                desiredZoomIdx = MathHelper.Clamp(desiredZoomIdx + 1, 1, this.zoomLvls.Length - 1);
            }
            else if (inputManager.IsActionFired(KeyboardActions.Zoom_Out))
            {
                desiredZoomIdx = MathHelper.Clamp(desiredZoomIdx - 1, 1, this.zoomLvls.Length - 1);
            }
            else if (inputManager.IsActionFired(KeyboardActions.Scroll_Up))
            {
                // Level is only clamped to the map depth later in UpdateTransform, and only when
                // nothing is followed.
                this.Level.Value += 1;
                this.followTarget = null;
            }
            else if (inputManager.IsActionFired(KeyboardActions.Scroll_Down))
            {
                this.Level.Value -= 1;
                this.followTarget = null;
            }

            // With Alt held the wheel zooms. Without Alt the wheel changes the level, with wheel
            // down raising the level value.
            if (inputManager.IsDown(Keys.LeftAlt))
            {
                if (inputManager.MouseWheelDelta > 0)
                {
                    desiredZoomIdx = MathHelper.Clamp(desiredZoomIdx + 1, 1, this.zoomLvls.Length - 1);
                }
                else if (inputManager.MouseWheelDelta < 0)
                {
                    desiredZoomIdx = MathHelper.Clamp(desiredZoomIdx - 1, 1, this.zoomLvls.Length - 1);
                }
            }
            else if (inputManager.MouseWheelDelta < 0)
            {
                this.Level.Value += 1;
                this.followTarget = null;
            }
            else if (inputManager.MouseWheelDelta > 0)
            {
                this.Level.Value -= 1;
                this.followTarget = null;
            }

            if (inputManager.IsActionFired(KeyboardActions.Rotate_Counter_Clockwise))
            {
                RotateCamera(false);
            }
            else if (inputManager.IsActionFired(KeyboardActions.Rotate_Clockwise))
            {
                RotateCamera();
            }
        }

        /// <summary>
        /// Updates the camera's transformation matrix.
        /// </summary>
        /// <param name="dt">The time that has elapsed since the last update.</param>
        private void UpdateTransform(float dt)
        {
            var map = GnomanEmpire.Instance.Map;

            // Zoom eases toward the desired level instead of jumping to it. Within 0.005 it snaps,
            // so the easing cannot creep forever.
            float zoomChange = this.ZoomX() - this.zoom;
            if(Math.Abs(zoomChange) < 0.005f)
            {
                this.zoom = this.ZoomX();
            }
            else
            {
                if (zoomChange > 0)
                {
                    // Zooming in eases at 12 per second, zooming out at 8. The clamp to the
                    // desired value stops overshoot on a long frame. For example zoom 1.0 toward
                    // 1.2 with dt 0.016 gives 1.0 + 0.2 * 0.016 * 12 = 1.0384.
                    this.zoom = MathHelper.Clamp(this.zoom + (zoomChange * dt) * 12, zoomLvls[this.desiredZoomIdx - 1], this.ZoomX());
                }
                else
                {
                    this.zoom = MathHelper.Clamp(this.zoom + (zoomChange * dt) * 8, this.ZoomX(), zoomLvls[this.desiredZoomIdx + 1]);
                }
            }

            // Taken after the zoom update so the centring offset matches this frame's zoom.
            Vector2 screenCenter = ZoomCorrection();

            if (this.followTarget != null)
            {
                // While following, position comes from the target, and the map bounds and level
                // clamps below are not applied.
                this.MoveTo(this.followTarget.Position, false);
            }
            else 
            {
                Vector2 tSize = map.TileSet.mTileSize;
                // Horizontal bounds are symmetric around zero because isometric X runs negative
                // for cells with Y greater than X. The 0.75 factor leaves part of the map width as
                // margin.
                float mapSizeOffset = map.mMapWidth * tSize.X * 0.75f;
                this.position.X = MathHelper.Clamp(this.position.X, -mapSizeOffset, mapSizeOffset);
                this.position.Y = MathHelper.Clamp(this.position.Y, 0, map.mMapHeight * tSize.Y);
                // Level is kept within 0 to mMapDepth - 1.
                this.mLevel.Value = MathHelper.Clamp((int)this.mLevel, 0, map.mMapDepth - 1);
            }

            // At exactly zoom 1 the position is truncated to whole pixels so tiles land on whole
            // pixels.
            if (zoom == 1)
            {
                position.X = (int)this.position.X;
                position.Y = (int)this.position.Y;
            }

            // XNA multiplies row vectors, so the translation is applied before the scale. World
            // point minus position plus half a screen in world units, then scaled, gives screen
            // pixels.
            this.transform =
                Matrix.CreateTranslation(
                    new Vector3(
                    -this.position + screenCenter,
                    0)) *
                Matrix.CreateScale(
                    new Vector3(
                        this.zoom, 
                        this.zoom, 
                        1));
        }

        /// <summary>
        /// Minimum possible range of tiles visible in the current camera view.
        /// </summary>
        /// <returns>A rectangle.</returns>
        public Rectangle TileRange()
        {
            Map map = GnomanEmpire.Instance.Map;
            if (map == null)
            {
                return new Rectangle(0, 0, 0, 0);
            }
            Vector2 screenCenter = this.ZoomCorrection();
            Vector2 tileSize = map.TileSet.mTileSize;

            //Cast all of the positions to Int32.
            Vector2 topLeft = new Vector2(((int)this.position.X) - screenCenter.X,
                                          ((int)this.position.Y) - screenCenter.Y);
            // Integer division truncates toward zero, so for negative coordinates the bound rounds
            // up rather than down.
            int rangeLeftBound = (int)(topLeft.X / tileSize.X);
            int rangeTopBound = (int)(topLeft.Y / tileSize.Y);

            Vector2 bottomRight = new Vector2(((int)this.position.X) + screenCenter.X,
                                              ((int)this.position.Y) + screenCenter.Y);
            // One is added when the edge falls exactly on a tile boundary, so the tile starting
            // there is counted.
            int rangeRightBound = (int)(bottomRight.X / tileSize.X) + (bottomRight.X % tileSize.X == 0 ? 1 : 0);
            int rangeBottomBound = (int)(bottomRight.Y / tileSize.Y) + (bottomRight.Y % tileSize.Y == 0 ? 1 : 0);

            return new Rectangle(rangeLeftBound, rangeTopBound,
                rangeRightBound - rangeLeftBound, rangeBottomBound - rangeTopBound);
        }

        /// <summary>
        /// A safety adjusted range of tiles visible in the current camera view.
        /// The range never exceeds the size of the map.
        /// It also does not take into account any one layer, instead targeting the entire map.
        /// </summary>
        /// <returns>A rectangle.</returns>
        public Rectangle SafeTileRange()
        {
            var map = GnomanEmpire.Instance.Map;
            Rectangle safeRect = this.TileRange();
            // Clamps the origin to the map. Width and height are then capped at the map size but
            // are not reduced when X or Y was raised.
            safeRect.X = Math.Max(0, safeRect.X);
            safeRect.Y = Math.Max(0, safeRect.Y);
            safeRect.Width = Math.Min(safeRect.Right - safeRect.Left, map.mMapWidth);
            safeRect.Height = Math.Min(safeRect.Bottom - safeRect.Top, map.mMapHeight);
            return safeRect;
        }

        /// <summary>
        /// The range of isometric map indices found at the corners of the screen.
        /// </summary>
        /// <returns>A rectangle.</returns>
        public Rectangle SafeIsometricTileRange()
        {
            var map = GnomanEmpire.Instance.Map;

            if (map == null)
            {
                return new Rectangle(0, 0, 0, 0);
            }

            GameSettings settings = GnomanEmpire.Instance.Settings;

            // Gets the tiles that are visible around the view window and updates the update region to reflect the ones that
            // are the top, bottom left, and right

            Vector2[] bounds = new Vector2[]
                {
                    this.ScreenCoordsToIsoMapIndex(new Vector2(0, 0)), //Top
                    this.ScreenCoordsToIsoMapIndex(new Vector2(settings.ScreenWidth, 0)), //Right
                    this.ScreenCoordsToIsoMapIndex(new Vector2(0, settings.ScreenHeight)), //Left
                    this.ScreenCoordsToIsoMapIndex(new Vector2(settings.ScreenWidth, settings.ScreenHeight)), //Bottom
                };

            // Starting at zero means the result always contains the origin, even when all four
            // corners lie on one side of it.
            int left = 0;
            int top = 0;
            int right = 0;
            int bottom = 0;

            foreach (Vector2 pos in bounds)
            {
                // Takes min and max over the four screen corners, because after rotation any
                // corner may give the extreme index.
                if (pos.X < left) left = (int)pos.X;
                if (pos.Y < top) top = (int)pos.Y;
                if (pos.X > right) right = (int)pos.X;
                if (pos.Y > bottom) bottom = (int)pos.Y;
            }

            Rectangle safeRect = new Rectangle(left, top, right - left, bottom - top);

            return safeRect;
        }

        /// <summary>
        /// Transforms coordinates on the screen to map coordinates.
        /// </summary>
        /// <param name="mousePos">The position to transform.</param>
        /// <returns></returns>
        public Vector2 ScreenCoordsToMapIndex(Vector2 mousePos)
        {
            Map map = GnomanEmpire.Instance.Map;

            if (map == null)
            {
                return new Vector2(0, 0);
            }

            Vector2 tileSize = map.TileSet.mTileSize;
            Vector2 screenCenter = this.ZoomCorrection();
            Vector2 worldCoordinates = new Vector2(
                (int)(((mousePos.X / this.zoom) + this.position.X - screenCenter.X) / tileSize.X),
                (int)(((mousePos.Y / this.zoom) + this.position.Y - screenCenter.Y) / tileSize.Y));

            return worldCoordinates;
        }

        /// <summary>
        /// Transforms coordinates on the screen to map coordinates for isometric drawing.
        /// </summary>
        /// <param name="mousePos">The position to transform.</param>
        /// <returns></returns>
        public Vector2 ScreenCoordsToIsoMapIndex(Vector2 mousePos)
        {
            Map map = GnomanEmpire.Instance.Map;

            if (map == null)
            {
                return new Vector2(0, 0);
            }

            Vector2 tileSize = map.TileSet.mTileSize;
            Vector2 screenCenter = this.ZoomCorrection();
            // Undoes the zoom and centring. The extra tile width and 1.5 tile heights shift the
            // pick point to match where tiles are drawn relative to their index.
            Vector2 worldCoordinates = new Vector2(
                (((mousePos.X / this.zoom) - screenCenter.X) + (tileSize.X))
                , ((mousePos.Y / this.zoom) - screenCenter.Y) + (tileSize.Y * 1.5f));

            // Get world position.
            Vector2 world = worldCoordinates + this.position;

            // World to grid.
            return this.InverseRotateMapCoords(
                new Vector2(
                    (int)System.Math.Round(((world.X / tileSize.X) + (world.Y / tileSize.Y) - 1)),
                    (int)System.Math.Round((-world.X / tileSize.X) + (world.Y / tileSize.Y))));
        }

        /// <summary>
        /// Transforms coordinates in the game world to coordinates on the screen.
        /// </summary>
        /// <param name="pos">The coordinates to transform.</param>
        /// <returns></returns>
        public Vector2 MapIndexToScreenCoords(Vector2 pos)
        {
            // The map index is rotated to the current orientation before projection, so the result
            // is the world position the camera uses for Position.
            Vector2 rotated = this.RotateMapCoords(pos);
            return this.ProjectToScreen(rotated);
        }

        public Vector2 MapIndexToScreenCoords(Vector3 pos)
        {
            Vector2 rotated = this.RotateMapCoords(new Vector2(pos.X, pos.Y));
            return this.ProjectToScreen(new Vector3(rotated, pos.Z));
        }
        private Vector2 ProjectToScreen(Vector2 pos)
        {
            // A 2D index is projected on the current level, so its depth term is zero.
            return ProjectToScreen(new Vector3(pos.X, pos.Y, (int)this.mLevel));
        }
        private Vector2 ProjectToScreen(Vector3 pos)
        {
            Map map = GnomanEmpire.Instance.Map;
            // Each level differs by a tile height plus one pixel. Cells with Z above the current
            // level value are drawn lower on screen.
            return new Vector2(
                ((pos.X - pos.Y) * map.TileSet.mTileSize.X) / 2.0f,
                ((pos.X + pos.Y) * (map.TileSet.mTileSize.Y / 2.0f)) +
                    ((pos.Z - (int)this.Level) * (map.TileSet.mTileSize.Y + 1.0f)));
        }

        /// <summary>
        /// Transforms a coordinate position based on the current orientation.
        /// </summary>
        /// <param name="pos">The position to transform.</param>
        /// <returns>The transformed position.</returns>
        public Vector2 RotateMapCoords(Vector2 pos)
        {
            Map map = GnomanEmpire.Instance.Map;

            // Rotations add the map height or width so the rotated index stays non-negative.
            switch (this.orientation)
            {
                case CameraOrientation.FrontRight:
                    return new Vector2(-pos.Y + map.mMapHeight, pos.X);
                case CameraOrientation.BackRight:
                    return new Vector2(-pos.X + map.mMapWidth, -pos.Y + map.mMapHeight);
                case CameraOrientation.BackLeft:
                    return new Vector2(pos.Y, -pos.X + map.mMapWidth);
            }

            return pos;
        }

        /// <summary>
        /// Reverses the transformation of a coordinate position done for the current orientation.
        /// </summary>
        /// <param name="pos">The position to transform.</param>
        /// <returns>The transformed position.</returns>
        private Vector2 InverseRotateMapCoords(Vector2 pos)
        {
            Map map = GnomanEmpire.Instance.Map;

            // The cases mirror RotateMapCoords with the FrontRight and BackLeft formulas swapped.
            switch (this.orientation)
            {
                case CameraOrientation.FrontRight:
                    return new Vector2(pos.Y, -pos.X + map.mMapWidth);
                case CameraOrientation.BackRight:
                    return new Vector2(-pos.X + map.mMapWidth, -pos.Y + map.mMapHeight);
                case CameraOrientation.BackLeft:
                    return new Vector2(-pos.Y + map.mMapHeight, pos.X);
            }

            return pos;
        }

        public Vector2 RotateMapVector(Vector2 pos)
        {
            return RotateMapVector(pos, orientation);
        }

        /// <summary>
        /// Transforms a coordinate position based on the current orientation.
        /// </summary>
        /// <param name="pos">The position to transform.</param>
        /// <param name="orientation">The orientation to use.</param>
        /// <returns>The transformed position.</returns>
        public Vector2 RotateMapVector(Vector2 pos, CameraOrientation orientation)
        {
            // Direction vectors are rotated without map-size offsets, so this is used for offsets
            // rather than positions.
            switch (orientation)
            {
                case CameraOrientation.FrontRight:
                    return new Vector2(pos.Y, -pos.X);
                case CameraOrientation.BackRight:
                    return new Vector2(-pos.X, -pos.Y);
                case CameraOrientation.BackLeft:
                    return new Vector2(-pos.Y, pos.X);
            }

            return pos;
        }

        public Vector3 InverseRotateMapVector(Vector3 pos, CameraOrientation orientation)
        {
            // The Vector3 overloads rotate only X and Y and leave Z unchanged.
            switch (orientation)
            {
                case CameraOrientation.FrontRight:
                    return new Vector3(-pos.Y, pos.X, pos.Z);
                case CameraOrientation.BackRight:
                    return new Vector3(-pos.X, -pos.Y, pos.Z);
                case CameraOrientation.BackLeft:
                    return new Vector3(pos.Y, -pos.X, pos.Z);
            }

            return pos;
        }
        public Vector2 InverseRotateMapVector(Vector2 pos, CameraOrientation orientation)
        {
            switch (orientation)
            {
                case CameraOrientation.FrontRight:
                    return new Vector2(-pos.Y, pos.X);
                case CameraOrientation.BackRight:
                    return new Vector2(-pos.X, -pos.Y);
                case CameraOrientation.BackLeft:
                    return new Vector2(pos.Y, -pos.X);
            }

            return pos;
        }

        public Vector3 RotateMapVector3(Vector2 pos)
        {
            return RotateMapVector3(pos, orientation);
        }

        public Vector3 RotateMapVector3(Vector2 pos, CameraOrientation orientation)
        {
            return RotateMapVector3(new Vector3(pos, 0.0f), orientation);
        }

        public Vector3 RotateMapVector3(Vector3 pos, CameraOrientation orientation)
        {
            switch (orientation)
            {
                case CameraOrientation.FrontRight:
                    return new Vector3(pos.Y, -pos.X, pos.Z);
                case CameraOrientation.BackRight:
                    return new Vector3(-pos.X, -pos.Y, pos.Z);
                case CameraOrientation.BackLeft:
                    return new Vector3(-pos.Y, pos.X, pos.Z);
            }

            return pos;
        }

        public Rectangle GetRotatedRect(Rectangle originalRect)
        {
            return GetRotatedRect(originalRect, orientation);
        }

        public Rectangle GetRotatedRect(Rectangle originalRect, CameraOrientation orientation)
        {
            Rectangle ret = new Rectangle(0, 0, 0, 0);

            Vector2[] points = new[] { 
                this.RotateMapVector(new Vector2(originalRect.X, originalRect.Y), orientation),
                this.RotateMapVector(new Vector2(originalRect.Right, originalRect.Bottom), orientation)};


            // Min and max of the two rotated corners keep width and height non-negative whatever
            // the orientation.
            ret.X = (int)Math.Min(points[0].X, points[1].X);
            ret.Y = (int)Math.Min(points[0].Y, points[1].Y);
            ret.Width = (int)Math.Max(points[0].X, points[1].X) - ret.X;
            ret.Height = (int)Math.Max(points[0].Y, points[1].Y) - ret.Y;

            return ret;
        }

        /// <summary>
        /// Gets the on-screen height of one map level at the current zoom.
        /// </summary>
        /// <returns>The height in pixels.</returns>
        private int ZoomY()
        {
            Map map = GnomanEmpire.Instance.Map;
            // Truncated to whole pixels, so the climbing step in PickCellToGround is a whole
            // number.
            return (int)(this.zoom * (map.TileSet.mTileSize.Y + 1));
        }

        /// <summary>
        /// Picks the coordinates on the current mouse position.
        /// </summary>
        /// <param name="pickFloor">If true, picks the floor below the level marker.</param>
        /// <returns></returns>
        public Vector3 PickCellToGround(bool pickFloor = true, bool checkGround = false)
        {
            return PickCellToGround(GnomanEmpire.Instance.InputManager.MousePosition, pickFloor, checkGround);
        }

        /// <summary>
        /// Picks the coordinates of the given position.
        /// </summary>
        /// <param name="mousePosition">The position to pick.</param>
        /// <param name="pickFloor">If true, picks the floor below the level marker.</param>
        /// <returns></returns>
        private Vector3 PickCellToGround(Vector2 mousePosition, bool pickFloor = true, bool checkGround = false)
        {
            Map map = GnomanEmpire.Instance.Map;

            if (!pickFloor)
            {
                // Without pickFloor the point is moved down one zoomed tile height, so the pick
                // starts one cell lower on screen.
                mousePosition.Y = (mousePosition.Y + (map.TileSet.mTileSize.Y * this.zoom));
            }
            Vector3 mapPos = new Vector3(this.ScreenCoordsToIsoMapIndex(mousePosition), (int)this.Level);
            int tileHeight = ZoomY();

            // The rotated unit vector tells which way indices grow in this orientation. It is used
            // to decide which map edge counts as out of range on each axis.
            Vector2 rotated = this.RotateMapVector(new Vector2(1, 1));
            MapCell cell = map.GetCell(mapPos);
            bool xRange = rotated.X < 0 ? mapPos.X >= map.mMapWidth : mapPos.X < 0;
            bool yRange = rotated.Y < 0 ? mapPos.Y >= map.mMapHeight : mapPos.Y < 0;
            // The pick climbs from the current level through air cells. It stops at a solid cell,
            // a cell with a proposed job, an axle, or once both axes are past the map edge in the
            // view direction.
            while ((cell == null || (cell.IsAir() && cell.ProposedJob == null && !cell.HasAxle())) &&
                    (!xRange || !yRange))
            {
                if(checkGround && cell != null)
                {
                    // With checkGround, an air cell resting on a ramp top, a natural wall, a
                    // constructed wall or the map bottom is accepted as ground.
                    if (cell.IsAir())
                    {
                        var cellBelow = map.GetCell(mapPos + Vector3.UnitZ);
                        if (cellBelow == null || cell.HasRampTop() || cellBelow.HasNaturalWall() || cellBelow.EmbeddedWall is ConstructedTerrain)
                        {
                            break;
                        }
                    }
                }
                // One level deeper is drawn one level height lower, so the screen point moves up
                // by the same amount to stay on the same column.
                mousePosition.Y -= tileHeight;
                mapPos = new Vector3(this.ScreenCoordsToIsoMapIndex(mousePosition), mapPos.Z + 1);
                xRange = rotated.X < 0 ? mapPos.X >= map.mMapWidth : mapPos.X < 0;
                yRange = rotated.Y < 0 ? mapPos.Y >= map.mMapHeight : mapPos.Y < 0;
                cell = map.GetCell(mapPos);
            }
            return mapPos;
        }

        /// <summary>
        /// Indicates whether or not the cell at the given position is visible to the player.
        /// </summary>
        /// <param name="pos">The position to check.</param>
        /// <returns>A value indicating true if the cell is visible, false otherwise.</returns>
        public bool IsCellVisible(Vector3 pos)
        {
            // Cells whose Z is below the current level value are never drawn, so they are never
            // visible.
            if (pos.Z < (int)this.mLevel)
            {
                return false;
            }

            GameSettings settings = GnomanEmpire.Instance.Settings;

            Vector2 worldPos = MapIndexToScreenCoords(pos); //coordinates in the world
            Vector2 transPos = Vector2.Transform(worldPos, this.transform); //pixels on screen

            if (transPos.X < 0 || transPos.Y < 0 ||
                transPos.X > settings.ScreenWidth || transPos.Y > settings.ScreenHeight)
            {
                return false;
            }

            // A cell counts as visible only if picking its own screen pixel returns it, meaning no
            // nearer cell covers it.
            Vector3 picked = PickCellToGround(transPos, true, false);
            return (picked == pos);
        }

        /// <summary>
        /// Gets a weight for the specified cell based on its distance to the center of the screen.
        /// </summary>
        public float MappedDistanceFromCenterScreen(Vector3 pos)
        {
            if (pos.Z < (int)this.mLevel)
            {
                // 10 is above any on-screen weight, which ranges from 0.1 to 1.0.
                return 10.0f;
            }

            var settings = GnomanEmpire.Instance.Settings;
            Vector2 worldPos = MapIndexToScreenCoords(pos);
            Vector2 transPos = Vector2.Transform(worldPos, this.transform);
            if (transPos.X < 0 || transPos.Y < 0 ||
                transPos.X > settings.ScreenWidth || transPos.Y > settings.ScreenHeight)
            {
                return 10.0f;
            }
            var center = new Vector2(settings.ScreenWidth / 2.0f, settings.ScreenHeight / 2.0f);
            var dist = transPos - center;
            float mappedLength = dist.Length();
            // Distance is normalised by the larger half-screen size and inverted. For example on a
            // 1920 by 1080 screen, 480 pixels from centre gives 1 - 480 / 960 = 0.5, which returns
            // 0.6.
            float inverseNormalized = 1 - Math.Min(mappedLength / Math.Max(center.X, center.Y), 1.0f);
            // The nearest 10% all share the top weight of 1.0.
            if (inverseNormalized > 0.9f)
            {
                return 1.0f;
            }
            else 
            {
                return inverseNormalized + 0.1f;
            }
        }

        /// <summary>
        /// Rotates the camera at 90 degree intervals.
        /// </summary>
        /// <param name="clockwise">If true, the camera rotates clockwise.  Otherwise, the camera rotates counter-clockwise.</param>
        private void RotateCamera(bool clockwise = true)
        {
            var settings = GnomanEmpire.Instance.Settings;

            Vector2 screenCenter = new Vector2(settings.ScreenWidth * 0.5f, settings.ScreenHeight * 0.5f);
            // The screen centre index and the ground cell under it are both taken before the
            // orientation changes, since both depend on it.
            Vector2 screenCenterLoc = ScreenCoordsToIsoMapIndex(screenCenter);

            Vector3 cellpos = PickCellToGround(screenCenter, true, true);
            Vector2 pos = new Vector2(cellpos.X, cellpos.Y);

            var diff = pos - screenCenterLoc;

            if (clockwise)
            {
                // Orientation values cycle through 0 to 3. The counter-clockwise branch wraps
                // FrontLeft to BackLeft, so FrontLeft is 0 and BackLeft is 3.
                this.orientation = (CameraOrientation)((((int)this.orientation) + 1) % 4);
                // The offset between the ground cell and the centre index is turned a quarter so
                // the same ground cell stays centred after rotating. This MoveTo keeps any follow
                // target.
                MoveTo(pos + new Vector2(-diff.Y, diff.X));
            }
            else
            {
                this.orientation = this.orientation == CameraOrientation.FrontLeft ? 
                    CameraOrientation.BackLeft : this.orientation - 1;
                MoveTo(pos + new Vector2(diff.Y, -diff.X)); 
            }
        }

        /// <summary>
        /// Gets the offset from the center of the window that the view is located at.
        /// </summary>
        /// <returns>A vector representing the offset coordinates.</returns>
        private Vector2 ZoomCorrection()
        {
            GameSettings settings = GnomanEmpire.Instance.Settings;

            // Half the screen size in world units. For example 1280 wide at zoom 2 gives 320.
            return new Vector2(
                settings.ScreenWidth / (2.0f * this.zoom),
                settings.ScreenHeight / (2.0f * this.zoom));
        }

        public int LevelFromSurface()
        {
            return GnomanEmpire.Instance.Map.SurfaceLevel - (int)this.mLevel;
        }

        /// <summary>
        /// Gets the zoom level that is wanted.
        /// </summary>
        private float ZoomX()
        {
            return zoomLvls[this.desiredZoomIdx];
        }


        /// <summary>
        /// Moves the camera to a new location (does not stop follow target)
        /// </summary>
        /// <param name="pos"></param>
        public void MoveTo(Vector2 pos)
        {
            // Moves on the current level and keeps the follow target, unlike the Vector3
            // overload's default.
            this.MoveTo(new Vector3(pos.X, pos.Y, (int)this.Level), false);
        }

        /// <summary>
        /// Moves the camera to a new spot.
        /// </summary>
        /// <param name="pos">Where to move the camera to.</param>
        public void MoveTo(Vector3 pos, bool stopFollowing = true)
        {
            if (stopFollowing)
            {
                this.followTarget = null;
            }

            // Level must be set before projecting, because ProjectToScreen measures depth from the
            // current level. With Z equal to the level the depth term becomes zero.
            this.Level.Value = (int)pos.Z;
            this.position = MapIndexToScreenCoords(pos);
        }

        public Vector3 MapPosition()
        {
            GameSettings settings = GnomanEmpire.Instance.Settings;

            // The map index at the centre of the screen on the current level.
            return new Vector3(ScreenCoordsToIsoMapIndex(new Vector2(settings.ScreenWidth * 0.5f, settings.ScreenHeight * 0.5f)), (int)this.mLevel);
        }

        /// <summary>
        /// Gets the sprite suffix to use that is appropriate for the current camera orientation and the object passed.
        /// </summary>
        /// <param name="objectOrientation">The orientation of the object being displayed.</param>
        /// <returns></returns>
        public string RotationSpriteSuffix(int objectOrientation)
        {
            // Object and camera orientations add, so an even sum uses the NorthSouth sprite and an
            // odd sum uses WestEast.
            switch ((int)(objectOrientation + this.Orientation) % 4)
            {
                case 0:
                    return "NorthSouth";
                case 1:
                    return "WestEast";
                case 2:
                    return "NorthSouth";
                case 3:
                    return "WestEast";
            }

            // Reached only when the sum is negative, since C# remainder keeps the sign.
            return "";
        }

        public string RotationSpriteSuffix(CameraOrientation objectOrientation)
        {
            return RotationSpriteSuffix((int)objectOrientation);
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets the position of the camera.
        /// </summary>
        public Vector2 Position { get { return this.position; } }
        
        /// <summary>
        /// Gets or sets the z-level of the camera and the render ground.
        /// </summary>
        public GameProperty<int> Level { get { return this.mLevel; } set { this.mLevel = value; } }

        /// <summary>
        /// Gets the transformation matrix of the camera.
        /// </summary>
        public Matrix Transform { get { return this.transform; } }
        
        /// <summary>
        /// Gets or sets the desired player zoom level.
        /// </summary>
        public int DesiredZoomIndex
        {
            get { return desiredZoomIdx; }
            // The setter allows index 0, while keyboard and wheel input stop at 1.
            set { desiredZoomIdx = (int)MathHelper.Clamp(value, 0, (float)(zoomLvls.Length - 1)); }
        }

        /// <summary>
        /// Gets the current zoom level.
        /// </summary>
        public float Zoom { get { return this.zoom; } }

        /// <summary>
        /// Gets the current camera orientation.
        /// </summary>
        public CameraOrientation Orientation { get { return this.orientation; } }
        /// <summary>
        /// Gets or sets the entity that the camera should focus on.
        /// </summary>
        public GameEntity FollowTarget { get { return this.followTarget; } set { this.followTarget = value; } }

        #endregion
    }
    }
