/*
 * Provides the storage-container details window, which has a "Contents" page. That page fills a
 * scrollable lowered panel with one 100-wide button per item in the container's
 * ContainedResources. Clicking a button opens that item's details view.
 */
using System;
using Game.GUI.Controls;
using EventArgs = Game.GUI.Controls.EventArgs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.GUI
{
    public sealed class ContainerContentsUI : TabbedWindowPanel
    {
        private StorageContainer m_container;

        public ContainerContentsUI(Manager manager, StorageContainer container) : base(manager)
        {
            m_container = container;
        }

        /// <summary>
        /// The inner panel fills the client area inside its own margins and scrolls when the
        /// buttons overflow.
        /// </summary>
        public override void SetupPanel()
        {
            int top = 0;
            LoweredPanel panel = new LoweredPanel(this.Manager);
            panel.Init();
            panel.Anchor = Anchors.Top | Anchors.Right | Anchors.Left | Anchors.Bottom;
            panel.Left = panel.Margins.Left;
            panel.Top = panel.Margins.Top;
            panel.Width = this.ClientWidth - panel.Left - panel.Margins.Right;
            panel.Height = this.ClientHeight - panel.Top - panel.Margins.Bottom;
            panel.AutoScroll = true;
            this.Add(panel);

            // Buttons stack downward with each button's top and bottom margins between them. For a
            // button 24 high with margins of 2, the tops come out 2, 30, 58 and so on.
            foreach (Item item in m_container.ContainedResources)
            {
                Button button = CreateButton(item.Name(), item);
                button.Left = button.Margins.Left;
                top += button.Margins.Top;
                button.Top = top;
                top += button.Height + button.Margins.Bottom;
                panel.Add(button);
            }
        }
        
        /// <summary>
        /// Base button with margins of 2 on every side and a width of 100; it has no click handler.
        /// </summary>
        private Button CreateButton(string text)
        {
            Button button = new Button(this.Manager);
            button.Text = text;
            button.Init();
            button.Margins = new Margins(2, 2, 2, 2);
            button.Width = 100;
            return button;
        }

        /// <summary>
        /// The entity is stored in Tag, and the handler reads it back from the sender to call
        /// ShowDetailsUI.
        /// </summary>
        private Button CreateButton(string text, GameEntity entity)
        {
            Button button = CreateButton(text);
            button.Tag = entity;
            button.Click += ((object sender, EventArgs e) =>
            {
                Button button2 = sender as Button;
                GameEntity gEntity = button2.Tag as GameEntity;
                gEntity.ShowDetailsUI();
            });
            return button;
        }
    }

    /// <summary>
    /// Item view for a storage container: its title is the container's name, and it adds a
    /// "Contents" page.
    /// </summary>
    public sealed class ViewContainerUI : ViewItemUI
    {
        private StorageContainer m_container;

        public ViewContainerUI(Manager manager, StorageContainer container) : base(manager, container)
        {
            m_container = container;
            this.Text = m_container.Name();
            this.AddPage("Contents", new ContainerContentsUI(manager, m_container));
        }
    }
}
