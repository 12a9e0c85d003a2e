/*
 * Shows an error message in a raised dialog panel with an OK button, on top of a transparent panel
 * the size of the screen. The constructor lays out the label and button, resizes the dialog to fit
 * them, adds itself to the GUI manager and centers the dialog. Pressing OK pops the menu stack.
 */
#region Using Statements

using Game.GUI.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion Using Statements

namespace Game.GUI
{
    public sealed class ErrorCreatingWorkshopItemMenu : Panel
    {
        #region UIElements

        private Panel dialogPanel;

        #endregion UIElements

        #region Constructors

        public ErrorCreatingWorkshopItemMenu(Manager manager, string error) : base(manager)
        {
            Init();

            Width = Manager.ScreenWidth;
            Height = Manager.ScreenHeight;
            Color = Color.Transparent;

            dialogPanel = new RaisedPanel(Manager);
            dialogPanel.Width = 260;
            dialogPanel.Height = 168;
            // The 168 height is temporary; it is replaced once the button position is known.
            Add(dialogPanel);
            
            Label label = new Label(Manager);
            label.Init();
            label.Top = label.Margins.Top;
            label.Left = label.Margins.Left;
            label.Text = error;
            label.Width = dialogPanel.ClientWidth - label.Margins.Horizontal;
            label.Alignment = Alignment.TopLeft;
            dialogPanel.Add(label);

            Button closeButton = new Button(Manager);
            closeButton.Top = label.Top + label.Height + label.Margins.Bottom + closeButton.Margins.Top;
            closeButton.Left = dialogPanel.ClientWidth / 2 - closeButton.Width / 2;
            closeButton.Text = Strings.Get("Button", "OK");
            closeButton.Click += new EventHandler(InteractMenu_Close);
            dialogPanel.Add(closeButton);

            // The new height ends the dialog just below the button's bottom margin, plus the
            // panel's own vertical client margins.
            dialogPanel.Height = closeButton.Top + closeButton.Height + closeButton.Margins.Bottom + dialogPanel.ClientMargins.Vertical;

            GnomanEmpire.Instance.GuiManager.Add(this);
            // This must run after the height is recomputed, because centering uses the final
            // dialog size.
            this.CenterOnScreen();
        }

        private void CenterOnScreen()
        {
            dialogPanel.Left = (Width - dialogPanel.Width) / 2;
            dialogPanel.Top = (Height - dialogPanel.Height) / 2;
        }

        #endregion Constructors

        #region MenuEvents

        private static void InteractMenu_Close(object sender, EventArgs e)
        {
            GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow();
        }

        #endregion MenuEvents
    }
}
