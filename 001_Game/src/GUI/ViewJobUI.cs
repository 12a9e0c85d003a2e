/*
 * A fixed-size, centered window titled with the job name whose only page is the job's overview
 * panel.
 */
#pragma warning disable 108 // new keyword hiding

using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Game.GUI.Controls;

namespace Game.GUI
{
    public sealed class ViewJobUI : TabbedWindow
    {
        public ViewJobUI(Manager manager, Job job) : base(manager)
        {
            Text = job.JobName();
            Height = 150;
            Resizable = false;
            Center();
            
            AddPage("Overview", new ViewJobOverviewUI(manager,job));
        }
    }
}
