/*
 * Builds a panel with music and sound volume sliders, a music style list and a back button,
 * placing each control below or beside the one before by adding up its position, size and margins.
 * Starting values come from the audio manager's current volumes, scaled from a fraction to a whole
 * percent, and its current style. Each change handler writes the new value into the shared game
 * settings and calls ApplyAudioChanges at once, so edits take effect live with no confirm step.
 */
using Game.GUI.Controls;

namespace Game.GUI
{
    public sealed class AudioOptions : TabbedWindowPanel
    {
        // Extra gap between the groups of controls.
        private const int SPACE_MED = 8;

        public AudioOptions(Manager manager)
            : base(manager)
        {

        }

        /// <summary>
        /// Every control is a local variable, and the handlers capture the labels, sliders and
        /// settings in closures, so those objects stay reachable through the events after this
        /// method returns.
        /// </summary>
        public override void SetupPanel()
        {
            GameSettings settings = GnomanEmpire.Instance.Settings;

            Label lblMusicVolume = new Label(Manager);
            lblMusicVolume.Init();
            lblMusicVolume.Margins = new Margins(33, 9, 0, 0);
            lblMusicVolume.Top = lblMusicVolume.Margins.Top;
            lblMusicVolume.Left = lblMusicVolume.Margins.Left;
            lblMusicVolume.Text = "Music Volume";
            lblMusicVolume.Width = 256;
            Add(lblMusicVolume);

            Label lblMusicVolumePercent = new Label(Manager);
            lblMusicVolumePercent.Init();
            lblMusicVolumePercent.Top = lblMusicVolume.Top;
            // The percent text sits to the right of its label: 33 left margin + 256 width + 9
            // right margin + the percent label's own left margin.
            lblMusicVolumePercent.Left = lblMusicVolume.Left + lblMusicVolume.Width + lblMusicVolume.Margins.Right + lblMusicVolumePercent.Margins.Left;
            // The cast truncates rather than rounds, so a volume of 0.755 shows as 75%.
            lblMusicVolumePercent.Text = string.Format("{0}%", (int)(GnomanEmpire.Instance.AudioManager.MusicVolume * 100));
            Add(lblMusicVolumePercent);

            TrackBar sldMusicVolume = new TrackBar(Manager);
            sldMusicVolume.Init();
            sldMusicVolume.Margins = new Margins(21, 21, 21, 21);
            // The slider goes under the label: label top + label height + 0 bottom margin + 21 top
            // margin. Its Left is not set here.
            sldMusicVolume.Top = lblMusicVolume.Top + lblMusicVolume.Height + lblMusicVolume.Margins.Bottom + sldMusicVolume.Margins.Top;
            sldMusicVolume.Width = 256;
            sldMusicVolume.Value = (int)(GnomanEmpire.Instance.AudioManager.MusicVolume * 100);
            sldMusicVolume.ValueChanged += delegate
                                           {
                                               lblMusicVolumePercent.Text = string.Format("{0}%", sldMusicVolume.Value);
                                               // Dividing by 100f turns the slider's whole number
                                               // back into a fraction, so 40 becomes 0.4. The
                                               // setting is written before ApplyAudioChanges so the
                                               // apply sees the new value.
                                               settings.MusicVolume = sldMusicVolume.Value / 100f;
                                               settings.ApplyAudioChanges();
                                           };
            Add(sldMusicVolume);

            Label lblSFXVolume = new Label(Manager);
            lblSFXVolume.Init();
            lblSFXVolume.Margins = new Margins(33, 9, 0, 0);
            // The next group starts below the slider: slider top + height + its 21 top margin
            // again + this label's 0 top margin + the 8 pixel gap.
            lblSFXVolume.Top = sldMusicVolume.Top + sldMusicVolume.Height + sldMusicVolume.Margins.Top + lblSFXVolume.Margins.Top + SPACE_MED;
            lblSFXVolume.Left = lblSFXVolume.Margins.Left;
            lblSFXVolume.Text = "Sound Volume";
            lblSFXVolume.Width = 256;
            Add(lblSFXVolume);

            Label lblSFXVolumePercent = new Label(Manager);
            lblSFXVolumePercent.Init();
            lblSFXVolumePercent.Top = lblSFXVolume.Top;
            lblSFXVolumePercent.Left = lblSFXVolume.Left + lblSFXVolume.Width + lblSFXVolume.Margins.Right + lblSFXVolumePercent.Margins.Left;
            lblSFXVolumePercent.Text = string.Format("{0}%", (int)(GnomanEmpire.Instance.AudioManager.SFXVolume * 100));
            Add(lblSFXVolumePercent);

            TrackBar sldSFXVolume = new TrackBar(Manager);
            sldSFXVolume.Init();
            sldSFXVolume.Margins = new Margins(21, 21, 21, 21);
            sldSFXVolume.Top = lblSFXVolume.Top + lblSFXVolume.Height + lblSFXVolume.Margins.Bottom + sldSFXVolume.Margins.Top;
            sldSFXVolume.Width = 256;
            sldSFXVolume.Value = (int)(GnomanEmpire.Instance.AudioManager.SFXVolume * 100);
            sldSFXVolume.ValueChanged += delegate
                                         {
                                             lblSFXVolumePercent.Text = string.Format("{0}%", sldSFXVolume.Value);
                                             settings.SFXVolume = sldSFXVolume.Value / 100f;
                                             settings.ApplyAudioChanges();
                                         };
            Add(sldSFXVolume);
            
            Label lblMusicStyle = new Label(Manager);
            lblMusicStyle.Init();
            lblMusicStyle.Margins = new Margins(33, 9, 0, 0);
            lblMusicStyle.Top = sldSFXVolume.Top + sldSFXVolume.Height + sldSFXVolume.Margins.Top + lblMusicStyle.Margins.Top + SPACE_MED;
            // Reuses the sound label's left margin, which is also 33, so all labels line up in one
            // column.
            lblMusicStyle.Left = lblSFXVolume.Margins.Left;
            lblMusicStyle.Text = "Music Style";
            lblMusicStyle.Width = 256;
            Add(lblMusicStyle);

            ComboBox cmbMusicStyle = new ComboBox(Manager);
            cmbMusicStyle.Init();
            cmbMusicStyle.Margins = new Margins(21, 21, 21, 21);
            cmbMusicStyle.Top = lblMusicStyle.Top;
            cmbMusicStyle.Left = lblMusicStyle.Left + lblMusicStyle.Width + lblMusicStyle.Margins.Right + cmbMusicStyle.Margins.Left;
            cmbMusicStyle.Width = 256;
            cmbMusicStyle.Items.Add("Gnomoria");
            cmbMusicStyle.Items.Add("Rollerdwarves");
            // The style's numeric value is used directly as the list index, so item order must
            // match the style numbering: 0 for the first entry, 1 for the second.
            cmbMusicStyle.ItemIndex = (int)GnomanEmpire.Instance.AudioManager.MusicStyle;
            cmbMusicStyle.ItemIndexChanged += delegate
                                              {
                                                  // An index of 2 leaves the setting untouched; any
                                                  // other index is stored as the style and applied.
                                                  if (cmbMusicStyle.ItemIndex != 2)
                                                  {
                                                      settings.MusicStyle = (uint)cmbMusicStyle.ItemIndex;
                                                      settings.ApplyAudioChanges();
                                                  }
                                              };
            Add(cmbMusicStyle);
            
            Button btnBack = new Button(Manager);
            btnBack.Init();
            btnBack.Margins = new Margins(33, 9, 0, 0);
            // Anchoring to the left and bottom keeps the button in the bottom left corner if the
            // panel is resized.
            btnBack.Anchor = Anchors.Left | Anchors.Bottom;
            btnBack.Text = "Back";
            btnBack.Left = btnBack.Margins.Left;
            // Uses the panel height at setup time, minus the vertical client margins, the button
            // height and its 0 bottom margin, so the button sits on the bottom edge of the client
            // area.
            btnBack.Top = Height - ClientMargins.Vertical - btnBack.Height - btnBack.Margins.Bottom;
            // Changes were already applied by the handlers, so going back only removes this window
            // from the menu stack.
            btnBack.Click += delegate { GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow(); };
            Add(btnBack);
        }
    }
}
