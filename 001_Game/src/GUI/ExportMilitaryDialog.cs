/*
 * Shows a dialog that asks for a file name, passes the cleaned name to the fortress's military
 * export, and then closes itself. Cancel only closes the dialog. SetupPanel lays the controls out
 * from top to bottom, placing each one from the previous control's position and margins. The
 * confirm handler calls SanitizeFileName to strip out characters the file system rejects.
 */
using System.IO;
using System.Linq;
using Game.GUI.Controls;
using Button = Game.GUI.Controls.Button;

namespace Game.GUI
{
    public sealed class ExportMilitaryDialog : TabbedWindowPanel
    {
        public ExportMilitaryDialog(Manager manager) : base(manager)
        {
        }

        public override void SetupPanel()
        {
            var label = new Label(Manager);
            label.Init();
            label.Top = label.Margins.Top;
            label.Left = label.Margins.Left;
            label.Text = GnomanEmpire.Instance.Localize("ExportMilitaryDialog_FileName", "2616");
            label.Width = ClientWidth - label.Margins.Horizontal;
            Add(label);

            var textBox = new TextBox(Manager);
            textBox.Init();
            textBox.Top = label.Top + label.Height;
            textBox.Left = textBox.Margins.Left;
            textBox.Width = ClientWidth - textBox.Left - textBox.Margins.Right;
            textBox.Text = GnomanEmpire.Instance.Localize("ExportMilitaryDialog_DefaultFileName", "2615");
            Add(textBox);

            var button = new Button(Manager);
            button.Top = textBox.Top + textBox.Height + textBox.Margins.Bottom + button.Margins.Top + 56;
            button.Left = button.Margins.Left;
            button.Text = GnomanEmpire.Instance.Localize("ExportMilitaryDialog_Create", "2494");
            // A name with invalid characters is not exported on this click. The cleaned name is
            // written back into the box, and the user must click again, so they see the name that
            // will be used. For example, "a/b" becomes "ab", and the second click exports "ab". An
            // empty name, whether typed or left after cleaning, keeps the dialog open and does
            // nothing.
            button.Click += delegate {
                var outputText = SanitizeFileName(textBox.Text);
                if (textBox.Text != outputText)
                {
                    textBox.Text = outputText;
                    return;
                }
                if (textBox.Text == "")
                {
                    return;
                }
                GnomanEmpire.Instance.Fortress.ExportMilitary(textBox.Text);
                GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow();
            };
            Add(button);

            var button2 = new Button(Manager);
            button2.Top = button.Top;
            // The cancel button sits on the same row, to the right of the create button, with both
            // buttons' margins between them.
            button2.Left = button.Left + button.Width + button.Margins.Right + button2.Margins.Left;
            button2.Text = GnomanEmpire.Instance.Localize("Global_Cancel", "767");
            button2.Click += delegate {
                GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow();
            };
            Add(button2);
        }

        /// <summary>
        /// Removes every character that Path.GetInvalidFileNameChars reports by folding over that
        /// array and calling string.Replace once per character. All other characters keep their
        /// order.
        /// </summary>
        static string SanitizeFileName(string fileName)
        {
            var invalidChars = Path.GetInvalidFileNameChars();
            return invalidChars.Aggregate(fileName, (current, c) => current.Replace(c.ToString(), ""));
        }
    }
}
