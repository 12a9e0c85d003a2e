/*
 * Builds a two-pane help window. The left organizer lists the entity manager's help topics: a
 * topic with subtopics becomes a collapsible tree, and a topic without them becomes a plain
 * button. The right content panel is filled when a topic button is clicked. Two fields link the
 * clicks: mControlsToRelease holds the content controls to tear down on the next click, and
 * mSelectedTopicButton records which button is highlighted.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Game.GUI;
using Game.GUI.Controls;

using GameLibrary;

namespace Game.GUI
{
    public sealed class HelpTopicsUI : TabbedWindowPanel
    {
        public HelpTopicsUI(Manager manager) : base(manager)
        {
            // The list is created here so the first topic click can iterate and clear it before
            // any content exists.
            this.mControlsToRelease = new List<Control>();
        }

        /// <summary>
        /// This portion of the panel initialization requires that the panel be added to the GUI manager first
        /// </summary>
        public override void SetupPanel()
        {
            mgOrganizerPanel = new LoweredPanel(this.Manager);
            mgOrganizerPanel.Init();
            mgOrganizerPanel.Left = mgOrganizerPanel.Margins.Left;
            mgOrganizerPanel.Top = mgOrganizerPanel.Margins.Top;
            mgOrganizerPanel.Width = HelpTopicsUISettings.TOPIC_ORGANIZER_WIDTH;
            // Height fills the window's client area below the panel's top. For example, Height 600
            // with ClientMargins.Vertical 40, Top 4 and bottom margin 4 gives 552.
            mgOrganizerPanel.Height = this.Height - this.ClientMargins.Vertical - mgOrganizerPanel.Top - mgOrganizerPanel.Margins.Bottom;
            mgOrganizerPanel.AutoScroll = true;
            mgOrganizerPanel.HorizontalScrollBarEnabled = false;
            mgOrganizerPanel.Passive = false;
            mgOrganizerPanel.CanFocus = false;

            this.Add(mgOrganizerPanel);

            mgContentPanel = new LoweredPanel(this.Manager);
            mgContentPanel.Init();
            // The content panel starts to the right of the organizer, past the organizer's right
            // margin and its own left margin. Its width then takes the rest of the window.
            mgContentPanel.Left = mgOrganizerPanel.Left + mgOrganizerPanel.Width + mgOrganizerPanel.Margins.Right + mgContentPanel.Margins.Left;
            mgContentPanel.Top = mgContentPanel.Margins.Top;
            mgContentPanel.Width = this.Width - mgContentPanel.Left - mgContentPanel.Margins.Right;
            mgContentPanel.Height = this.Height - this.ClientMargins.Vertical - mgContentPanel.Top - mgContentPanel.Margins.Bottom;
            mgContentPanel.AutoScroll = true;
            mgContentPanel.HorizontalScrollBarEnabled = false;
            mgContentPanel.VerticalScrollBarShow = true;

            this.Add(mgContentPanel);

            // The organizer is filled last because CreateOption sizes buttons from
            // mgOrganizerPanel.ClientWidth, which needs the panel already sized.
            SetOrganizerPanel();
        }

        private void SetOrganizerPanel()
        {
            // Holds the last top-level tree so the next category tree stacks beneath it. Only
            // category trees advance it; leaf buttons keep their default Top.
            Control prevButton = null;
            foreach (GameLibrary.HelpTopic topicDefinition in GnomanEmpire.Instance.EntityManager.HelpTopics)
            {
                mgOrganizerPanel.Add(CreateTopicOption(topicDefinition, ref prevButton));
            }
        }

        private TextButton CreateOption(string sText)
        {
            TextButton newButton = new TextButton(this.Manager);
            newButton.Height = HelpTopicsUISettings.OPTION_BUTTON_HEIGHT;
            newButton.Margins = new Margins(4);
            newButton.Left = newButton.Margins.Left;
            // The button spans the organizer's client width less its 4-pixel margins on both
            // sides.
            newButton.Width = mgOrganizerPanel.ClientWidth - newButton.Margins.Horizontal;
            newButton.Alignment = Alignment.MiddleLeft;

            newButton.Text = sText;

            return newButton;
        }

        private Control CreateTopicOption(GameLibrary.HelpTopic topicDefinition, ref Control prevButton)
        {
            // Topics with child topics become a TreeView headed by their own button. All others
            // become a single clickable button.
            if (topicDefinition.Topics.Length > 0)
            {
                return CreateTopicCategory(topicDefinition, ref prevButton);
            }
            else
            {
                return CreateTopicOption(topicDefinition);
            }
        }

        private TreeView CreateTopicCategory(GameLibrary.HelpTopic topicDefinition, ref Control prevButton)
        {
            TreeView topicTree = new TreeView(this.Manager);

            TextButton topicButton = CreateTopicOption(topicDefinition);

            // The first tree in a chain sits at its top margin. Later trees are placed just below
            // the previous control's bottom margin.
            if (prevButton == null)
            {
                topicTree.Top = topicTree.Margins.Top;
            }
            else
            {
                topicTree.Top = prevButton.Top + prevButton.Height + prevButton.Margins.Bottom + topicTree.Margins.Top;

                // A ref parameter cannot be captured by a lambda, and prevButton is reassigned
                // below, so the handlers capture this fixed local instead.
                Control previous = prevButton;

                // These handlers re-anchor this tree under its predecessor whenever the
                // predecessor's size or position changes, for example when it expands or
                // collapses.
                previous.Resize += (sender, e) =>
                {
                    topicTree.Top = previous.Top + previous.Height + previous.Margins.Bottom + topicTree.Margins.Top;
                    mgOrganizerPanel.Refresh();
                };

                previous.Move += (sender, e) =>
                {
                    topicTree.Top = previous.Top + previous.Height + previous.Margins.Bottom + topicTree.Margins.Top;
                    mgOrganizerPanel.Refresh();
                };
            }

            // Passing this tree back through ref makes it the anchor for the caller's next
            // category.
            prevButton = topicTree;

            topicTree.MainControl = topicButton;
            topicTree.Width = mgOrganizerPanel.ClientWidth - topicTree.Margins.Horizontal;

            // Children begin a fresh chain, so the first child is placed at its own top margin
            // inside the tree.
            Control prevControl = null;
            foreach (GameLibrary.HelpTopic childTopic in topicDefinition.Topics)
            {
                topicTree.AddChild(CreateTopicOption(childTopic, ref prevControl));
            }

            return topicTree;
        }

        private TextButton CreateTopicOption(GameLibrary.HelpTopic topicDefinition)
        {
            TextButton topicButton = CreateOption(topicDefinition.Title);

            // Each click replaces the content panel: it frees the previous topic's controls, moves
            // the yellow highlight and lays out the body items top to bottom.
            topicButton.Click += (sender, e) =>
            {
                foreach (Control c in mControlsToRelease)
                {
                    c.Dispose();
                    mgContentPanel.Remove(c);
                }

                mControlsToRelease.Clear();

                if (mSelectedTopicButton != null)
                {
                    // Restores the default text color on the previously selected button.
                    mSelectedTopicButton.TextColor = Control.UndefinedColor;
                }

                mSelectedTopicButton = topicButton;
                mSelectedTopicButton.TextColor = Color.Yellow;

                // Running y-coordinate passed by ref; each created control advances it past itself
                // and its margins.
                int textTop = HelpTopicsUISettings.CONTENT_PANEL_TOP_MARGIN;

                foreach (GameLibrary.HelpBodyItem bodyItem in topicDefinition.BodyItems)
                {
                    // Body items of any other type are skipped and take no vertical space.
                    switch(bodyItem.Type)
                    {
                        case GameLibrary.HelpBodyItemType.Text:
                            CreateMultilineLabel(bodyItem.Body, ref textTop);
                            break;
                        case GameLibrary.HelpBodyItemType.Image:
                            CreateImage(bodyItem.Body, ref textTop);
                            break;
                    }
                }

                // The panel is only refreshed when at least one control was added.
                if (mControlsToRelease.Count > 0)
                {
                    mgContentPanel.Refresh();
                }
            };

            return topicButton;
        }

        private MultilineLabel CreateMultilineLabel(string pHelpText, ref int yBase)
        {
            MultilineLabel bodyText = new MultilineLabel(Manager);
            bodyText.Left = bodyText.Margins.Left;
            yBase += bodyText.Margins.Top;
            bodyText.Height = HelpTopicsUISettings.CONTENT_TEXT_INITIAL_HEIGHT;
            bodyText.Top = yBase;
            bodyText.Width = mgContentPanel.ClientWidth - bodyText.Margins.Horizontal;
            bodyText.Anchor = Anchors.Top | Anchors.Left | Anchors.Right;
            bodyText.Text = pHelpText;
            bodyText.Alignment = Alignment.TopLeft;
            // The height is set from FullHeight after Width and Text are assigned. The next item
            // therefore starts below all the text. For example, yBase 10 with margins 2 and
            // FullHeight 60 gives Top 12 and then yBase 74.
            bodyText.Height = bodyText.FullHeight;
            yBase += (bodyText.Height + bodyText.Margins.Bottom);
            mgContentPanel.Add(bodyText);
            mControlsToRelease.Add(bodyText);

            return bodyText;
        }

        private ImageBox CreateImage(string imageName, ref int yBase)
        {
            var image = Manager.Skin.Images[imageName];

            // An unknown image name adds nothing and leaves yBase unchanged, so the following
            // items close up. The caller ignores the return value.
            if (image == null)
            {
                return null;
            }

            var box = new ImageBox(base.Manager);
            box.Init();
            box.Image = image.Resource;
            box.SizeMode = SizeMode.Normal;
            // The box height follows the image height. The width is stretched to the content
            // panel's client width.
            box.Height = box.Image.Height;
            box.Left = box.Margins.Left;
            yBase += box.Margins.Top;
            box.Top = yBase;
            yBase += (box.Height + box.Margins.Bottom);
            box.Width = mgContentPanel.ClientWidth - box.Margins.Horizontal;
            box.Anchor = Anchors.Top | Anchors.Left | Anchors.Right;

            this.mgContentPanel.Add(box);
            mControlsToRelease.Add(box);

            return box;
        }
        
        #region Variables

        private LoweredPanel mgOrganizerPanel;
        private LoweredPanel mgContentPanel;
        private TextButton mSelectedTopicButton;
        private List<Control> mControlsToRelease;

        #endregion
    }
}
