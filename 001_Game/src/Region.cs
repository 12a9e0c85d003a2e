/*
 * Holds one playable region's map, fortress and tile-selection manager, and runs its day-night
 * cycle, calendar and rain each frame. The constructor or LoadRegion fills the solar, calendar and
 * weather state from VarCategory settings. Update then adds frame time to mTime, rolls over to the
 * next day and season, sets the outside light from Sunrise and Sunset, and counts down to rain
 * toggles that spawn Liquid drops. Serialize writes fields in the same order LoadRegion reads
 * them, after the Map and Fortress blocks. Bookmark and tool-shortcut keys are polled in Update
 * before the pause check, so they still work while the game is paused.
 */
using System;
using System.Linq;
using System.Text;

using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Game.Common;
using Game.GUI;

namespace Game
{
    /// <summary>
    /// Owns the region's sub-objects and its clock; Update assumes CreateRegion or LoadRegion has
    /// already run, since it uses mMap and mTileSelectionManager without null checks.
    /// </summary>
    public sealed class Region
    {
        public const float FullDayLength = 600.0f;
        public const uint DaysInSeason = 12;

        /// <summary>
        /// These three stay null after construction until CreateRegion or LoadRegion builds them;
        /// Draw checks mMap for null, but Update does not.
        /// </summary>
        private Map mMap;
        private Fortress mFortress;
        private TileSelectionManager mTileSelectionManager;

        /// <summary>
        /// Current ambient light outside, recomputed on every unpaused Update and the only light
        /// value written to a save.
        /// </summary>
        private float mOutsideLight;
        /// <summary>
        /// Night-level light; the sunrise and sunset ramps interpolate between this and the
        /// configured outside light.
        /// </summary>
        private float mInsideLight;
        /// <summary>
        /// These three feed DayLengthForDay; pitch and tilt are converted from degrees to radians,
        /// while mCosTilt is taken as stored.
        /// </summary>
        private double mSunPitch;
        private double mSinTilt;
        private double mCosTilt;
        /// <summary>
        /// Width of the twilight ramps, in the same units as mTime, before sunrise and before
        /// sunset.
        /// </summary>
        private float mMaxSunLightDeg;
        /// <summary>
        /// Days elapsed on the calendar; season, year, day-of-season and day length all derive from
        /// it.
        /// </summary>
        private uint mDay;
        /// <summary>
        /// Cached daylight length for mDay, refreshed by SwitchDay so Sunrise and Sunset do not
        /// recompute the trig every frame.
        /// </summary>
        private float mDayLength;
        /// <summary>
        /// Time within the current day; Update subtracts the DayChange value once it passes that
        /// value.
        /// </summary>
        private GameProperty<float> mTime;
        /// <summary>
        /// One saved camera position per bookmark slot; the slot count comes from the NBuild key
        /// and must match the bookmark actions in KeyboardActions.
        /// </summary>
        private Vector3[] mBookmarks;

        /// <summary>
        /// The events are exposed through properties that get and set the whole delegate, so
        /// assigning with = replaces every earlier handler, while += through the property adds one.
        /// </summary>
        private event DayStartEventHandler mOnDayStart;
        private event NightStartEventHandler mOnNightStart;
        private event DayChangeEventHandler mOnDayChange;
        private event SeasonChangeEventHandler mOnSeasonChange;
        /// <summary>
        /// Separate generator, seeded once from the shared one, used for rain durations and drop
        /// positions.
        /// </summary>
        private Random mRainRand;
        public bool Rain;
        /// <summary>
        /// Countdown until Rain flips; when it drops below zero, a new duration is drawn for the
        /// state that follows.
        /// </summary>
        private float mRainChange;

        /// <summary>
        /// Accumulator for spawning rain drops; it falls with frame time and is refilled one drop
        /// at a time.
        /// </summary>
        private float mRainSpawnTimer;

