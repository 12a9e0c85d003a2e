/*
 * Window titled with the bell's name that hosts one Overview tab, an AlarmBellOverviewUI for the
 * same bell.
 */
using Game.GUI.Controls;

namespace Game.GUI
{
    public sealed class ViewAlarmBellUI : TabbedWindow
    {


        #region Constructors

        public ViewAlarmBellUI(Manager manager, AlarmBell construction) : base(manager)
        {
            this.construction = construction;
            Text = construction.Name();
            AddPage("Overview", new AlarmBellOverviewUI(manager, construction));
        }

        #endregion Constructors



        #region Private Data

        /// <summary>
        /// Bell this window was opened for.
        /// </summary>
        private AlarmBell construction;

        #endregion Private Data

    }
}
