using System.Collections.Generic;
using GameLibrary;
using Game.GUI.Controls;

namespace Game.GUI
{
    /// <summary>
    /// Chooser for the construction a build tool places: one button per construction ID, laid out
    /// in rows of the given number of columns. A choice becomes the tool's subtype and closes the
    /// window; closing it without a choice leaves the subtype empty.
    /// </summary>
    public sealed class BuildConstructionUI : Window
    {
        private const int kButtonWidth = 150;

        public BuildConstructionUI(Manager manager, List<string> jobNames, int columns)
            : base(manager)
        {
            Init();
            Text = "Build";
            Resizable = false;
            Shadow = true;
            Icon = null;

            RaisedPanel panel = new RaisedPanel(Manager);
            panel.Init();
            panel.Left = panel.Margins.Left;
            panel.Top = panel.Margins.Top;
            Add(panel);

            GameDefs defs = GnomanEmpire.Instance.GameDefs;
            int right = 0, bottom = 0;
            for (int i = 0; i < jobNames.Count; i++)
            {
                ConstructionDef def = defs.ConstructionDef(jobNames[i]);
                Button button = new Button(Manager);
                button.Init();
                button.Width = kButtonWidth;
                button.Left = button.Margins.Left + (i % columns) * (kButtonWidth + button.Margins.Horizontal);
                button.Top = button.Margins.Top + (i / columns) * (button.Height + button.Margins.Vertical);
                button.Text = def.Name;
                button.ToolTip.Text = def.Description;
                button.Tag = jobNames[i];
                button.Click += delegate(object sender, Game.GUI.Controls.EventArgs e)
                {
                    GnomanEmpire.Instance.Region.TileSelectionManager.StoredSubtype = (string)((Button)sender).Tag;
                    GnomanEmpire.Instance.GuiManager.HUD.PopActiveWindow();
                };
                right = System.Math.Max(right, button.Left + button.Width + button.Margins.Right);
                bottom = System.Math.Max(bottom, button.Top + button.Height + button.Margins.Bottom);
                panel.Add(button);
            }

            panel.ClientWidth = right;
            panel.ClientHeight = bottom;
            ClientWidth = panel.Width + panel.Margins.Horizontal;
            ClientHeight = panel.Height + panel.Margins.Vertical;
            Center();

            GnomanEmpire.Instance.GuiManager.Add(this);
        }
    }
}
