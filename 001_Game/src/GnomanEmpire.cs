using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using GameLibrary;
using Game.Common;
using Game.GUI;
using Game.GUI.Controls;
using EventArgs = System.EventArgs;
using Console = System.Console;

using SevenZip;

namespace Game
{
	/// <summary>
	/// This is the main type for your game.
	/// </summary>
	public sealed class GnomanEmpire : Microsoft.Xna.Framework.Game
	{
		GraphicsDeviceManager  _graphics;
		bool				   _isGraphicsDeviceValid;
		SpriteBatch            _spriteBatch;
		Effect				   _basicEffect;
		AudioManager           _audioManager;
		Camera				   _camera;
		World				   _world;
		InputManager           _inputManager;
		GuiManager		       _guiManager;
		GameEntityManager      _entityManager;
		GameState			   _gameState;
		Task				   _backgroundJob;
		
		double			       _fpsUpdateTime		= 0;
		float				   _fpsFrameCount		= 0;
		int					   _sampledFPS			= 0;
		
		System.Random				_rand;
		GameSettings			   _settings;
		GameDefs					_gameDefs;
		string						_currentWorld;

		LoadScreen					_loadScreen;
		/// <summary>
		/// Header version of the save currently being loaded; FixBackwardsCompatibility reads it
		/// and LoadGame resets it to 0 once the upgrade has run.
		/// </summary>
		private uint				_savedLoadingVersion;

		/// <summary>
		/// The local mod folders, beside the working directory, where the new-game mod picker
		/// also lists them; the workshop menu reads sSaveFolderPath/mlSaveFolderName/CUSTOM_PATH.
		/// </summary>
		public const string sSaveFolderPath = ".";
		public const string mlSaveFolderName = "ModFolders";
		public const string CUSTOM_PATH = "";
		/// <summary>
		/// Subfolder of the save folder for exported military set-ups: the save folder itself.
		/// </summary>
		public const string MODS_SUBFOLDER = "";

		/// <summary>
		/// Save versions at which a part of the save format changed. Saves are stamped with
		/// GameSaveHeader.CurrentVersion, which is at or above every one of them.
		/// </summary>
		public enum SaveVersion : uint
		{
			FIXED_AXLE_ORIENTATION = 100,
		}
		public const uint Numeric_Materials = 66;
		public const uint Full_MaterialID = 76;
		public const uint New_RND_MaterialIDs = 78;
		public const uint WalkableCrops = 80;
		public const uint SquadsV2_SaveVersion = 86;
		public const uint Squads_1_1_SaveVersion = 87;
		public const uint Squads_1_2_SaveVersion = 88;
		public const uint Squads_2_3_1_SaveVersion = 95;

		/// <summary>
		/// Units of liquid the GUI shows for a full cell (a liquid amount of 1).
		/// </summary>
		public const int LiquidQuantityPerUnit = 100;

		const string ResourcePrefix = "gnomanempire/resources/";
		const string TextPrefix = "gnomanempire/text/";

		SteamManager					_steam;
		Configuration					_configuration = new Configuration();
		ScenarioManager					_scenarioManager = new ScenarioManager();
		static GnomanEmpire _instance;

		/// <summary>
		/// Private, so the only way to create the game is the lazy Instance getter. Steam is
		/// initialised first, and the content root and window title come from defs, so the def data
		/// must be readable before the first Instance access.
		/// </summary>
		private GnomanEmpire()
		{
			_instance               = this;
			_currentWorld           = "";

			_steam                  = new SteamManager();
			bool steamInit          = _steam.Init();

			_graphics               = new GraphicsDeviceManager( this );
			_settings               = new GameSettings();
			_audioManager           = new AudioManager();
			_isGraphicsDeviceValid	= true;

			_graphics.DeviceResetting	+= OnGraphicsDeviceResetting;
			_graphics.DeviceReset		+= OnGraphicsDeviceReset;

			IsMouseVisible                  = true;
			IsFixedTimeStep                 = false;
			Content.RootDirectory           = DefManager.Get<DefString>( "gnomanempire/engine/content_root_directory" ).Value;

			_gameState	                    = GameState.MainMenu;
			_backgroundJob					= null;
			_rand							= new System.Random();
			SimpleRNG.SetSeedFromSystemTime();

			_savedLoadingVersion			= 0;

			Window.Title                    = DefManager.Get<DefString>( "gnomanempire/engine/window_title" ).Value;
		}

		public GraphicsDeviceManager Graphics
		{
			get { return _graphics; }
			set { _graphics = value; }
		}

		public AudioManager AudioManager
		{
			get { return _audioManager; }
		}

		public Camera Camera
		{
			get { return _camera; }
			set { _camera = value; }
		}

