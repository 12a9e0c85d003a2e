/*
 * Builds a smelter's workshop window. The title joins the workshop name with an efficiency note.
 * The window has a fixed minimum size and two tabs, opens centered on the first tab and plays the
 * definition's click sound.
 */
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;

using Game.GUI;
using Game.GUI.Controls;

using GameLibrary;

namespace Game.GUI
{
    public sealed class SmelterUI : TabbedWindow
    {
        public SmelterUI(Manager manager, Smelter workshop) : base(manager) 
        {
            WorkshopDef theDef = GnomanEmpire.Instance.GameDefs.WorkshopDef(workshop.WorkshopID);

            StringBuilder textBuilder = new StringBuilder(workshop.Name());

            float efficiency = workshop.Efficiency();
            // Zero efficiency marks the title as not working. Efficiency below 1 appends the
            // efficiency value. At 1 or above only the name is shown.
            if (efficiency == 0.0f)
            {
                textBuilder.Append(" (Not Working");
            }
            else if (efficiency < 1.0f)
            {
                textBuilder.AppendFormat(" ({0}% Efficient)", efficiency);
            }

            this.Text = textBuilder.ToString();

            this.MinimumHeight = 600;
            this.MinimumWidth = 850;
            this.Width = 850;
            this.Height = 600;
            this.Resizable = true;

            this.AddPage("Overview", new SmelterOverviewUI(manager, workshop));
            this.AddPage("Craft", new SmelterCraftUI(manager, workshop));

            // The first tab, Overview, is shown on open.
            mTabControl.SelectedIndex = 0;
            Center();

            if (theDef.AudioEventClick != "") GnomanEmpire.Instance.AudioManager.FireSFXEvent2D(theDef.AudioEventClick);
        }
    }    
}
