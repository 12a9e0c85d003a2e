/*
 * Shows one gnome as a single row with three controls: a name button, a profession combo box and a
 * status control. Setup must run once before use, because it creates the children that OnActivate,
 * OnResize and Update then use. The name button opens the gnome's details. The combo box reads and
 * writes the gnome's profession against the fortress profession list. The status control is a
 * button showing the current job when the gnome has a job and is awake, and a label saying idle or
 * sleeping otherwise; Update swaps one for the other whenever that state changes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Game.GUI.Controls;

namespace Game.GUI
{
    public sealed class GnomeProfessionStatus : Panel
    {
        private Character gnome;
        private Button name;
        private ComboBox comboBox;
        /// <summary>
        /// Holds either a Button or a Label, and Update relies on this type test to tell which kind
        /// is shown.
        /// </summary>
        private Game.GUI.Controls.Control status;
        public GnomeProfessionStatus(Manager manager) : base(manager) { }
        public Character Gnome { get { return this.gnome; } }

        #region Setup
        /// <summary>
        /// Each child is placed just right of the one before it, using both controls' margins, and
        /// the status control fills whatever client width is left.
        /// </summary>
        public void Setup(Character gnome)
        {
            Init();
            this.Color = Color.Transparent;
            this.Passive = true;
            this.CanFocus = false;
            this.Height = 32;
            this.Margins = new Margins(32, 2, 2, 2);
            this.Anchor = Game.GUI.Controls.Anchors.Left | Game.GUI.Controls.Anchors.Top | Game.GUI.Controls.Anchors.Right;
            Resize += OnResize;
            this.gnome = gnome;

            this.name = CreateName();
            this.Add(this.name);

            this.comboBox = CreateComboBox();
            this.comboBox.Left = this.name.Left + this.name.Width + this.name.Margins.Right + this.comboBox.Margins.Left;
            this.Add(this.comboBox);

            this.status = CreateStatus();
            this.status.Left = this.comboBox.Left + this.comboBox.Width + this.comboBox.Margins.Right + this.status.Margins.Left;
            this.status.Width = this.ClientWidth - this.status.Margins.Right - this.status.Left;
            this.Add(this.status);
        }
        private Button CreateName()
        {
            Button button = new Button(GnomanEmpire.Instance.GuiManager.Manager);
            button.Init();
            button.Text = this.gnome.Name();
            button.Height = 28;
            button.Width = 128;
            button.Margins = new Margins(4, 2, 2, 8);
            button.Left = button.Margins.Left;
            button.Top = 2;
            // The tooltip lists the gnome's top six skills.
            button.ToolTip.Text = gnome.FormattedTopSkills(6);
            button.Click += (sender, e) =>
            {
                this.gnome.ShowDetailsUI();
            };
            return button;
        }
        /// <summary>
        /// Its items are the gnome's current profession at index 0 when the fortress lists it, then
        /// every fortress profession in list order.
        /// </summary>
        private ComboBox CreateComboBox()
        {
            ComboBox comboBox = new ComboBox(this.Manager);
            comboBox.Init();
            comboBox.Margins = new Margins(4, 2, 4, 2);
            comboBox.Top = 4;
            comboBox.Width = 160;
            comboBox.Height = 24;
            comboBox.MaxItems = 8;
            // This value is captured once by the handler below, so the handler keeps the layout
            // that existed when the combo box was built.
            bool isinprofession = GnomanEmpire.Instance.Fortress.Professions.Contains(this.gnome.Mind.Profession);
            if (isinprofession)
                comboBox.Items.Add(new Controls.ListItem(this.gnome.Mind.Profession.Title, this.gnome.FormattedProfessionSkills(this.gnome.Mind.Profession)));
            // Each item's tooltip text is the gnome's skills for that profession.
            foreach (Profession profession in GnomanEmpire.Instance.Fortress.Professions)
                comboBox.Items.Add(new Controls.ListItem(profession.Title, this.gnome.FormattedProfessionSkills(profession)));
            // In the else branch the profession is not in the list, so IndexOf returns -1.
            if (isinprofession)
                comboBox.ItemIndex = 0;
            else
                comboBox.ItemIndex = GnomanEmpire.Instance.Fortress.Professions.IndexOf(this.gnome.Mind.Profession);
            // When the current profession is listed, item 0 is that profession, so picking it
            // changes nothing.
            comboBox.ItemIndexChanged += (sender, e) =>
            {
                if (isinprofession && comboBox.ItemIndex == 0)
                    return;
                // The list is checked again here because the gnome's profession or the fortress
                // list may have changed since the combo box was built.
                bool stillinprofession = GnomanEmpire.Instance.Fortress.Professions.Contains(this.gnome.Mind.Profession);
                int itemindex = comboBox.ItemIndex;
                if (stillinprofession)
                {
                    // The leading duplicate entry shifts every index by one. For example, with
                    // professions [Miner, Farmer] and a current profession of Farmer, the items
                    // are [Farmer, Miner, Farmer], so picking index 1 sets Miner.
                    if (comboBox.ItemIndex >= 1)
                    {
                        itemindex = comboBox.ItemIndex - 1;
                        this.gnome.Mind.Profession = GnomanEmpire.Instance.Fortress.Professions[itemindex];
                        comboBox.Items.RemoveAt(1);
                        return;
                    }
                }
                else
                    this.gnome.Mind.Profession = GnomanEmpire.Instance.Fortress.Professions[itemindex];
            };
            return comboBox;
        }
        /// <summary>
        /// A job button is returned only when the gnome has a job and is not sleeping. In every
        /// other case the result is a label.
        /// </summary>
        public Game.GUI.Controls.Control CreateStatus()
        {
            if (this.gnome.Job != null)
            {
                if (!this.gnome.Body.IsSleeping)
                {
                    Button button = new Button(Manager);
                    button.Init();
                    button.Text = this.gnome.Job.JobActionName();
                    button.Top = 2;
                    button.Height = 28;
                    button.Click += (sender, e) =>
                    {
                        // The job is checked again on click because it can end or change after the
                        // button is created.
                        if (this.gnome.Job != null)
                            this.gnome.Job.ShowUI();
                    };
                    return button;
                }
            }
            Label label = new Label(Manager);
            label.Init();
            label.Text = this.gnome.Body.IsSleeping ? Localization.Get("label_idle_sleeping") : Localization.Get("label_idle");
            label.Alignment = Alignment.Middle_Left;
            label.Top = 0;
            label.Height = 32;
            return label;
        }
        #endregion
        #region OnActivate
        /// <summary>
        /// Rebuilds the combo box items and selection in the same way as CreateComboBox, so that
        /// profession changes made since Setup are shown.
        /// </summary>
        public void OnActivate()
        {
            this.comboBox.Items.Clear();
            bool isinprofession = GnomanEmpire.Instance.Fortress.Professions.Contains(this.gnome.Mind.Profession);
            if (isinprofession)
                this.comboBox.Items.Add(new Controls.ListItem(this.gnome.Mind.Profession.Title, this.gnome.FormattedProfessionSkills(this.gnome.Mind.Profession)));
            foreach (Profession profession in GnomanEmpire.Instance.Fortress.Professions)
                this.comboBox.Items.Add(new Controls.ListItem(profession.Title, this.gnome.FormattedProfessionSkills(profession)));
            if (isinprofession)
                this.comboBox.ItemIndex = 0;
            else
                this.comboBox.ItemIndex = GnomanEmpire.Instance.Fortress.Professions.IndexOf(this.gnome.Mind.Profession);
        }
        #endregion
        #region OnResize
        /// <summary>
        /// Gives the name and combo box a third of the row width each, then lays the controls out
        /// again from left to right. For example, a width of 600 gives both 200.
        /// </summary>
        private void OnResize(object sender, Controls.ResizeEventArgs e)
        {
            int width = (int)(this.Width / 3.0f);
            this.name.Width = width;
            this.comboBox.Width = width;
            this.comboBox.Left = this.name.Left + this.name.Width + this.name.Margins.Right + this.comboBox.Margins.Left;
            this.status.Left = this.comboBox.Left + this.comboBox.Width + this.comboBox.Margins.Right + this.status.Margins.Left;
            this.status.Width = this.ClientWidth - this.status.Margins.Right - this.status.Left;
        }
        #endregion
        #region Update
        /// <summary>
        /// Runs every frame. It updates the status text in place when the same kind of control
        /// still fits, and replaces the control only when it must change between button and label.
        /// </summary>
        protected internal override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            bool recreate = false;
            if (this.gnome.Job != null && !this.gnome.Body.IsSleeping)
            {
                // A label is shown but a button is now needed, because the gnome has a job and is
                // awake.
                if (this.status is Label)
                    recreate = true;
                else
                {
                    if (this.status.Text != this.gnome.Job.JobActionName())
                        this.status.Text = this.gnome.Job.JobActionName();
                }
            }
            else
            {
                string text = this.gnome.Body.IsSleeping ? Localization.Get("label_idle_sleeping") : Localization.Get("label_idle");
                // A button is shown but a label is now needed, because the gnome has no job or is
                // asleep.
                if (this.status is Button)
                    recreate = true;
                else if (this.status.Text != text)
                    this.status.Text = text;
            }
            if (recreate)
            {
                // The old control is removed and disposed before the new one is made, so that only
                // one status control stays among the children.
                this.Remove(this.status);
                this.status.Dispose();
                this.status = CreateStatus();
                this.status.Left = this.comboBox.Left + this.comboBox.Width + this.comboBox.Margins.Right + this.status.Margins.Left;
                this.Add(this.status);
            }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// The references are cleared only when disposing managed state, after the base class has
        /// disposed its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                this.gnome = null;
                this.name = null;
                this.comboBox = null;
                this.status = null;
            }
        }
        #endregion
        #region OnMouseWheel
        /// <summary>
        /// After handling the wheel itself, the row passes the same event on to its parent, if it
        /// has one.
        /// </summary>
        protected override void OnMouseWheel(Controls.MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (this.Parent != null)
                this.Parent.SendMessage(Message.MouseWheel, e);
        }
        #endregion
    }
}
