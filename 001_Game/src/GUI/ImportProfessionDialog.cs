/*
 * Builds a window with a caption, a list box of file names found in a save subfolder, and two
 * buttons stacked to the list's right. The listed names are file paths with the folder prefix and
 * one more pooled substring removed. Import passes the selected name to the fortress's
 * ImportProfessions and then closes the window through the menu stack; Cancel only closes it.
 */
namespace Game.GUI
{
    using Game;
    using Game.GUI.Controls;
    using System;
    using System.IO;
    using Vector2 = Microsoft.Xna.Framework.Vector2;

    public sealed class ImportProfessionDialog : TabbedWindowPanel
    {
        public ImportProfessionDialog(Game.GUI.Controls.Manager manager) : base(manager)
        {
        }

        public override void SetupPanel()
        {
            Game.GUI.Controls.Label label;
            label = new Game.GUI.Controls.Label(Manager);
            label.Init();
            label.Top = label.Margins.Top;
            label.Left = label.Margins.Left;
            label.Text = A.StringPool.GetString(8658);
            label.Width = ClientWidth - label.Margins.Horizontal;
            Add(label);

            Game.GUI.Controls.ListBox listBox = new Game.GUI.Controls.ListBox(Manager);
            listBox.Init();
            // The list starts just under the label, and its height takes the rest of the client
            // area down to the bottom margin.
            listBox.Top = label.Top + label.Height;
            listBox.Left = listBox.Margins.Left;
            listBox.Width = A.ConstantPool.GetInt32(7548);
            listBox.Height = ClientHeight - listBox.Top - listBox.Margins.Bottom;
            listBox.HideSelection = A.ConstantPool.GetInt32(7552) != 0;

            string[] files = Directory.GetFiles(
                GnomanEmpire.SaveFolderPath(A.StringPool.GetString(8713)),
                A.StringPool.GetString(8738));
            for (int i = A.ConstantPool.GetInt32(7556); i < files.Length; i += A.ConstantPool.GetInt32(7560))
            {
                string file = files[i];
                // Removing the folder path and the second substring shortens each entry to a bare
                // name, and that shortened text is what the import handler later passes on.
                listBox.Items.Add(file
                    .Replace(GnomanEmpire.SaveFolderPath(A.StringPool.GetString(8713)), "")
                    .Replace(A.StringPool.GetString(8749), ""));
            }
            Add(listBox);

            Game.GUI.Controls.Button importButton = new Game.GUI.Controls.Button(Manager);
            importButton.Top = listBox.Top;
            // Both the list's right margin and the button's left margin separate the button from
            // the list, and its width stretches to the client's right edge.
            importButton.Left = listBox.Left + listBox.Width + listBox.Margins.Right + importButton.Margins.Left;
            importButton.Width = ClientWidth - importButton.Left - importButton.Margins.Right;
            importButton.Text = A.StringPool.GetString(8543);
            importButton.Click += (sender, args) =>
            {
                // The import runs only when the selected index lies between the pooled lower bound
                // and the item count, but the window closes either way.
                if (listBox.ItemIndex >= A.ConstantPool.GetInt32(94644))
                {
                    if (listBox.ItemIndex < listBox.Items.Count)
                    {
                        GnomanEmpire.Instance.Fortress.ImportProfessions(listBox.Items[listBox.ItemIndex].ToString());
                    }
                }
                GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow();
            };
            Add(importButton);

            Game.GUI.Controls.Button cancelButton = new Game.GUI.Controls.Button(Manager);
            // Cancel sits below Import in the same column, using the same width rule.
            cancelButton.Top = importButton.Top + importButton.Height + importButton.Margins.Bottom + cancelButton.Margins.Top;
            cancelButton.Left = importButton.Left;
            cancelButton.Width = ClientWidth - cancelButton.Left - cancelButton.Margins.Right;
            cancelButton.Text = A.StringPool.GetString(1425);
            cancelButton.Click += (sender, args) => GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow();
            Add(cancelButton);
        }
    
    }
}
