/*
 * Lists the saved military files found in the mods save folder and imports the selected one into
 * the fortress. SetupPanel builds a label, a list box that fills the remaining height, and two
 * buttons to the right of the list. The list is filled once, when the panel is set up, so files
 * written afterwards appear only when the dialog is built again.
 */
using System.IO;
using Game.GUI.Controls;
using Button = Game.GUI.Controls.Button;

namespace Game.GUI
{
    public sealed class ImportMilitaryDialog : TabbedWindowPanel
    {
        public ImportMilitaryDialog(Manager manager) : base(manager)
        {
        }

        public override void SetupPanel()
        {
            var label = new Label(Manager);
            label.Init();
            label.Top = label.Margins.Top;
            label.Left = label.Margins.Left;
            label.Text = GnomanEmpire.Instance.Localize("ImportMilitaryDialog_Description", "2617");
            label.Width = ClientWidth - label.Margins.Horizontal;
            Add(label);

            var listBox = new ListBox(Manager);
            listBox.Init();
            listBox.Top = label.Top + label.Height;
            listBox.Left = listBox.Margins.Left;
            listBox.Width = 192;
            // The list stretches from just below the label down to the bottom margin of the client
            // area.
            listBox.Height = ClientHeight - listBox.Top - listBox.Margins.Bottom;
            listBox.HideSelection = false;
            // The ".lm" files Military.Export writes into the save folder are listed.
            var files = Directory.GetFiles(GnomanEmpire.SaveFolderPath(GnomanEmpire.MODS_SUBFOLDER), "*.lm");
            foreach (var file in files)
            {
                // The list shows each file's name without its folder and ".lm", the name passed
                // to ImportMilitary.
                listBox.Items.Add(Path.GetFileNameWithoutExtension(file));
            }
            Add(listBox);

            var button = new Button(Manager);
            button.Top = listBox.Top;
            button.Left = listBox.Left + listBox.Width + listBox.Margins.Right + button.Margins.Left;
            button.Width = ClientWidth - button.Left - button.Margins.Right;
            button.Text = GnomanEmpire.Instance.Localize("ImportMilitaryDialog_Import", "2618");
            // An import happens only when ItemIndex falls inside Items; any other value, such as a
            // negative one, skips it. The window closes whether or not anything was imported, so
            // clicking Import with nothing selected acts like Cancel.
            button.Click += delegate {
                if (listBox.ItemIndex >= 0)
                {
                    if (listBox.ItemIndex < listBox.Items.Count)
                    {
                        GnomanEmpire.Instance.Fortress.ImportMilitary(listBox.Items[listBox.ItemIndex].ToString());
                    }
                }
                GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow();
            };
            Add(button);

            var button2 = new Button(Manager);
            // Cancel sits directly under the import button and uses the same Left and width rule,
            // so both buttons fill the space to the right of the list.
            button2.Top = button.Top + button.Height + button.Margins.Bottom + button2.Margins.Top;
            button2.Left = button.Left;
            button2.Width = ClientWidth - button2.Left - button2.Margins.Right;
            button2.Text = GnomanEmpire.Instance.Localize("Global_Cancel", "767");
            button2.Click += delegate {
                GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow();
            };
            Add(button2);
        }
    }
}
