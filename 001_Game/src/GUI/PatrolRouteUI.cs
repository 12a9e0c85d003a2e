/*
 * Creates a resizable tabbed window titled with the route's name, holding a single Overview page.
 * It passes itself to that page so the page can retitle it when the route is renamed.
 */
using Game.GUI.Controls;

namespace Game.GUI
{
    public sealed class PatrolRouteUI : TabbedWindow
    {
        public PatrolRouteUI(Game.GUI.Controls.Manager manager, PatrolRoute patrolRoute) : base(manager)
        {
            this.Text = patrolRoute.Name;
            this.MinimumHeight = 100;
            this.MinimumWidth = 175;
            this.Height = 150;
            this.Width = 400;
            this.Resizable = true;
            this.ResizeEdge = Anchors.Right | Anchors.Bottom;
            this.AddPage("Overview", new PatrolRouteOverviewUI(manager, patrolRoute, this));
        }
    }
}
