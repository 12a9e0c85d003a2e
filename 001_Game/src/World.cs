/*
 * Holds the world-level game state: the AI director, the region, notifications, difficulty, and
 * the pause and speed properties. A new World leaves director, region, notifications and
 * difficulty null. They are filled by CreateWorld plus CreateRegion or PreviewRegion, or by
 * LoadWorld. LoadWorld reads in the same order Serialize writes: director, region, notifications,
 * difficulty. Update advances the director and the region each frame and toggles pause from the
 * keyboard.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Game.Common;

namespace Game
{
    public sealed class World
    {
        #region Data

        AIDirector m_AIDirector;
        Region m_Region;
        NotificationManager m_NotificationManager;

        /// <summary>
        /// Pause starts false and game speed starts at 1.0, as set in the constructor.
        /// </summary>
        GameProperty<bool> m_Paused;
        GameProperty<float> m_GameSpeed;

        DifficultySetting m_Difficulty;

        public string TileSheet = "content/gfx/Tilesheet.png";

        #endregion



        #region Properties

        public AIDirector AIDirector
        {
            get { return m_AIDirector; }
        }

        public Region Region
        {
            get { return m_Region; }
            set { m_Region = value; }
        }

        public NotificationManager NotificationManager
        {
            get { return m_NotificationManager; }
        }
    
        public GameProperty<bool> Paused
        {
            get { return m_Paused; }
            set { m_Paused = value; }
        }

        public GameProperty<float> GameSpeed
        {
            get { return m_GameSpeed; }
            set { m_GameSpeed = value; }
        }

        public GameMode GameMode
        {
            get { return m_Difficulty.Difficulty; }
        }

        public DifficultySetting DifficultySettings
        {
            get { return m_Difficulty; }
        }
        #endregion

        #region Construction

        public World()
        {
            m_AIDirector = null;
            m_Region = null;
            m_NotificationManager = null;
            
            m_Paused = new GameProperty<bool>(false);
            m_GameSpeed = new GameProperty<float>(1.0f);

            m_Difficulty = null;

            m_Paused.Changed += OnPauseChanged;
        }

        public void CreateWorld()
        {
            m_AIDirector = new AIDirector();
        }

        public void CreateRegion(CreateWorldOptions worldOptions)
        {
            // The region is built to the full X, Y and Z size from the options, and notifications
            // and difficulty are set alongside it.
            m_Region = new Region();
            m_Region.CreateRegion(new TileSet(GnomanEmpire.Instance.GameDefs.Tilesheet, new Vector2(18, 13)), worldOptions.SizeX, worldOptions.SizeY, worldOptions.SizeZ);
            m_NotificationManager = new NotificationManager();

            m_Difficulty = worldOptions.DifficultySettings;
        }
        public void PreviewRegion(CreateWorldOptions worldOptions, int xyScale = 1)
        {
            m_Region = new Region();
            // X and Y are divided by xyScale with integer division, and only one z-level is built.
            // For example, a size X of 200 at scale 4 gives 50 columns.
            m_Region.CreateRegion(new TileSet(GnomanEmpire.Instance.GameDefs.Tilesheet, new Vector2(18, 13)), worldOptions.SizeX / xyScale, worldOptions.SizeY / xyScale, 1);
            m_NotificationManager = new NotificationManager();

            m_Difficulty = worldOptions.DifficultySettings;

            m_Region.Map.PreviewMap(worldOptions, xyScale);
        }

        /// <summary>
        /// Faction and nav-graph node ID counters are reset. Difficulty, pause and speed keep their
        /// values.
        /// </summary>
        public void DeleteWorld()
        {
            Faction.ResetFactionID();
            NavGraphNode.ResetGUIDs();
            
            m_AIDirector = null;
            m_Region = null;
            m_NotificationManager = null;
        }

        public void LoadWorld(System.IO.BinaryReader reader)
        {
            m_AIDirector = new AIDirector(reader);
            m_Region = new Region();
            m_Region.LoadRegion(reader, new TileSet(GnomanEmpire.Instance.GameDefs.Tilesheet, new Vector2(18, 13)));
            m_NotificationManager = new NotificationManager(reader);

            // Older saves carry no difficulty block. If the save is at least GameModeSetVersion it
            // holds a single int game mode; anything older falls back to Normal. Saves from
            // DifficultySetVersion on read a full DifficultySetting.
            if(GnomanEmpire.Instance.LoadingSaveVersion < GameConstants.DifficultySetVersion)
            {
                GameMode gameMode;
                if(GnomanEmpire.Instance.LoadingSaveVersion >= GameConstants.GameModeSetVersion)
                    gameMode = (GameMode)reader.ReadInt32();
                else
                    gameMode = GameMode.Normal;

                m_Difficulty = new DifficultySetting(gameMode);
            }
            else
                m_Difficulty = new DifficultySetting(reader);
        }

        public void Serialize(System.IO.BinaryWriter writer)
        {
            // This order must match the read order in LoadWorld.
            m_AIDirector.Serialize(writer);
            m_Region.Serialize(writer);
            m_NotificationManager.Serialize(writer);
            m_Difficulty.Serialize(writer);
        }

        public void OnSerializationComplete()
        {
            // Runs after loading: the director first, then the region.
            m_AIDirector.OnSerializationComplete();
            m_Region.OnSerializationComplete();
        }

        #endregion

        #region Frame

        public void Update(float dt)
        {
            // The null checks let Update run before a world or region exists, or after
            // DeleteWorld.
            if(m_AIDirector != null)
                m_AIDirector.Update(dt);
            if(m_Region != null)
                m_Region.Update(dt);


            InputManager input = GnomanEmpire.Instance.InputManager;

            // The pause key is ignored while the mouse is over the GUI. Once the game is over, the
            // pause state no longer changes.
            if(!GnomanEmpire.Instance.GuiManager.MouseOver)
            {

                if(input.IsActionFired(KeyboardActions.KEY_PauseGame))
                {
                    if(!GnomanEmpire.Instance.IsGameOver())
                        m_Paused.Value = !m_Paused.Value;
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if(m_Region != null)
                m_Region.Draw(spriteBatch);
        }

        #endregion

        #region Events
        
        public void OnPauseChanged(object e, GamePropertyEventArgs<bool> args)
        {
        }
        #endregion

        #region Misc

        /// <summary>
        /// Resolves the tile sheet path, opens the file read-only and builds a texture from it on
        /// the game's graphics device.
        /// </summary>
        public Texture2D GetTilesheet()
        {
            string path = TileSheet;
            string fullPath;
            // A vanilla file is opened at its own path, which already starts with "content/". Any
            // other file uses the full path that the lookup returned.
            if(!GnomanEmpire.Instance.GameDefs.IsVanillaFile(path, out fullPath, true))
                path = fullPath;

            var texStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            return Texture2D.FromStream(GnomanEmpire.Instance.GraphicsDevice, texStream);
        }
        #endregion
    }
}
