/*
 * Window for a toggle switch, titled with the mechanism's name and 300 wide with a 300 minimum
 * height, holding one overview tab built by ViewToggleSwitchOverviewUI.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.GUI.Controls;
using GameLibrary;
#endregion

namespace Game.GUI
{
    public sealed class ViewToggleSwitchUI : TabbedWindow
    {
        public ViewToggleSwitchUI(Controls.Manager manager, ToggleSwitch mechanism) : base(manager)
        {
            Text            = mechanism.Name();
            MinimumHeight   = 300;
            Width           = 300;

            AddPage(TextLibrary.ControlOverview, new ViewToggleSwitchOverviewUI(manager, mechanism));
        }
    }
}