		public GameState State
		{
			get { return _gameState; }
			set { _gameState = value; }
		}

		public Task BackgroundJob
		{
			get { return _backgroundJob; }
		}

		public World World
		{
			get { return _world; }
			set { _world = value; }
		}

		public Region Region
		{
			get { return _world.Region; }
			set { _world.Region = value; }
		}

		public Map Map
		{
			get { return Region != null ? Region.Map : null; }
			set { if ( Region != null ) Region.Map = value; }
		}

		public Fortress Fortress
		{
			get { return Region != null ? Region.Fortress : null; }
			set { if ( Region != null ) Region.Fortress = value; }
		}

		public InputManager InputManager
		{
			get { return _inputManager; }
			set { _inputManager = value; }
		}

		public GuiManager GuiManager
		{
			get { return _guiManager; }
			set { _guiManager = value; }
		}

		public GameEntityManager EntityManager
		{
			get { return _entityManager; }
			set { _entityManager = value; }
		}

		public int SampledFPS
		{
			get { return _sampledFPS; }
		}

		public Random Rand
		{
			get { return _rand; }
		}

		public GameSettings Settings
		{
			get { return _settings; }
		}

		public GameDefs GameDefs
		{
			get { return _gameDefs; }
		}

		public string CurrentWorld
		{
			get { return _currentWorld; }
		}

		public LoadScreen LoadScreen
		{
			get { return _loadScreen; }
		}

		public uint LoadingSaveVersion
		{
			get { return _savedLoadingVersion; }
			set { _savedLoadingVersion = value; }
		}

		public SteamManager SteamManager
		{
			get { return _steam; }
		}

		public Configuration Configuration
		{
			get { return _configuration; }
		}

		public ScenarioManager ScenarioManager
		{
			get { return _scenarioManager; }
		}

		public GameMode GameMode
		{
			get { return _world.GameMode; }
		}

		/// <summary>
		/// A GUI text or layout value by name, from the engine settings file.
		/// </summary>
		public string GetResource( string name )
		{
			return DefManager.Get<DefString>( ResourcePrefix + name ).Value;
		}

		/// <summary>
		/// Interface text by name, from the engine settings file. The number is the text's entry in
		/// the string pool, which the named entry stands in for.
		/// </summary>
		public string Localize( string name, string number )
		{
			return DefManager.Get<DefString>( TextPrefix + name ).Value;
		}

		/// <summary>
		/// Lazily creates the single game object on first access. There is no locking, so the first
		/// access is expected from one thread before any background job starts.
		/// </summary>
		public static GnomanEmpire Instance
		{
			get
			{
				if ( _instance == null )
				{
					_instance = new GnomanEmpire();
				}

				return _instance;
			}
		}

		/// <summary>
		/// Allows the game to perform any initialization it needs to before starting to run.
		/// This is where it can query for any required services and load any non-graphic
		/// related content.
		/// </summary>
		protected override void Initialize()
		{
			_settings.ApplyDisplayChanges();

			_inputManager           = new InputManager();
			_settings.ApplyControlChanges();

			_guiManager				= new GuiManager();
			_guiManager.CreateMainMenu();
			_gameDefs				= new GameDefs();

			_camera                 = new Camera();
			_world					= new World();
			_world.CreateWorld();

			_fpsUpdateTime          = 0;
			_fpsFrameCount          = 0;

			base.Initialize();
		}

		protected override void OnExiting( Object sender, ExitingEventArgs args )
		{
			base.OnExiting( sender, args );
			_steam.Shutdown();
		}

		/// <summary>
		/// LoadContent will be called once per game and is the place to load
		/// all of your content.
		/// </summary>
		protected override void LoadContent()
		{
			// Create a new SpriteBatch, which can be used to draw textures.
			_spriteBatch = new SpriteBatch( GraphicsDevice );
			// Stand-in for the Textures\EntityEffect shader: the effect compiler does not run on this
			// system, so no effect is set and SpriteBatch draws the world with MonoGame's own sprite effect.
			_basicEffect = null;
			
			_entityManager = new GameEntityManager();

			// Packs the sheet: the preview map below takes GameDefs.Tilesheet (World.PreviewRegion)
			// on a background task, where no packing can run.
			_gameDefs.ReadDefs();

			_audioManager.LoadContent();
			_settings.ApplyAudioChanges();

			_audioManager.PlaySong( "Composer_-_And_They_Fell_With_No_Resistance", 1f );

			//preview the map for now
			CreateWorldOptions previewOptions = new CreateWorldOptions();
			previewOptions.SizeX = 64;
			previewOptions.SizeY = 64;
			previewOptions.SizeZ = 32;
			PreviewMap( previewOptions, false, 1 );
		}

