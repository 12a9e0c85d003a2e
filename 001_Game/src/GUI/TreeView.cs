using System;
using System.Collections.Generic;
using System.Linq;
using Game.GUI.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.GUI {
    public class TreeView : Panel
    {
        public TreeView(Manager manager) : base (manager) {
            mIndentAmount = Constants.GUI.TreeViewIndentAmount;
            mExpandLabelWidth = Constants.GUI.TreeViewExpandLabelWidth;
            Init();
            Margins = new Margins(Constants.GUI.TreeViewMargins);

            // right now we only support transparent backgrounds
            Color = Color.Transparent;
            Passive = Constants.GUI.DefaultTreeViewPassiveValue == 0 ? false : true;
            CanFocus = Constants.GUI.DefaultTreeViewCanFocusValue == 0 ? false : true;
            mExpanded = Constants.GUI.TreeViewDefaultExpandValue == 0 ? false : true;

            // create our main control again
            Height = Constants.GUI.TreeViewDefaultHeight;
            // Until a main control or children are laid out, the stacking position starts at the
            // default height.
            mChildVerticalDamage = Height;
            mChildrenControls = new List<Control>();
        }
        public TreeView(Manager manager, Control mainControl) : this(manager) {
            // set our main control of the control

            SetMainControl(mainControl);
        }

        /// <summary>
        /// Setting this only toggles through the same path as the button, so the height and the
        /// button label stay in step with the flag.
        /// </summary>
        public bool Expanded
        {
            get { return mExpanded; }
            set
            {
                // Assigning the current value does nothing; any other value flips the state once.
                if (mExpanded != value) {
                    OnCollapseExpandClick();
                }
            }
        }

        public virtual Control MainControl {
            get { return mMainControl; }
            set {
                SetMainControl(value);
            }
        }

        public int IndentAmount {
            get { return mIndentAmount; }
            set { mIndentAmount = value; }
        }

        // =========================================================
        // ExpandLabelWidth                 mExpandLabelWidth
        // =========================================================
        public int ExpandLabelWidth {
            get { return mExpandLabelWidth; }
            set { mExpandLabelWidth = value; }
        }

        // ==============================================
        // Dispose                          Dispose
        // ==============================================
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if (disposing) {
                mChildrenControls.Clear();
            }
        }


        // =========================================================
        // OnMouseWheel  OnMouseWheel
        // =========================================================

        protected override void OnMouseWheel(MouseEventArgs e) {

            // Wheel input is also forwarded to the parent so a scrolling container can move while
            // the pointer is over the tree.
            base.OnMouseWheel(e);

            if (Parent != null) {
                Parent.SendMessage(Message.MouseWheelScroll, e);
            }
        }

        private void CreateControlExpandButton() {
            mControlExpandButton = new TextButton(Manager);
            mControlExpandButton.Init();
            mControlExpandButton.Margins = new Margins(Constants.GUI.TreeViewButtonMargins);
            mControlExpandButton.Left = mControlExpandButton.Margins.Left;
            mControlExpandButton.Top = mControlExpandButton.Margins.Top;
            mControlExpandButton.Alignment = Constants.GUI.DefaultTreeViewButtonAlignment;
            mControlExpandButton.Width = Constants.GUI.TreeViewDefaultButtonWidth;
            mControlExpandButton.Text = mExpanded == true ? Constants.GUI.TreeViewCollapsePanelLabel : Constants.GUI.TreeViewExpandPanelLabel;
            mControlExpandButton.Click += OnCollapseExpandButtonClickEvent;
            Add(mControlExpandButton);
        }

        /// <summary>
        /// The expand button is created lazily on the first main control and reused when the main
        /// control is replaced.
        /// </summary>
        private void SetMainControl(Control newMainControl) {

            // if there is no collapse button create one now
            if (mControlExpandButton == null) {
                CreateControlExpandButton();
            }

            mMainControl = newMainControl;
            // The main control sits to the right of the expand label width, and the button matches
            // its top and height so they line up as one header row.
            mMainControl.Top = mMainControl.Margins.Top;
            mMainControl.Left = mExpandLabelWidth + mMainControl.Margins.Left;
            Add(mMainControl);

            mControlExpandButton.Top = mMainControl.Top;
            mControlExpandButton.Height = mMainControl.Height;

            // for now make our title and it's children the same width as this control
            Height = mMainControl.Top + mMainControl.Height + mMainControl.Margins.Bottom;
            AlignItemsVertical();
        }

        /// <summary>
        /// Recomputes each child's Top from the header's bottom edge, so a child that grows pushes
        /// every later child down.
        /// </summary>
        private void AlignItemsVertical() {
            // this functions evenly aligns all items vertically until it reaches its damage space

            // align this item to the component below the tree's main component or to the
            // end of the tree's main control if it exists
            mChildVerticalDamage = mMainControl != null ? mMainControl.Top + mMainControl.Height + mMainControl.Margins.Bottom : Constants.GUI.DefaultTreeViewVerticalDamage;

            // now traverse over all the children controls and shade their y values off
            foreach (Control childItem in mChildrenControls) {
                // Each child gets its own top margin before it and its bottom margin after it, so
                // a header 20 high with no margins and two children 10 high with margins of 2
                // places the children at 22 and 36 and ends at 48.
                mChildVerticalDamage += childItem.Margins.Top;
                childItem.Top = mChildVerticalDamage;
                mChildVerticalDamage += childItem.Height + childItem.Margins.Bottom;
            }

            // only resize the collapsed height when it is expanded
            if (mExpanded) {
                Height = mChildVerticalDamage;
            }
        }

        /// <summary>
        /// Collapsing shrinks the tree to the header bottom; expanding restores the last computed
        /// child extent.
        /// </summary>
        private void OnCollapseExpandClick() {
            if (mExpanded) {
                mExpanded = false;
                Height = mMainControl != null ? mMainControl.Top + mMainControl.Height + mMainControl.Margins.Bottom : Constants.GUI.TreeViewDefaultHeight;

                // check if the control expand button is null and if not update the text
                if (mControlExpandButton != null) {
                    mControlExpandButton.Text = Constants.GUI.TreeViewExpandPanelLabel;
                }
            } else {
                mExpanded = true;
                // This relies on mChildVerticalDamage already being up to date from AddChild or
                // AlignItemsVertical.
                Height = mChildVerticalDamage;

                // check if the control expand button is null and if not update the text
                if (mControlExpandButton != null) {
                    mControlExpandButton.Text = Constants.GUI.TreeViewCollapsePanelLabel;
                }
            }
        }

        public virtual void AddChild(Control control) {

            // Each new child is placed below the last child, or below the main control if there
            // are not enough children yet.
            Control lastChild = mMainControl;

            if (mChildrenControls.Count > Constants.GUI.TreeViewDefaultChildCount) {
                lastChild = mChildrenControls.Last();
            }

            // Children are indented only when there is a main control to indent from.
            control.Left = (mMainControl == null ? Constants.GUI.TreeViewDefaultLeftIndentAmount : mIndentAmount) + control.Margins.Left;
            control.Top = control.Margins.Top;

            if (lastChild != null) {
                control.Top = control.Top + (lastChild.Top + lastChild.Height + lastChild.Margins.Bottom);
            }

            // The running extent ends at the new child's bottom edge plus its bottom margin.
            mChildVerticalDamage = control.Top + control.Height + control.Margins.Bottom;

            // only offset the non tree panel controls
            if (!(control is TreeView)) {
                control.Left += mExpandLabelWidth;
            }

            // Subscribing to resize lets a nested tree that expands or collapses re-stack its
            // siblings.
            control.Resize += OnTreeViewResizeEvent;
            Add(control);
            mChildrenControls.Add(control);

            // check if the tree is expanded and update our height
            if (mExpanded) {
                Height = mChildVerticalDamage;
            }
        }

        // tree view events
        private void OnCollapseExpandButtonClickEvent(object sender, Controls.EventArgs e) {
            OnCollapseExpandClick();
        }

        private void OnTreeViewResizeEvent(object sender, ResizeEventArgs args) {
            AlignItemsVertical();
        }

        // tree view member variables
        private bool mExpanded;
        private TextButton mControlExpandButton;
        private Control mMainControl;

        // indent amount of child controls
        private int mIndentAmount;

        // amount of units to extend the expand label width (This will extend all child objects as well to the right)
        private int mExpandLabelWidth;

        private int mChildVerticalDamage; // our current vertical height without considering its margins and height
        protected List<Control> mChildrenControls; // the tree view's child controls
    }
}