        /// <summary>
        /// Sets up fresh-game state; LoadRegion overwrites all of it when a save is read.
        /// </summary>
        public Region()
        {
            this.mMap = null;
            this.mFortress = null;

            this.mOutsideLight = (float)Var.Get(StringTable.Light, "Outside");
            this.mInsideLight = (float)Var.Get(StringTable.Light, "Inside");
            this.mSunPitch = MathHelper.ToRadians((float)VarCategory.Solar.Get(StringTable.Pitch));
            this.mSinTilt = MathHelper.ToRadians((float)VarCategory.Solar.Get(StringTable.Tilt));
            this.mCosTilt = (double)VarCategory.Solar.Get(StringTable.Latitude);
            this.mMaxSunLightDeg = (float)VarCategory.Solar.Get(StringTable.MaxSunLight);
            this.mDay = (uint)VarCategory.Calendar.Get(StringTable.StartingDay);
            // Must come after the angle fields above, because DayLengthForDay reads mSunPitch,
            // mSinTilt and mCosTilt.
            this.mDayLength = DayLengthForDay(mDay);
            
            // Starts the clock a configured amount before the first sunrise, so the game opens in
            // the dawn period.
            mTime = new GameProperty<float>(Sunrise() - (float)VarCategory.Solar.Get(StringTable.DayLengthChange));
            mRainRand = new Random(GnomanEmpire.Instance.Rand.Next());
            Rain = ((int)VarCategory.Weather.Get(StringTable.Rain) == 0) ? false : true;
            // NoRainTime reads mDay and mRainRand, so both must be set first; the first dry spell
            // uses the starting day's season.
            mRainChange = NoRainTime();
            mRainSpawnTimer = (float)VarCategory.Weather.Get(StringTable.SpawnTime);
            // Slots stay zero vectors until InitializeBookmarks or a bookmark key fills them.
            mBookmarks = new Vector3[(int)VarCategory.Keys.Get(StringTable.NBuild)];
        }

        public Map Map
        {
            get { return mMap; }
            set { mMap = value; }
        }

        public Fortress Fortress
        {
            get { return mFortress; }
            set { mFortress = value; }
        }

        public Game.GUI.TileSelectionManager TileSelectionManager
        {
            get { return mTileSelectionManager; }
            set { mTileSelectionManager = value; }
        }

        public float OutsideLight
        {
            get { return mOutsideLight; }
        }

        public float InsideLight
        {
            get { return mInsideLight; }
        }

        public uint Day
        {
            get { return mDay; }
        }

        public float DayLength
        {
            get { return mDayLength; }
        }

        public GameProperty<float> Time
        {
            get { return mTime; }
        }

        public DayStartEventHandler OnDayStart
        {
            get { return mOnDayStart; }
            set { mOnDayStart = value; }
        }

        public NightStartEventHandler OnNightStart
        {
            get { return mOnNightStart; }
            set { mOnNightStart = value; }
        }

        public DayChangeEventHandler OnDayChange
        {
            get { return mOnDayChange; }
            set { mOnDayChange = value; }
        }

        public SeasonChangeEventHandler OnSeasonChange
        {
            get { return mOnSeasonChange; }
            set { mOnSeasonChange = value; }
        }

        /// <summary>
        /// Builds a new empty region at the given size; the calendar and weather state from the
        /// constructor are left as they are.
        /// </summary>
        public void CreateRegion(TileSet tileSet, int width, int height, int depth)
        {
            mMap = new Map(tileSet);
            mMap.CreateMap(width, height, depth);

            mFortress = new Fortress();

            mTileSelectionManager = new TileSelectionManager();
        }

        /// <summary>
        /// Only the map is torn down; the fortress and selection manager references stay in place.
        /// </summary>
        public void DeleteRegion()
        {
            mMap.DeleteMap();
        }