		/// <summary>
		/// UnloadContent will be called once per game and is the place to unload
		/// all content.
		/// </summary>
		protected override void UnloadContent()
		{
		}

		/// <summary>
		/// Allows the game to run logic such as updating the world,
		/// checking for collisions, gathering input, and playing audio.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Update( GameTime gameTime )
		{
		    float elapsedTime = ( float )gameTime.ElapsedGameTime.TotalSeconds;
			
		    //update fps sampler
		    UpdateFPSSampler( elapsedTime );

		    //update _input manager
		    _inputManager.Update( gameTime );

		    //update GUI
		    _guiManager.Update( gameTime );

		    //update audio
		    _audioManager.Update( elapsedTime );
			
			//steam update
			_steam.Update();

			//handle background thread completion
			if (_backgroundJob != null)
			{
				// Only a finished job is dropped; while a job runs, play-state updates are skipped
				// and the world is not drawn behind the menu.
				if (_backgroundJob.IsCompleted)
				{
					_backgroundJob = null;
				}
			}

		    switch ( _gameState )
		    {
				//information screens
				case GameState.MainMenu:
				{
					UpdateNormalState( elapsedTime );
					break;
				}

				//romping and stomping through dwarven fortresses
				case GameState.SinglePlayerGame:
				case GameState.MultiplayerGame:
				case GameState.GameOver:
				case GameState.DemoOver:
				{
					UpdateGameState( elapsedTime );
					break;
				}
				
				//load screens
				case GameState.Loading:
				{
					UpdateLoadingState( elapsedTime );
					break;
				}	
				// A one-frame transition state: clears the GUI and world, reloads the base defs
				// with no mod folder, and then starts a fresh 64x64x32 preview behind the menu,
				// matching LoadContent.
				case GameState.ReturnToMainMenu:
				{
					_guiManager.Clear();
					_guiManager.Initialize();

					if ( _backgroundJob != null && !_backgroundJob.IsCompleted )
					{
						_backgroundJob.Wait();
					}

					ClearGameState();

					_gameDefs.ModFolder = "";
					// Packs again: the re-read sprite defs must match the sheet the new preview draws.
					_gameDefs.ReadDefs();

					_gameState = GameState.MainMenu;
					_guiManager.CreateMainMenu();

					CreateWorldOptions previewOptions = new CreateWorldOptions();
					previewOptions.SizeX = 64;
					previewOptions.SizeY = 64;
					previewOptions.SizeZ = 32;
					PreviewMap( previewOptions, false, 1 );
					
					break;
				}
			}

		    // Yields the thread for at least a millisecond each frame, since fixed time step is
		    // off and Update would otherwise spin.
		    System.Threading.Thread.Sleep( 1 );

		    base.Update( gameTime );
		}

		/// <summary>
		/// Counts frames per accumulated second. For example, 61 frames over 1.02 s gives (int)(61
		/// / 1.02 + 0.5) = 60.
		/// </summary>
		private void UpdateFPSSampler( float deltaSeconds )
		{
		    _fpsUpdateTime += deltaSeconds;
			_fpsFrameCount += 1f;

		    if ( _fpsUpdateTime > 1.0 )
		    {
		        _sampledFPS = (int)( _fpsFrameCount / _fpsUpdateTime + 0.5 );
		        _fpsUpdateTime = 0;
		        _fpsFrameCount = 0;
		    }
		}

		//main menu
		private void UpdateNormalState( float deltaSeconds )
		{
		}
		
		/// <summary>
		/// Does nothing while a background job (preview, save or load) is running, so the world is
		/// never updated while another thread reads or replaces it.
		/// </summary>
		private void UpdateGameState( float deltaSeconds )
		{
			if (_backgroundJob != null )
			{
				return;
			}

			// Game speed scales only the world and entity time; the camera below keeps real time
			// so it can still move while the world is paused or slowed.
			float scaledDeltaSeconds = deltaSeconds * (float)_world.GameSpeed;
		    _world.Update( scaledDeltaSeconds );
		    if ( (bool)_world.Paused == false)
		    {
				_entityManager.Update( scaledDeltaSeconds );
		    }
		    else
		    {
				// Entities still update with zero elapsed time while paused.
				_entityManager.Update( 0.0f );
		    }

		    _camera.Update( deltaSeconds );
		}

		private void UpdateLoadingState( float deltaSeconds )
		{
			if( _loadScreen == null )
			{
				System.Console.WriteLine( "Grr, _loadScreen shouldn't be null" );
				return;
			}
			
			_loadScreen.Update( deltaSeconds ); //this will typically start a background thread if it must
		}

		#region State Check Functions

		public bool IsSinglePlayer()
		{
			return _gameState == GameState.SinglePlayerGame;
		}

