using System.Linq;
using Game.GUI.Controls;

namespace Game.GUI
{
    #region Using Directives

    using Label = GUI.Controls.Label;
    using Button = GUI.Controls.Button;

    #endregion

    /// <summary>
    /// Encapsulates the View PersonalQuarters TabbedWindow.
    /// </summary>
    public sealed class ViewPersonalQuartersUI : TabbedWindow
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="manager">The GUI Manager.</param>
        /// <param name="bedroom">The PersonalQuarters from which to extract the information.</param>
        public ViewPersonalQuartersUI(Manager manager, PersonalQuarters bedroom)
            : base(manager)
        {
            // The title starts as the room name; the overview panel changes it again whenever the
            // owner changes.
            Text = bedroom.Name;
            MinimumHeight = 200;
            MinimumWidth = 400;
            Height = 500;
            Width = 300;
            Resizable = true;
            // Centring runs after the size is set, so it uses the final width and height.
            Center();

            // The window is passed to the panel so the panel can update this window's title.
            this.AddPage("Overview", new PersonalQuartersOverviewUI(manager, bedroom, this));
        }
    }
}
