/*
 * Builds a resizable 800 by 800 window, titled with the training grounds' station name, holding
 * one overview tab that also receives this window.
 */
using Microsoft.Xna.Framework;
using Game.GUI.Controls;
using Microsoft.Xna.Framework.Input;

namespace Game.GUI
{
    public sealed class TrainingGroundsUI : TabbedWindow
    {
        public TrainingGroundsUI( Manager manager, TrainingGrounds trainingGrounds ) : base( manager )
        {
            Text = trainingGrounds.Station.Name;

            MinimumHeight = 800;
            MinimumWidth = 800;

            Height = 800;
            Width = 800;
            Resizable = true;
            ResizeEdge = Anchors.All;

            // The tab label is the resolved text mark, not the literal key.
            AddPage( TextManager.Instance.FillTextMarks( "#GameUI_Overview#" ),
                     new TrainingGroundsOverviewUI( manager, trainingGrounds, this ) );
        }
    }
}
