/*
 * Builds the overview tab for one character as a column of labels and buttons laid out by hand,
 * with a running topOffset that each added row pushes down by its height plus margins. SetupPanel
 * creates every control once and picks which rows exist from the character's faction, the
 * faction's kingdom type, whether the character is an Automaton or its faction's ambassador, and
 * whether it is on the map. Button handlers call straight into the character, faction, camera or
 * job. OnActivate later refreshes the title, dismiss and disassemble controls that SetupPanel kept
 * in fields. CreateLabel and CreateJobButton give rows their shared default sizes.
 */
using System;
using Game.GUI.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.GUI
{
    public sealed class CharacterOverviewUI : TabbedWindowPanel
    {
        /// <summary>
        /// Character whose details are shown and whose methods the button handlers call.
        /// </summary>
        private Character _Character;
        /// <summary>
        /// Kept as fields so OnActivate can update these controls after SetupPanel made them; each
        /// stays null when its row was not created.
        /// </summary>
        private Label _CharacterTitleLabel;
        private Button _DismissButton;
        private Button _DisassembleButton;

        // Label column: its offset inside the panel and the margins CreateLabel gives each label.
        private const int AttachedLabelLeft = 4;
        private const int AttachedLabelTop = 4;
        private static readonly Margins AttachedLabelMargins = new Margins(0, 1, 1, 0);

        /// <summary>
        /// Width of the panel's client area, used to stretch the rename text box to the right edge.
        /// </summary>
        private int ParentWidth { get { return ClientWidth; } }

        /// <summary>
        /// Only stores the character; no controls exist until SetupPanel runs.
        /// </summary>
        public CharacterOverviewUI(Controls.Manager manager, Character character)
            : base(manager)
        {
            this._Character = character;
        }

        public override void SetupPanel()
        {
            // First row: a 150-wide name label at the label column's origin, followed on the same
            // row by an editable box or a read-only label.
            Label _CharacterNameLabel = CreateLabel(String.Format(Localization.BuildString("unit_for"), _Character.Name()), AttachedLabelLeft, AttachedLabelTop);
            _CharacterNameLabel.Width = 150;
            Add(_CharacterNameLabel);

            // Fallback start for the rows below; both branches overwrite it with the bottom of the
            // control they add.
            int topOffset = 15;

            // Player characters get a text box whose every edit renames the character at once.
            if (_Character.FactionID == Faction.PlayerFactionID)
            {
                TextBox textBox = new TextBox(Manager);
                textBox.Init();
                textBox.Top = _CharacterNameLabel.Top;
                // Placed right after the name label: label Left + 150 + label right margin + box
                // left margin.
                textBox.Left = _CharacterNameLabel.Left + _CharacterNameLabel.Width + _CharacterNameLabel.Margins.Right + textBox.Margins.Left;
                textBox.Width = ParentWidth - AttachedLabelLeft - AttachedLabelMargins.Left - textBox.Left;
                textBox.Text = this._Character.Name();
                textBox.TextChanged += (s, e) =>
                {
                    _Character.SetName(textBox.Text);
                };
                Add(textBox);
                // Matches the label height to the box so both sit on one row of equal height.
                _CharacterNameLabel.Height = textBox.Height;
                topOffset = textBox.Top + textBox.Height + textBox.Margins.Bottom;
            }
            else
            {
                Label notPlayerLabel = new Label(Manager);
                notPlayerLabel.Init();
                notPlayerLabel.Margins = new Margins(0, 1, 1, 0);
                notPlayerLabel.Top = _CharacterNameLabel.Top;
                notPlayerLabel.Left = _CharacterNameLabel.Left + _CharacterNameLabel.Width + _CharacterNameLabel.Margins.Right + notPlayerLabel.Margins.Left;
                // Ends the read-only name at x = 230 whatever its start; for example a Left of 160
                // gives a width of 70.
                notPlayerLabel.Width = 230 - notPlayerLabel.Left;
                notPlayerLabel.Height = 20;
                notPlayerLabel.Text = _Character.Name();
                Add(notPlayerLabel);
                topOffset = notPlayerLabel.Top + notPlayerLabel.Height + notPlayerLabel.Margins.Bottom;
            }

            // The faction is looked up once and used by the kingdom rows, the ambassador rows and
            // the dismiss button below.
            Faction faction = GnomanEmpire.Instance.World.AIDirector.Faction(_Character.FactionID);

            // Kingdom factions get a faction row. Friendly civilisations also get a join-date row.
            // Other factions get no extra rows here.
            if (faction.IsKingdom())
            {
                if (faction.FactionDef.Type == GameLibrary.FactionType.FriendlyCiv)
                {
                    // The font of the skin's first layer measures the faction name so the button
                    // fits its text.
                    SpriteFont font = Skin.Layers[0].Text.Font.Resource;

                    Button _FactionButton = new Button(Manager);
                    _FactionButton.Init();
                    _FactionButton.Margins = new Margins(0, 1, 0, 0);
                    _FactionButton.Left = _FactionButton.Margins.Left;
                    _FactionButton.Top = topOffset + _FactionButton.Margins.Top;
                    _FactionButton.Text = faction.Name;
                    // Width is the measured text width plus 30; a name measuring 90 pixels gives a
                    // 120-wide button.
                    _FactionButton.Width = (int)font.MeasureString(faction.Name).X + 30;
                    _FactionButton.Height = 30;
                    _FactionButton.Click += (s, e) =>
                    {
                        faction.ShowDetailsUI();
                    };
                    Add(_FactionButton);
                    topOffset += _FactionButton.Height + _FactionButton.Margins.Bottom;
                }
                else
                {
                    // Non-friendly kingdoms show a plain ambassador line instead of a clickable
                    // faction button.
                    Label _FactionLabel = CreateLabel(String.Format(Localization.BuildString("title_ambassador"), faction.Name), AttachedLabelLeft, topOffset);
                    _FactionLabel.Width = 230;
                    Add(_FactionLabel);
                    topOffset += _FactionLabel.Height + _FactionLabel.Margins.Bottom;
                }

                if (faction.FactionDef.Type == GameLibrary.FactionType.FriendlyCiv)
                {
                    // Join date is read from the character's history and formatted as a day string
                    // by Region.
                    Label _JoinDateLabel = CreateLabel(String.Format(Localization.BuildString("title_joindate"), Region.DayString(_Character.History.JoinDate)), AttachedLabelLeft, topOffset);
                    _JoinDateLabel.Width = 230;
                    Add(_JoinDateLabel);
                    topOffset += _JoinDateLabel.Height + _JoinDateLabel.Margins.Bottom;
                }
            }

            Label _RaceLabel = CreateLabel(String.Format(Localization.BuildString("label_race"), _Character.RaceDef.Name), AttachedLabelLeft, topOffset);
            _RaceLabel.Width = 230;
            Add(_RaceLabel);
            topOffset += _RaceLabel.Height + _RaceLabel.Margins.Bottom;

            Label _GenderLabel = CreateLabel(String.Format(Localization.BuildString("label_gender"), _Character.History.Gender.ToString()), AttachedLabelLeft, topOffset);
            _GenderLabel.Width = 230;
            Add(_GenderLabel);
            topOffset += _GenderLabel.Height + _GenderLabel.Margins.Bottom;

            // Only one condition is appended, chosen by the first true test in this chain.
            // Life-threatening states come before mood and mild needs, so a character that is both
            // bleeding and hungry shows only bleeding. Healthy is shown only when no test matches.
            Label _ConditionLabel = CreateLabel(Localization.BuildString("label_condition"), AttachedLabelLeft, topOffset);
            _ConditionLabel.Width = 230;
            if (this._Character.Body.IsSuffocating)
            {
                _ConditionLabel.Text += Localization.BuildString("status_suffocating");
            }
            else if (this._Character.Body.IsBleeding)
            {
                _ConditionLabel.Text += Localization.BuildString("status_bleeding");
            }
            else if (this._Character.Body.IsDyingOfThirst)
            {
                _ConditionLabel.Text += Localization.BuildString("status_dying_of_thirst");
            }
            else if (this._Character.Body.IsStarving)
            {
                _ConditionLabel.Text += Localization.BuildString("status_dying_of_hunger");
            }
            else if (this._Character.Body.IsExhausted)
            {
                _ConditionLabel.Text += Localization.BuildString("status_dying_of_exhaustion");
            }
            else if (this._Character.Mind.IsUpset)
            {
                _ConditionLabel.Text += Localization.BuildString("status_unstable");
            }
            else if (this._Character.Body.IsThirsty)
            {
                _ConditionLabel.Text += Localization.BuildString("status_thirsty");
            }
            else if (this._Character.Body.IsHungry)
            {
                _ConditionLabel.Text += Localization.BuildString("status_hungry");
            }
            else if (this._Character.Body.IsTired)
            {
                _ConditionLabel.Text += Localization.BuildString("status_tired");
            }
            else if (this._Character.Mind.IsUnhappy)
            {
                _ConditionLabel.Text += Localization.BuildString("status_unhappy");
            }
            else
            {
                _ConditionLabel.Text += Localization.BuildString("buff_healthy");
            }
            Add(_ConditionLabel);
            topOffset += _ConditionLabel.Height + _ConditionLabel.Margins.Bottom;

            // The title row exists only when Title() is not an empty string; that decides whether
            // OnActivate has a label to refresh.
            if (_Character.Title() != "")
            {
                _CharacterTitleLabel = CreateLabel(String.Format(Localization.BuildString("title_titled"), _Character.Title()), AttachedLabelLeft, topOffset);
                _CharacterTitleLabel.Width = 230;
                Add(_CharacterTitleLabel);
                // Unlike the rows above, this and the later rows also add the top margin to the
                // offset.
                topOffset += _CharacterTitleLabel.Margins.Top + _CharacterTitleLabel.Height + _CharacterTitleLabel.Margins.Bottom;
            }

            // Automaton rows show fuel and value. A later button lets the player order
            // disassembly.
            if (this._Character is Automaton)
            {
                Automaton robot = this._Character as Automaton;

                // FuelPercent is scaled by 100 for display, so 0.42 shows as 42.
                Label _FuelLabel = CreateLabel(String.Format(Localization.BuildString("title_robot_fuel_percent"), robot.FuelPercent() * 100), AttachedLabelLeft, topOffset);
                _FuelLabel.Width = 230;
                Add(_FuelLabel);
                topOffset += _FuelLabel.Margins.Top + _FuelLabel.Height + _FuelLabel.Margins.Bottom;

                // Value is cast to uint before formatting, which drops any fraction: 12.9 shows as
                // 12.
                Label _ValueLabel = CreateLabel(String.Format(Localization.BuildString("title_robot_value"), (uint)(robot.Value())), AttachedLabelLeft, topOffset);
                _ValueLabel.Width = 230;
                Add(_ValueLabel);
                topOffset += _ValueLabel.Margins.Top + _ValueLabel.Height + _ValueLabel.Margins.Bottom;
            }

            // Player characters get a working row: a 95-wide label, then either a job button or an
            // idle label on the same row.
            if (_Character.FactionID == Faction.PlayerFactionID)
            {
                Label _UIStatusLabel = CreateLabel(Localization.BuildString("label_button_working"), AttachedLabelLeft, topOffset);
                _UIStatusLabel.Width = 95;
                Add(_UIStatusLabel);
                topOffset += _UIStatusLabel.Margins.Top + _UIStatusLabel.Height + _UIStatusLabel.Margins.Bottom;

                // The job button is shown only when there is a job and the character is awake. A
                // sleeping character with a job gets the sleeping idle text.
                if (_Character.Job != null && _Character.Body.IsSleeping == false)
                {
                    Button _JobButton = CreateJobButton();
                    _JobButton.Top = _UIStatusLabel.Top;
                    _JobButton.Left = _UIStatusLabel.Left + _UIStatusLabel.Width + _UIStatusLabel.Margins.Right + _JobButton.Margins.Left;
                    Add(_JobButton);
                }
                else
                {
                    string status = _Character.Body.IsSleeping ? Localization.BuildString("label_idle_sleeping") : Localization.BuildString("label_idle");

                    Label _IdleLabel = CreateLabel(status, _UIStatusLabel.Left + _UIStatusLabel.Width + _UIStatusLabel.Margins.Right, _UIStatusLabel.Top);
                    _IdleLabel.Width = 95;
                    Add(_IdleLabel);
                }
            }

            // Ambassador lines appear only when this character is the ambassador recorded on its
            // own faction.
            if (faction.Ambassador == this._Character)
            {
                Ambassador ambassador = this._Character as Ambassador;

                Label _AddressInfo = CreateLabel(String.Format(Localization.BuildString("address_with"), ambassador.RequiresString()), AttachedLabelLeft, topOffset);
                _AddressInfo.Width = 230;
                Add(_AddressInfo);
                topOffset += _AddressInfo.Margins.Top + _AddressInfo.Height + _AddressInfo.Margins.Bottom;
            }

            // Tracks where the next button in the bottom row starts. The zoom and dismiss buttons
            // set it, and the follow button resets it to start a new row.
            int currentLeft = AttachedLabelLeft;

            // Find is offered for player characters, or for others when their cell reports enemies
            // visible, and only while they are on the map.
            if (_Character.FactionID == Faction.PlayerFactionID || _Character.Cell().AreEnemiesVisible())
            {
                if (_Character.IsOffMap == false)
                {
                    Button _ZoomButton = new Button(Manager);
                    _ZoomButton.Init();
                    _ZoomButton.Margins = new Margins(1);
                    _ZoomButton.Left = _ZoomButton.Margins.Left;
                    _ZoomButton.Top = topOffset + _ZoomButton.Margins.Top;
                    _ZoomButton.Text = Localization.BuildString("label_button_find");
                    _ZoomButton.Width = 70;
                    _ZoomButton.Click += (s, e) =>
                    {
                        // Moves the camera to the position the character has at click time,
                        // smoothing as the settings ask.
                        GnomanEmpire.Instance.Camera.MoveTo(_Character.Position, GnomanEmpire.Instance.Settings.ScrollSmoothly);
                    };
                    Add(_ZoomButton);
                    currentLeft = _ZoomButton.Left + _ZoomButton.Width + _ZoomButton.Margins.Right;
                }
            }

            // The dismiss button shows "leaving" text if the ambassador is already leaving, and
            // "arrived" text otherwise.
            if (faction.Ambassador == this._Character)
            {
                Ambassador ambassador = this._Character as Ambassador;

                _DismissButton = new Button(Manager);
                _DismissButton.Init();
                _DismissButton.Margins = new Margins(1);
                _DismissButton.Left = _DismissButton.Margins.Left;
                _DismissButton.Top = topOffset + _DismissButton.Margins.Top;
                if (ambassador != null && ambassador.IsLeaving())
                {
                    _DismissButton.Text = Localization.BuildString("status_leaving_faction");
                }
                else
                {
                    _DismissButton.Text = Localization.BuildString("status_arrived_at");
                }
                _DismissButton.Width = 230;
                // Clicking dismisses the ambassador, then switches the text to leaving and
                // disables the button so it cannot be clicked again.
                _DismissButton.Click += (s, e) =>
                {
                    ambassador.Dismiss();
                    _DismissButton.Text = Localization.BuildString("status_leaving_faction");
                    _DismissButton.Enabled = false;
                };
                Add(_DismissButton);
                currentLeft = _DismissButton.Left + _DismissButton.Width + _DismissButton.Margins.Right;
            }

            // Follow sits to the right of the earlier buttons in the bottom row. After adding it,
            // the row is closed by moving topOffset down and resetting currentLeft.
            if (_Character.FactionID == Faction.PlayerFactionID)
            {
                if (!_Character.IsOffMap)
                {
                    Button _FollowButton = new Button(Manager);
                    _FollowButton.Init();
                    _FollowButton.Margins = new Margins(1);
                    _FollowButton.Left = currentLeft + _FollowButton.Margins.Left;
                    _FollowButton.Top = topOffset + _FollowButton.Margins.Top;
                    _FollowButton.Text = Localization.BuildString("label_button_follow");
                    _FollowButton.Width = 70;
                    _FollowButton.Click += (s, e) =>
                    {
                        // Sets the camera's follow target to this character.
                        GnomanEmpire.Instance.Camera.FollowTarget = _Character;
                    };
                    Add(_FollowButton);
                    currentLeft = AttachedLabelLeft;
                    topOffset += _FollowButton.Margins.Top + _FollowButton.Height + _FollowButton.Margins.Bottom;
                }
            }

            // Disassemble goes on a new row after follow. Without follow it shares the
            // zoom/dismiss row at currentLeft.
            if (this._Character is Automaton)
            {
                _DisassembleButton = new Button(Manager);
                _DisassembleButton.Init();
                _DisassembleButton.Margins = new Margins(1);
                _DisassembleButton.Left = currentLeft + _DisassembleButton.Margins.Left;
                _DisassembleButton.Top = topOffset + _DisassembleButton.Margins.Top;
                _DisassembleButton.Text = Localization.BuildString("button_order_disassemble");
                // Enabled only while no disassembly is already pending. Clicking it requests one
                // and disables it right away.
                _DisassembleButton.Enabled = (this._Character as Automaton).WaitingToDisassemble() == false;
                _DisassembleButton.Width = 100;
                _DisassembleButton.Click += (s, e) =>
                {
                    (this._Character as Automaton).RequestDisassemble();
                    _DisassembleButton.Enabled = false;
                };
                Add(_DisassembleButton);
            }
        }

        /// <summary>
        /// Re-syncs the controls whose state can change while the window exists. The title text is
        /// rebuilt from Title() on each activation.
        /// </summary>
        public override void OnActivate()
        {
            if (_CharacterTitleLabel != null)
            {
                _CharacterTitleLabel.Text = String.Format(Localization.BuildString("title_titled"), _Character.Title());
            }

            Faction faction = GnomanEmpire.Instance.World.AIDirector.Faction(_Character.FactionID);

            // Re-enables the dismiss button when the ambassador is reported as leaving. The same
            // ambassador test as in SetupPanel means the button field was set there.
            if (faction.Ambassador == this._Character)
            {
                Ambassador ambassador = this._Character as Ambassador;

                if (ambassador != null)
                {
                    if (ambassador.IsLeaving())
                    {
                        _DismissButton.Enabled = true;
                    }
                }
            }

            // Recomputes the disassemble button's state from the automaton, since a pending
            // disassembly can start or end between activations.
            if (_DisassembleButton != null)
            {
                _DisassembleButton.Enabled = (this._Character as Automaton).WaitingToDisassemble() == false;
            }
        }

        /// <summary>
        /// Every label gets the shared column margins and a default 200 by 20 size. Its position is
        /// the given left/top offset by those margins, and callers often widen it afterwards.
        /// </summary>
        Label CreateLabel(string text, int left, int top)
        {
            Label label = new Label(Manager);
            label.Init();
            label.Margins = AttachedLabelMargins;
            label.Left = left + label.Margins.Left;
            label.Top = top + label.Margins.Top;
            label.Text = text;
            label.Width = 200;
            label.Height = 20;
            return label;
        }

        /// <summary>
        /// Makes a 120 by 30 button labelled with the current job's action name. It is only called
        /// when Job is not null. The caller sets Top and overrides Left. Clicking it opens the UI
        /// of the job held at click time.
        /// </summary>
        Button CreateJobButton()
        {
            Button button = new Button(Manager);
            button.Init();
            button.Text = _Character.Job.JobActionName();
            button.Height = 30;
            button.Width = 120;
            button.Left = button.Margins.Left;
            button.Click += (s, e) =>
            {
                _Character.Job.ShowUI();
            };
            return button;
        }

    }
}
