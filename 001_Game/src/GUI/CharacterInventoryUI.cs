/*
 * Builds a panel that lists a character's held items and what is worn in each body slot.
 * SetupPanel stacks text labels down a left column, each placed just below the one before it, and
 * puts a wrapper panel beside each label at one shared x. Each wrapper holds one or two controls
 * from Slot or EquippedItemSlot. Those methods pick a "MISSING" label, a "NONE" label, or a button
 * for a prosthetic or equipped item. Buttons keep their entity in Tag and open its details UI when
 * clicked, and each wrapper splits its width between its two controls whenever it is resized.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.GUI.Controls;
using GameLibrary;

namespace Game.GUI
{
    public sealed class CharacterInventoryUI : TabbedWindowPanel
    {
        /// <summary>
        /// Read only while the controls are built, so item names and slot states are captured at
        /// that moment.
        /// </summary>
        private Character m_Character;

        public CharacterInventoryUI(Manager manager, Character character) : base(manager)
        {
            m_Character = character;
        }

        public override void SetupPanel()
        {
            Label label = Label("EQUIPMENT", null);
            Add(label);

            // Places the held-item row from this label's Top and Left, so it has to run after the
            // label is created.
            AddEquipmentIcons(label);

            Label label2 = Label("CARRYING", null);
            // Replaces the Top that Label gave it, so this heading sits below "EQUIPMENT" and its
            // held-item row.
            label2.Top = label.Top + label.Height + label.Margins.Bottom;
            Add(label2);


            // One label width right of the label column; every slot wrapper below uses this x, so
            // the wrappers line up in one column.
            int x = label2.Left + label2.Width + label2.Margins.Left;

            Label label5;
            Panel panel2;
            Label label6;
            Panel panel3;
            Label label7;
            Panel panel4;
            Label label8;
            Panel panel5;
            Label label9;
            Panel panel6;

            Label label10;
            Panel panel7;
            Label label11;
            Panel panel8;


            // With a previous label, each row label sits below it by that label's height, its
            // bottom margin and the new label's top margin.
            label5 = Label("Weapons", label2);
            Add(label5);

            // Hands wrap a single control. The slots after this pair index 0 and index 1 of the
            // same slot type side by side.
            panel2      = PanelWrap(Slot(EquipmentType.RightHand, 0, 0, 0), null);
            panel2.Left = x;
            panel2.Top  = label5.Top;
            Add(panel2);

            label6 = Label("Shields", label5);
            Add(label6);

            panel3 = PanelWrap(Slot(EquipmentType.LeftHand, 0, 0, 0), null);
            panel3.Left = x;
            panel3.Top = label6.Top;
            Add(panel3);



            label7 = Label("Helmet", label6);
            Add(label7);

            // Slot indexes the section list directly, so this slot type needs at least two
            // sections or the lookup throws.
            panel4 = PanelWrap(Slot(EquipmentType.Head, 0, 0, 0), Slot(EquipmentType.Head, 0, 0, 1));
            panel4.Left = x;
            panel4.Top = label7.Top;
            Add(panel4);

            label8 = Label("Glasses", label7);
            Add(label8);

            panel5      = PanelWrap(Slot(EquipmentType.Glasses, 0, 0, 0), Slot(EquipmentType.Glasses, 0, 0, 1));
            panel5.Left = x;
            panel5.Top  = label8.Top;
            Add(panel5);

            label9 = Label("Mask", label8);
            Add(label9);

            panel6      = PanelWrap(Slot(EquipmentType.Mask, 0, 0, 0), Slot(EquipmentType.Mask, 0, 0, 1));
            panel6.Left = x;
            panel6.Top  = label9.Top;
            Add(panel6);

            label10      = Label("Outerwear", label9);
            Add(label10);

            panel7      = PanelWrap(Slot(EquipmentType.Back, 0, 0, 0), Slot(EquipmentType.Back, 0, 0, 1));
            panel7.Left = x;
            panel7.Top  = label10.Top;
            Add(panel7);

            label11      = Label("Torso", label10);
            Add(label11);

            // Torso shows the first item from EquippedItemsInSlot instead of looking up one body
            // section.
            panel8      = PanelWrap(EquippedItemSlot(EquipmentType.Body, 0, 0), null);
            panel8.Left = x;
            panel8.Top  = label11.Top;
            Add(panel8);
        }

        /// <summary>
        /// The right control may be null. The left control sets the height, and the Resize handler
        /// keeps both children sized to the panel.
        /// </summary>
        private Panel PanelWrap(Control leftControl, Control rightControl)
        {
            Panel panel = new Panel(Manager);
            panel.Init();
            panel.Color = Microsoft.Xna.Framework.Color.Transparent;
            panel.Passive = true;
            panel.CanFocus = false;
            panel.Margins = new Margins(4, 0, 4, 0);
            panel.Anchor = Anchors.Top | Anchors.Right | Anchors.Left;
            panel.Height = leftControl.Height;
            // The initial width fits two controls side by side plus an 8 pixel gap, e.g. two 88
            // wide labels give 184, even when rightControl is null.
            panel.Width = leftControl.Width*2 + 8;
            panel.Add(leftControl);

            if (rightControl != null)
                panel.Add(rightControl);

            panel.Resize += (sender, e) =>
            {
                // Example: a 184-wide panel gives the left control 92. The right control then
                // starts at 96 with width 88, leaving a 4 pixel gap.
                leftControl.Width = (int)(panel.Width / 2.0f);
                if (rightControl != null)
                {
                    rightControl.Left = leftControl.Width + 4;
                    rightControl.Width = panel.Width - rightControl.Left;
                }
            };

            return panel;
        }

        /// <summary>
        /// Label sizes are fixed at 88 by 30. Only Top depends on previous, which lets SetupPanel
        /// chain rows without tracking y itself.
        /// </summary>
        private Label Label(string text, Label previous)
        {
            Label label = new Label(Manager);
            label.Init();
            label.Margins = new Margins(0, 10, 6, 4);
            label.Height = 30;
            if (previous != null)
                label.Top = previous.Top + previous.Height + previous.Margins.Bottom + label.Margins.Top;
            else
                label.Top = label.Margins.Top;
            label.Left = label.Margins.Left;
            label.Text = text;
            label.Width = 88;
            return label;
        }

        /// <summary>
        /// An empty held-item list shows a "NONE" label to the right of the heading instead of
        /// buttons.
        /// </summary>
        private void AddEquipmentIcons(Label label)
        {
            List<Item> helditems = m_Character.Body.HeldItems;
            if (helditems.Count == 0)
            {
                Label none = new Label(Manager);
                none.Init();
                none.Anchor = Anchors.Left | Anchors.Top;
                none.Top = label.Top;
                none.Left = label.Left + label.Width + label.Margins.Right + none.Margins.Left;
                none.Text = "NONE";
                none.Width = 88;
                none.Height = 30;
                Add(none);
                return;
            }

            List<Button> buttons = new List<Button>();

            // Uses the right margin here, while SetupPanel's x uses the left margin, so this row
            // need not line up with the slot column.
            int left = label.Left + label.Width + label.Margins.Right;


            //Single row.
            for (int i = 0; i < helditems.Count; i++)
            {
                Button button = EquipmentButton(helditems[i].Name(), helditems[i]);
                button.Top = label.Top;
                // The Top set just before is overwritten, so every held-item button starts 8 down
                // inside its wrapper.
                button.Top = 8; //Offset a little.
                // 36 pixels apart, a 32 wide button plus a 4 pixel gap, e.g. the second button at
                // 36.
                button.Left = i * 36;
                buttons.Add(button);
            }

            // The wrapper takes the first button and, when there are two or more, the second. Its
            // Resize handler then repositions the second button.
            Panel panel = PanelWrap(buttons[0], buttons.Count == 1 ? null : buttons[1]);
            panel.Left = left;
            panel.Top = label.Top;

            Add(panel);

            return;
        }

        /// <summary>
        /// Order matters: a section flagged Missing shows "MISSING" even if it is also Prosthetic
        /// or holds an item. Next, Prosthetic shows the prosthetic part instead of any equipped
        /// item.
        /// </summary>
        private Control Slot(EquipmentType slotType, int left, int top, int index)
        {
            List<BodySection> slot = m_Character.Body.EquipmentSlots[slotType];
            BodySection section = slot[index];

            if (section.Status.HasFlag(BodySectionStatus.Missing))
            {
                Label missing = new Label(Manager);
                missing.Init();
                missing.Alignment = Alignment.MiddleCenter;
                missing.Top = top;
                missing.Left = left;
                missing.Text = "MISSING";
                missing.Width = 88;
                missing.Height = 30;
                return missing;
            }
            else if (section.Status.HasFlag(BodySectionStatus.Prosthetic))
            {
                Button button = EquipmentButton(section.BodyPart.ProstheticPart.Name(), section.BodyPart.ProstheticPart);
                button.Top = top;
                button.Left = left;
                return button;
            }
            else if (section.EquippedItem == null)
            {
                Label none = new Label(Manager);
                none.Init();
                none.Alignment = Alignment.MiddleCenter;
                none.Top = top;
                none.Left = left;
                none.Text = "NONE";
                none.Width = 88;
                none.Height = 30;
                return none;
            }
            else
            {
                Button button = EquipmentButton(section.EquippedItem.Name(), section.EquippedItem);
                button.Top = top;
                button.Left = left;
                return button;
            }
        }

        private Control EquippedItemSlot(EquipmentType slotType, int left, int top)
        {
            List<Item> slot = m_Character.Body.EquippedItemsInSlot(slotType);
            // An empty list becomes null, which takes the "NONE" branch.
            Item item = slot.Count > 0 ? slot[0] : null;
            if (item == null)
            {
                Label none = new Label(Manager);
                none.Init();
                none.Alignment = Alignment.MiddleCenter;
                none.Top = top;
                none.Left = left;
                none.Text = "NONE";
                none.Width = 88;
                none.Height = 30;
                return none;
            }
            else
            {
                Button button = EquipmentButton(item.Name(), item);
                button.Top = top;
                button.Left = left;
                return button;
            }

        }

        /// <summary>
        /// Makes a 32 by 32 button with the name as its text and the entity stored in Tag.
        /// </summary>
        private Button EquipmentButton(string name, GameEntity entity)
        {
            Button button = new Button(Manager);
            button.Init();
            button.Text = name;
            button.Height = 32;
            button.Width = 32;
            button.Margins = new Margins(0, 0, 0, 0);
            button.Left = button.Margins.Left;
            button.Tag = entity;
            // Tag is read when the click happens, so changing Tag later changes which entity
            // opens. A Tag that is not a GameEntity makes the cast throw.
            button.Click += (sender, e) => { ((GameEntity)button.Tag).ShowDetailsUI(); };
            return button;
        }
    }
}
