using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Game;
using Game.GUI;
using Game.GUI.Controls;
using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The GUI control library as the started game's windows use it: skins of controls the game never
	/// calls Init on, GuiManager.MouseOver, and the first tab of a tabbed window.
	/// </summary>
	[Collection("Game")]
	public class GuiControlTests
	{
		static GnomanEmpire Game { get { return GameStart.Game; } }

		static void PointerAt(Point at)
		{
			InputSystem input = Game.GuiManager.Manager.Input;
			InputOffset o = input.InputOffset;
			var mouse = new MouseState(o.X + (int)(at.X * o.RatioX), o.Y + (int)(at.Y * o.RatioY), 0, ButtonState.Released,
				ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
			input.MouseSource = () => mouse;
			input.KeyboardSource = () => new KeyboardState();
			Game.GuiManager.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)));
		}

		/// <summary>
		/// With the full-screen main menu hidden, only the root window lies under the pointer, as the
		/// map does in a game outside the HUD's controls.
		/// </summary>
		[Fact]
		public void ButtonsTheDialogNeverInitsAreDrawnAndThePointerOverAButtonIsOverTheGui()
		{
			Manager manager = Game.GuiManager.Manager;
			Control menu = Game.GuiManager.MenuStack.PeekTop();
			menu.Visible = false;
			try
			{
				PointerAt(new Point(1, 1));
				Assert.False(Game.GuiManager.MouseOver);

				// The import page's Import button is made without Init (ImportMilitaryDialog.SetupPanel).
				var dialog = new ImportExportMilitaryDialog(manager);
				try
				{
					Button import = dialog.ClientControls.OfType<TabControl>().Single().TabPages[0].ClientControls
						.OfType<ImportMilitaryDialog>().Single().ClientControls.OfType<Button>().First(b => b.Text == "Import");
					manager.RenderTarget = manager.RenderTarget ?? manager.CreateRenderTarget();
					Game.GuiManager.BeginDraw(new GameTime());
					Color[] pixel = new Color[1];
					manager.RenderTarget.GetData(0, new Rectangle(import.AbsoluteRect.X + 1, import.AbsoluteRect.Y + 1, 1, 1), pixel, 0, 1);
					Assert.Equal(new Color(80, 80, 90, 255), pixel[0]);

					PointerAt(import.AbsoluteRect.Center);
					Assert.True(Game.GuiManager.MouseOver);
				}
				finally
				{
					Game.GuiManager.Remove(dialog);
				}
				PointerAt(new Point(1, 1));
				Assert.False(Game.GuiManager.MouseOver);
			}
			finally
			{
				menu.Visible = true;
			}
		}

		sealed class CountingPanel : TabbedWindowPanel
		{
			public int Activations;
			public CountingPanel(Manager manager) : base(manager) { }
			public override void OnActivate() { Activations++; }
		}

		sealed class TwoTabWindow : TabbedWindow
		{
			public TwoTabWindow(Manager manager, TabbedWindowPanel first, TabbedWindowPanel second) : base(manager)
			{
				AddPage("First", first);
				AddPage("Second", second);
			}
		}

		[Fact]
		public void ATabbedWindowsFirstPageIsActivatedOnceItsWindowIsBuilt()
		{
			Manager manager = Game.GuiManager.Manager;
			var first = new CountingPanel(manager);
			var second = new CountingPanel(manager);
			var window = new TwoTabWindow(manager, first, second);
			try
			{
				PointerAt(new Point(1, 1));
				PointerAt(new Point(1, 1));
				Assert.Equal(1, first.Activations);
				Assert.Equal(0, second.Activations);
			}
			finally
			{
				Game.GuiManager.Remove(window);
			}
		}

		/// <summary>
		/// A uniform's quality picked as an "and below" entry shows as that entry when the slot is shown
		/// again. The military and its uniform are shells (a new one stops at a pool, EquipmentSlot.cs:26).
		/// </summary>
		[Fact]
		public void AnAndBelowQualityPickedForAUniformSlotIsShownAgainWhenTheSlotIsSelected()
		{
			Fortress fortress = GnomeWorkTests.MakeFortress();
			var slots = new EquipmentSlot[Uniform.NumberOfEquipmentSlots];
			for (int i = 0; i < slots.Length; i++)
			{
				slots[i] = (EquipmentSlot)RuntimeHelpers.GetUninitializedObject(typeof(EquipmentSlot));
				slots[i].mItemID = EquipmentSlot.ItemIDNone;
				slots[i].mMaterialID = EquipmentSlot.MaterialNone;
				slots[i].mAtLeastQuality = true;
			}
			var uniform = (Uniform)RuntimeHelpers.GetUninitializedObject(typeof(Uniform));
			GnomeWorkTests.Set(uniform, "mEquipmentSlots", slots);
			var military = (Military)RuntimeHelpers.GetUninitializedObject(typeof(Military));
			GnomeWorkTests.Set(military, "m_uniforms", new List<Uniform> { uniform, uniform });
			GnomeWorkTests.Set(fortress, "military", military);
			var row = new EquipmentSlotUI(new Panel(Game.GuiManager.Manager), "Head", EquipmentType.Head);

			row.SelectOptions(1, 0);
			row.QualityBox.ItemIndex = 7;                  // an "and below" entry
			Assert.False(slots[0].mAtLeastQuality);
			row.QualityBox.ItemIndex = 0;                  // Any writes nothing
			row.SelectOptions(1, 0);

			Assert.Equal(7, row.QualityBox.ItemIndex);
		}

		/// <summary>
		/// A squad slot's colonist list built before one colonist left and another joined: a refresh
		/// keeps each listed colonist on its own row, and showing the squad picks its member's row.
		/// The player faction, gnomes, military and squad are shells (new ones stop at pools, as
		/// GnomeWorkTests says); the slot's change handler then stops in Squad at a pool.
		/// </summary>
		[Fact]
		public void ASquadSlotsRowsStayWithTheirColonistsWhenOneLeavesAndAnotherJoins()
		{
			Fortress fortress = GnomeWorkTests.MakeFortress();
			var military = (Military)RuntimeHelpers.GetUninitializedObject(typeof(Military));
			var squad = (Squad)RuntimeHelpers.GetUninitializedObject(typeof(Squad));
			GnomeWorkTests.Set(military, "m_squads", new List<Squad> { squad });
			GnomeWorkTests.Set(fortress, "military", military);
			var player = (Faction)RuntimeHelpers.GetUninitializedObject(typeof(Faction));
			var members = new Dictionary<uint, Character>();
			GnomeWorkTests.Set(player, "mMembers", members);
			uint playerID = Faction.PlayerFactionID;
			Faction.PlayerFactionID = player.ID;
			Game.World.AIDirector.AddFaction(player);
			try
			{
				Character ann = Colonist("Ann"), bob = Colonist("Bob"), cid = Colonist("Cid");
				members.Add(1u, ann);
				members.Add(2u, bob);
				var slot = new MemberSlotUI(Game.GuiManager.Manager);
				slot.PopulateMembers();
				members.Remove(1u);
				members.Add(3u, cid);

				slot.RepopulateMembers();
				GnomeWorkTests.Set(squad, "_members", new Character[] { bob, null, null, null, null });
				GnomeWorkTests.AssertStopsIn("Game.Squad.AddMember", Record.Exception(() => slot.SelectMember(0, 0)));

				Assert.Equal(3, slot.mPositionBox.Items.Count);
				Assert.StartsWith("Bob", slot.mPositionBox.Items[2].ToString());
				Assert.Equal(2, slot.mPositionBox.ItemIndex);
				Assert.Same(bob, slot.IndexToCharacter[slot.mPositionBox.ItemIndex - 1]);
				// Ann's row, kept from before she left, empties the slot instead of adding her.
				GnomeWorkTests.AssertStopsIn("Game.Squad.RemoveMember", Record.Exception(() => slot.mPositionBox.ItemIndex = 1));
			}
			finally
			{
				Faction.PlayerFactionID = playerID;
				Game.World.CreateWorld();
			}
		}

		/// <summary>
		/// The military overview's second title counts the colonists in squads, and says so. The
		/// player faction, a gnome, the military and the squad are shells, as above.
		/// </summary>
		[Fact]
		public void TheMilitaryOverviewTitlesItsCountOfColonistsInSquads()
		{
			Fortress fortress = GnomeWorkTests.MakeFortress();
			var military = (Military)RuntimeHelpers.GetUninitializedObject(typeof(Military));
			GnomeWorkTests.Set(military, "m_squads", new List<Squad>());
			GnomeWorkTests.Set(military, "m_guardStations", new List<GuardStation>());
			GnomeWorkTests.Set(military, "m_patrolRoutes", new List<PatrolRoute>());
			GnomeWorkTests.Set(fortress, "military", military);
			var player = (Faction)RuntimeHelpers.GetUninitializedObject(typeof(Faction));
			var squad = (Squad)RuntimeHelpers.GetUninitializedObject(typeof(Squad));
			GnomeWorkTests.Set(player, "mMembers", new Dictionary<uint, Character> { { 1u, GnomeWorkTests.Gnome(squad) }, { 2u, GnomeWorkTests.Gnome() } });
			uint playerID = Faction.PlayerFactionID;
			Faction.PlayerFactionID = player.ID;
			Game.World.AIDirector.AddFaction(player);
			Manager manager = Game.GuiManager.Manager;
			var overview = new MilitaryOverviewUI(manager);
			var window = new TwoTabWindow(manager, overview, new CountingPanel(manager));
			try
			{
				Assert.Equal("Soldiers (1)", overview.ClientControls.OfType<Label>().ElementAt(1).Text);
			}
			finally
			{
				Faction.PlayerFactionID = playerID;
				Game.World.CreateWorld();
				Game.GuiManager.Remove(window);
			}
		}

		static Character Colonist(string name)
		{
			Character gnome = GnomeWorkTests.Gnome();
			object history = typeof(Character).GetField("mHistory", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gnome);
			GnomeWorkTests.Set(history, "mName", name);
			GnomeWorkTests.Set(history, "mSkills", new Dictionary<string, CharacterSkill>());
			return gnome;
		}

		/// <summary>
		/// A training grounds renamed in its window keeps the new name when the window opens again;
		/// unrenamed, it shows its workshop's name. The grounds and station are shells (a new one
		/// stops at pools), and the shipped defs hold no workshops, so one stands in for its def.
		/// </summary>
		[Fact]
		public void ATrainingGroundsRenamedInItsWindowShowsTheNewNameWhenOpenedAgain()
		{
			Fortress fortress = GnomeWorkTests.MakeFortress();
			var military = (Military)RuntimeHelpers.GetUninitializedObject(typeof(Military));
			GnomeWorkTests.Set(military, "m_squads", new List<Squad>());
			GnomeWorkTests.Set(fortress, "military", military);
			var grounds = (TrainingGrounds)RuntimeHelpers.GetUninitializedObject(typeof(TrainingGrounds));
			typeof(Workshop).GetField("mWorkshopID", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(grounds, "T17Grounds");
			var station = (TrainingStation)RuntimeHelpers.GetUninitializedObject(typeof(TrainingStation));
			station.Name = "";
			GnomeWorkTests.Set(station, "mTrainingGrounds", grounds);
			grounds.Station = station;
			Game.GameDefs.WorkshopDefs.Add("T17Grounds", new WorkshopDef { ID = "T17Grounds", Name = "Training Grounds" });
			Manager manager = Game.GuiManager.Manager;
			var window = new TrainingGroundsUI(manager, grounds);
			var again = window;
			try
			{
				TextBox name = Find<TextBox>(window);
				Assert.Equal("Training Grounds", name.Text);
				name.Text = "North yard";
				Assert.Equal("North yard", window.Text);

				again = new TrainingGroundsUI(manager, grounds);
				Assert.Equal("North yard", again.Text);
				Assert.Equal("North yard", Find<TextBox>(again).Text);
			}
			finally
			{
				Game.GameDefs.WorkshopDefs.Remove("T17Grounds");
				Game.GuiManager.Remove(window);
				Game.GuiManager.Remove(again);
			}
		}

		static T Find<T>(Control root) where T : Control
		{
			foreach (Control child in root.ClientControls)
			{
				T found = child as T ?? Find<T>(child);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// A stockpile with nothing in it: its contents tab is built and then shown, with no kinds listed.
		/// </summary>
		[Fact]
		public void AnEmptyStockpilesContentsTabIsBuiltAndShown()
		{
			Manager manager = Game.GuiManager.Manager;
			var contents = new StockpileContentsUI(manager, new Stockpile(0));
			var window = new TwoTabWindow(manager, new CountingPanel(manager), contents);
			try
			{
				window.ClientControls.OfType<TabControl>().Single().SelectedIndex = 1;
				Assert.Empty(contents.ClientControls.OfType<ListBox>().First().Items);
			}
			finally
			{
				Game.GuiManager.Remove(window);
			}
		}
	}
}