        /// <summary>
        /// Reads in exactly the order Serialize writes: map, fortress, outside light, day, time,
        /// rain flag, rain countdown, spawn timer, then three floats per bookmark. Inside light and
        /// solar angles are not stored and are re-read from configuration.
        /// </summary>
        public void LoadRegion(BinaryReader reader, TileSet tileSet)
        {
            mMap = new Map(tileSet, reader);
            mFortress = new Fortress(reader);

            mTileSelectionManager = new TileSelectionManager();

            this.mOutsideLight = reader.ReadSingle();
            this.mInsideLight = (float)VarCategory.Solar.Get(StringTable.Inside);
            this.mSunPitch = MathHelper.ToRadians((float)VarCategory.Solar.Get(StringTable.Pitch));
            this.mSinTilt = MathHelper.ToRadians((float)VarCategory.Solar.Get(StringTable.Tilt));
            this.mCosTilt = (double)VarCategory.Solar.Get(StringTable.Latitude);
            this.mMaxSunLightDeg = (float)VarCategory.Solar.Get(StringTable.MaxSunLight);
            this.mDay = reader.ReadUInt32();
            // Recomputed here instead of being read, so it needs the angle fields above and the
            // loaded day.
            this.mDayLength = DayLengthForDay(mDay);
            this.mTime = new GameProperty<float>(reader.ReadSingle());

            mRainRand = new Random(GnomanEmpire.Instance.Rand.Next());
            Rain = reader.ReadBoolean();
            mRainChange = reader.ReadSingle();
            mRainSpawnTimer = reader.ReadSingle();

            // The slot count is taken from the current configuration; if it differs from the count
            // at save time, the reader falls out of step with the stream.
            mBookmarks = new Vector3[(int)VarCategory.Keys.Get(StringTable.NBuild)];

            for (int i = 0; i < mBookmarks.Length; ++i)
            {
                this.mBookmarks[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            }
        }

        /// <summary>
        /// Call after LoadRegion has finished, once the rest of the world is deserialized; it just
        /// forwards to the fortress.
        /// </summary>
        public void OnSerializationComplete()
        {
            mFortress.OnSerializationComplete();
        }

        public void Serialize(BinaryWriter writer)
        {
            mMap.Serialize(writer);
            mFortress.Serialize(writer);
            writer.Write(this.mOutsideLight);
            writer.Write(this.mDay);
            // The GameProperty is cast to float so its value, not the wrapper, is written.
            writer.Write((float)mTime);
            writer.Write(Rain);
            writer.Write(mRainChange);
            writer.Write(mRainSpawnTimer);
            foreach (Vector3 v in mBookmarks)
            {
                writer.Write(v.X);
                writer.Write(v.Y);
                writer.Write(v.Z);
            }

            // Runs after everything is written, so it changes only the live countdown: with a
            // countdown of 80 and a SpawnTime of 30, the file keeps 80 while the running game
            // continues from 30.
            if (Rain)
            {
                if (mRainChange > (float)VarCategory.Weather.Get(StringTable.SpawnTime))
                {
                    mRainChange = (float)VarCategory.Weather.Get(StringTable.SpawnTime);
                }
            }
        }

        /// <summary>
        /// Runs once per frame with elapsed seconds; input and map updates come first, then the
        /// pause check, then clock, light and weather.
        /// </summary>
        public void Update(float dt)
        {
            // Map updates and tile selection are skipped while the mouse is over a GUI control,
            // and selection input also needs the game window to be active.
            if (!GnomanEmpire.Instance.GuiManager.MouseOver)
            {
                if (GnomanEmpire.Instance.IsActive)
                {
                    mTileSelectionManager.HandleInput(dt);
                }

                mMap.Update(dt);
            }
            CheckCameraAction();
            CheckBookmarkInput();
            // When paused, the clock, lighting, day rollover and rain all freeze, but camera, tool
            // and bookmark keys above have already been handled.
            if ((bool)GnomanEmpire.Instance.World.Paused)
            {
                return;
            }
            mTime.Value += dt;

            // If we've gone through one full day, go to the next day
            if ((float)mTime > (float)VarCategory.Solar.Get(StringTable.DayChange))
            {
                // Subtracting instead of zeroing carries the overshoot into the new day, so no
                // frame time is lost at rollover.
                mTime.Value -= (float)VarCategory.Solar.Get(StringTable.DayChange);

                SwitchDay();

                // Tested after SwitchDay, so the season changes on the first day of each block:
                // with DaysInSeason 12, reaching day 12, 24 and so on triggers it.
                if (mDay % (uint)VarCategory.Keys.Get(StringTable.DaysInSeason) == 0)
                {
                    ChangeSeason();
                }
            }

            // Read after a possible SwitchDay, so the new day's length already applies to these
            // bounds.
            float sunrise = Sunrise();
            float sunset = Sunset();
            // Dawn ramp: with sunrise 200 and ramp width 20, time 190 gives a fraction of
            // (190-180)/20 = 0.5, halfway from night light to full outside light.
            if ((float)mTime > (sunrise - mMaxSunLightDeg) && 
                (float)mTime < sunrise)
            {
                // The sun is rising, change the world's light
                mOutsideLight = MathHelper.Lerp(mInsideLight, (float)VarCategory.Solar.Get(StringTable.OutsideLight), ((float)mTime - (sunrise - mMaxSunLightDeg)) / mMaxSunLightDeg);
            }
            else if ((float)mTime >= sunrise &&
                (float)mTime < sunset - mMaxSunLightDeg)
            {
                // The sun is up and it's daytime
                if ((float)mTime - dt < sunrise)
                {
                    // First time this is hitting, the sun is rising. So, send the message that the sun HAS risen
                    SunHasRisen();
                }

                // Inside the full-daylight band the outside light is held at the configured
                // daytime level.
                mOutsideLight = (float)VarCategory.Solar.Get(StringTable.OutsideLight);
            }
            else if ((float)mTime > sunset - mMaxSunLightDeg &&
                (float)mTime < sunset)
            {
                // The sun is setting, change the world's light
                mOutsideLight = MathHelper.Lerp((float)VarCategory.Solar.Get(StringTable.OutsideLight), mInsideLight, ((float)mTime - (sunset - mMaxSunLightDeg)) / mMaxSunLightDeg);
            }
            else
            {
                // The sun has set and it's nighttime
                if ((float)mTime - dt < sunset && (float)mTime > sunrise)
                {
                    // First time this is hitting, the sun is setting. So, send the message that the sun HAS set
                    SunHasSet();
                }

                mOutsideLight = mInsideLight;
            }

            // Rain toggles on a countdown: the duration for the next state is drawn first, using
            // the current season, then the flag flips.
            mRainChange -= dt;
            if (mRainChange < 0.0f)
            {
                if (Rain)
                {
                    mRainChange = NoRainTime();
                }
                else
                {
                    mRainChange = RainTime();
                }

                Rain = (Rain == false);

                if (Rain)
                {
                    // Each toggle posts one notification, whose second argument comes from the
                    // Rainfall setting in both branches.
                    GnomanEmpire.Instance.World.NotificationManager.AddNotification(VarCategory.Notifications.Get("Rainfall").ToString(), (int)VarCategory.Notifications.Get("Rainfall") != 0);
                }
                else
                {
                    GnomanEmpire.Instance.World.NotificationManager.AddNotification(VarCategory.Notifications.Get("RainStopped").ToString(), (int)VarCategory.Notifications.Get("Rainfall") != 0);
                }
            }

            if (Rain)
            {
                // Per-frame progress is capped by a configured value, so a long frame cannot
                // produce an unbounded burst of drops.
                mRainSpawnTimer -= Math.Min(dt, (float)VarCategory.Solar.Get(StringTable.Rain));
                GameDefs gDefs = GnomanEmpire.Instance.GameDefs;

                // Spawns drops until the timer climbs back above the threshold; each drop adds Day
                // / mapWidth * gDefsCommon, so a wider map gives smaller steps and more drops per
                // second.
                while (mRainSpawnTimer < (float)VarCategory.Solar.Get(StringTable.Day))
                {
                    mRainSpawnTimer += (float)VarCategory.Solar.Get(StringTable.Day) / mMap.mMapWidth * (float)VarCategory.Solar.Get(StringTable.gDefsCommon);

                    // Each drop lands at a random column x < width and y < height, at a fixed
                    // configured height, with the terrain's rain material and zero velocity.
                    Liquid drop = new Liquid(new Vector3(mRainRand.Next(mMap.mMapWidth), mRainRand.Next(mMap.mMapHeight), (float)VarCategory.Solar.Get(StringTable.gDefsCommon)), 
                        gDefs.TerrainSettings.RainMaterialID, 
                        (float)VarCategory.Solar.Get(StringTable.RainAmount), 
                        Vector3.Zero, 
                        ((int)VarCategory.Weather.Get(StringTable.Source) == 0) ? false : true, 
                        ((int)VarCategory.Weather.Get(StringTable.Infinite) == 0) ? false : true);
                    GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(drop);
                }
            }
        }

        /// <summary>
        /// Bookmark keys are ignored while a HUD window is open or the HUD is inactive; with no HUD
        /// at all they still work.
        /// </summary>
        private void CheckBookmarkInput()
        {
            InGameHUD hud = GnomanEmpire.Instance.GuiManager.HUD;
            if (hud != null && (hud.ActiveWindow != null || !hud.IsHUDActive))
                return;
            InputManager input = GnomanEmpire.Instance.InputManager;
            for (int i = 0; i < mBookmarks.Length; ++i)
            {
                // Slot i maps to the action at BookmarkSet1 + i, so those enum values must be
                // contiguous; if set and recall fire together, set wins.
                if (input.IsActionFired(KeyboardActions.BookmarkSet1 + i))
                {
                    mBookmarks[i] = GnomanEmpire.Instance.Camera.MapPosition();
                }
                else if (input.IsActionFired(KeyboardActions.BookmarkRecall1 + i))
                {
                    GnomanEmpire.Instance.Camera.MoveTo(mBookmarks[i], false);
                }
            }
        }

        /// <summary>
        /// Fills every slot with the current camera position, so recalling an unset slot moves
        /// nowhere instead of to the zero vector.
        /// </summary>
        public void InitializeBookmarks()
        {
            for (int i = 0; i < mBookmarks.Length; ++i)
            {
                mBookmarks[i] = GnomanEmpire.Instance.Camera.MapPosition();
            }
        }

        /// <summary>
        /// Uses the same HUD guard as bookmarks: no tool shortcut fires while a window is open or
        /// the HUD is inactive.
        /// </summary>
        private void CheckCameraAction()
        {
            InGameHUD hud = GnomanEmpire.Instance.GuiManager.HUD;
            if (hud != null && (hud.ActiveWindow != null || !hud.IsHUDActive))
                return;
            InputManager input = GnomanEmpire.Instance.InputManager;
            // The loop walks a contiguous run of the enum, so new tool actions must lie between
            // ToolMine and Scroll_Up. Only the first fired action in a frame is handled.
            for (KeyboardActions action = KeyboardActions.ToolMine; 
                        action <= KeyboardActions.Scroll_Up; 
                        action = action + 1)
            {
                if (input.IsActionFired(action))
                {
                    CheckMapEditorInput(action);
                    break;
                }
            }
        }

        /// <summary>
        /// Turns a tool action into the matching static HUD handler call with this region as
        /// sender; actions in the scanned range that have no case here, such as Scroll_Up, do
        /// nothing.
        /// </summary>
        private void CheckMapEditorInput(KeyboardActions keyEvent)
        {
            switch (keyEvent)
            {
                case KeyboardActions.ToolMine:
                    GUI.HUD.OnMine(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolMineStairsUp:
                    GUI.HUD.OnMineStairsUp(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolMineRampUp:
                    GUI.HUD.OnMineRampUp(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolDigFloor:
                    GUI.HUD.OnDigFloor(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolDigStairs:
                    GUI.HUD.OnDigStairsDown(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolDigRamp:
                    GUI.HUD.OnDigRampDown(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolRemoveFloor:
                    GUI.HUD.OnRemoveFloor(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolFlattenWall:
                    GUI.HUD.OnFlatten(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolReplaceWall:
                    GUI.HUD.OnReplaceWall(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolReplaceFloor:
                    GUI.HUD.OnReplaceFloor(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolPlantTree:
                    GUI.HUD.OnPlantTree(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolFellTree:
                    GUI.HUD.OnFellTree(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolTakeClipping:
                    GUI.HUD.OnTakeClipping(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolForage:
                    GUI.HUD.OnForage(this, new Game.GUI.Controls.EventArgs());
                    break;

                case KeyboardActions.ToolBuildWorkshops:
                    GUI.HUD.OnBuild_Workshops(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolBuildMechanisms:
                    GUI.HUD.OnBuild_Mechanisms(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolBuildFurniture:
                    GUI.HUD.OnBuild_Furniture(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolBuildContainers:
                    GUI.HUD.OnBuild_Containers(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolBuildWall:
                    GUI.HUD.OnBuild_Wall(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolBuildFloor:
                    GUI.HUD.OnBuild_Floor(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolBuildStairsUp:
                    GUI.HUD.OnBuild_StairsUp(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolBuildStairsDown:
                    GUI.HUD.OnBuild_StairsDown(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolBuildRampUp:
                    GUI.HUD.OnBuild_RampUp(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolBuildRampDown:
                    GUI.HUD.OnBuild_RampDown(this, new Game.GUI.Controls.EventArgs());
                    break;

                case KeyboardActions.ToolMakeStockpile:
                    GUI.HUD.OnStockpile(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolMakeFarm:
                    GUI.HUD.OnFarm(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolMakePasture:
                    GUI.HUD.OnPasture(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolMakeBedroom:
                    GUI.HUD.OnBedroom(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolMakeDormitory:
                    GUI.HUD.OnDormitory(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolMakeDiningRoom:
                    GUI.HUD.OnDiningRoom(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolMakeHospital:
                    GUI.HUD.OnHospital(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolSquadStation:
                    GUI.HUD.OnSquadStation(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolPatrolRoute:
                    GUI.HUD.OnPatrolRoute(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolClear:
                    GUI.HUD.OnClearTile(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolDeconstruct:
                    GUI.HUD.OnDeconstruct(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolRemoveDesignation:
                    GUI.HUD.OnRemoveDesignation(this, new Game.GUI.Controls.EventArgs());
                    break;
                case KeyboardActions.ToolCancelJob:
                    GUI.HUD.OnCancelJob(this, new Game.GUI.Controls.EventArgs());
                    break;
            }
        }

        /// <summary>
        /// Draws the map first, then character status icons, then the selection overlay, so the
        /// selection shows on top; nothing is drawn before a map exists.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (mMap != null)
            {
                mMap.DrawIsometric(spriteBatch);

                Character.DrawStatusIcons(spriteBatch);

                mTileSelectionManager.Draw(spriteBatch);
            }
        }
                
        /// <summary>
        /// Integer division gives the season count, wrapped by NSeasons: with 12 days per season
        /// and 4 seasons, day 50 gives 50/12 = 4, and 4 % 4 = 0, the first season.
        /// </summary>
        public static Season Season(uint day)
        {
            return (Season)((day / (uint)VarCategory.Keys.Get(StringTable.DaysInSeason)) % (uint)VarCategory.Keys.Get(StringTable.NSeasons));
        }

        public Season Season()
        {
            return Season(mDay);
        }

        /// <summary>
        /// Whole years since day 0, offset by the configured starting year; days within a year are
        /// discarded.
        /// </summary>
        public static uint Year(uint day)
        {
            return (day / (uint)VarCategory.Calendar.Get(StringTable.DaysInYear) + (uint)VarCategory.Calendar.Get(StringTable.StartingYear));
        }

        public uint Year()
        {
            return Year(mDay);
        }

        public static string YearString(uint day)
        {
            return string.Format("Year {0}", Year(day));
        }

        public string YearString()
        {
            return YearString(mDay);
        }

        /// <summary>
        /// Zero-based position within the season plus a configured offset: with 12 days per season
        /// and an offset of 1, day 13 gives 13 % 12 + 1 = 2.
        /// </summary>
        public static uint DayOfSeason(uint day)
        {
            return (day % (uint)VarCategory.Keys.Get(StringTable.DaysInSeason) + (uint)VarCategory.Keys.Get(StringTable.StartingDaySeason));
        }

        public uint DayOfSeason()
        {
            return DayOfSeason(mDay);
        }

        /// <summary>
        /// The local named year holds the day of the season; 1, 2 and 3 take their own suffix
        /// strings, and every other number, 21 included, takes the Nth suffix before the season
        /// name is appended.
        /// </summary>
        public static string DayOfSeasonString(uint day)
        {
            uint year = DayOfSeason(day);
            StringBuilder builder = new StringBuilder(year.ToString());
            switch (year)
            {
                case 1:
                    builder.Append((string)VarCategory.Calendar.Get(StringTable.FirstDay));
                    break;
                case 2:
                    builder.Append((string)VarCategory.Calendar.Get(StringTable.SecondDay));
                    break;
                case 3:
                    builder.Append((string)VarCategory.Calendar.Get(StringTable.ThirdDay));
                    break;
                default:
                    builder.Append((string)VarCategory.Calendar.Get(StringTable.NthDay));
                    break;
            }
            builder.AppendFormat((string)VarCategory.Calendar.Get(StringTable.FormatSeason), Season(day).ToString());

            return builder.ToString();
        }

        public string DayOfSeasonString()
        {
            return DayOfSeasonString(mDay);
        }

        /// <summary>
        /// Formats the day-of-season text and the year text through the configured FormatDay
        /// pattern.
        /// </summary>
        public static string DayString(uint day)
        {
            return string.Format((string)VarCategory.Calendar.Get(StringTable.FormatDay), DayOfSeasonString(day), YearString(day));
        }

        public string DayString()
        {
            return DayString(mDay);
        }

        /// <summary>
        /// Uses strict bounds on the full sunrise-to-sunset span, so the exact sunrise or sunset
        /// instant counts as night; the twilight ramps count as day.
        /// </summary>
        public bool IsDayTime()
        {
            if (mTime.Value > Sunrise() &&
                mTime.Value < Sunset())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Derived from Sunrise, so both shift together whenever mDayLength changes in SwitchDay.
        /// </summary>
        public float Sunset()
        {
            return Sunrise() + mDayLength;
        }

        /// <summary>
        /// Subtracts the cached day length from a configured span and scales it, so a longer day
        /// gives an earlier sunrise when the scale is positive.
        /// </summary>
        public float Sunrise()
        {
            return ((float)VarCategory.Solar.Get(StringTable.Day) - mDayLength) * (float)VarCategory.Solar.Get(StringTable.Day2);
        }

        public string SunsetTime()
        {
            return TimeString(Sunset());
        }

        /// <summary>
        /// Before sunset it reports today's sunrise; after sunset it computes the sunrise of a
        /// later day from that day's length and different configured keys.
        /// </summary>
        public string SunriseTime()
        {
            if ((float)mTime <= Sunset())
            {
                return TimeString(Sunrise());
            }
            else
            {
                return TimeString(((float)VarCategory.Solar.Get(StringTable.SolarDay) - DayLengthForDay(mDay + (uint)VarCategory.Solar.Get(StringTable.Day2))) * (float)VarCategory.Solar.Get(StringTable.FullDayLength));
            }
        }

        public string TimeString()
        {
            return TimeString((float)mTime);
        }

        /// <summary>
        /// Scales raw time into hours, then turns the fractional hour into minutes; minutes are not
        /// zero-padded, so 7.05 hours with a Minutes value of 60 prints as "7:3".
        /// </summary>
        public string TimeString(float time)
        {
            float visibleTime = time / (float)VarCategory.Solar.Get(StringTable.FullDayLength2);
            float actualTime = visibleTime * (float)VarCategory.Solar.Get(StringTable.Day);
            float seconds = (actualTime - (int)actualTime) * (float)VarCategory.Solar.Get(StringTable.Minutes);
            return string.Format("{0}:{1}", (int)actualTime, (int)seconds);
        }

        /// <summary>
        /// Day count plus the fraction of the current day, giving one increasing value across day
        /// boundaries.
        /// </summary>
        public float TotalTime()
        {
            return Day + Time.Value / (float)VarCategory.Solar.Get(StringTable.DayTime);
        }

        /// <summary>
        /// Runs once per sunrise: it changes music, posts a notification, raises OnDayStart, and,
        /// if autosave is on, requests a save on every day that is a multiple of AutoSaveOnDay.
        /// </summary>
        private void SunHasRisen()
        {
            GnomanEmpire.Instance.AudioManager.ChangeSong();
            
            GnomanEmpire.Instance.World.NotificationManager.AddNotification(VarCategory.Notifications.Get("SunriseNotification").ToString(), (int)VarCategory.Notifications.Get("SunriseNotification") != 0);

            if (mOnDayStart != null)
                mOnDayStart(this, EventArgs.Empty);

            if (GnomanEmpire.Instance.Settings.AutoSave)
            {
                if (Day % GnomanEmpire.Instance.Settings.AutoSaveOnDay == 0)
                {
                    GnomanEmpire.Instance.World.NotificationManager.AddNotification(VarCategory.Notifications.Get("AutoSave").ToString(), (int)VarCategory.Notifications.Get("AutoSave") != 0);

                    // The save is only requested here; the HUD performs it when ready, not inside
                    // this Update call.
                    GnomanEmpire.Instance.GuiManager.HUD.SaveWhenReady();
                }
            }
        }

        /// <summary>
        /// Runs once per sunset: it changes music, posts the notification and raises OnNightStart.
        /// </summary>
        private void SunHasSet()
        {
            GnomanEmpire.Instance.AudioManager.ChangeSong();

            GnomanEmpire.Instance.World.NotificationManager.AddNotification(VarCategory.Notifications.Get("SunsetNotification").ToString(), (int)VarCategory.Notifications.Get("SunsetNotification") != 0);

            if (mOnNightStart != null)
                mOnNightStart(this, EventArgs.Empty);
        }

        /// <summary>
        /// The day length is refreshed before the event is raised, so handlers already see the new
        /// day's Sunrise and Sunset.
        /// </summary>
        private void SwitchDay()
        {
            mDay = mDay + 1;
            mDayLength = DayLengthForDay(mDay);

            if (mOnDayChange != null)
                mOnDayChange(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called after SwitchDay, so Season() already returns the new season; the notification
        /// text is its lower-cased name.
        /// </summary>
        private void ChangeSeason()
        {
            GnomanEmpire.Instance.World.NotificationManager.AddNotification(string.Format("{0}", Season().ToString().ToLower()), (int)VarCategory.Notifications.Get("SeasonStartNotification") != 0);

            if (mOnSeasonChange != null)
                mOnSeasonChange(this, EventArgs.Empty);
        }

        /// <summary>
        /// The local named year is the day plus a configured offset; the cosine of it makes day
        /// length rise and fall over the calendar, and an Acos argument outside [-1, 1] yields NaN,
        /// which carries into the returned length.
        /// </summary>
        private float DayLengthForDay(uint day)
        {
            uint year = day + (uint)VarCategory.Solar.Get(StringTable.StartingYearSolar);
            // Do some math to figure out how long this day will be pulling the tilt and latitude as specified.
            double fractionalRisingTime = (double)VarCategory.Solar.Get(StringTable.SolarDay) - Math.Tan(mSinTilt) * Math.Tan(mSunPitch * Math.Cos(mCosTilt * year));
            double anglePrediction = Math.Acos((double)VarCategory.Solar.Get(StringTable.FullDayLength) - fractionalRisingTime) / (double)VarCategory.Solar.Get(StringTable.AnglePrediction);
            return (float)(anglePrediction * (double)VarCategory.Solar.Get(StringTable.AnglePrediction2));
        }

        /// <summary>
        /// Rain duration for the current season: NextDouble in [0, 1) times two seasonal factors
        /// plus a base, so the result falls between the base and the base plus the factors'
        /// product.
        /// </summary>
        private float RainTime()
        {
            switch (Season())
            {
                case Game.Season.Spring:
                    return (float)(mRainRand.NextDouble() * (double)VarCategory.Weather.Get(StringTable.Spring) * (double)VarCategory.Weather.Get(StringTable.Rain) + (double)VarCategory.Weather.Get(StringTable.Rain2));
                case Game.Season.Summer:
                    return (float)(mRainRand.NextDouble() * (double)VarCategory.Weather.Get(StringTable.Summer) * (double)VarCategory.Weather.Get(StringTable.Rain3) + (double)VarCategory.Weather.Get(StringTable.Rain4));
                case Game.Season.Fall:
                    return (float)(mRainRand.NextDouble() * (double)VarCategory.Weather.Get(StringTable.Fall) * (double)VarCategory.Weather.Get(StringTable.Rain5) + (double)VarCategory.Weather.Get(StringTable.Rain6));
                case Game.Season.Winter:
                    return (float)(mRainRand.NextDouble() * (double)VarCategory.Weather.Get(StringTable.Winter) * (double)VarCategory.Weather.Get(StringTable.Rain7) + (double)VarCategory.Weather.Get(StringTable.Rain8));
            }
            // Fallback if Season() returns a value other than the four listed.
            return (float)VarCategory.Solar.Get(StringTable.Rain);
        }

        /// <summary>
        /// Dry-spell duration, built like RainTime from a random factor and a seasonal base, except
        /// that spring and winter multiply by three factors and fall divides by one.
        /// </summary>
        private float NoRainTime()
        {
            switch (Season())
            {
                case Game.Season.Spring:
                    return (float)(mRainRand.NextDouble() * (double)VarCategory.Weather.Get(StringTable.Spring2) * (double)VarCategory.Weather.Get(StringTable.Rain9) * (double)VarCategory.Weather.Get(StringTable.Rain10) + (double)VarCategory.Weather.Get(StringTable.Rain11));
                case Game.Season.Summer:
                    return (float)(mRainRand.NextDouble() * (double)VarCategory.Weather.Get(StringTable.Summer2) * (double)VarCategory.Weather.Get(StringTable.Rain12) + (double)VarCategory.Weather.Get(StringTable.Rain13));
                case Game.Season.Fall:
                    return (float)(mRainRand.NextDouble() * (double)VarCategory.Weather.Get(StringTable.Fall2) * (double)VarCategory.Weather.Get(StringTable.Rain14) / (double)VarCategory.Weather.Get(StringTable.Rain15) + (double)VarCategory.Weather.Get(StringTable.Rain16));
                case Game.Season.Winter:
                    return (float)(mRainRand.NextDouble() * (double)VarCategory.Weather.Get(StringTable.Winter2) * (double)VarCategory.Weather.Get(StringTable.Rain17) * (double)VarCategory.Weather.Get(StringTable.Rain18) + (double)VarCategory.Weather.Get(StringTable.Rain19));
            }
            return (float)VarCategory.Solar.Get(StringTable.NoRainSpawn);
        }

    }
}
