/*
 * Builds a resizable tabbed window describing one character, with pages chosen by the character's
 * faction, body definition and kill history. Size and position live in static fields shared by
 * every instance, so each window opens where the previous one was left. The constructor checks the
 * remembered layout against the screen, and Resize and Move handlers write changes back.
 */
using Microsoft.Xna.Framework;

using Game.GUI.Controls;

namespace Game.GUI
{
    
    public sealed class ViewCharacterUI : TabbedWindow
    {
        /// <summary>
        /// Shared across all windows and exposed through the static properties so the remembered
        /// layout can be read and set from outside.
        /// </summary>
        private static int        s_defaultWidth  = 463;
        private static int        s_defaultHeight = 475;
        private static Vector2    s_position      = new Vector2(2);

        public static int DefaultWidth
        {
            get { return s_defaultWidth; }
            set { s_defaultWidth = value; }
        }

        public static int DefaultHeight
        {
            get { return s_defaultHeight; }
            set { s_defaultHeight = value; }
        }

        public static Vector2 DefaultPosition
        {
            get { return s_position; }
            set { s_position = value; }
        }

        public ViewCharacterUI(Manager manager, Character character)
            : base(manager)
        {
            Text = character.NameAndTitle();
            MinimumHeight = 250;
            MinimumWidth = 250;
            Height = 230;
            Width = 564;
            Resizable = true;
            // The window is first sized and centered so that Width, Height, Left and Top hold a
            // usable fallback for the check below.
            Center();

            if (s_defaultWidth < MinimumWidth)
                s_defaultWidth = MinimumWidth;

            if (s_defaultHeight < MinimumHeight)
                s_defaultHeight = MinimumHeight;

            // A remembered rectangle that is negative or reaches a screen edge is replaced by the
            // centered fallback; for example position (2,2) with width 463 stays on a
            // 1280-pixel-wide screen because 2 + 463 = 465 < 1280.
            if (s_position.X < 0 || s_position.Y < 0 || s_position.X + s_defaultWidth >= Manager.ScreenWidth || s_position.Y + s_defaultHeight >= Manager.ScreenHeight)
            {
                s_defaultWidth = Width;
                s_defaultHeight = Height;
                s_position.X = Left;
                s_position.Y = Top;
            }

            AddPage(GUIStrings.Overview, new CharacterOverviewUI(Manager, character));

            // The Attack page is added only for characters whose faction is hostile to the player
            // faction.
            if (GnomanEmpire.Instance.World.AIDirector.Faction(character.FactionID).IsHostile(Faction.PlayerFactionID))
            {
                AddPage(GUIStrings.Attack, new CharacterAttackUI(Manager, character));
            }
            AddPage(GUIStrings.Health, new CharacterHealthUI(Manager, character));


            if (character.Body.BodyDef().ShowEquipment)
            {
                
                AddPage(GUIStrings.Inventory, new CharacterInventoryUI(Manager, character));
            }

            AddPage(GUIStrings.Skills, new CharacterSkillsUI(Manager, character.History));

            if (character.FactionID == (Faction.PlayerFactionID))
            {
                AddPage(GUIStrings.Rooms, new CharacterRoomsUI(Manager, character));
            }
                
            if (character.History.Kills.Count > 0)
            {
                AddPage(GUIStrings.Kills, new CharacterKillsUI(Manager, character.History));
            }

            // The remembered layout is applied only after all pages are added and OnActivate has
            // run.
            OnActivate();
            Width = s_defaultWidth;
            Height = s_defaultHeight;
            Left = (int)s_position.X;
            Top = (int)s_position.Y;

            // Resizing can move the top-left corner as well, so both size and position are saved.
            Resize += (o, e) =>
            {
                s_defaultWidth = Width;
                s_defaultHeight = Height;
                s_position.X = Left;
                s_position.Y = Top;
            };
            Move += (o, e) =>
            {
                s_position.X = Left;
                s_position.Y = Top;
            };
        }

        public override void Close()
        {
            // The base close runs first, so the window is already closed when UI settings are
            // applied.
            base.Close();

            GnomanEmpire.Instance.Settings.ApplyUIChanges();
        }
    }
}
