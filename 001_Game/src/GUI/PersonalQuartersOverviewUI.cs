/*
 * Builds the Overview tab of a quarters window, where the player picks the owner from a combo box
 * and can move the camera to the room. The combo box starts with a "Not Owned" row, followed by
 * player faction members ordered by key and then ambassadors of other factions ordered by faction
 * ID. The ids list follows the same order, offset by one for the "Not Owned" row. SetupPanel fills
 * both lists and preselects the current owner before attaching the change handler. The handler
 * sets the new owner, retitles the window and rewrites the item labels.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Game.GUI.Controls;

namespace Game.GUI
{
    #region Using Directives
    using Label = GUI.Controls.Label;
    using ComboBox = GUI.Controls.ComboBox;
    using EventArgs = GUI.Controls.EventArgs;

    #endregion

    /// <summary>
    /// Encapsulates the Overview section of the ViewPersonalQuartersUI TabbedWindow.
    /// </summary>
    public sealed class PersonalQuartersOverviewUI : TabbedWindowPanel
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="manager">The GUI Manager.</param>
        /// <param name="bedroom">The PersonalQuarters from which to extract the Overview information.</param>
        /// <param name="window">The ViewPersonalQuartersUI window.</param>
        public PersonalQuartersOverviewUI(Manager manager, PersonalQuarters bedroom, ViewPersonalQuartersUI window)
            : base(manager)
        {
            pq = bedroom;
            w = window;
        }

        /// <summary>
        /// The quarters being shown; SetupPanel reads it, so it must be set by the constructor
        /// before SetupPanel runs.
        /// </summary>
        private PersonalQuarters pq;
        private ComboBox cb;
        /// <summary>
        /// Entity IDs parallel to the combo items: ids[n] belongs to cb.Items[n + 1], because item
        /// 0 is "Not Owned".
        /// </summary>
        private List<uint> ids;
        private ViewPersonalQuartersUI w;

        /// <summary>
        /// Releases the unmanaged resources used by the object and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Only the window reference is dropped here; the quarters and controls are left as
            // they are.
            if (disposing)
            {
                w = null;
            }
        }

        /// <summary>
        /// Sets up the panel.
        /// </summary>
        public override void SetupPanel()
        {
            Manager GUIManager = GnomanEmpire.Instance.GuiManager.Manager;

            Label ownerLabel = new Label(GUIManager);
            ownerLabel.Init();

            ownerLabel.Text = "Owner";
            ownerLabel.Left = ownerLabel.Margins.Left;
            ownerLabel.Top = ownerLabel.Margins.Top;
            ownerLabel.Width = 80;
            Add(ownerLabel);

            cb = new ComboBox(GUIManager);
            cb.Init();
            cb.ReadOnly = true;
            cb.MaxItems = 12;
            cb.Margins = new Margins(0, 5, 0, 10);

            cb.Top = ownerLabel.Top;
            // Places the combo directly after the label's width and right margin, then adds the
            // combo's own left margin.
            cb.Left = ownerLabel.Left + ownerLabel.Width + ownerLabel.Margins.Right + cb.Margins.Left;
            // Stretches the combo to the client edge, less its right margin.
            cb.Width = ClientWidth - cb.Left - cb.Margins.Right;

            ids = new List<uint>();
            GameEntityManager em = GnomanEmpire.Instance.EntityManager;

            // This must run before the owner lookups below, because they search ids, which
            // InitComboBox fills.
            this.InitComboBox();

            #region Populate Dictionaries
            if (!pq.Owned)
            {
                cb.ItemIndex = 0;
            }

            Faction pf = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;

            foreach (KeyValuePair<uint, Character> kvp in pf.Members.OrderBy(m => m.Key))
            {
                if (kvp.Value == pq.Owner)
                {
                    // Adding one skips the "Not Owned" row. For example, with member keys 3, 7 and
                    // 9 and an owner keyed 7, IndexOf gives 1 and the index is 2.
                    cb.ItemIndex = ids.IndexOf(kvp.Key) + 1;
                    break;
                }
            }

            // No member matched, so the owner is looked for among the ambassadors of non-player
            // factions.
            if (cb.ItemIndex == ListBox.InvalidIndex)
            {
                Dictionary<uint, Faction> factions = GnomanEmpire.Instance.World.AIDirector.Factions;

                foreach (KeyValuePair<uint, Faction> k in factions.OrderBy(f => f.Value.ID))
                {
                    //We exclude the Player Faction
                    if (k.Key != Faction.PlayerFactionID)
                    {
                        if (k.Value.Ambassador != null)
                        {
                            Character c = k.Value.Ambassador;

                            if (c == pq.Owner)
                            {
                                // An ambassador left out of ids by the bedroom filter gives
                                // IndexOf -1, so the index becomes 0, the "Not Owned" row.
                                cb.ItemIndex = ids.IndexOf(c.ID) + 1;
                                break;
                            }
                        }
                    }
                }
            }
            #endregion

            // Subscribed only after the preselection, so the index changes made during setup do
            // not call SetOwner.
            cb.ItemIndexChanged += this.cb_OnItemIndexChanged;
            Add(cb);

            Label sumLabel = new Label(GUIManager);
            sumLabel.Init();

            sumLabel.Text = "House worth: " + pq.TotalWorth();
            sumLabel.Left = sumLabel.Margins.Left;
            sumLabel.Top = ownerLabel.Top + ownerLabel.Height + ownerLabel.Margins.Bottom + sumLabel.Margins.Top;
            sumLabel.Width = 150;
            Add(sumLabel);

            Button btn = new Button(Manager);
            btn.Init();

            btn.Margins = new Margins(15);
            btn.Left = btn.Margins.Left;
            // Leaves a gap of one extra label height below the worth label.
            btn.Top = sumLabel.Top + sumLabel.Height * 2 + sumLabel.Margins.Bottom + btn.Margins.Top;
            btn.Text = "Go To Location";
            btn.Width = 150;
            btn.Click += this.btn_OnClick;
            Add(btn);
        }

        /// <summary>
        /// Inits the ComboBox.
        /// </summary>
        private void InitComboBox()
        {
            cb.Items.Clear();
            cb.Items.Add("Not Owned");

            Faction pf = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;

            // Keys are sorted so the item order matches the order used in SetupPanel and
            // UpdateComboBox.
            foreach (KeyValuePair<uint, Character> kvp in pf.Members.OrderBy(m => m.Key))
            {
                ids.Add(kvp.Key);

                // Members who already hold bedrooms show their count in brackets, for example
                // "Name (2)".
                if (kvp.Value.Bedrooms.Count == 0)
                {
                    cb.Items.Add(kvp.Value.Name());
                }
                else
                {
                    cb.Items.Add(kvp.Value.Name() + " (" + kvp.Value.Bedrooms.Count + ")");
                }
            }

            Dictionary<uint, Faction> factions = GnomanEmpire.Instance.World.AIDirector.Factions;

            foreach (KeyValuePair<uint, Faction> k in factions.OrderBy(f => f.Value.ID))
            {
                //We exclude the Player Faction
                if (k.Key != Faction.PlayerFactionID)
                {
                    if (k.Value.Ambassador != null)
                    {
                        Character c = k.Value.Ambassador;

                        // An ambassador is listed only if they have no bedroom or their first
                        // bedroom is this one.
                        if (c.Bedrooms.Count < 1 || c.Bedrooms[0] == this.pq)
                        {
                            ids.Add(c.ID);

                            // The item text is the ambassador's name and title, together with the
                            // faction name.
                            cb.Items.Add(new ListItem(c.NameAndTitle(), k.Value.Name));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the Overview ComboBox.
        /// </summary>
        private void UpdateComboBox()
        {
            // Starts at 1 to keep the "Not Owned" row and overwrites the labels in place, in the
            // same order as InitComboBox.
            int i = 1;

            Faction pf = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;

            foreach (KeyValuePair<uint, Character> kvp in pf.Members.OrderBy(m => m.Key))
            {
                // Recomputed because the owner change can alter bedroom counts.
                if (kvp.Value.Bedrooms.Count == 0)
                {
                    cb.Items[i] = kvp.Value.Name();
                }
                else
                {
                    cb.Items[i] = kvp.Value.Name() + " (" + kvp.Value.Bedrooms.Count + ")";
                }
                i = i + 1;
            }

            Dictionary<uint, Faction> factions = GnomanEmpire.Instance.World.AIDirector.Factions;

            foreach (KeyValuePair<uint, Faction> k in factions.OrderBy(f => f.Value.ID))
            {
                //We exclude the Player Faction
                if (k.Key != Faction.PlayerFactionID)
                {
                    if (k.Value.Ambassador != null)
                    {
                        Character c = k.Value.Ambassador;

                        if (c.Bedrooms.Count < 1 || c.Bedrooms[0] == this.pq)
                        {
                            ids.Add(c.ID);

                            cb.Items[i] = new ListItem(c.NameAndTitle(), k.Value.Name);
                            i = i + 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expected OnItemIndexChanged event handler. Assigns the selected owner to the PersonalQuarters and refreshes the ComboBox.
        /// </summary>
        /// <param name="sender">The object which sent the event.</param>
        /// <param name="e">The event arguments.</param>
        private void cb_OnItemIndexChanged(object sender, EventArgs e)
        {
            // Index 0 ("Not Owned"), or any index with no matching id, clears the owner.
            if (cb.ItemIndex <= 0 || cb.ItemIndex > ids.Count)
            {
                pq.SetOwner(null, null);
                w.Text = pq.Name;
            }
            else
            {
                // Removes the "Not Owned" offset to reach the matching id.
                uint id = ids[cb.ItemIndex - 1];
                GameEntity entity = GnomanEmpire.Instance.EntityManager.Entity(id);

                // If the entity is not a Character, the as cast yields null and the owner is set
                // to null.
                pq.SetOwner(entity as Character, null);
                // The title is read again from the quarters' name after the owner change.
                w.Text = pq.Name;
            }

            // Refreshes the labels so the bedroom counts reflect the new assignment.
            this.UpdateComboBox();

            // 12 equals MaxItems set in SetupPanel; at or past that index the text is copied
            // explicitly from the selected item, guarded by the item count.
            if (cb.ItemIndex >= 12)
            {
                if (cb.ItemIndex < cb.Items.Count)
                {
                    cb.Text = cb.Items[cb.ItemIndex].ToString(); // items may be of type ListItem
                }
            }
        }

        /// <summary>
        /// Expected OnClick event handler. Centers the camera on the PersonalQuarters.
        /// </summary>
        /// <param name="sender">The object which sent the event.</param>
        /// <param name="e">The event arguments.</param>
        private void btn_OnClick(object sender, EventArgs e)
        {
            // Centers the view on the quarters' center position.
            GnomanEmpire.Instance.Camera.MoveTo(pq.CenterPosition(), false);
        }
    }
}