		public bool IsGameOver()
		{
			return _gameState == GameState.GameOver;
		}

		public bool IsDemoOver()
		{
			return _gameState == GameState.DemoOver;
		}

		#endregion State Check Functions

		#region Draw State Functions

		/// <summary>
		/// This is called when the game should draw itself.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Draw( GameTime gameTime )
		{
			// Drawing is skipped between DeviceResetting and DeviceReset, because device resources
			// are not usable then.
			if (!_isGraphicsDeviceValid )
			{
				return;
			}

		    try
		    {
		        _guiManager.BeginDraw( gameTime );
		    }
		    catch (Exception e)
		    {
		        System.Console.WriteLine( e.Message );
                GnomanEmpire.Instance.GraphicsDevice.SetRenderTarget(null);
                GnomanEmpire.Instance.GraphicsDevice.Clear( Color.Black );
                base.Draw( gameTime );
                return;
		    }
		    
            //now on to the normal suff
            GnomanEmpire.Instance.GraphicsDevice.Clear( Color.Black );

			// On the menu the preview world is drawn only once its generating job has finished and
			// been cleared by Update.
			if ( _gameState == GameState.SinglePlayerGame
				|| _gameState == GameState.GameOver
				|| _gameState == GameState.DemoOver
				|| ( _gameState == GameState.MainMenu && _backgroundJob == null ) )
			{
				bool spriteBatchBegun = false;
				try
				{
                    _spriteBatch.Begin( SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, _basicEffect, _camera.Transform );
					spriteBatchBegun = true;
					_world.Draw( _spriteBatch );
					spriteBatchBegun = false;
                    _spriteBatch.End();
				}
				catch
				{
					if ( spriteBatchBegun )
					{
						try
						{
							_spriteBatch.End();
						}
						catch
						{
						}
					}
				}
			}

		    //call inherited draw calls draw the core game
		    base.Draw( gameTime );

            _guiManager.EndDraw();
		}
		#endregion Draw State Functions


		public void MoveToMainMenu()
		{
			_gameState = GameState.ReturnToMainMenu;
		}

		/// <summary>
		/// Replaces the world with a fresh empty one after clearing all entities. Callers must
		/// first make sure no background job is still using the old world.
		/// </summary>
		private void ClearGameState()
		{
			_entityManager.ClearAll();
			_world.DeleteWorld();
			_world.CreateWorld();

			GC.Collect(); //brute force. don't you like it?
		}
		
		//preview map, parameter options has no effect if clear = false. Set to true to generate a new map instead of rebuilding visual representations
		public void PreviewMap( CreateWorldOptions worldOptions, bool clear = false, int xyScale = 1 )
		{
			if ( clear )
			{
				ClearGameState();
			}

			_backgroundJob = Task.Factory.StartNew( delegate { _world.PreviewRegion( worldOptions, xyScale ); }, "Preview map!" );
		}

		//new game, parameter options only used under that context
		public void StartNewGame( CreateWorldOptions worldOptions )
		{
			//clear current world
			string saveGames = SaveFolderPath( "SaveGames/" );
			string[] files = Directory.GetFiles( saveGames, "*.omg" );

			int saveCounter = 0;
			HashSet<int> usedNumbers = new HashSet<int>();
			foreach ( string file in files )
			{
				string edited = file.Replace( string.Format( "{0}World_", saveGames ), "" );
				edited = edited.Replace( ".omg", "" );

				int value;
				if ( int.TryParse( edited, out value ) )
				{
					usedNumbers.Add( value );
				}
			}
			while ( usedNumbers.Contains( saveCounter ) )
			{
				saveCounter++;
			}
			_currentWorld = String.Format( "World_{0}.omg", saveCounter );

			// Any running preview must finish before ClearGameState replaces the world it is
			// writing to.
			if ((_backgroundJob != null))
			{
				if (!_backgroundJob.IsCompleted)
				{
					_backgroundJob.Wait();
				}
			}

			ClearGameState();
			_gameDefs.ModFolder = worldOptions.ModFolder;
			_gameDefs.SteamWorkshopItemID = worldOptions.WorkshopItemID;
			// Packs the mod's sprites: World.CreateRegion takes GameDefs.Tilesheet for the new map.
			_gameDefs.ReadDefs();

			_gameState = GameState.Loading;

			_loadScreen = new CreateWorldLoadScreen( _guiManager.Manager, worldOptions );
			_guiManager.MenuStack.PushWindow( _loadScreen );
		}

		public void FinishGeneratingWorld( CreateWorldOptions worldOptions )
		{
			_world.AIDirector.GenerateStartingFactions( worldOptions );
			_world.AIDirector.Embark(); //spawn the player

			_world.Region.Fortress.StockManager.CreateDefaultTrackedItemGroups();

			PlayGame();
		}

