/*
 * A tree view node whose header is a check box with three states kept in mState. Setting Text
 * creates the check box, and checking it writes the same value to every direct child check box or
 * child CheckBoxTree. AddChild subscribes to each child's change events so that EvaluateState
 * recomputes this node from its children and updates the header, including a partial mark. A child
 * CheckBoxTree must have its Text set before it is added, because its events are only wired when
 * its main control already exists.
 */
using Game.GUI.Controls;

namespace Game.GUI
{
    public sealed class CheckBoxTree : TreeView
    {
        public CheckBoxTree( Manager manager ) : base( manager )
        {
            mState = State.Unchecked;
        }

        /// <summary>
        /// Hides the base property with a CheckBox-typed view; returns null when the base holds no
        /// control or holds a control that is not a CheckBox.
        /// </summary>
        public new CheckBox MainControl
        {
            get
            {
                return base.MainControl as CheckBox;
            }

            set
            {
                base.MainControl = value;
            }
        }

        /// <summary>
        /// Reads false and ignores writes until Text has created the main control.
        /// </summary>
        public bool Checked
        {
            get
            {
                if( MainControl != null )
                {
                    return MainControl.Checked;
                }
                return false;
            }

            set
            {
                if( MainControl != null )
                {
                    MainControl.Checked = value;
                }
            }
        }

        public override string Text
        {
            set
            {
                base.Text = value;
                
                // Passes the Text getter's value after the base setter has stored it, so a null
                // text leaves the main control uncreated.
                InitMainControl( Text );
            }
        }

        public bool PartialChecked
        {
            get
            {
                return mState == State.PartialChecked;
            }
        }

        /// <summary>
        /// Updates the label of an existing check box, otherwise builds one once, copying the
        /// tree's Width at this moment and a fixed height of 22.
        /// </summary>
        private void InitMainControl( string value )
        {
            if( MainControl != null )
            {
                MainControl.Text = Text;
            }
            else if( value != null )
            {
                CheckBox checkBox = new CheckBox( Manager );
                checkBox.Init();
                checkBox.Margins = new Margins( 1 );
                checkBox.Text = Text;
                checkBox.Width = Width;
                checkBox.Height = 22;
                // Stores the new state and pushes the value down to all direct children; child
                // trees receive it through their Checked property, which writes their own main
                // control.
                checkBox.CheckedChanged += new EventHandler( delegate{
                    if( checkBox.Checked )
                    {
                        mState = State.Checked;
                    }
                    else
                    {
                        mState = State.Unchecked;
                    }
                    foreach( Control control in mChildrenControls )
                    {
                        if( control is CheckBoxTree )
                        {
                            ( control as CheckBoxTree ).Checked = checkBox.Checked;
                        }
                        else if( control is CheckBox )
                        {
                            ( control as CheckBox ).Checked = checkBox.Checked;
                        }
                    }
                } );
                MainControl = checkBox;
            }
        }

        public override void AddChild( Control control )
        {
            base.AddChild( control );

            // Only checkbox-like children are watched; other controls are added but never affect
            // EvaluateState.
            CheckBoxTree cb = control as CheckBoxTree;
            if( cb != null )
            {
                // A child tree added before its Text is set has no main control yet and is never
                // subscribed.
                if( cb.MainControl != null )
                {
                    cb.MainControl.CheckedChanged += new EventHandler( delegate { EvaluateState(); } );
                    
                    cb.MainControl.PartialCheckedChanged += new EventHandler( delegate { EvaluateState(); } );
                }
            }
            else
            {
                CheckBox checkBox = control as CheckBox;
                if( checkBox != null )
                {
                    checkBox.CheckedChanged += new EventHandler( delegate { EvaluateState(); } );
                }
            }
        }

        public void EvaluateState()
        {
            // The flags are combined below: one checked and one unchecked child gives
            // PartialChecked, all checked gives Checked, all unchecked gives Unchecked.
            bool anyChecked = false;
            bool anyPartial = false;
            bool anyUnchecked = false;

            foreach( Control c in mChildrenControls )
            {
                CheckBoxTree cb = c as CheckBoxTree;
                if( cb != null )
                {
                    // A partial child tree is tested first so it is not counted by its Checked
                    // value.
                    if( cb.PartialChecked )
                    {
                        anyPartial = true;
                    }
                    else if( cb.Checked )
                    {
                        anyChecked = true;
                    }
                    else
                    {
                        anyUnchecked = true;
                    }
                }
                else
                {
                    CheckBox checkBox = c as CheckBox;
                    if( checkBox != null )
                    {
                        if( checkBox.Checked )
                        {
                            anyChecked = true;
                        }
                        else
                        {
                            anyUnchecked = true;
                        }
                    }
                }
            }
            // Any partial child makes this node partial, as does a mix of checked and unchecked
            // children. With no checkbox children every flag is false, no branch matches and
            // mState keeps its previous value.
            if( ( anyChecked || anyPartial ) && ( anyUnchecked || anyPartial ) )
            {
                mState = State.PartialChecked;
            }
            else if( anyChecked && !anyUnchecked )
            {
                mState = State.Checked;
            }
            else if( !anyChecked && anyUnchecked )
            {
                mState = State.Unchecked;
            }
            if( MainControl != null )
            {
                switch( mState )
                {
                    case State.Unchecked:
                    {
                        MainControl.PartialChecked = false;
                        MainControl.Checked = false;
                        break;
                    }
                    case State.Checked:
                    {
                        MainControl.PartialChecked = false;
                        MainControl.Checked = true;
                        break;
                    }
                    // Only raises the partial mark; Checked keeps whatever value it had.
                    case State.PartialChecked:
                    {
                        MainControl.PartialChecked = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Starts Unchecked; set by the header's handler and by EvaluateState, and read through
        /// PartialChecked.
        /// </summary>
        private State mState;

        private enum State
        {
            Unchecked,
            Checked,
            PartialChecked
        }
    }
}
