using Game.GUI.Controls;

namespace Game.GUI 
{
    /// <summary> Asks whether to quit the game so the difficulty can be changed.</summary>
    public sealed class ChangeDifficultyDialog : Window 
    {
        /// <summary>Uses to track if the difficulty should change.</summary>
        bool change;

        /// <summary> Initialize the dialog.</summary>
        public ChangeDifficultyDialog(Manager manager) : base(manager) 
        {
            // Init window
            Init();
            // Fixed-size 320x150 window, centered before its children are added.
            Text = "Change Difficulty Warning";
            Width = 320;
            Height = 150;
            Resizable = false;
            Center();

            // Stays false unless Quit is clicked, so closing by any other path reads as "don't
            // change".
            change = false;

            // Create the message text
            MultilineLabel lbl = new MultilineLabel(Manager);
            lbl.Init();
            lbl.Top = lbl.Margins.Top;
            lbl.Left = lbl.Margins.Left;
            lbl.Text = "Continue the game and change the difficulty later? Or quit game and adjust the settings?";
            lbl.Alignment = Alignment.TopLeft;
            lbl.Width = ClientWidth - lbl.Margins.Horizontal;
            Add(lbl);

            // Create the label
            Label l1 = new Label(Manager);
            l1.Init();
            l1.Top = lbl.Top + lbl.Height + lbl.Margins.Bottom + l1.Margins.Top;
            l1.Left = l1.Margins.Left;
            l1.Text = "Quit and Re-start";
            l1.Width = ClientWidth - l1.Margins.Horizontal;
            l1.Alignment = Alignment.TopLeft;
            Add(l1);

            // Create cancel button
            Button btn = new Button(Manager);
            btn.Top = l1.Top + l1.Height + l1.Margins.Bottom + btn.Margins.Top;
            // The Cancel button sits just left of the horizontal center, and Quit sits just right
            // of it.
            btn.Left = ClientWidth/2 - btn.Width - btn.Margins.Left;
            btn.Text = "Cancel";
            btn.Click += delegate(object sender, EventArgs e) 
            {
                this.Close();
            };
            Add(btn);

            // Create quit button
            btn = new Button(Manager);
            btn.Top = l1.Top + l1.Height + l1.Margins.Bottom + btn.Margins.Top;
            btn.Left = ClientWidth/2 + btn.Margins.Right;
            btn.Text = "Quit";
            btn.Click += delegate(object sender, EventArgs e) 
            {
                // Quit sets the flag before Close, so whatever reads Change after closing sees
                // true.
                this.change = true;
                this.Close();
            };
            Add(btn);

            // Add it to the manager
            GnomanEmpire.Instance.GuiManager.Add(this);
        }

        /// <summary>
        /// True only if the user chose Quit.
        /// </summary>
        public bool Change {
            get {
                return change;
            }
        }
    }

} // End of namespace Game.GUI
