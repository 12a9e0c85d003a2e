/*
 * Builds the details window for a mechanism, whose single "Overview" page lists the power system's
 * power and power required. If the mechanism's definition has positive Power, a production line is
 * added, followed by a crank toggle for hand cranks or a coal count and on/off button for steam
 * engines. Otherwise a single line shows the negated Power() value.
 */
using System;
using Game.GUI.Controls;
using EventArgs = Game.GUI.Controls.EventArgs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.GUI
{
    public sealed class ViewMechanismOverviewUI : TabbedWindowPanel
    {
        private Mechanism m_mechanism;

        public ViewMechanismOverviewUI(Manager manager, Mechanism mechanism) : base(manager)
        {
            m_mechanism = mechanism;
        }

        public override void SetupPanel()
        {
            // Controls on this page are created with the shared GUI manager, not the one passed to
            // the constructor.
            Manager manager = GnomanEmpire.Instance.GuiManager.Manager;

            Label label = new Label(manager);
            label.Init();
            label.Top = label.Margins.Top;
            label.Left = label.Margins.Left;
            label.Width = 240;
            label.Text = String.Format("Power: {0}W/s", m_mechanism.System.Power);
            this.Add(label);

            Label label2 = new Label(manager);
            label2.Init();
            // Each row's Top is the previous row's Top, Height and bottom margin plus its own top
            // margin. This chain is repeated for every row below.
            label2.Top = label.Top + label.Height + label.Margins.Bottom + label2.Margins.Top;
            label2.Left = label.Margins.Left;
            label2.Width = 240;
            label2.Text = String.Format("Power Required: {0}W/s", m_mechanism.System.PowerRequired);
            this.Add(label2);

            GameDefs defs = GnomanEmpire.Instance.GameDefs;
            MechanismSettings settings = defs.MechanismSettings;
            GameLibrary.MechanismDef mDef = defs.MechanismDef(m_mechanism.MechanismID);

            // Whether the mechanism counts as a producer comes from its definition's Power, not
            // from the instance's current Power().
            if (mDef.Power > 0.0f)
            {
                Label label3 = new Label(manager);
                label3.Init();
                label3.Top = label2.Top + label2.Height + label2.Margins.Bottom + label3.Margins.Top;
                label3.Left = label3.Margins.Left;
                label3.Width = 240;
                label3.Text = String.Format("Produces {0}W/s", m_mechanism.Power());
                this.Add(label3);

                if (settings.IsHandcrank(m_mechanism.MechanismID))
                {
                    Button handCrank = new Button(manager);
                    handCrank.Init();
                    handCrank.Top = label3.Top + label3.Height + label3.Margins.Bottom + handCrank.Margins.Top;
                    handCrank.Left = handCrank.Margins.Left;
                    handCrank.Width = 240;
                    // The label reflects whether a crank job exists: no job shows "Enable
                    // Handcrank".
                    handCrank.Text = (m_mechanism.Job == null ? "Enable Handcrank" : "Disable Handcrank");
                    handCrank.Click += ((object s, EventArgs ev) =>
                    {
                        // The cast assumes that any mechanism IsHandcrank reports true for is a
                        // Handcrank instance.
                        Handcrank mechanism = m_mechanism as Handcrank;
                        mechanism.ToggleCrank();
                        Button b = s as Button;
                        b.Text = m_mechanism.Job == null ? "Enable Handcrank" : "Disable Handcrank";
                    });
                    this.Add(handCrank);
                    // Returns once the crank button is added, so the steam engine branch is never
                    // reached.
                    return;
                }
                else if (settings.IsSteamEngine(m_mechanism.MechanismID))
                {
                    SteamEngine sm = m_mechanism as SteamEngine;
                    Label label4 = new Label(manager);
                    label4.Init();
                    label4.Top = label3.Top + label3.Height + label3.Margins.Bottom + label4.Margins.Top;
                    label4.Left = label4.Margins.Left;
                    label4.Width = 240;
                    label4.Text = String.Format("Coal: {0}", sm.FuelAmount());
                    this.Add(label4);
                    // The on state is read once while the page is built, from whether Power() is
                    // above zero.
                    bool isOn = m_mechanism.Power() > 0.0f;

                    Button b = new Button(manager);
                    b.Init();
                    b.Top = label4.Top + label4.Height + label4.Margins.Bottom + b.Margins.Top;
                    b.Left = b.Margins.Left;
                    b.Width = 240;
                    // Four captions combine the on/off state with whether a job is pending. Off
                    // with no job reads "Turn On Engine", and on with a job reads "Disable
                    // Engine".
                    if (isOn)
                    {
                        b.Text = (m_mechanism.Job == null ? "Off Engine" : "Disable Engine");
                    }
                    else
                    {
                        b.Text = (m_mechanism.Job == null ? "Turn On Engine" : "Enable Engine");
                    }
                    // After queuing the toggle job, the caption is recomputed from IsOn() and Job
                    // rather than from the isOn value captured earlier.
                    b.Click += ((object bS, EventArgs ev) =>
                    {
                        sm.CreateToggleEngineJob();
                        if (sm.IsOn())
                        {
                            b.Text = (m_mechanism.Job == null ? "Off Engine" : "Disable Engine");
                        }
                        else
                        {
                            b.Text = (m_mechanism.Job == null ? "Turn On Engine" : "Enable Engine");
                        }
                    });
                    this.Add(b);
                }
            }
            else
            {
                Label label3 = new Label(manager);
                label3.Init();
                label3.Top = label2.Top + label2.Height + label2.Margins.Bottom + label3.Margins.Top;
                label3.Left = label3.Margins.Left;
                label3.Width = 240;
                // Non-producers show Power() negated.
                label3.Text = String.Format("Produces {0}W/s but requires", -m_mechanism.Power());
                this.Add(label3);
            }
        }
    }

    /// <summary>
    /// Window for a mechanism: titled with its name, 240 wide, at least 120 high, with a single
    /// Overview page.
    /// </summary>
    public sealed class ViewMechanismUI : TabbedWindow
    {
        public ViewMechanismUI(Manager manager, Mechanism mechanism) : base(manager)
        {
            this.Text = mechanism.Name();
            this.MinimumHeight = 120;
            this.Width = 240;
            this.AddPage("Overview", new ViewMechanismOverviewUI(manager, mechanism));
        }
    }

}
