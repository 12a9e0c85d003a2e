/*
 * Builds a window for spawning items at a fixed world position. An item list, a material list, a
 * count spin box and a quality combo feed the OK handler. The handler calls the AI director's
 * generator once per count and passes each result to the fortress. A fixed set of item IDs uses
 * the storage-container generator instead.
 */
using System;
using System.Collections.Generic;

using GameLibrary;
using Game.GUI.Controls;

using Microsoft.Xna.Framework;

namespace Game.GUI
{
    public sealed class SpawnItemUI : Window
    {
        private Vector3 _postion;

        private Game.GUI.Controls.ListBox _listMaterial;

        private Game.GUI.Controls.ListBox _listItem;

        /// <summary>
        /// Holds item keys in the same order as the item list rows, so a row index maps straight to
        /// the key of the row shown.
        /// </summary>
        private List<string> _descItem;

        private string _sSelItem;

        private List<string> _descMat;

        private string _sSelMat;

        public SpawnItemUI(Game.GUI.Controls.Manager manager, Vector3 position)
            : base(manager)
        {
            _postion = position;
            InitializeComponent();

            GnomanEmpire.Instance.GuiManager.Add(this);
        }

        /// <summary>
        /// Places the item list on the left and the material list in the remaining width, with OK,
        /// count (0–999, default 1) and quality along the bottom. The list heights are set last so
        /// the lists end above the button row. Empty count text resets the count to 1. Quality's
        /// ItemIndex is cast directly to ItemQuality, so the entry order decides the quality
        /// passed.
        /// </summary>
        private void InitializeComponent()
        {
            Init();
            this.Text = ("Spawn Item Details...");
            this.MinimumHeight = 200;
            this.MinimumWidth = 400;
            this.Width = 750;
            this.Height = 250;

            RaisedPanel panel = new Game.GUI.RaisedPanel(this.Manager);
            panel.Init();
            panel.Left = panel.Margins.Left;
            panel.Top = panel.Margins.Top;
            panel.Width = ClientWidth - panel.Left - panel.Margins.Right;
            panel.Height = ClientHeight - panel.Top - panel.Margins.Bottom;
            panel.AutoScroll = true;
            panel.Anchor = Anchors.Left | Anchors.Top | Anchors.Right | Anchors.Bottom;

            Add(panel);

            Game.GUI.Controls.Manager labelmanager = GnomanEmpire.Instance.GuiManager.Manager;
            _listItem = InitItemList();
            _listItem.Top = _listItem.Margins.Top;
            _listItem.Left = _listItem.Margins.Left;
            _listItem.Anchor = Anchors.Left | Anchors.Top | Anchors.Bottom;
            _listItem.Width = 255;
            panel.Add(_listItem);
            _listItem.ItemIndex = 0;

            _listMaterial = InitMaterialList();
            _listMaterial.Top = _listMaterial.Margins.Top;
            _listMaterial.Left = _listItem.Left + _listItem.Margins.Right + _listItem.Width + _listMaterial.Margins.Left;
            _listMaterial.Width = panel.ClientWidth - _listMaterial.Left - _listMaterial.Margins.Right;
            _listMaterial.Anchor = Anchors.Left | Anchors.Top | Anchors.Right | Anchors.Bottom;

            panel.Add(_listMaterial);
            _listMaterial.ItemIndex = 0;

            var b1 = new Game.GUI.Controls.Button(labelmanager);
            b1.Init();
            b1.Text = "OK";
            b1.Margins = new Game.GUI.Controls.Margins(7);
            b1.Left = b1.Margins.Left;
            b1.Top = panel.ClientHeight - b1.Height - b1.Margins.Bottom;
            b1.Anchor = Anchors.Left | Anchors.Bottom;
            panel.Add(b1);

            var countBox = new Game.GUI.Controls.SpinBox(Manager, SpinBoxMode.Number);
            countBox.Init();
            countBox.Anchor = Anchors.Left | Anchors.Bottom;
            countBox.Left = b1.Left + b1.Width + b1.Margins.Right + countBox.Margins.Left;
            countBox.Top = b1.Top;
            countBox.Width = 85;
            countBox.Minimum = 0;
            countBox.Maximum = 999;
            countBox.Step = 1;
            countBox.Rounding = 0;
            countBox.Value = 1;
            countBox.ReadOnly = false;
            countBox.TextChanged += (sender, e) =>
            {
                uint v;
                if (uint.TryParse(countBox.Text, out v)) countBox.Value = v;
                else if (countBox.Text == "") countBox.Value = 1;
            };
            panel.Add(countBox);

            var qualityBox = new Game.GUI.Controls.ComboBox(this.Manager);
            qualityBox.Init();
            qualityBox.Margins = new Game.GUI.Controls.Margins(7);
            qualityBox.ReadOnly = true;
            qualityBox.Width = 260;
            qualityBox.MaxItems = 200;
            qualityBox.Top = countBox.Top;
            qualityBox.Left = countBox.Left + countBox.Width + countBox.Margins.Right + qualityBox.Margins.Left;
            qualityBox.Items.Add("DEBUG");
            qualityBox.Items.Add("EXTRA");
            qualityBox.Items.Add("ADVANCED");
            qualityBox.Items.Add("MASTERWORK");
            qualityBox.Items.Add("FINE");
            qualityBox.Items.Add("REGULAR");
            qualityBox.ItemIndex = 5;
            panel.Add(qualityBox);

            b1.Click += (sender, e) =>
            {
                AIDirector director = GnomanEmpire.Instance.World.AIDirector;
                Fortress fort = GnomanEmpire.Instance.Fortress;
                if (this._sSelItem == ((ItemID)339).ToString() ||
                    this._sSelItem == ((ItemID)340).ToString() ||
                    this._sSelItem == ((ItemID)341).ToString() ||
                    this._sSelItem == ((ItemID)342).ToString() ||
                    this._sSelItem == ((ItemID)343).ToString() ||
                    this._sSelItem == ((ItemID)344).ToString() ||
                    this._sSelItem == ((ItemID)345).ToString() ||
                    this._sSelItem == ((ItemID)346).ToString())
                {
                    for (int i = 0; i < countBox.Value; i += 1)
                    {
                        fort.CreateItem(director.GenerateStorageContainer(this._postion, this._sSelItem,
                                                         this._sSelMat, (ItemQuality)qualityBox.ItemIndex
                                                         ));
                    }
                }
                else
                {
                    for (int i = 0; i < countBox.Value; i += 1)
                    {
                        fort.CreateItem(director.GenerateItem(this._postion, this._sSelItem, this._sSelMat, (ItemQuality)qualityBox.ItemIndex));
                    }
                }
            };

            _listItem.Height = b1.Top - b1.Margins.Top - _listItem.Top -
                                    _listItem.Margins.Bottom;
            _listMaterial.Height = b1.Top - b1.Margins.Top - _listMaterial.Top -
                                    _listMaterial.Margins.Bottom;

            // add the window to the gui manager
            GnomanEmpire.Instance.GuiManager.Add(this);
        }
        private Game.GUI.Controls.ListBox InitItemList()
        {
            GameEntityManager entMgr = GnomanEmpire.Instance.EntityManager;

            Game.GUI.Controls.Manager manager = GnomanEmpire.Instance.GuiManager.Manager;

            var conlistBox = new Game.GUI.Controls.ListBox(manager);
            conlistBox.Init();
            conlistBox.HideSelection = false;
            conlistBox.Anchor = Anchors.Left | Anchors.Top | Anchors.Bottom;
            conlistBox.Width = 255;
            _descItem = new List<string>();
            // Covers IDs 6 through 563 and skips seven listed IDs. Each kept ID adds a display row
            // and its key together.
            for (ItemID i = (ItemID)6; i < (ItemID)564; i++)
                if (i != (ItemID)10 && i != (ItemID)17 && i != (ItemID)18 &&
                    i != (ItemID)22 && i != (ItemID)30 && i != (ItemID)161 &&
                    i != (ItemID)510)
                {
                    conlistBox.Items.Add(Item.GroupName(i.ToString()));
                    _descItem.Add("" + i);
                }
            conlistBox.ItemIndexChanged += (sender, e) =>
            {
                if (conlistBox.ItemIndex >= 0 &&
                    conlistBox.ItemIndex <= this._descItem.Count)
                {
                    this._sSelItem = this._descItem[conlistBox.ItemIndex];
                }
            };
            return conlistBox;
        }

