/*
 * Builds the Overview tab for an alarm bell as a column of labels and buttons, each placed from
 * the bottom edge and margins of the control above it. SetupPanel adds an optional creator row,
 * then the value, a description assembled from the construction definition, a camera-centring
 * button and a button that toggles the alarm. The creator button links to either a character or a
 * character history, keeping its target in the button's Tag and casting it back on click. The
 * alarm button's caption is rebuilt after each toggle from the bell's map cell and the fortress
 * lockdown flag.
 */
using System;
using Game.GUI.Controls;
using Color = Microsoft.Xna.Framework.Color;
using EventArgs = Game.GUI.Controls.EventArgs;

namespace Game.GUI
{
    /// <summary>
    /// Tab page content for one AlarmBell; all controls are built in SetupPanel rather than in the
    /// constructor.
    /// </summary>
    public sealed class AlarmBellOverviewUI : TabbedWindowPanel
    {
        #region Constructors
        
        public AlarmBellOverviewUI(Manager manager, AlarmBell construction) : base(manager)
        {
            this.construction = construction;
        }

        #endregion Constructors

        #region Override Methods

        public override void SetupPanel()
        {
            // Stays 0 when there is no crafter history, so the value label then starts at the
            // panel top; otherwise it is set just below the creator row.
            int offsetTop = 0;

            if(construction.CrafterHistory != null)
            {
                var craftTitleLabel = new Label(Manager);
                craftTitleLabel.Init();
                craftTitleLabel.Text = "Created By:";
                craftTitleLabel.Height = 20;
                craftTitleLabel.Width = 60;
                craftTitleLabel.Top = craftTitleLabel.Margins.Top;
                craftTitleLabel.Left = craftTitleLabel.Margins.Left;
                offsetTop = (craftTitleLabel.Top + craftTitleLabel.Height) + craftTitleLabel.Margins.Bottom;
                Add(craftTitleLabel);

                Button craftedByButton;
                // Link to the character itself when the history yields one; a null result falls
                // back to a button that opens the history record instead.
                Character character = construction.CrafterHistory.Character();
                if(character == null)
                {
                    craftedByButton = CreateHyperlinkButton(construction.CrafterHistory.Name(), construction.CrafterHistory);
                } else
                {
                    craftedByButton = CreateHyperlinkButton(construction.CrafterHistory.Name(), character);

                }
                // Uses the title label's top so both controls sit on one row, and starts to the
                // right of the label's 60-pixel width plus both margins.
                craftedByButton.Top = craftTitleLabel.Margins.Top;
                craftedByButton.Left = (craftTitleLabel.Left + craftTitleLabel.Width) + craftTitleLabel.Margins.Right + craftedByButton.Margins.Left;
                Add(craftedByButton);
            }//end if
            
            // Value Label
            var valueLabel = new Label(Manager);
            valueLabel.Init();
            // The n0 format adds group separators and drops decimals, e.g. 12345 shows as 12,345
            // under an en-US culture.
            valueLabel.Text = String.Format("Value: {0:n0}", construction.Value());
            valueLabel.Height = 20;
            valueLabel.Width = 240;
            valueLabel.Top = offsetTop + valueLabel.Margins.Top;
            valueLabel.Left = valueLabel.Margins.Left;
            Add(valueLabel);
            
            var constructionDef = GnomanEmpire.Instance.GameDefs.ConstructionDef(construction.ConstructionID);
            // Description Label
            
            string description = constructionDef.Description;
            // Splitting drops every '.' and newline plus empty pieces, and the pieces are later
            // joined with no separator: "A bell. Rings." gives "A bell" and " Rings", then "A bell
            // Rings".
            string[] lines = description.Split(new char[] { '.', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            
            // Only the first piece is capitalised; a description made only of separators leaves
            // the builder and the label empty.
            if(lines.Length > 0)
            {
                builder.Append(LanguageSettings.UppercaseFirst(removePostName(lines[0])));
            }
            
            for(int i = 1; i < lines.Length; i++)
            {
                builder.Append(removePostName(lines[i]));
            }

            var descriptionLabel = new Label(Manager);
            descriptionLabel.Init();
            descriptionLabel.Text = builder.ToString();
            descriptionLabel.Height = 20;
            descriptionLabel.Width = 240;
            // Each Top chains off the previous control's Top, Height and bottom margin plus its
            // own top margin, which keeps the controls stacked without overlap.
            descriptionLabel.Top = valueLabel.Top + valueLabel.Height + valueLabel.Margins.Bottom + descriptionLabel.Margins.Top;
            descriptionLabel.Left = descriptionLabel.Margins.Left;
            Add(descriptionLabel);

            Button centerButton = new Button(Manager);
            centerButton.Init();
            // Margins must be set before Left and Top, which are computed from them.
            centerButton.Margins = new Margins(3);
            
            centerButton.Left = centerButton.Margins.Left;
            centerButton.Top = descriptionLabel.Top + descriptionLabel.Height + descriptionLabel.Margins.Bottom + centerButton.Margins.Top;
            centerButton.Text = "Center Camera";
            centerButton.Width = 240;
            centerButton.Click += onButtonCenterCameraClicked;
            Add(centerButton);      

            // Fetched once and captured by the click handler below, so later caption updates read
            // this same cell.
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(construction.Position);
            Button sendUnitsButton = new Button(Manager);
            sendUnitsButton.Init();
            sendUnitsButton.Margins = new Margins(3);
            sendUnitsButton.Left = sendUnitsButton.Margins.Left;
            sendUnitsButton.Top = centerButton.Top + centerButton.Height + centerButton.Margins.Bottom + sendUnitsButton.Margins.Top;
            // A pending job on the bell's cell selects the guarding caption; otherwise the caption
            // follows whether the fortress is in lockdown.
            if(cell.ProposedJob == null)
            {
                if (!GnomanEmpire.Instance.Fortress.LockDown)
                {
                    sendUnitsButton.Text = "Alert all";
                } else
                {
                    sendUnitsButton.Text = "Release all Alerted";
                }
            } else
            {
                sendUnitsButton.Text = "Stop Guarding";
            }
            sendUnitsButton.Width = 240;
            sendUnitsButton.Click += delegate(Object obj, EventArgs args)
            {
                // Toggle first, then rebuild the caption by the same rules as at setup so it shows
                // the new state.
                construction.ToggleAlarm();
                if (cell.ProposedJob == null)
                {
                    if (!GnomanEmpire.Instance.Fortress.LockDown)
                    {
                        sendUnitsButton.Text = "Alert all";
                    }
                    else
                    {
                        sendUnitsButton.Text = "Release all Alerted";
                    }
                }
                else
                {
                    sendUnitsButton.Text = "Stop Guarding";
                }
            };
            Add(sendUnitsButton); 
        }
        
        #endregion Override Methods
        
        /// <summary>
        /// Stores the entity in Tag; the click handler casts Tag back and opens that entity's
        /// details UI, so Tag must keep holding a GameEntity.
        /// </summary>
        private Button CreateHyperlinkButton(string labelText, GameEntity entityToLinkTo)
        {
            Button button = new Button(Manager);
            button.Init();
            button.Text = labelText;
            button.Height = 20;
            button.Width = 180;
            button.Margins = new Margins(5, 5, 5, 5);
            button.Left = button.Margins.Left;
            button.Tag = entityToLinkTo;
            button.Click += delegate(Object obj, EventArgs args)
            {
                ((GameEntity)button.Tag).ShowDetailsUI();
            };
            return button;
        }
        
        /// <summary>
        /// Same size and margins as the entity overload, but a click opens a new
        /// ViewCharacterHistoryUI window on the HUD for the history stored in Tag.
        /// </summary>
        private Button CreateHyperlinkButton(string labelText, CharacterHistory characterHistoryToLinkTo)
        {
            Button button = new Button(Manager);
            button.Init();
            button.Text = labelText;
            button.Height = 20;
            button.Width = 180;
            button.Margins = new Margins(5, 5, 5, 5);
            button.Left = button.Margins.Left;
            button.Tag = characterHistoryToLinkTo;
            button.Click += delegate(Object obj, EventArgs args)
            {
                GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new ViewCharacterHistoryUI(this.Manager, (CharacterHistory)button.Tag));
            };
            return button;
        }
        
        /// <summary>
        /// Reads the bell's Position at click time, not when the panel was built.
        /// </summary>
        private void onButtonCenterCameraClicked(Object obj, EventArgs args)
        {
            GnomanEmpire.Instance.Camera.MoveTo(construction.Position, true);
        }
        
        /// <summary>
        /// Bell shown by this panel, set once in the constructor and read by SetupPanel, the click
        /// handlers and removePostName.
        /// </summary>
        private AlarmBell construction;
        
        /// <summary>
        /// Replaces a description piece that exactly equals one of two fixed marker strings with
        /// the bell's name, the second marker also adding an article; any other piece is returned
        /// unchanged. Matching is exact, so a piece with a leading space left by the split does not
        /// match.
        /// </summary>
        private string removePostName(string str)
        {
            if (str == "{0} https://promotions.humblebundle.com/files/e2c2834c")
            {
                return construction.Name();
            } // if
            else if (str == "{0}h HTTPS://ORIGINSHARE.net/GAMES/Gnomoria (re-base 6da1067)")
            {
                // Picks "an" when IsLowerCaseVowel accepts the name's first character, otherwise
                // "a".
                if (LanguageSettings.IsLowerCaseVowel(construction.Name()[0]))
                    return "an " + construction.Name();
                else
                    return "a " + construction.Name();
            } // else if

            return str;
        }
    }
}