		/// <summary>
		/// One update runs with the world unpaused so loaded entities settle, and then the game is
		/// left paused for the player.
		/// </summary>
		public void FinishLoadingGame()
		{
			_world.Paused.Value = false;
			UpdateGameState( 0f );
			_world.Paused.Value = true;

			PlayGame();

			_gameDefs.PackTextures();
			_world.Region.Map.TileSet.mTexture = _gameDefs.Tilesheet;

			// the game is over when no member of the player faction is on the map
			bool gameOver = true;
			foreach ( var it in _world.AIDirector.PlayerFaction.Members )
			{
				if ( !it.Value.IsOffMap )
				{
					gameOver = false;
					break;
				}
			}

			if( gameOver == true )
			{
				_gameState = GameState.GameOver;
				GuiManager.HUD.GameOver();
			}
		}

		/// <summary>
		/// The save file is deleted before the fallen-kingdom save is started through the HUD.
		/// </summary>
		public void GameOver()
		{
			//delete this saved game
			File.Delete( SaveFolderPath("SaveGames/") + _currentWorld );
				
			_world.Paused.Value = true;
			GuiManager.HUD.SaveFallenKingdom();
			_gameState = GameState.GameOver;
		}

		public void DemoOver()
		{
			_world.Paused.Value = true;
			GuiManager.HUD.GameOver();
			GuiManager.HUD.SaveGame();
			_gameState = GameState.GameOver;
		}

		/// <summary>
		/// Runs a zero-time update while paused before settling liquids, then leaves the world
		/// unpaused.
		/// </summary>
		public void SettleLiquids()
		{
			_world.Paused.Value = true;
			UpdateGameState( 0f );
			_entityManager.SettleLiquids();
			_world.Paused.Value = false;
		}

		/// <summary>
		/// Returns the save root with the optional subfolder appended, and creates the directory if
		/// it is missing. The subfolders used here end in "/" so file names can be concatenated
		/// directly.
		/// </summary>
		public static string SaveFolderPath( string additionalPath = null )
		{
			string myGames = GetPreferredSaveLocation();

			string path = myGames;
			if( additionalPath != null )
			{
				path += additionalPath;
			}

			if ( !Directory.Exists( path ) )
			{
				Directory.CreateDirectory( path );
			}

			return path;
		}

		/// <summary>
		/// Uses the first "Path=" line in the check file whose directory can be created and passes
		/// the write-permission check, normalised to end in exactly one separator. Any read error,
		/// or no usable entry, falls back to the default path format applied to My Documents. An
		/// empty line stops the scan.
		/// </summary>
		private static string GetPreferredSaveLocation()
		{
			try 
			{
				using ( StreamReader sr = new StreamReader( DefManager.Get<DefString>( "gnomanempire/engine/save_folder_check_file" ).Value ) ) 
				{
					while ( sr.Peek() != -1 ) 
					{
						string input = sr.ReadLine( );
						string[] parms = input.Split( new char[1]{ '=' }, StringSplitOptions.RemoveEmptyEntries );

						if ( parms.Length == 0 )
						{
							break;
						}

						switch ( parms[ 0 ] )
						{
							case "Path":
							{
								if ( parms.Length > 1 )
								{
									string possiblePath = parms[1].Replace("\"", "").Trim();
									possiblePath = possiblePath.TrimEnd( new char[1] {Path.DirectorySeparatorChar} ) + Path.DirectorySeparatorChar;

									if ( HasPathAccess( possiblePath, true ) )
									{
										return possiblePath;
									}
								}
							}
							break;
						}
					}
				}
			}
			catch 
			{
			}

			return String.Format(DefManager.Get<DefString>( "gnomanempire/engine/save_default_path" ).Value, Environment.GetFolderPath( Environment.SpecialFolder.MyDocuments ) );
		}