        private Game.GUI.Controls.ListBox InitMaterialList()
        {
            GameEntityManager entMgr = GnomanEmpire.Instance.EntityManager;

            Game.GUI.Controls.Manager manager = GnomanEmpire.Instance.GuiManager.Manager;

            var conlistBox = new Game.GUI.Controls.ListBox(manager);
            conlistBox.Init();
            conlistBox.HideSelection = false;
            conlistBox.Anchor = Anchors.Left | Anchors.Top | Anchors.Bottom;
            conlistBox.Width = 256;
            GameDefs gd = GnomanEmpire.Instance.GameDefs;
            _descMat = new List<string>();
            var MaterialProperties = gd.Materials;
            foreach (var kvp in MaterialProperties)
            {
                _descMat.Add(kvp.Key);
                var material = kvp.Value;
                var Control = new Button(manager);

                string name = material.Name;
                // Falls back to the group name when the material has no name.
                if (name == "")
                {
                    if (material.GroupName != null)
                        name = material.GroupName;
                }
                conlistBox.Items.Add(name);
            }
            conlistBox.ItemIndexChanged += (sender, e) =>
            {
                // Uses the row index to look up the material key in the parallel list.
                this._sSelMat = this._descMat[conlistBox.ItemIndex];
            };
            return conlistBox;
        }
    }
}
