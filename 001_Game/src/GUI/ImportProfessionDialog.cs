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
            listBox.Top = label.Top + label.Height;
            listBox.Left = listBox.Margins.Left;
            listBox.Width = A.ConstantPool.GetInt32(7548);
            listBox.Height = ClientHeight - listBox.Top - listBox.Margins.Bottom;
            listBox.HideSelection = A.ConstantPool.GetInt32(7552) != 0;

            // The list is filled once, when the panel is set up; files added later appear only
            // when the dialog is built again.
            string[] files = Directory.GetFiles(
                GnomanEmpire.SaveFolderPath(A.StringPool.GetString(8713)),
                A.StringPool.GetString(8738));
            for (int i = A.ConstantPool.GetInt32(7556); i < files.Length; i += A.ConstantPool.GetInt32(7560))
            {
                string file = files[i];
                // Replace removes every occurrence of each string, not just a leading or trailing
                // one, so a name containing either string is shortened there too.
                listBox.Items.Add((object) file
                    .Replace(GnomanEmpire.SaveFolderPath(A.StringPool.GetString(8713)), "")
                    .Replace(A.StringPool.GetString(8749), ""));
            }
            Add(listBox);

            Game.GUI.Controls.Button importButton = new Game.GUI.Controls.Button(Manager);
            importButton.Top = listBox.Top;
            // The button sits in the column to the right of the list and takes up whatever client
            // width is left over.
            importButton.Left = listBox.Left + listBox.Width + listBox.Margins.Right + importButton.Margins.Left;
            importButton.Width = ClientWidth - importButton.Left - importButton.Margins.Right;
            importButton.Text = A.StringPool.GetString(8543);
            importButton.Click += (sender, args) =>
            {
                // Import runs only when the selected index is inside the list; with nothing
                // selected or an empty list, the button simply closes the dialog.
                if (listBox.ItemIndex >= A.ConstantPool.GetInt32(94644))
                {
                    if (listBox.ItemIndex < listBox.Items.Count)
                    {
                        // The item text is the file path with the save folder prefix and a fixed
                        // suffix removed, so the import receives that shortened name rather than a
                        // full path.
                        GnomanEmpire.Instance.Fortress.ImportProfessions(listBox.Items[listBox.ItemIndex].ToString());
                    }
                }
                // The dialog closes whether or not anything was imported.
                GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow();
            };
            Add(importButton);

            Game.GUI.Controls.Button cancelButton = new Game.GUI.Controls.Button(Manager);
            // Cancel is stacked directly below Import and shares its left edge.
            cancelButton.Top = importButton.Top + importButton.Height + importButton.Margins.Bottom + cancelButton.Margins.Top;
            cancelButton.Left = importButton.Left;
            cancelButton.Width = ClientWidth - cancelButton.Left - cancelButton.Margins.Right;
            cancelButton.Text = A.StringPool.GetString(1425);
            cancelButton.Click += (sender, args) => GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow();
            Add(cancelButton);
        }
    
    }

    public sealed class SendMerchantUI : TabbedWindow
    {
        /// <summary>
        /// These statics are shared by every instance, so a layout chosen in one trading window
        /// carries over to the next one opened during the session.
        /// </summary>
        private static int defaultWidth = A.ConstantPool.GetInt32(7592);
	    private static int defaultHeight = A.ConstantPool.GetInt32(7596);
	    private static Vector2 defaultPosition = new Vector2(A.ConstantPool.GetSingle(7600));
        
        public static int DefaultWidth
        {
            get
            {
                return defaultWidth;
            }
            set
            {
                defaultWidth = value;
            }
        }

        public static int DefaultHeight
        {
            get
            {
                return defaultHeight;
            }
            set
            {
                defaultHeight = value;
            }
        }
        
        public static Vector2 DefaultPosition
        {
            get
            {
                return defaultPosition;
            }
            set
            {
                defaultPosition = value;
            }
        }

        /// <summary>
        /// Settings are applied after the base close, so the latest remembered size and position
        /// are the ones written out.
        /// </summary>
        public override void Close()
        {
            base.Close();
            GnomanEmpire.Instance.Settings.ApplyUIChanges();
        }
        
        public SendMerchantUI(Manager manager, Faction faction) : base(manager)
        {
            base.Init();
            this.MinimumHeight = A.ConstantPool.GetInt32(7564);
            this.MinimumWidth = A.ConstantPool.GetInt32(7568);
            this.Height = A.ConstantPool.GetInt32(7572);
            this.Width = A.ConstantPool.GetInt32(7576);
            this.Resizable = A.ConstantPool.GetInt32(7580) != 0;
            this.Text = string.Format(A.StringPool.GetString(8758), (object) faction.Name);
            this.AddPage(A.StringPool.GetString(8799), new FactionTradeUI(this.Manager, faction));
            base.OnActivate();
            this.Center();
            // Stored sizes are raised to the minimums first, so the bounds test below and the size
            // applied afterwards never go under what the window allows.
            if (SendMerchantUI.DefaultWidth < this.MinimumWidth)
                SendMerchantUI.DefaultWidth = this.MinimumWidth;
            if (SendMerchantUI.DefaultHeight < this.MinimumHeight)
                SendMerchantUI.DefaultHeight = this.MinimumHeight;
            // If the remembered rectangle starts off-screen on either axis or reaches the screen's
            // right or bottom edge, it is discarded and replaced by this window's centred default
            // size and position, so a saved layout from a larger screen cannot place the window
            // out of reach.
            if (SendMerchantUI.defaultPosition.X < A.ConstantPool.GetSingle(7584)
                || SendMerchantUI.defaultPosition.Y < A.ConstantPool.GetSingle(7588)
                || SendMerchantUI.defaultPosition.X + SendMerchantUI.DefaultWidth >= this.Manager.ScreenWidth
                || SendMerchantUI.defaultPosition.Y + SendMerchantUI.DefaultHeight >= this.Manager.ScreenHeight)
            {
                SendMerchantUI.DefaultWidth = this.Width;
                SendMerchantUI.DefaultHeight = this.Height;
                SendMerchantUI.defaultPosition.X = (float) this.Left;
                SendMerchantUI.defaultPosition.Y = (float) this.Top;
            }
        // The remembered values are applied only after Center, so they override the centred
        // placement; on a first opening they equal the centred values set just above.
        this.Width = SendMerchantUI.DefaultWidth;
        this.Height = SendMerchantUI.DefaultHeight;
        this.Left = (int) SendMerchantUI.defaultPosition.X;
        this.Top = (int) SendMerchantUI.defaultPosition.Y;
            // Resizing can also shift the top-left corner, so position is stored here as well as
            // size.
            this.Resize += (sender, a) => {
                SendMerchantUI.DefaultWidth = this.Width;
                SendMerchantUI.DefaultHeight = this.Height;
                SendMerchantUI.defaultPosition.X = (float) this.Left;
                SendMerchantUI.defaultPosition.Y = (float) this.Top;
            };
            // Moving changes only the position; the stored size stays as it was.
            this.Move += (sender, a) => {
                SendMerchantUI.defaultPosition.X = (float) this.Left;
                SendMerchantUI.defaultPosition.Y = (float) this.Top;
            };
        }
    }
}
