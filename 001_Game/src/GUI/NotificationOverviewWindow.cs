/*
 * A resizable tabbed window shows notifications on one page and a combat log on another. Its size
 * and position live in static fields shared by every instance, so a new window reopens where the
 * last one was left. The resize and move handlers write those fields back. The notification page
 * offers "Show Recent" plus one combo entry per stored day; picking an entry rebuilds a scrolling
 * list with one row per notification. Closing the window applies UI setting changes.
 */
using System;
using System.Collections.Generic;
using Game.GUI.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EventArgs = Game.GUI.Controls.EventArgs;

namespace Game.GUI
{
    public sealed class NotificationOverviewWindow : TabbedWindow
    {
        /// <summary>
        /// These statics outlive any single window and are read by the constructor of the next one.
        /// </summary>
        static int DefaultWidth_ = 709;
        static int DefaultHeight_ = 500;
        static Vector2 DefaultPosition_ = new Vector2(100);

        public static int DefaultWidth
        {
            get { return DefaultWidth_; }
            set { DefaultWidth_ = value; }
        }

        public static int DefaultHeight
        {
            get { return DefaultHeight_; }
            set { DefaultHeight_ = value; }
        }

        public static Vector2 DefaultPosition
        {
            get { return DefaultPosition_; }
            set { DefaultPosition_ = value; }
        }

        public NotificationOverviewWindow(global::Game.GUI.Controls.Manager manager)
            : base(manager)
        {
            Text = "Important Events";

            // The width is set before Center() so that centering uses it.
            Width = 709;
            Resizable = true;

            Center();

            // Stored sizes are raised to the control's minimum so a restored window is never
            // smaller than allowed.
            if (DefaultWidth < MinimumWidth)
                DefaultWidth = MinimumWidth;
            if (DefaultHeight < MinimumHeight)
                DefaultHeight = MinimumHeight;

            // Uses >=, so geometry that exactly touches the screen edge is rejected too. For
            // example, with a screen width of 1280, X = 600 plus width 709 gives 1309, which falls
            // back to the centered layout.
            if (DefaultPosition.X < 0 || DefaultPosition.Y < 0 ||
                    DefaultPosition.X + DefaultWidth >= Manager.ScreenWidth ||
                    DefaultPosition.Y + DefaultHeight >= Manager.ScreenHeight)
            {
                // Fallback: the just-centered geometry becomes the stored default.
                DefaultWidth = Width;
                DefaultHeight = Height;
                DefaultPosition_.X = Left;
                DefaultPosition_.Y = Top;
            }

            AddPage("Important Events", new NotificationOverviewUI(Manager));

            CombatLogUI logUI = new CombatLogUI(Manager);
            AddPage("Combat Log", logUI);

            logUI.ClearButton.Enabled = true;
            logUI.SaveButton.Enabled = true;

            // Stored geometry is applied after both pages are added, overriding the centering
            // above.
            Width = DefaultWidth;
            Height = DefaultHeight;
            Left = (int)DefaultPosition.X;
            Top = (int)DefaultPosition.Y;

            // A resize stores both size and position, so the next window matches this one exactly.
            Resize += delegate(object sender, ResizeEventArgs e)
            {
                DefaultWidth = Width;
                DefaultHeight = Height;
                DefaultPosition_.X = Left;
                DefaultPosition_.Y = Top;
            };

            // A move changes only the origin, so only the position is stored.
            Move += delegate(object sender, MoveEventArgs e)
            {
                DefaultPosition_.X = Left;
                DefaultPosition_.Y = Top;
            };
        }

        public override void Close()
        {
            base.Close();

            // Runs after the base close has finished.
            GnomanEmpire.Instance.Settings.ApplyUIChanges();
        }
    }

    public sealed class NotificationOverviewUI : TabbedWindowPanel
    {
        LoweredPanel mainPanel_;
        /// <summary>
        /// Parallel to the combo items, offset by one: item 0 is "Show Recent" and item i maps to
        /// dates_[i - 1].
        /// </summary>
        List<uint> dates_ = new List<uint>();

        public NotificationOverviewUI(global::Game.GUI.Controls.Manager manager)
            : base(manager)
        {
            mainPanel_ = null;
        }

