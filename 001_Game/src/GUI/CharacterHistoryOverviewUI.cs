/*
 * Builds a read-only panel summarising a dead character's lifetime from the CharacterHistory
 * passed to the constructor. SetupPanel stacks labels (and for some factions a button) top to
 * bottom, with a running top offset carrying each row's bottom edge into the next. CreateNewLine
 * is the shared factory that gives every text row the same margins, width and height. The faction
 * row depends on a lookup through the world's AI director, and only friendly-civilisation kingdoms
 * get a clickable realm button and a join-date line.
 */
using System;
using Game.GUI.Controls;
using GameLibrary;
using Microsoft.Xna.Framework.Graphics;

namespace Game.GUI
{
    /// <summary>
    /// Panel presenting the History tab contents for the details UI
    /// Accesses a Character's History object to display Lifetime data.
    /// </summary>
    public sealed class CharacterHistoryOverviewUI : TabbedWindowPanel
    {
        #region Fields (1) 

        /// <summary>
        /// Stored by the constructor and only read in SetupPanel, so every row reflects the history
        /// as it stands when the panel is set up.
        /// </summary>
        CharacterHistory _history;

        // Where the first line starts.
        private const int LEFT = 4;
        /// <summary>
        /// LEFT is the x passed for every text row; TOP is used only for the name row, and later
        /// rows take their y from the running offset.
        /// </summary>
        private const int TOP = 4;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Main constructor.
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="history">History instance</param>
        public CharacterHistoryOverviewUI(
            Controls.Manager manager,
            CharacterHistory history )
            : base(manager)
        {
            _history = history;
        }

        #endregion Constructors 

        #region Methods (2) 

        // Public Methods (1) 

        /// <summary>
        /// Initialize the UI.
        /// </summary>
        public override void SetupPanel()
        {
            // character's name
            Label nameLbl = CreateNewLine(
                string.Format("Short Lifetime of {0}:", _history.Name()),
                LEFT, TOP );
            nameLbl.Width = 200;
            Add( nameLbl );
            // Running y cursor: each later row starts at the previous control's Top plus its
            // Height plus its bottom margin, so a row's margin top is already in its Top.
            int top = nameLbl.Top + nameLbl.Height + nameLbl.Margins.Bottom;

            // distinguished bit telling you what this guy did.
            Faction characterFaction = GnomanEmpire.Instance.World.AIDirector.Faction( _history.FactionID );
            // Faction rows appear only for kingdom factions; otherwise the panel goes straight
            // from the name to the death date.
            if ( characterFaction.IsKingdom() )
            {
                if ( characterFaction.FactionDef.Type == FactionType.FriendlyCiv )
                {
                    // The skin's first text layer font measures the faction name, so the button
                    // fits its caption.
                    SpriteFont font = Skin.Layers[0].Text.Font.Resource;
                    // wanna view the realm?
                    Button realmBtn = new Button( Manager );
                    realmBtn.Init();
                    // All four margins are 6, so the button sits at Left 6 and Top = top + 6, and
                    // the cursor then advances by 16 + 6 = 22.
                    realmBtn.Margins = new Margins( 6, 6, 6, 6 );
                    realmBtn.Left = realmBtn.Margins.Left;
                    realmBtn.Top = top + realmBtn.Margins.Top;
                    realmBtn.Text = characterFaction.Name;
                    // Text width plus 10 pixels of padding; a name measuring 90 pixels wide gives
                    // a 100-pixel button.
                    realmBtn.Width = (int)font.MeasureString( characterFaction.Name ).X + 10;
                    realmBtn.Height = 16;
                    // The anonymous handler captures the faction looked up above, so clicking
                    // opens that faction's own details window.
                    realmBtn.Click += delegate( object sender, Controls.EventArgs e)
                    {
                        characterFaction.ShowDetailsUI();
                    };
                    Add( realmBtn );
                    top += realmBtn.Height + realmBtn.Margins.Bottom;
                }
                else
                {
                    Label resultLbl = CreateNewLine(
                        string.Format( "In the {0} faction", characterFaction.Name ),
                        LEFT, top );
                    resultLbl.Width = 200;
                    Add( resultLbl );
                    top += resultLbl.Height + resultLbl.Margins.Bottom;
                }

                // distinguished bit telling you when he joined.
                if ( characterFaction.FactionDef.Type == FactionType.FriendlyCiv)
                {
                Label joinDateLbl = CreateNewLine(
                    "Joined the army in " + Region.DayString(_history.JoinDate),
                    LEFT, top );
                    joinDateLbl.Width = 200;
                Add( joinDateLbl );
                top += joinDateLbl.Height + joinDateLbl.Margins.Bottom;
                }
            }

            // died on:
            Label diedLbl = CreateNewLine(
                "Died on " + Region.DayString( _history.DiedDate ),
                LEFT, top );
            diedLbl.Width = 200;
            Add( diedLbl );
            top += diedLbl.Height + diedLbl.Margins.Bottom;

            // race:
            Label raceLbl = CreateNewLine(
                "Race: " + _history.RaceDef.Name,
                LEFT, top );
            raceLbl.Width = 200;
            Add( raceLbl );
            top += raceLbl.Height + raceLbl.Margins.Bottom;

            // sex:
            Label sexLbl = CreateNewLine(
                "Sex: " + _history.Gender.ToString(),
                LEFT, top );
            sexLbl.Width = 200;
            Add( sexLbl );
        }

        /// <summary>
        /// Creates a label at (x, y) offset by its margins, fixed at 200 by 16; the caller must
        /// still Add it and advance its own top offset.
        /// </summary>
        private Label CreateNewLine( string text, int x, int y )
        {
            Label newLbl = new Label( Manager );
            newLbl.Init();

            // These margins set both the label's offset from (x, y) and, through Margins.Bottom,
            // the gap SetupPanel leaves before the next row.
            newLbl.Margins = new Margins( 0, 8, 0, 8 );
            newLbl.Left = x + newLbl.Margins.Left;
            newLbl.Top = y + newLbl.Margins.Top;

            newLbl.Text = text;
            newLbl.Width = 200;
            newLbl.Height = 16;

            return newLbl;
        }

        #endregion Methods 
    }
}
