/*
 * Runs a butcher shop's crafting panel, where the player picks a corpse, a limb or a pastured
 * animal and queues it for butchering. A mode combo box chooses the source: index 0 lists
 * harvestable body-part items from stock, and each later index stands for one pasture.
 * RefreshButcheringList fills the left list box together with a parallel list of the matching game
 * objects. The craft button hands the selected object to the shop and moves its name into the job
 * queue box. The back button cancels the selected queued job and rebuilds the left list.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Game.GUI.Controls;

namespace Game.GUI
{
    /// <summary>
    /// Butcher-specific panel built on the workshop craft panel; it replaces the usual recipe list
    /// with a list of things that can be butchered.
    /// </summary>
    public sealed class ButcherShopCraftUI : Game.GUI.WorkshopCraftUI
    {
        /// <summary>
        /// Body-part items shown in mode 0; entry i matches row i of mButcheringListBox.
        /// </summary>
        private List<BodyPartItem> mButcheringList;
        /// <summary>
        /// Pastured animals shown when a pasture is selected; entry i matches row i of
        /// mButcheringListBox.
        /// </summary>
        private List<Character> mButcheringAnimalList;
        private ListBox mButcheringListBox;
        private ComboBox mButcheringMode;

        public ButcherShopCraftUI(Manager manager, ButcherShop shop)
            : base(manager, shop)
        {
        }
        /// <summary>
        /// Builds the controls top to bottom: mode combo, source list, job queue, then the two
        /// buttons, and finally sets both list heights so they stop just above the buttons.
        /// </summary>
        public override void SetupPanel()
        {
            Manager myManager = GnomanEmpire.Instance.GuiManager.Manager;
            GameLibrary.WorkshopDef workDef = GnomanEmpire.Instance.GameDefs.WorkshopDef(mWorkshop.WorkshopID);

            Resize += new ResizeEventHandler(OnPanelResize);

            //Mode
            mButcheringMode = new ComboBox(Manager);
            mButcheringMode.Init();
            mButcheringMode.ReadOnly = false;
            mButcheringMode.Left = mButcheringMode.Margins.Left;
            mButcheringMode.Top = mButcheringMode.Margins.Top;
            mButcheringMode.Width = 204;
            // Combo index 0 is this fixed entry, so pasture k is at combo index k+1;
            // RefreshButcheringList relies on that offset.
            mButcheringMode.Items.Add("Harvestable Items");
            foreach (Pasture pasture in GnomanEmpire.Instance.Fortress.PastureManager.Pastures)
                mButcheringMode.Items.Add(pasture.Name);
            mButcheringMode.ItemIndexChanged += new EventHandler(ItemChanged);
            Add(mButcheringMode);
            //Main setup---------------------------------------------------------------
            mButcheringListBox = new ListBox(myManager);
            mButcheringListBox.Init();
            mButcheringListBox.HideSelection = false;
            mButcheringListBox.Anchor = Anchors.Left | Anchors.Right | Anchors.Top;
            mButcheringListBox.Width = 400;
            mButcheringListBox.Left = mButcheringListBox.Margins.Left;
            mButcheringListBox.Top = mButcheringMode.ControlRect.Bottom + mButcheringMode.Margins.Bottom + mButcheringListBox.Margins.Top;

            mButcheringList = new List<BodyPartItem>();

            // The job queue box is placed to the right of the source list, starting after the
            // list's right margin.
            CreateJobQueue(mButcheringListBox.Left + mButcheringListBox.Width + mButcheringListBox.Margins.Right);

            ButcherShop shop = mWorkshop as ButcherShop;
            // Shows jobs the shop already holds, using the same naming rule as the pasture list: a
            // unique name if the animal has one, otherwise gender plus race.
            foreach (GameEntity guy in shop.ButcherList)
            {
                if (guy is Character)
                {
                    Character animal = guy as Character;
                    if (animal.HasUniqueName())
                        mJobQueueBox.mItems.Add(animal.Name());
                    else
                        mJobQueueBox.mItems.Add(CharacterHistory.GenderPlusName(animal.RaceID, animal.History.Gender));
                }
                else
                {
                    mJobQueueBox.mItems.Add(guy.Name());
                }
            }

            // The lists cleared by RefreshButcheringList all exist by this point, so selecting
            // mode 0 can run a refresh if the combo raises its change event.
            mButcheringAnimalList = new List<Character>();

            mButcheringMode.ItemIndex = 0;

            mCraftButton = new Button(myManager);
            mCraftButton.Init();
            mCraftButton.Text = "Butcher";
            mCraftButton.Margins = new Margins(10);
            mCraftButton.Width = 100;
            // Centres the button under the list; with list left 4, list width 400 and button width
            // 100, Left = 4 + 200 - 50 = 154.
            mCraftButton.Left = mButcheringListBox.Left + (mButcheringListBox.Width / 2) - (mCraftButton.Width / 2);
            mCraftButton.Top = ClientHeight - mCraftButton.Height - mCraftButton.Margins.Bottom;
            mCraftButton.Anchor = Anchors.Bottom | Anchors.Left;
            mCraftButton.Click += CraftButtonClicked;
            Add(mCraftButton);

            Button mButcheringBackButton = new Button(Manager);
            mButcheringBackButton.Init();
            mButcheringBackButton.Text = "Back";
            mButcheringBackButton.Margins = new Margins(10);
            mButcheringBackButton.Width = 100;
            mButcheringBackButton.Left = mJobQueueBox.Left + (mJobQueueBox.Width / 2) - (mButcheringBackButton.Width / 2);
            mButcheringBackButton.Top = ClientHeight - mButcheringBackButton.Height - mButcheringBackButton.Margins.Bottom;
            mButcheringBackButton.Anchor = Anchors.Bottom | Anchors.Left;
            mButcheringBackButton.Click += RemoveJobButtonClicked;
            Add(mButcheringBackButton);

            // Keeps the back button centred under the queue box whenever that box is resized.
            mJobQueueBox.Resize += (o,e) => { mButcheringBackButton.Left = mJobQueueBox.Left + mJobQueueBox.Width / 2 - mButcheringBackButton.Width / 2; };

            Add(mButcheringListBox);
            // Both heights depend on the button positions, so they can only be set once the
            // buttons exist.
            mJobQueueBox.Height = mButcheringBackButton.Top - mButcheringBackButton.Margins.Top - mJobQueueBox.Top - mJobQueueBox.Margins.Bottom;
            mButcheringListBox.Height = mCraftButton.Top - mCraftButton.Margins.Top - mButcheringListBox.Top - mButcheringListBox.Margins.Bottom;
        }

        /// <summary>
        /// Looks up stocked items with the given ID, grouped by quality, and adds each eligible
        /// body part to both mButcheringList and the list box, keeping the two in step. A body part
        /// counts only if no butcher shop has taken it, at least one item can still be harvested
        /// from it, and the creature was not from the player's faction. A null lookup result adds
        /// nothing.
        /// </summary>
        private void AddNewTypeToButcherList(string type)
        {
            Dictionary<string, List<Item>> matchingItemsByQuality = GnomanEmpire.Instance.Fortress.StockManager.ItemsByItemID(type);
            Faction playerFaction = GnomanEmpire.Instance.World.AIDirector.PlayerFaction;

            if (matchingItemsByQuality != null)
            {
                foreach (KeyValuePair<string, List<Item>> kvp in matchingItemsByQuality)
                {
                    foreach (Item item in kvp.Value)
                    {
                        BodyPartItem bodypartitem = item as BodyPartItem;
                        if (bodypartitem != null)
                        {
                            if (bodypartitem.ButcherShop == null)
                            {
                                if (bodypartitem.HarvestableItemsCount() > 0)
                                {
                                    if (bodypartitem.CharacterHistory.FactionID != Faction.PlayerFactionID)
                                    {
                                        // Only harvest from enemies or visitors
                                        if (playerFaction.FactionRelation(bodypartitem.CharacterHistory.FactionID) <= 0 /*neutral*/)
                                        {
                                            mButcheringList.Add(bodypartitem);
                                            mButcheringListBox.mItems.Add(bodypartitem.Name());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears all three lists and refills them for the current mode, so selecting a mode never
        /// keeps rows from the previous one.
        /// </summary>
        private void RefreshButcheringList()
        {
            if (mButcheringMode.ItemIndex == ListBox.InvalidIndex)
                return;

            mButcheringListBox.mItems.Clear();
            mButcheringAnimalList.Clear();
            mButcheringList.Clear();

            if (mButcheringMode.ItemIndex == 0)
            {
                //You wanted to harvest from a dead body.
                ItemSettings settings = GnomanEmpire.Instance.GameDefs.ItemSettings;
                // Mode 0 gathers both whole corpses and separate limbs.
                AddNewTypeToButcherList(settings.CorpseItemID);
                AddNewTypeToButcherList(settings.LimbItemID);
            }
            else
            {
                //You wanted to butcher an animal from a pasture.
                string butcherShopID = GnomanEmpire.Instance.GameDefs.WorkshopSettings.ButcherShopID;
                // Gathers every workshop in the fortress with the butcher shop ID, so an animal
                // already queued at any butcher shop is left out, not only one queued at this one.
                List<ButcherShop> butcheriesFound = new List<ButcherShop>();
                foreach (Workshop workshop in GnomanEmpire.Instance.Fortress.Workshops)
                {
                    if (workshop.WorkshopID == butcherShopID)
                    {
                        butcheriesFound.Add(workshop as ButcherShop);
                    }
                }

                // Combo index minus one, because index 0 is the harvestable-items entry.
                Pasture pasture = GnomanEmpire.Instance.Fortress.PastureManager.Pastures[mButcheringMode.ItemIndex - 1];
                foreach(Character animal in pasture.PasturedAnimals)
                {
                    // Animals already claimed are skipped.
                    if(!animal.Claimed)
                    {
                        bool butcherFound = false;
                        foreach (ButcherShop butchery in butcheriesFound)
                        {
                            if (butchery.ButcherList.Contains(animal))
                            {
                                butcherFound = true;
                                break;
                            }
                        }
                        if (!butcherFound)
                        {
                            mButcheringAnimalList.Add(animal);
                            if (animal.HasUniqueName())
                                mButcheringListBox.mItems.Add(animal.Name());
                            else
                                mButcheringListBox.mItems.Add(CharacterHistory.GenderPlusName(animal.RaceID, animal.History.Gender));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless both a mode and a list row are selected. The selected row is sent to
        /// this shop's Butcher method, removed from the list box and its parallel list, and its
        /// name is added to the end of the job queue and selected there.
        /// </summary>
        private void CraftButtonClicked(object o, EventArgs e)
        {
            if (mButcheringListBox.ItemIndex == ListBox.InvalidIndex)
                return;
            if (mButcheringMode.ItemIndex == ListBox.InvalidIndex)
                return;

            if (mButcheringMode.ItemIndex == 0)
            {
                ButcherShop shop = mWorkshop as ButcherShop;
                // The list box row index is also the index into mButcheringList, because both were
                // filled in the same order.
                BodyPartItem item = mButcheringList[mButcheringListBox.ItemIndex];
                shop.Butcher(item);
                mButcheringListBox.mItems.RemoveAt(mButcheringListBox.ItemIndex);
                mButcheringList.RemoveAt(mButcheringListBox.ItemIndex);
                mJobQueueBox.mItems.Add(item.Name());
                mJobQueueBox.ItemIndex = mJobQueueBox.mItems.Count - 1;
            }
            else
            {
                ButcherShop shop = mWorkshop as ButcherShop;
                Character item = mButcheringAnimalList[mButcheringListBox.ItemIndex];
                shop.Butcher(item);
                mButcheringListBox.mItems.RemoveAt(mButcheringListBox.ItemIndex);
                mButcheringAnimalList.RemoveAt(mButcheringListBox.ItemIndex);
                if (item.HasUniqueName())
                    mJobQueueBox.mItems.Add(item.Name());
                else
                    mJobQueueBox.mItems.Add(CharacterHistory.GenderPlusName(item.RaceID, item.History.Gender));
                mJobQueueBox.ItemIndex = mJobQueueBox.mItems.Count - 1;
            }
            // Keeps the selection inside the shortened list: with 3 rows and row 2 selected,
            // removing it leaves 2 rows, so the index moves to 1; an earlier row keeps its index
            // and now points at the next entry.
            if (mButcheringListBox.ItemIndex >= mButcheringListBox.mItems.Count)
                mButcheringListBox.ItemIndex = mButcheringListBox.mItems.Count - 1;
            else
                mButcheringListBox.ItemIndex = mButcheringListBox.ItemIndex;
            return;
        }

        /// <summary>
        /// Left empty, so the base panel's job-queue rebuild does nothing here; the queue box is
        /// filled in SetupPanel and then changed only by the two button handlers.
        /// </summary>
        protected override void RecreateJobQueue()
        {
        }

        /// <summary>
        /// Also empty, so entries in the queue box are never renamed after they are added.
        /// </summary>
        protected override void RenameJobQueue()
        {
        }

        /// <summary>
        /// Splits the usable width between the source list and the queue box. Example: ClientWidth
        /// 820 with queue right margin 10 gives right = 810; with list Left 10, halfWidth = 400,
        /// and the list width is 400 minus its right margin. The combo copies that width, the craft
        /// button is centred again, and the queue box takes the rest up to right.
        /// </summary>
        private void OnPanelResize(object sender, ResizeEventArgs e)
        {
            int right = ClientWidth - mJobQueueBox.Margins.Right;
            int halfWidth = (right - mButcheringListBox.Left) / 2;
            mButcheringListBox.Width = halfWidth - mButcheringListBox.Margins.Right;
            mButcheringMode.Width = mButcheringListBox.Width;
            mCraftButton.Left = mButcheringListBox.Left + (mButcheringListBox.Width / 2) - (mCraftButton.Width / 2);
            mJobQueueBox.Left = mButcheringListBox.Left + mButcheringListBox.Width + mButcheringListBox.Margins.Right + mJobQueueBox.Margins.Left;
            mJobQueueBox.Width = right - mJobQueueBox.Left;
        }

        private void ItemChanged(object sender, EventArgs e)
        {
            RefreshButcheringList();
        }

        /// <summary>
        /// Cancels the job at the selected queue index in the workshop, removes the matching row,
        /// and keeps the selection within the remaining rows. The source list is then rebuilt so
        /// that anything freed by the cancel can be chosen again.
        /// </summary>
        private void RemoveJobButtonClicked(object sender, EventArgs e)
        {
            if (mJobQueueBox.ItemIndex != ListBox.InvalidIndex)
            {
                mWorkshop.CancelJob(mJobQueueBox.ItemIndex);
                mJobQueueBox.mItems.RemoveAt(mJobQueueBox.ItemIndex);
                mJobQueueBox.ItemIndex = MathHelper.Clamp(mJobQueueBox.ItemIndex, 0, mJobQueueBox.mItems.Count - 1);
                RefreshButcheringList();
            }
        }
    }
}