        public override void SetupPanel()
        {
            LinkedList<Notification> recent = GnomanEmpire.Instance.World.NotificationManager.RecentNotifications;
            Dictionary<uint, List<Notification>> notifications = GnomanEmpire.Instance.World.NotificationManager.Notifications;

            ComboBox comboBox = new ComboBox(Manager);
            comboBox.Init();

            comboBox.ReadOnly = true;

            comboBox.Items.Add("Show Recent");
            comboBox.Left = comboBox.Margins.Left;
            comboBox.Top = comboBox.Margins.Top;
            comboBox.Height = 20;
            comboBox.Width = 135;
            comboBox.ListBox.Width = 300;

            // Inserting at index 0 lists the days in the reverse of the dictionary's enumeration
            // order.
            List<uint> days = new List<uint>();
            foreach(KeyValuePair<uint, List<Notification>> row in notifications)
            {
                days.Insert(0, row.Key);
            }

            foreach (uint day in days)
            {
                comboBox.Items.Add(Region.DayString(day));
                dates_.Add(day);
            }

            comboBox.ItemIndexChanged += delegate(object sender, EventArgs e)
            {
                // Subtracting one maps "Show Recent" to -1 and each day item to its slot in
                // dates_.
                ItemIndex_ItemIndexChanged(comboBox.ItemIndex - 1);
            };

            // This is set after the handler is attached, so any change event it raises reaches
            // that handler.
            comboBox.ItemIndex = 0;

            Add(comboBox);
        }

        #region Callbacks
        /// <summary>
        /// An index below zero shows the recent list; otherwise the index selects a day key from
        /// dates_.
        /// </summary>
        void ItemIndex_ItemIndexChanged(int index)
        {
            LinkedList<Notification> recent = GnomanEmpire.Instance.World.NotificationManager.RecentNotifications;
            Dictionary<uint, List<Notification>> notifications = GnomanEmpire.Instance.World.NotificationManager.Notifications;

            // The previous list panel is disposed and removed first, so only one list panel is
            // attached at a time.
            if (mainPanel_ != null)
            {
                mainPanel_.Dispose();
                Remove(mainPanel_);
            }

            mainPanel_ = new LoweredPanel(Manager);
            mainPanel_.Init();
            mainPanel_.Left = mainPanel_.Margins.Left;
            // A top of 25 leaves room for the 20-pixel combo box above.
            mainPanel_.Top = 25;
            mainPanel_.Width = Width - mainPanel_.Left - mainPanel_.Margins.Right;
            mainPanel_.AutoScroll = true;
            mainPanel_.Height = Height - mainPanel_.Top - ClientMargins.Vertical - mainPanel_.Margins.Bottom;

            // Rows stack downward. Each row's Top is the sum of the earlier rows' heights and
            // vertical margins; with a height of 29 and margins of 3 on each side, rows sit at 0,
            // 35, 70 and so on.
            int lastTop = 0;

            if (index < 0)
            {
                foreach (Notification notification in recent)
                {
                    Panel notificationPanel = createUI(notification);

                    notificationPanel.Top = lastTop;

                    lastTop += notificationPanel.Height + notificationPanel.Margins.Vertical;

                    mainPanel_.Add(notificationPanel);
                }
            }
            else
            {
                // The key comes from dates_, which was filled from this dictionary's keys in
                // SetupPanel.
                List<Notification> date = notifications[dates_[index]];

                foreach (Notification notification in date)
                {
                    Panel notificationPanel = createUI(notification);

                    notificationPanel.Top = lastTop;

                    lastTop += notificationPanel.Height + notificationPanel.Margins.Vertical;

                    mainPanel_.Add(notificationPanel);
                }

            }

            // lastTop ends at the bottom of the last row, so the view scrolls to the end of the
            // list.
            mainPanel_.ScrollTo(0, lastTop);

            Add(mainPanel_);
        }

        /// <summary>
        /// Builds one notification row: a transparent, focusable panel holding an optional jump
        /// button and a message label.
        /// </summary>
        Panel createUI(Notification notification)
        {
            Panel panel = new Panel(Manager);
            panel.Init();
            panel.Color = Color.Transparent;
            panel.Passive = false;
            panel.CanFocus = true;
            panel.Width = Width - 25;
            panel.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;
            panel.Height = 29;
            panel.Margins = new Margins(3);

            // The jump button appears only for notifications with a position; its click moves the
            // camera to that position.
            if (notification.HasPosition)
            {
                Button button = new Button(Manager);
                button.Init();
                button.Height = 21;
                button.Width = 21;
                button.Text = "";

                button.Click += delegate(object sender, EventArgs e)
                {
                    GnomanEmpire.Instance.Camera.MoveTo(notification.Position, true);
                };

                panel.Add(button);
            }

            Label label = new Label(Manager);
            label.Init();
            label.Height = 16;
            label.Width = panel.Width - 25;
            // The label always starts at 25, past the 21-pixel button slot, so messages line up
            // whether or not a button is shown.
            label.Left = 25;
            label.Alignment = Alignment.TopLeft;
            label.Text = notification.Message;

            panel.Add(label);

            return panel;
        }
        #endregion
    }
}
