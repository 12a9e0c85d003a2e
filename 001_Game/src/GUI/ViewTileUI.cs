/*
 * Shows a resizable window describing one map cell and rebuilds its contents whenever the cell
 * changes. The constructor builds the first set of controls; after that, each Update call asks
 * IsDirty whether the cell still matches a saved snapshot. On a mismatch it disposes and removes
 * every tracked control and calls CreateGui again. CreateGui first refreshes the snapshot through
 * CopyValues, then stacks one button per cell feature, so clicking a button opens that item's own
 * details or UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Game.GUI.Controls;
using GameLibrary;

namespace Game.GUI
{
    public sealed class ViewTileUI : Window
    {
        /// <summary>
        /// The cell being described; it stays the same for the window's lifetime, and only its
        /// contents are watched.
        /// </summary>
        private MapCell m_Cell;
        /// <summary>
        /// Every child control CreateGui adds, kept so Update can dispose and remove exactly those
        /// and leave the window's own parts alone.
        /// </summary>
        private List<Control> m_Controls;
        /// <summary>
        /// The fields from here to m_job are a snapshot of the cell taken by CopyValues. The -1 and
        /// null values are overwritten by the first CreateGui call in the constructor.
        /// </summary>
        int m_wall;
        int m_floor;
        GameEntity m_embeddedWall;
        GameEntity m_embeddedFloor;
        Axle m_axle;
        List<GameEntity> m_objects;
        List<Character> m_characters;
        Ramp m_ramp;
        Liquid m_liquid;
        Designation m_designation;
        Job m_job;

        public ViewTileUI(Manager manager, MapCell cell)
            :
            base(manager)
        {
            m_Cell = cell;
            m_Controls = new List<Control>();
            m_wall = -1;
            m_floor = -1;
            m_embeddedWall = null;
            m_embeddedFloor = null;
            m_axle = null;
            m_objects = new List<GameEntity>();
            m_characters = new List<Character>();
            m_ramp = null;
            m_liquid = null;
            m_designation = null;
            m_job = null;

            // Init runs before the size settings. The window registers with the GUI manager before
            // CreateGui, whose button widths come from ClientWidth.
            Init();
            MinimumHeight = 70;
            Width = 400;
            Height = 80;
            ResizeEdge = Anchors.All;
            VerticalScrollBarShow = true;
            HorizontalScrollBarEnabled = false;
            Shadow = true;
            GnomanEmpire.Instance.GuiManager.Add(this);
            CreateGui();
        }

        /// <summary>
        /// Polls the cell every frame instead of waiting to be told about changes, so any edit to
        /// the cell is reflected on the next frame.
        /// </summary>
        protected internal override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            //on update check if the view tile changed, if so update stats
            if (IsDirty())
            {
                // Only m_Controls is enumerated while Remove detaches children from the window, so
                // this loop does not change the list it walks.
                foreach (Control control in m_Controls)
                {
                    control.Dispose();
                    Remove(control);
                }

                m_Controls.Clear();
                CreateGui();
            }
        }

        /// <summary>
        /// Reference fields are compared by identity, so a different object of equal content still
        /// counts as a change. The counts are checked before the loops, so the indexes used below
        /// are valid in both lists.
        /// </summary>
        private bool IsDirty()
        {
            if (m_wall != m_Cell.Wall ||
                m_floor != m_Cell.Floor ||
                m_embeddedWall != m_Cell.EmbeddedWall ||
                m_embeddedFloor != m_Cell.EmbeddedFloor ||
                m_axle != m_Cell.Axle ||
                m_ramp != m_Cell.Ramp ||
                m_liquid != m_Cell.Liquid ||
                m_designation != m_Cell.Designation ||
                m_job != m_Cell.ProposedJob ||
                m_objects.Count != m_Cell.Objects.Count ||
                m_characters.Count != m_Cell.Characters.Count)
                return true;

            // Order matters: the same objects in a different order also count as dirty and cause a
            // rebuild.
            for (int index = 0, len = m_objects.Count; index < len; index++)
            {
                if (m_objects[index] != m_Cell.Objects[index])
                    return true;
            }

            for (int index = 0, len = m_characters.Count; index < len; index++)
            {
                if (m_characters[index] != m_Cell.Characters[index])
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The lists are copied element by element rather than stored by reference, so later
        /// changes to the cell's lists show up as differences in IsDirty.
        /// </summary>
        private void CopyValues()
        {
            m_wall = m_Cell.Wall;
            m_floor = m_Cell.Floor;
            m_embeddedWall = m_Cell.EmbeddedWall;
            m_embeddedFloor = m_Cell.EmbeddedFloor;
            m_axle = m_Cell.Axle;
            m_objects.Clear();

            foreach(var v in m_Cell.Objects)
                m_objects.Add(v);

            m_characters.Clear();

            foreach (var v in m_Cell.Characters)
                m_characters.Add(v);

            m_ramp = m_Cell.Ramp;
            m_liquid = m_Cell.Liquid;
            m_designation = m_Cell.Designation;
            m_job = m_Cell.ProposedJob;
        }

        /// <summary>
        /// The snapshot is taken first so IsDirty compares against exactly the state these controls
        /// were built from.
        /// </summary>
        private void CreateGui()
        {
            CopyValues();

            // This pooled string acts as a "no material chosen yet" marker; the check further down
            // compares against the same call.
            string materialName = A.StringPool.GetString(2103);
            bool isNatural = false;
            var gameDefs = GnomanEmpire.Instance.GameDefs;

            // Precedence is natural wall, then natural floor, then the material of a constructed
            // or scaffold embedded floor. For example, a cell with both a natural wall and a
            // natural floor is titled with the wall's material.
            if (m_Cell.HasNaturalWall())
            {
                materialName = gameDefs.MaterialFromIndex(m_Cell.Wall);
                isNatural = true;
            }

            if (!isNatural)
            {
                if (m_Cell.HasNaturalFloor())
                {
                    materialName = gameDefs.MaterialFromIndex(m_Cell.Floor);
                    isNatural = true;
                }
                else if (m_Cell.HasEmbeddedFloor())
                {
                    // Other embedded floor types leave the marker in place, so they reach the
                    // fallback below.
                    if (m_Cell.EmbeddedFloor is ConstructedTerrain)
                    {
                        ConstructedTerrain ct = m_Cell.EmbeddedFloor as ConstructedTerrain;
                        materialName = ct.MaterialID;
                    }
                    else if (m_Cell.EmbeddedFloor is Scaffolding)
                    {
                        Scaffolding sc = m_Cell.EmbeddedFloor as Scaffolding;
                        materialName = sc.MaterialID;
                    }
                }
            }

            string floorPart = "";

            // A floor suffix is added only when some material was picked above; it marks whether
            // the material came from natural terrain or from construction.
            if (materialName != A.StringPool.GetString(2103))
            {
                if (isNatural)
                    floorPart = A.StringPool.GetString(46344); //" (Cave Floor)";
                else
                    floorPart = A.StringPool.GetString(46355); //" (Man Made Floor)";
            }
            else
            {
                // Fallback when nothing matched: the floor index gives the material, and no suffix
                // is added.
                materialName = gameDefs.MaterialFromIndex(m_Cell.Floor);
            }

            MaterialProperty materialProp = gameDefs.MaterialDef(materialName);
            var showDebugInfo = false;

            // Cells that are not visible show only the title and, if present, the proposed job
            // button. The return skips the material title and every other button.
            if (!m_Cell.IsVisible && !showDebugInfo)
            {
                Text = A.StringPool.GetString(46368);//"Unknown tile.";

                if (m_Cell.ProposedJob != null)
                {
                    var jobButton = GenJobButton(m_Cell.ProposedJob);
                    jobButton.Top = jobButton.Margins.Top;
                    Add(jobButton);
                    m_Controls.Add(jobButton);
                }

                return;
            }

            Text = materialProp.Name + floorPart;

            // Running y offset for stacking. Each button adds its top margin, takes that position,
            // then adds its height and bottom margin. With GenButton's margins of 5 and height h,
            // the first button sits at 10 and the second at 20 + h.
            int top = 5;

            // The amount is multiplied by 100 and truncated to an int before formatting, so 0.456
            // is shown as 45.
            if (m_Cell.Liquid != null)
            {
                var liquidLabel = GenButton(string.Format(A.StringPool.GetString(46381), (int)(m_Cell.Liquid.Amount * 100), m_Cell.Liquid.Name()), m_Cell.Liquid);
                top += liquidLabel.Margins.Top;
                liquidLabel.Top = top;
                top += (liquidLabel.Height + liquidLabel.Margins.Bottom);
                Add(liquidLabel);
                m_Controls.Add(liquidLabel);
            }

            if (m_Cell.HasDesignation())
            {
                Button designationLabel;
                designationLabel = GenDesignationButton(m_Cell.Designation.Name, m_Cell.Designation);
                top += designationLabel.Margins.Top;
                designationLabel.Top = top;
                top += (designationLabel.Height + designationLabel.Margins.Bottom);
                Add(designationLabel);
                m_Controls.Add(designationLabel);
            }

            if (m_Cell.ProposedJob != null)
            {
                var jobButton = GenJobButton(m_Cell.ProposedJob);
                top += jobButton.Margins.Top;
                jobButton.Top = top;
                top += (jobButton.Height + jobButton.Margins.Bottom);
                Add(jobButton);
                m_Controls.Add(jobButton);
            }

            if (m_Cell.HasAxle())
            {
                var axleButton = GenButton(m_Cell.Axle.Name(), m_Cell.Axle);
                top += axleButton.Margins.Top;
                axleButton.Top = top;
                top += (axleButton.Height + axleButton.Margins.Bottom);
                Add(axleButton);
                m_Controls.Add(axleButton);
            }

            // Only embedded floors that are Construction instances get a button; other embedded
            // floor kinds are not listed.
            if (m_Cell.HasEmbeddedFloor())
            {
                var floor = m_Cell.EmbeddedFloor as Construction;
                if (floor != null)
                {
                    var label = GenButton(m_Cell.EmbeddedFloor.Name(), m_Cell.EmbeddedFloor);
                    top += label.Margins.Top;
                    label.Top = top;
                    top += (label.Height + label.Margins.Bottom);
                    Add(label);
                    m_Controls.Add(label);
                }
            }

            // Both branches add a single button for the embedded wall, with the same layout.
            if (m_Cell.HasEmbeddedWall())
            {
                var tunnel = m_Cell.EmbeddedWall as GoblinTunnel;
                if (tunnel == null)
                {
                    var label = GenButton(m_Cell.EmbeddedWall.Name(), m_Cell.EmbeddedWall);
                    top += label.Margins.Top;
                    label.Top = top;
                    top += (label.Height + label.Margins.Bottom);
                    Add(label);
                    m_Controls.Add(label);
                }
                else
                {
                    var label = GenButton(tunnel.Name(), tunnel);
                    top += label.Margins.Top;
                    label.Top = top;
                    top += (label.Height + label.Margins.Bottom);
                    Add(label);
                    m_Controls.Add(label);

                }

            }

            // Characters are listed before objects, each in the cell's own list order, matching
            // the order IsDirty compares.
            foreach (Character c in m_Cell.Characters)
            {
                var label = GenButton(c.NameAndTitle(), c);
                top += label.Margins.Top;
                label.Top = top;
                top += (label.Height + label.Margins.Bottom);
                Add(label);
                m_Controls.Add(label);
            }

            foreach (GameEntity o in m_Cell.Objects)
            {
                var label = GenButton(o.Name(), o);
                top += label.Margins.Top;
                label.Top = top;
                top += (label.Height + label.Margins.Bottom);
                Add(label);
                m_Controls.Add(label);
            }
        }

        private Label GenLabel(string text)
        {
            var label = new Label(GnomanEmpire.Instance.GuiManager.Manager);
            label.Text = text;
            label.Margins = new Margins(5, 5, 5, 0);
            label.Init();
            label.Width = ClientWidth - label.Left - label.Margins.Right;
            return label;
        }

        /// <summary>
        /// Margins are set after Init and used right away for Left and Width, so the button fills
        /// the client width minus 5 pixels on each side.
        /// </summary>
        private Button GenButton(string text)
        {
            var button = new Button(GnomanEmpire.Instance.GuiManager.Manager);
            button.Text = text;
            button.Init();
            button.Margins = new Margins(5, 5, 5, 5);
            button.Left = button.Margins.Left;
            button.Width = ClientWidth - button.Left - button.Margins.Right;
            return button;
        }

        /// <summary>
        /// Overload used for entity buttons: the entity is stored in Tag, and clicking opens its
        /// details UI.
        /// </summary>
        private Button GenButton(string text, GameEntity tag)
        {
            var button = GenButton(text);
            button.Tag = tag;
            // The handler reads Tag at click time instead of capturing the entity, so it opens
            // whatever Tag holds when the click happens.
            button.Click += (o, s) => ((GameEntity)button.Tag).ShowDetailsUI();
            return button;
        }

        private Button GenDesignationButton(string text, Designation designation)
        {
            var button = GenButton(text);
            button.Tag = designation;
            button.Click += (o, s) => ((Designation)button.Tag).ShowUI();
            return button;
        }

        /// <summary>
        /// The job button's caption formats a pooled string with the job's name. The same builder
        /// is used for visible and not-visible cells.
        /// </summary>
        private Button GenJobButton(Job job)
        {
            var button = GenButton(string.Format(A.StringPool.GetString(1839), job.JobName()));
            button.Tag = job;
            button.Click += (o, s) => ((Job)button.Tag).ShowUI();
            return button;
        }
    }
}