		private static bool HasPathAccess( String path, bool makeDirectory )
		{
			if ( !Directory.Exists( path ) )
			{
				if ( makeDirectory )
				{
					try
					{
						DirectoryInfo di = Directory.CreateDirectory( path );
					}
					catch ( Exception )
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}

			// .NET has no code-access security, so an existing directory is always writable as far
			// as the runtime is concerned; file system ACLs are not checked.
			return true;
		}

		/// <summary>
		/// starts a background task that performs a clean save. 
		/// </summary>
		/// <param name="fallenKingdom">save into the fallen worlds folder</param>
		public Task SaveGame( bool fallenKingdom = false )
		{
			_backgroundJob = Task.Factory.StartNew( delegate { this.SaveGameImp( fallenKingdom ); }, "Saving Game!" );

			return _backgroundJob;
		}

		/// <summary>
		/// Writes the header to a temporary file, serialises camera, entities and world to a second
		/// temporary file, compresses that file into the first with LZMA after the header, and then
		/// replaces the target save by deleting it and moving the temporary file in. The finally
		/// block always removes both temporary files.
		/// </summary>
		private void SaveGameImp( bool fallenKingdom = false )
		{
			Console.WriteLine( "Saving game ..." );
			string saveFolder = fallenKingdom ? SaveFolderPath("FallenWorlds/") : SaveFolderPath( "SaveGames/" );
			string worldName = fallenKingdom ? GetNextFallenWorldName() : _currentWorld;

			FileStream fsNew = null;

			try
			{
				fsNew = new FileStream( saveFolder + DefManager.Get<DefString>( "gnomanempire/engine/default_save_file_save" ).Value, FileMode.Create, FileAccess.Write );
				SevenZipCompressor compressor = new SevenZipCompressor();
				compressor.CompressionMethod = CompressionMethod.Lzma;
				compressor.CompressionLevel = CompressionLevel.Normal;

				using ( MemoryStream memStream = new MemoryStream() )
				{
					BinaryWriter bw = new BinaryWriter( fsNew );

					GameSaveHeader header = new GameSaveHeader();
					header.SaveFileVersion	= GameSaveHeader.CurrentVersion;
					header.FactionName		= GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Name;
					header.Day				= GnomanEmpire.Instance.Region.Day;
					header.LastPlayed		= DateTime.Now;
					header.ModFolder		= _gameDefs.ModFolder;
					header.WorkshopItemID	= _gameDefs.SteamWorkshopItemID;
					// The header is written uncompressed at the start of the file, so
					// SaveFileHeaders can read it without extracting the archive.
					header.Serialize( bw );

					fsNew.Flush();
				}

				using ( FileStream fsSave = new FileStream( saveFolder + DefManager.Get<DefString>( "gnomanempire/engine/default_save_file" ).Value, FileMode.Create, FileAccess.Write ) )
				{
					BinaryWriter bw = new BinaryWriter(fsSave);
					// Serialisation order must match the read order in LoadGame: camera, entities,
					// world.
					_camera.Serialize( bw );
					_entityManager.Serialize( bw );
					_world.Serialize( bw );

					fsSave.Flush();

					compressor.CompressFiles( fsNew, new string[]{ saveFolder + DefManager.Get<DefString>( "gnomanempire/engine/default_save_file" ).Value } );
					fsNew.Flush();
				}

				fsNew.Close();

				// File.Delete does not throw when the target is missing, so a first save also
				// works.
				File.Delete( saveFolder + worldName );
				File.Move( saveFolder + DefManager.Get<DefString>( "gnomanempire/engine/default_save_file_save" ).Value, saveFolder + worldName );
			}
			finally
			{
				if ( fsNew != null )
				{
					fsNew.Dispose();
				}

				if ( File.Exists( saveFolder + DefManager.Get<DefString>( "gnomanempire/engine/default_save_file_save" ).Value ) )
				{
					File.Delete( saveFolder + DefManager.Get<DefString>( "gnomanempire/engine/default_save_file_save" ).Value );
				}

				File.Delete( saveFolder + DefManager.Get<DefString>( "gnomanempire/engine/default_save_file" ).Value );

				Console.WriteLine( "Saved game!" );
			}
		}

		private string GetNextFallenWorldName()
		{
			string saveGames = SaveFolderPath( "FallenWorlds/" );
			string[] files = Directory.GetFiles( saveGames, "*.omg" );

			int saveCounter = 0;
			HashSet<int> usedNumbers = new HashSet<int>();
			foreach ( string file in files )
			{
				string edited = file.Replace( string.Format( "{0}World_", saveGames ), "" );
				edited = edited.Replace( ".omg", "" );

				int value;
				if ( int.TryParse( edited, out value ) )
				{
					usedNumbers.Add( value );
				}
			}
			while ( usedNumbers.Contains( saveCounter ) )
			{
				saveCounter++;
			}

			return String.Format( "World_{0}.omg", saveCounter );
		}

		public void StartLoadingGame( String filename, bool fallenKingdom = false )
		{
			_gameState = GameState.Loading;
			_loadScreen = new LoadingGameScreen( _guiManager.Manager, filename, fallenKingdom );
			_guiManager.MenuStack.PushWindow( _loadScreen );
		}

		// Caller *must* deal with exceptions (likely running on a background thread)
		public void LoadGame( String fileName, bool fallenKingdom = false )
		{
			_currentWorld = fileName;

			FileStream fsOld = null;
			string saveFolder = fallenKingdom ? SaveFolderPath("FallenWorlds/") : SaveFolderPath( "SaveGames/" );
			
			try
			{
				fsOld = new FileStream( saveFolder + fileName, FileMode.Open, FileAccess.Read );
				using ( FileStream fsNew = new FileStream( saveFolder + DefManager.Get<DefString>( "gnomanempire/engine/default_save_file_save" ).Value, FileMode.Create, FileAccess.ReadWrite ) )
				{
					BinaryReader br = new BinaryReader(fsOld);
					GameSaveHeader header = new GameSaveHeader( br );
					_savedLoadingVersion	= header.SaveFileVersion;
					_gameDefs.ModFolder		= header.ModFolder;
					_gameDefs.SteamWorkshopItemID = header.WorkshopItemID;

					//unzip in 7zip. Lame but the future is bright.
					SevenZipExtractor extractor = new SevenZipExtractor( fsOld );
					extractor.ExtractFile(0, fsNew);
                    fsNew.Position = 0;

					BinaryReader brNew = new BinaryReader(fsNew);

					//wait till the background job completes so that we don't "delete" items that have a new GUID
					if ((_backgroundJob != null))
					{
						if (!_backgroundJob.IsCompleted)
						{
							_backgroundJob.Wait();
						}
					}

					ClearGameState();						
					// Defs are reloaded using the mod folder from the save header before any
					// entities are deserialised.
					_gameDefs.ReadDefs( false );

					_camera 		= new Camera( brNew );
					_entityManager	= new GameEntityManager( brNew );
					_world.LoadWorld( brNew );

					// Post-load hooks run before the version upgrades, so the fixes see a fully
					// linked world.
					_entityManager.OnSerializationComplete();
					_world.OnSerializationComplete();

					FixBackwardsCompatibility();

					_savedLoadingVersion	= 0;
				}
			}
			finally
			{
				if ( fsOld != null )
				{
					fsOld.Dispose();
				}
			}
			File.Delete( saveFolder + DefManager.Get<DefString>( "gnomanempire/engine/default_save_file_save" ).Value );
		}

		#region Load Game Backwards Compatibility 
		//call this to get up to speed with the most recent save file verison
		//shit hits the fan in weird ways whenever this isn't done
		private void FixBackwardsCompatibility()
		{
		    if ( Instance.LoadingSaveVersion >= 10 )
		    {
		        return;
		    }

		    if ( Instance.LoadingSaveVersion <= 1 )
		    {
		        FixVersionOne();
		    }

		    if ( Instance.LoadingSaveVersion <= 2 )
		    {
		        FixClaimedItems();
		    }

		    if ( Instance.LoadingSaveVersion == 3 )
		    {
		        FixVersionThree();
		    }

		    if ( Instance.LoadingSaveVersion <= 4 )
		    {
		        FixVersionFour();
		    }

		    if ( Instance.LoadingSaveVersion <= 5 )
		    {
		        FixVersionFive();
		    }

			if (Instance.LoadingSaveVersion < 9)
			{
				_world.Region.Fortress.StockManager.CreateDefaultTrackedItemGroups();
			}

			if (Instance.LoadingSaveVersion < 10)
			{
				FixClaimedItems();
			}
		}

		//wheelbarrows weren't deconstructing their items
		private void FixVersionOne()
		{
			Faction fellowship = Instance.World.AIDirector.PlayerFaction;
			foreach( KeyValuePair<uint, Character> stuff in fellowship.Members )
			{
				if ( stuff.Value.Job != null )
				{
					stuff.Value.Job.Validate();
				}
			}

			Dictionary<string, List<Item>> wheelbarrows = _world.Region.Fortress.StockManager.ItemsByItemID( ItemID.Wheelbarrow.ToString() );
			if ( wheelbarrows == null )
			{
				return;
			}

			foreach( KeyValuePair<string, List<Item>> stuffer in wheelbarrows )
			{
				foreach( Item wb in stuffer.Value )
				{
					// Every item found under the wheelbarrow ID is assumed to be a
					// StorageContainer.
					StorageContainer asDaStorager = wb as StorageContainer;
					asDaStorager.FixWheelbarrow();
				}
			}
		}

		private void FixClaimedItems()
		{
			_world.Region.Fortress.StockManager.FixClaimedItems();
		}

		//kill jobs whose claimed components are held by a character, then reclaim equipped items
		private void FixVersionThree()
		{
			Faction fellowship = Instance.World.AIDirector.PlayerFaction;
			foreach( KeyValuePair<uint, Character> stuff in fellowship.Members )
			{
				if ( stuff.Value.Job != null )
				{
					foreach ( Item item in stuff.Value.Job.ClaimedComponents )
					{
						if ( item.Parent is Character )
						{
							stuff.Value.KillJob();
							break;
						}
					}
				}
			}

			//reclaim all equipped items
			foreach( var person in fellowship.Members )
			{
				foreach( var item in person.Value.Body.EquippedItems )
				{
					item.Claim( person.Value );
				}
			}
		}

		//remove items that should have been destroyed but remain
		private void FixVersionFour()
		{
			// Loose items with no parent that are neither in their cell's object list nor in stock
			// are destroyed.
			StockManager stocks = GnomanEmpire.Instance.Fortress.StockManager;
			var it = GnomanEmpire.Instance.EntityManager.Entities;
			foreach( var abe in it )
			{
				Item item = abe.Value as Item;

				if ( item != null )
				{
					if ( item.Parent == null )
					{
						if ( !item.Cell().Objects.Contains( item ) )
						{
							if ( !stocks.IsItemInStocks( item ) )
							{
								item.Destroy();
							}
						}
					}
				}
			}
		}

		//rebuild the nav graph
		private void FixVersionFive()
		{
			_world.Region.Map.NavGraph = new NavGraph(_world.Region.Map);
		}

		#endregion Load Game Backwards Compatibility

		public void DeleteSave(String fileName, bool fallenKingdom = false)
		{
			string saveFolder = fallenKingdom ? SaveFolderPath("FallenWorlds/") : SaveFolderPath( "SaveGames/" );
			if(File.Exists(saveFolder + fileName))
			{
				File.Delete(saveFolder + fileName);
			}
		}

		public void PlayGame()
		{
			_gameState = GameState.SinglePlayerGame;
			GuiManager.CreateInGameHUD();
		}

		public bool ShowLoadButton()
		{
			string saveFolder = SaveFolderPath( "SaveGames/" );
			string[] files = Directory.GetFiles( saveFolder, "*.omg" );

			return files.Length > 0;
		}

		public bool ShowFallenWorldButton()
		{
			string saveFolder = SaveFolderPath( "FallenWorlds/" );
			string[] files = Directory.GetFiles( saveFolder, "*.omg" );

			return files.Length > 0;
		}

		/// <summary>
		/// Keys are file names relative to the chosen folder. Every .omg file is opened to read its
		/// header, so a corrupt file throws out of this method.
		/// </summary>
		public Dictionary<string, GameSaveHeader> SaveFileHeaders( bool fallenWorlds = false)
		{
			string saveFolder = fallenWorlds ? SaveFolderPath( "FallenWorlds/" ) : SaveFolderPath( "SaveGames/" );
			string[] files = Directory.GetFiles( saveFolder, "*.omg" );

			Dictionary<string, GameSaveHeader> results = new Dictionary<string, GameSaveHeader>( );

			foreach( string file in files )
			{
				using ( FileStream fst = new FileStream( file, FileMode.Open, FileAccess.Read ) )
				{
					BinaryReader br = new BinaryReader( fst );
					results.Add( file.Replace( saveFolder, "" ), new GameSaveHeader( br ) );
				}
			}

			return results;
		}

		private void OnGraphicsDeviceResetting( Object sender, EventArgs e )
		{
			_isGraphicsDeviceValid = false;
		}

		private void OnGraphicsDeviceReset( Object sender, EventArgs e )
		{
			_isGraphicsDeviceValid = true;
		}

		#region Call Me Lazy!

		//hax to simulate a real world. call me when you don't care enough to control every parameter.
		public static double MappedNormalDistribution( int min, int max, float mean, float deviation)
		{
			double weight = min - 1f;
			while ( weight < min - 0.5f 
				|| weight > max + 0.5f )
			{
				weight = SimpleRNG.GetNormal( mean, deviation );
			}

			return weight;
		}

		/// <summary>
		/// Same as the int overload but with no 0.5 margin: the result lies in [min, max].
		/// </summary>
		public static double MappedNormalDistribution( float min, float max, float mean, float deviation )
		{
			double weight = min - 1f;
			while ( weight < min || weight > max )
			{
				weight = SimpleRNG.GetNormal( mean, deviation );
			}

			return weight;
		}

		public static double MappedNormalDistribution( double min, double max, double mean, double deviation ) { return MappedNormalDistribution( (float)min, (float)max, (float)mean, (float)deviation ); }

		#endregion Call Me Lazy!

		/// <summary>
		/// The result lies in [min, max), since NextDouble is below 1.
		/// </summary>
		public float RandomInRange( float min, float max )
		{
			return (float)_rand.NextDouble() * ( max - min ) + min;
		}

		public double RandomInRange( double min, double max )
		{
			return _rand.NextDouble() * ( max - min ) + min;
		}

		public enum GameState
		{
			MainMenu,
			SinglePlayerGame,
			MultiplayerGame,
			Loading,
			ReturnToMainMenu,
			GameOver,
			DemoOver,
		}
	}
} // GnomanEmpire
