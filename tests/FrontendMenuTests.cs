using System;
using System.IO;
using System.Linq;
using Game;
using Game.Common;
using Game.GUI;
using Game.GUI.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SevenZip;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Front-end jobs reached from the main menu the started game built: the user's mouse and keys go
	/// in as MonoGame states through the GUI's own per-frame update (GuiManager.Update).
	/// </summary>
	[Collection("Game")]
	public class FrontendMenuTests
	{
		static GnomanEmpire Game { get { return GameStart.Game; } }

		static void Frame(Point at, ButtonState left, params Keys[] keys)
		{
			InputSystem input = Game.GuiManager.Manager.Input;
			InputOffset o = input.InputOffset;
			var mouse = new MouseState(o.X + (int)(at.X * o.RatioX), o.Y + (int)(at.Y * o.RatioY), 0, left,
				ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
			input.MouseSource = () => mouse;
			input.KeyboardSource = () => new KeyboardState(keys);
			Game.GuiManager.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)));
		}

		static void Click(Control control)
		{
			Click(control.AbsoluteRect.Center);
		}

		static void Click(Point at)
		{
			Frame(at, ButtonState.Pressed);
			Frame(at, ButtonState.Released);
		}

		static void Key(Keys key)
		{
			Point at = Game.GuiManager.Manager.Input.Position;
			Frame(at, ButtonState.Released, key);
			Frame(at, ButtonState.Released);
		}

		static T Find<T>(Control root, Func<T, bool> match = null) where T : Control
		{
			foreach (Control child in root.ClientControls)
			{
				T found = child as T;
				if (found != null && (match == null || match(found)))
					return found;
				found = Find(child, match);
				if (found != null)
					return found;
			}
			return null;
		}

		static MainMenuWindow MainMenu { get { return Assert.IsType<MainMenuWindow>(Game.GuiManager.MenuStack.PeekTop()); } }

		static Button MenuButton(string text) { return Find<Button>(MainMenu, b => b.Text == text); }

		/// <summary>
		/// Clicks Options: the menu builds its Display, Audio and Gameplay pages and stops at the
		/// Controls page's first pool read (ControlOptions.SetupPanel). The half-built menu is found
		/// through the control the pointer rests on.
		/// </summary>
		static OptionsMenu OpenOptions()
		{
			var stop = Assert.Throws<TypeInitializationException>(() => Click(MenuButton("Options")));
			Assert.Contains("ControlOptions.SetupPanel", stop.StackTrace);
			Frame(new Point(Game.GuiManager.Manager.ScreenWidth / 2, Game.GuiManager.Manager.ScreenHeight / 2), ButtonState.Released);
			Control hovered = Game.GuiManager.Manager.HoveredControl;
			while (!(hovered is OptionsMenu))
				hovered = hovered.Parent;
			return (OptionsMenu)hovered;
		}

		[Fact]
		public void MainMenuShowsLogoButtonsAndVersionAndItsClicksRunTheirHandlers()
		{
			MainMenuWindow menu = MainMenu;
			Assert.NotNull(Find<ImageBox>(menu, i => i.Image != null));
			Assert.StartsWith("Version ", Find<Label>(menu, l => l.Text.StartsWith("Version")).Text);
			string[] buttons = Enumerable.ToArray(menu.ClientControls.OfType<Panel>().Single().ClientControls.OfType<Button>().Select(b => b.Text));
			Assert.Equal(new[] { "New Game", "Options", "Steam Workshop", "Exit" }, buttons.Where(b => b != "Load" && b != "Test World"));

			// The menu draws: the middle of the New Game button is painted in the GUI's render target.
			Manager manager = Game.GuiManager.Manager;
			manager.RenderTarget = manager.RenderTarget ?? manager.CreateRenderTarget();
			Game.GuiManager.BeginDraw(new GameTime());
			Point middle = MenuButton("New Game").AbsoluteRect.Center;
			Color[] pixel = new Color[1];
			manager.RenderTarget.GetData(0, new Rectangle(middle.X, middle.Y, 1, 1), pixel, 0, 1);
			Assert.Equal(255, pixel[0].A);

			// New Game builds the new-kingdom window, whose world options read the hidden pool first.
			var stop = Assert.Throws<TypeInitializationException>(() => Click(MenuButton("New Game")));
			Assert.Equal("A.ConstantPool", stop.TypeName);
			Assert.Contains("NewGameWindow..ctor", stop.StackTrace);
			Assert.Same(menu, Game.GuiManager.MenuStack.PeekTop());
			Assert.Same(MenuButton("New Game"), Game.GuiManager.Manager.FocusedControl);

			// Exit asks the game to end at its next frame (the test host is not ended: no frame follows).
			var shouldExit = typeof(Microsoft.Xna.Framework.Game).GetField("_shouldExit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			Click(MenuButton("Exit"));
			Assert.True((bool)shouldExit.GetValue(Game));
			shouldExit.SetValue(Game, false);
		}

		[Fact]
		public void OptionsOpenWithFourTabsAndTheAudioTabsMusicSliderSetsTheVolume()
		{
			OptionsMenu options = OpenOptions();
			try
			{
				TabControl tabs = Find<TabControl>(options);
				Assert.Equal(new[] { "Display", "Audio", "Gameplay", "Controls" }, tabs.TabPages.Select(p => p.Text));
				Assert.NotNull(Find<DisplayOptions>(tabs.TabPages[0]));
				Rectangle rect = tabs.AbsoluteRect;
				Point audioTab = new Point(rect.X + Math.Min(120, rect.Width / 4) * 3 / 2, rect.Y + tabs.ClientMargins.Top / 2);
				Click(audioTab);
				Assert.Equal(1, tabs.SelectedIndex);
				Assert.True(tabs.TabPages[1].Visible);
				Assert.False(tabs.TabPages[0].Visible);

				TrackBar music = Find<TrackBar>(Find<AudioOptions>(tabs.TabPages[1]));
				Click(new Point(music.AbsoluteRect.X + 1, music.AbsoluteRect.Center.Y));
				Assert.Equal(0, music.Value);
				Assert.Equal(0f, Game.AudioManager.MusicVolume);
			}
			finally
			{
				Game.GuiManager.Remove(options);
			}
		}

		/// <summary>
		/// Ok writes and applies the chosen values, then refreshes the camera, which stops without the
		/// preview's region and map (the preview task stops at CreateWorldOptions' pool) unless a map was loaded.
		/// </summary>
		[Fact]
		public void DisplayOptionsOkAppliesTheChosenValues()
		{
			bool vsync = Game.Settings.VSync;
			OptionsMenu options = OpenOptions();
			try
			{
				DisplayOptions display = Find<DisplayOptions>(options);
				Click(Find<CheckBox>(display, c => c.Text == "Enable VSync"));
				Assert.Equal(vsync, Game.Settings.VSync);
				// Without a map (another test of the collection may have loaded one) the camera's refresh stops.
				try { Click(Find<Button>(display, b => b.Text == "Ok")); }
				catch (NullReferenceException stop) { Assert.Contains("Camera.Update", stop.StackTrace); }
				Assert.Equal(!vsync, Game.Settings.VSync);
				Frame(Point.Zero, ButtonState.Released);
			}
			finally
			{
				Game.GuiManager.Remove(options);
				Game.Settings.VSync = vsync;
				Game.Settings.ApplyDisplayChanges();
			}
		}

		/// <summary>
		/// With nothing playing the music update starts the title song, and the defence music takes
		/// over as an enemy spawn plays it: both open the silent placeholder songs.
		/// </summary>
		[Fact]
		public void TheTitleSongAndTheDefenceMusicHoldASong()
		{
			AudioManager audio = Game.AudioManager;
			var current = typeof(AudioManager).GetField("mCurrentSong", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			(current.GetValue(audio) as IrrKlang.ISound)?.Stop();
			audio.Update(0f);
			var title = Assert.IsType<IrrKlang.ISound>(current.GetValue(audio));
			title.Stop();
			audio.PlaySong("BGM_Defense.ogg", 0.9f);
			Assert.NotSame(title, Assert.IsType<IrrKlang.ISound>(current.GetValue(audio)));
		}

		[Fact]
		public void GameplaySpinBoxTakesATypedDayOnEnterWithinItsRangeAndTheSettingIsSaved()
		{
			Game.Settings.AutoSaveOnDay = 5;
			OptionsMenu options = OpenOptions();
			try
			{
				GameplayOptions gameplay = Find<GameplayOptions>(options);
				SpinBox day = Find<SpinBox>(gameplay);
				Find<TabControl>(options).SelectedIndex = 2;
				Click(new Point(day.AbsoluteRect.X + 4, day.AbsoluteRect.Center.Y));
				Assert.Same(day, Game.GuiManager.Manager.FocusedControl);

				Key(Keys.Up);
				Assert.Equal(6u, Game.Settings.AutoSaveOnDay);

				Key(Keys.End);
				Game.GuiManager.Manager.Input.AddCharacter('9');
				Frame(Game.GuiManager.Manager.Input.Position, ButtonState.Released);
				Assert.Equal("69", day.Text);
				Key(Keys.Enter);
				Assert.Equal(60f, day.Value);
				Assert.Equal(60u, new GameSettings().AutoSaveOnDay);

				CheckBox autoSave = Find<CheckBox>(gameplay, c => c.Text == "Auto Save on Day:");
				Click(autoSave);
				Assert.False(Game.Settings.AutoSave);
				Assert.False(day.Enabled);
			}
			finally
			{
				Game.GuiManager.Remove(options);
			}
		}

		[Fact]
		public void BackAtTheMainMenuLoadListsSavesNewestFirstAndTestWorldListsFallenWorlds()
		{
			string saves = GnomanEmpire.SaveFolderPath("SaveGames/"), fallen = GnomanEmpire.SaveFolderPath("FallenWorlds/");
			string payload = Path.Combine(saves, "payload.tmp");
			File.WriteAllBytes(payload, new byte[] { 1, 2, 3, 4, 5 });
			WriteSave(saves + "World_90.omg", "Old Hold", DateTime.Now.AddDays(-1), payload);
			string mod = Path.Combine("ModFolders", "T17Shown");       // a local mod as the setup window stores it
			Directory.CreateDirectory(mod);
			File.WriteAllText(Path.Combine(mod, "itemInfo.txt"), "name = \"Shown Mod\"\n");
			WriteSave(saves + "World_91.omg", "New Hold", DateTime.Now, payload, mod);
			WriteSave(fallen + "World_92.omg", "Fallen Hold", DateTime.Now, payload);
			try
			{
				// The main menu as the game rebuilds it on return from a game: saves now exist.
				Game.GuiManager.CreateMainMenu();
				Click(MenuButton("Load"));
				ListBox list = Find<ListBox>(Assert.IsType<LoadGameMenu>(Game.GuiManager.MenuStack.PeekTop()));
				Assert.Equal(new[] { "New Hold", "Old Hold" }, list.Items.Cast<string>().Where(i => i.EndsWith(" Hold")));
				Assert.Equal("New Hold", list.Items[list.ItemIndex]);
				Assert.NotNull(Find<Label>(Game.GuiManager.MenuStack.PeekTop(), l => l.Text == "Mod: Shown Mod"));
				Game.GuiManager.MenuStack.PopWindow();

				Click(MenuButton("Test World"));
				list = Find<ListBox>(Assert.IsType<LoadGameMenu>(Game.GuiManager.MenuStack.PeekTop()));
				Assert.Contains("Fallen Hold", list.Items);
				Assert.DoesNotContain("New Hold", list.Items);
				Game.GuiManager.MenuStack.PopWindow();

				// LoadGame's first steps: the header, then the archive extracted from where it ends.
				using (var save = new FileStream(saves + "World_91.omg", FileMode.Open, FileAccess.Read))
				using (var extracted = new MemoryStream())
				{
					GameSaveHeader header = new GameSaveHeader(new BinaryReader(save));
					Assert.Equal(GameSaveHeader.CurrentVersion, header.SaveFileVersion);
					Assert.Equal(12u, header.Day);
					new SevenZipExtractor(save).ExtractFile(0, extracted);
					Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, extracted.ToArray());
				}
			}
			finally
			{
				File.Delete(payload);
				File.Delete(saves + "World_90.omg");
				File.Delete(saves + "World_91.omg");
				File.Delete(fallen + "World_92.omg");
				Directory.Delete(mod, true);
				Game.GuiManager.CreateMainMenu();
			}
		}

		/// <summary>
		/// Writes a save the way GnomanEmpire.SaveGameImp lays it out: the header, then the archive.
		/// </summary>
		static void WriteSave(string file, string faction, DateTime played, string payload, string mod = "")
		{
			using (var stream = new FileStream(file, FileMode.Create, FileAccess.Write))
			{
				var header = new GameSaveHeader(GameSaveHeader.CurrentVersion, faction, 12, played, mod);
				header.Serialize(new BinaryWriter(stream));
				new SevenZipCompressor().CompressFiles(stream, payload);
			}
		}

		[Fact]
		public void WorkshopMenuListsLocalModFoldersAndAFailedCreateOpensTheErrorMenu()
		{
			string mod = Path.Combine(GnomanEmpire.sSaveFolderPath, GnomanEmpire.mlSaveFolderName, "TinyWorkshopMod");
			Directory.CreateDirectory(mod);
			try
			{
				Click(MenuButton("Steam Workshop"));
				var workshop = Assert.IsType<SteamWorkshopMenu>(Game.GuiManager.MenuStack.PeekTop());
				ComboBox mods = Find<ComboBox>(workshop);
				mods.ItemIndex = mods.Items.IndexOf("TinyWorkshopMod");
				Button submit = Find<Button>(workshop, b => b.Text == Strings.Create);
				Click(submit);
				Assert.False(submit.Enabled);

				Game.SteamManager.Update();
				Assert.IsType<ErrorCreatingWorkshopItemMenu>(Game.GuiManager.MenuStack.PeekTop());
				Assert.True(submit.Enabled);
			}
			finally
			{
				while (!(Game.GuiManager.MenuStack.PeekTop() is MainMenuWindow))
					Game.GuiManager.MenuStack.PopWindow();
				Directory.Delete(mod, true);
			}
		}

		[Fact]
		public void DefsOfALocalModAndItsDependencyLoadOverTheBaseDefsAndTheLogIsWritten()
		{
			string mod = Path.Combine(Path.GetTempPath(), "gnome-mod-" + Environment.ProcessId, "TinyMod");
			Directory.CreateDirectory(Path.Combine(mod, "Dep", "Defs"));
			File.WriteAllText(Path.Combine(mod, "dependencies.txt"), "Dep\n");
			File.WriteAllText(Path.Combine(mod, "Dep", "Defs", "materials.xml"),
				"<Defs><ItemDef><ID>TinyModOre</ID><Strength>3</Strength></ItemDef></Defs>");
			GameDefs defs = Game.GameDefs;
			int vanilla = defs.Materials.Count;
			try
			{
				defs.ModFolder = mod;
				defs.ReadDefs(false);
				Assert.True(defs.Materials.ContainsKey("TinyModOre"));
				Assert.Equal(vanilla + 1, defs.Materials.Count);
				Assert.Contains("TinyModOre", File.ReadAllText(Path.Combine(mod, "log.txt")));
			}
			finally
			{
				defs.ModFolder = "";
				defs.ReadDefs(false);
				Directory.Delete(Path.GetDirectoryName(mod), true);
			}
			Assert.False(defs.Materials.ContainsKey("TinyModOre"));
		}

		/// <summary>
		/// A save that can't be read (here one not there): once its load task ends, the game goes
		/// back to the main menu rather than playing on as if the load had worked.
		/// </summary>
		[Fact]
		public void ALoadThatFailsGoesBackToTheMainMenu()
		{
			Game.StartLoadingGame("World_T30Missing.omg");
			try
			{
				var screen = Assert.IsType<LoadingGameScreen>(Game.GuiManager.MenuStack.PeekTop());
				var task = (System.Threading.Tasks.Task)typeof(LoadingGameScreen)
					.GetField("mLoadTask", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(screen);
				Assert.True(System.Threading.SpinWait.SpinUntil(() => task.IsCompleted, 10000));
				screen.Update(0f);
				Assert.Equal(GnomanEmpire.GameState.ReturnToMainMenu, Game.State);
			}
			finally
			{
				Game.State = GnomanEmpire.GameState.MainMenu;
				while (!(Game.GuiManager.MenuStack.PeekTop() is MainMenuWindow))
					Game.GuiManager.MenuStack.PopWindow();
			}
		}
	}
}
