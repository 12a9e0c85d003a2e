/*
 * Shows a fixed-size, centered, non-resizable window saying the demo has ended, with two wrapped
 * text labels stacked vertically and an OK button that closes it. InitContent builds the controls
 * and registers the window with the GUI manager, so callers only need to construct it.
 */
using Game.GUI;
using Game.GUI.Controls;
using Microsoft.Xna.Framework;

namespace Game.GUI
{
    public sealed class DemoOverWindow : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DemoOverWindow"/> class.
        /// </summary>
        /// <param name="manager">A manager.</param>
        public DemoOverWindow(Manager manager)
            : base(manager)
        {
            Init();

            Text = "Demo Over";
            // The size is set before InitContent because the label widths and the button position
            // are computed from ClientWidth.
            Height = 256;
            Width = 512;
            Resizable = false;
            Center();

            InitContent();
        }

        private void InitContent()
        {
            MultilineLabel lblTitle = new MultilineLabel(Manager);
            lblTitle.Init();
            lblTitle.Text = "Thank you for playing the Gnomoria demo! The demo has ended.";
            lblTitle.Alignment = Alignment.Left;
            lblTitle.Left = lblTitle.Margins.Left;
            lblTitle.Top = lblTitle.Margins.Top;
            // The label spans the client width minus its left and right margins.
            lblTitle.Width = ClientWidth - lblTitle.Left - lblTitle.Margins.Right;
            Add(lblTitle);

            MultilineLabel lblText = new MultilineLabel(Manager);
            lblText.Init();
            lblText.Text = "Please support continued development by purchasing at http://www.colony-sim.example or on Steam. All of your purchase will go towards development of Gnomoria, not towards expenses (like publishing, marketing or distribution).";
            lblText.Alignment = Alignment.Left;
            lblText.Left = lblText.Margins.Left;
            // The text sits below the title's bottom edge plus both labels' margins and an extra
            // 30-pixel gap.
            lblText.Top = lblTitle.Top + lblTitle.Height + lblTitle.Margins.Bottom + lblText.Margins.Top + 30;
            lblText.Width = ClientWidth - lblText.Left - lblText.Margins.Right;
            Add(lblText);

            
            Game.GUI.Controls.Button cmdYes = new Button(GnomanEmpire.Instance.GuiManager.Manager);
            cmdYes.Init();
            cmdYes.Text = "OK";
            cmdYes.Margins = new Margins(10, 10, 10, -10);
            cmdYes.Width = 80;
            // Only the top margin takes part in placing the button, just below the text label.
            cmdYes.Top = lblText.Top + lblText.Height + lblText.Margins.Bottom + cmdYes.Margins.Top;
            // Centers the button horizontally: a ClientWidth of 500 gives (500 - 80) / 2 = 210.
            cmdYes.Left = (ClientWidth - cmdYes.Width) / 2;
            cmdYes.Click += new EventHandler(cmdYes_Click);
            Add(cmdYes);
            
            // Adding itself to the GUI manager here means construction alone puts the window on
            // screen.
            GnomanEmpire.Instance.GuiManager.Add(this);
        }

        void cmdYes_Click(object sender, EventArgs e)
        {
            Close();
        }


    }
}
