/*
 * Builds a panel that shows one GnomeProfessionStatus row per member of the player faction,
 * stacked top to bottom. Rows are sorted by profession title. On activation each row refreshes its
 * profession choices, and the rows are laid out again in sorted order.
 */
using Game.GUI.Controls;
using System.Collections.Generic;
using System.Linq;
namespace Game.GUI
{
    public sealed class PopulationProfessionStatusUI : TabbedWindowPanel
    {
        /// <summary>
        /// Keeps the rows so OnActivate can reach them without searching the panel's children.
        /// </summary>
        private List<GnomeProfessionStatus> gnomes;

        public PopulationProfessionStatusUI(Manager manager) : base(manager) { }

        #region SetupPanel
        public override void SetupPanel()
        {
            this.gnomes = new List<GnomeProfessionStatus>();
            // The running top adds each row's height and bottom margin, so the next row starts
            // below the previous one.
            int top = 0;
            Faction player = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;
            foreach (var gnome in player.Members.OrderBy(member => member.Value.Mind.Profession.Title))
            {
                GnomeProfessionStatus status = new GnomeProfessionStatus(this.Manager);
                status.Setup(gnome.Value);
                status.Left = status.Margins.Left;
                status.Top = top + status.Margins.Top;
                status.Width = this.ClientWidth - status.Margins.Right - status.Left;
                this.Add(status);
                this.gnomes.Add(status);
                top += status.Height + status.Margins.Bottom;
            }
        }
        #endregion
        #region OnActivate
        public override void OnActivate()
        {
            int top = 0;
            // Professions may have changed while the panel was hidden, so the rows are sorted
            // again and their Top values recomputed. Rows that share a title keep their existing
            // order.
            foreach (var gnome in this.gnomes.OrderBy(row => row.Gnome.Mind.Profession.Title))
            {
                gnome.OnActivate();
                gnome.Top = top + gnome.Margins.Top;
                top += gnome.Height + gnome.Margins.Bottom;
            }
        }
        #endregion
        #region Dispose
        protected override void Dispose(bool disposing)
        {
            // Clearing drops only this list's references; the rows themselves were added as
            // children through Add.
            base.Dispose(disposing);
            if (disposing)
                this.gnomes.Clear();
        }
        #endregion
    }
}
