using System;
using System.IO;
using Game;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Options jobs (display, audio, gameplay, key binding): what the user applies is there after
	/// a restart, i.e. in a new GameSettings read the way the game reads it at start.
	/// </summary>
	[Collection("Game")]
	public class FrontendSettingsTests
	{
		static FrontendSettingsTests()
		{
			// The game looks for this file (save_folder_check_file) to choose its save folder.
			string folder = Path.Combine(Path.GetTempPath(), "gnome-tests-" + Environment.ProcessId);
			File.WriteAllText("SaveFolder.ini", "Path=" + folder + Environment.NewLine);
		}

		[Fact]
		public void AppliedSettingsAreReadBackAtStart()
		{
			var settings = new GameSettings();
			settings.MusicVolume = 0.2f;
			settings.AutoSaveOnDay = 7;
			settings.FullScreen = GameSettings.FullScreenMode.WindowedBorderless;
			settings.ApplyGameplayChanges();

			var restarted = new GameSettings();
			Assert.Equal(0.2f, restarted.MusicVolume);
			Assert.Equal(7u, restarted.AutoSaveOnDay);
			Assert.True(restarted.AutoSave);
			Assert.Equal(GameSettings.FullScreenMode.WindowedBorderless, restarted.FullScreen);
		}

		[Fact]
		public void RebindingTakesTheKeyFromItsOldActionAndDefaultsRestoreIt()
		{
			var settings = new GameSettings();
			settings.AssignDefaultKeys();
			var panDown = settings.ActionKeyMap[KeyboardActions.Pan_Down];

			settings.AssignAction(KeyboardActions.Pan_Up, panDown.Item1);
			Assert.Equal(Keys.None, settings.ActionKeyMap[KeyboardActions.Pan_Down].Item1);
			Assert.Equal(panDown, settings.ActionKeyMap[KeyboardActions.Pan_Up]);

			settings.AssignDefaultKeys();
			Assert.Equal(panDown, settings.ActionKeyMap[KeyboardActions.Pan_Down]);
			Assert.Equal("Ctrl + F1", settings.GetFriendlyKeyString(KeyboardActions.BookmarkSet1));
			Assert.Equal("1", settings.GetFriendlyShortKeyString(KeyboardActions.BuildMenu));
		}
	}
}
