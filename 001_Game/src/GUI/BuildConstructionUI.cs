using System.Collections.Generic;
using GameLibrary;
using Game.GUI.Controls;

namespace Game.GUI
{
    /// <summary>
    /// Chooser for the construction a build tool places: one button per construction ID, laid out
    /// in rows of the given number of columns, and below them a material for each component of the
    /// chosen construction (the only one when there is one). Build hands the construction and its
    /// materials to the tile selection as the tool's subtype and closes the window; closing it
    /// without that leaves the subtype empty.
    /// </summary>
    public sealed class BuildConstructionUI : Window
    {
        private const int kButtonWidth = 150;
        private const int kMaterialsHeight = 120;

        private string mChosen;
        private ComponentMaterialSelector mMaterials;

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
                    Choose((string)((Button)sender).Tag);
                };
                right = System.Math.Max(right, button.Left + button.Width + button.Margins.Right);
                bottom = System.Math.Max(bottom, button.Top + button.Height + button.Margins.Bottom);
                panel.Add(button);
            }

            panel.ClientWidth = right;
            panel.ClientHeight = bottom;

            mMaterials = new ComponentMaterialSelector(Manager);
            mMaterials.Init();
            mMaterials.Left = panel.Left;
            mMaterials.Top = panel.Top + panel.Height + panel.Margins.Bottom + mMaterials.Margins.Top;
            mMaterials.Width = panel.Width;
            mMaterials.Height = kMaterialsHeight;
            Add(mMaterials);

            Button build = new Button(Manager);
            build.Init();
            build.Text = "Build";
            build.Left = build.Margins.Left;
            build.Top = mMaterials.Top + mMaterials.Height + mMaterials.Margins.Bottom + build.Margins.Top;
            build.Click += delegate(object sender, Game.GUI.Controls.EventArgs e)
            {
                if (mChosen == null || !mMaterials.HasAllIngredients())
                    return;
                TileSelectionManager selection = GnomanEmpire.Instance.Region.TileSelectionManager;
                selection.StoredSubtype = mChosen;
                selection.StoredMaterials = mMaterials.ComponentMaterials();
                GnomanEmpire.Instance.GuiManager.HUD.PopActiveWindow();
            };
            Add(build);

            if (jobNames.Count == 1)
                Choose(jobNames[0]);

            ClientWidth = panel.Width + panel.Margins.Horizontal;
            ClientHeight = build.Top + build.Height + build.Margins.Bottom;
            Center();

            GnomanEmpire.Instance.GuiManager.Add(this);
        }

        /// <summary>
        /// Shows the components of the chosen construction with a material for each.
        /// </summary>
        private void Choose(string constructionID)
        {
            mChosen = constructionID;
            mMaterials.CreateComponentSelectors(GnomanEmpire.Instance.GameDefs.ConstructionDef(constructionID).Components);
        }
    }
}
