/*
 * Shows short-lived notification rows stacked in a transparent panel in the bottom-left corner of
 * the screen. NotificationsUI.AddNotification builds a NotificationUI for each message and places
 * it 45 pixels below the previous row, dropping the oldest row once 20 are shown. Update, called
 * with the frame time, counts each row's Timer down unless the world is paused. It removes expired
 * rows, closes the gaps and regrows the container upward from the bottom margin.
 */
using System;
using System.Collections.Generic;
using Game.GUI.Controls;
using EventArgs = Game.GUI.Controls.EventArgs;
using Microsoft.Xna.Framework;

namespace Game.GUI
{
    /// <summary>
    /// One notification row, 240 by 40, holding an optional camera-jump button and a message label.
    /// </summary>
    public sealed class NotificationUI : Panel
    {
        private Notification m_notification;
        /// <summary>
        /// Seconds left before the row expires; NotificationsUI replaces the default of 10 with its
        /// own 5.
        /// </summary>
        private float m_timer;

        public NotificationUI(Manager manager) : base(manager)
        {
            this.Init();

            this.Color = Color.Transparent;
            this.Passive = false;
            this.CanFocus = false;

            this.Width = 240;
            this.Height = 40;

            this.Margins = new Margins(5);

            m_timer = 10.0f;
        }

        public float Timer
        {
            get
            {
                return m_timer;
            }
            set
            {
                m_timer = value;
            }
        }

        /// <summary>
        /// Adds the controls for a notification, so it is meant to be called once per row; each
        /// call adds another label.
        /// </summary>
        public void BuildNotification(Notification notification)
        {
            m_notification = notification;
            // A 15-pixel blank button is added only for notifications with a position, and
            // clicking it moves the camera there.
            if (m_notification.HasPosition)
            {
                Button button = new Button(this.Manager);
                button.Init();
                button.Height = button.Height;
                button.Width = 15;
                button.Text = "";
                button.Click += ((object sender, EventArgs e) =>
                {
                    GnomanEmpire.Instance.Camera.MoveTo(m_notification.Position, true);
                });
                this.Add(button);
            }
            Label label = new Label(this.Manager);
            label.Init();
            label.Height = label.Height;
            // The label starts at 15 and is 20 narrower than the row, so on a 240-wide row it
            // spans 220 pixels and clears the button's column.
            label.Width = this.Width - 20;
            label.Left = 15;
            label.Alignment = Alignment.MiddleCenter;
            label.Text = m_notification.Message;
            this.Add(label);
        }
    }

    /// <summary>
    /// Bottom-left container that owns the notification rows and keeps m_notificationUIs in step
    /// with its child controls.
    /// </summary>
    public sealed class NotificationsUI : Panel
    {
        private const float kNotificationTimer = 5.0f;
        private const float kPulseTimer = 1.0f;
        private const int kMaxNotifications = 20;
        private const int kBorderGap = 10;
        /// <summary>
        /// Rows in display order, oldest first at index 0; a row's index times 45 is its Top.
        /// </summary>
        private List<NotificationUI> m_notificationUIs;

        public NotificationsUI(Manager manager) : base(manager)
        {
            this.Init();

            this.Color = Color.Transparent;
            this.Passive = false;
            this.CanFocus = false;

            this.Anchor = Anchors.Bottom | Anchors.Left;
            this.Height = 0;
            this.Width = 240;
            this.Margins = new Margins(kBorderGap, kBorderGap,
                kBorderGap, kBorderGap);
            this.Left = this.Margins.Left;
            // Starts at zero height sitting on the bottom margin; AddNotification and Update move
            // Top up as rows are added.
            this.Top = this.Manager.ScreenHeight - this.Margins.Bottom;

            m_notificationUIs = new List<NotificationUI>();
        }

        public void AddNotification(Notification notification)
        {
            // Count is checked only for equality, since rows are added one at a time. At 20 the
            // oldest row is disposed, detached and removed before the new one goes in.
            if (m_notificationUIs.Count == kMaxNotifications)
            {
                m_notificationUIs[0].Dispose();
                this.Remove(m_notificationUIs[0]);
                m_notificationUIs.RemoveAt(0);
                // After the oldest row is dropped, the remaining rows shift up one 45-pixel slot.
                for (int i = 0; i < m_notificationUIs.Count; i++)
                {
                    m_notificationUIs[i].Top = i * 45;
                }
            }
            NotificationUI ui = new NotificationUI(this.Manager);
            ui.BuildNotification(notification);
            ui.Timer = kNotificationTimer;
            // The new row goes below the last one; with 3 rows already shown its Top is 135.
            ui.Top = m_notificationUIs.Count * 45;
            this.Add(ui);
            m_notificationUIs.Add(ui);
            // Growing the height and moving Top up together keeps the bottom edge fixed. With 4
            // rows, Height is 180 and Top is ScreenHeight - 180 - 10.
            this.Height = m_notificationUIs.Count * 45;
            this.Top = this.Manager.ScreenHeight - this.Height - this.Margins.Bottom;
        }

        public void Update(float dt)
        {
            // While the world is paused, timers stop and the layout is left unchanged.
            if (GnomanEmpire.Instance.World.Paused == true)
            {
                return;
            }
            int i = 0;
            while (i < m_notificationUIs.Count)
            {
                // A while loop with a manual index is used because rows can be removed during the
                // pass.
                m_notificationUIs[i].Timer -= dt;
                if (m_notificationUIs[i].Timer < 0.0f)
                {
                    // Once a row's timer drops below zero, its alpha decides what happens. At
                    // alpha 0, kPulseTimer is added back to the timer and alpha stays 0. At any
                    // other alpha the row is removed.
                    if (m_notificationUIs[i].Alpha == 0)
                    {
                        m_notificationUIs[i].Timer += kPulseTimer;
                        m_notificationUIs[i].Alpha = Math.Min((byte)(255 * (m_notificationUIs[i].Timer / kPulseTimer)), (byte)0);
                    }
                    else
                    {
                        m_notificationUIs[i].Dispose();
                        this.Remove(m_notificationUIs[i]);
                        m_notificationUIs.RemoveAt(i);
                        // Skipping i++ makes the row that moved into index i get processed in this
                        // same pass.
                        continue;
                    }
                }
                else if (m_notificationUIs[i].Alpha < 255)
                {
                    m_notificationUIs[i].Alpha = (byte)(255 * (m_notificationUIs[i].Timer / kPulseTimer));
                }
                // Restacking every remaining row each frame closes the gap left by any row removed
                // earlier in the loop.
                m_notificationUIs[i].Top = i * 45;
                i++;
            }
            // Same sizing as in AddNotification, so the panel shrinks back toward the bottom
            // margin as rows expire.
            this.Height = m_notificationUIs.Count * 45;
            this.Top = this.Manager.ScreenHeight - this.Height - this.Margins.Bottom;
        }
    }
}
