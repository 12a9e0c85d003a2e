/*
 * Builds the overview tab for a toggle switch: labels for the system's power, its required power
 * and whether the switch is engaged, then controls chosen by the mechanism's definition. A
 * pressure switch gets a reversed-state label and a button for the reverse job; any other switch
 * gets a button for the toggle job. Each label is placed below the previous one from its top,
 * height and margins. Label text is set once in SetupPanel; a button click toggles the matching
 * job on the mechanism and relabels the button by whether a job now exists.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.GUI.Controls;
using GameLibrary;
#endregion

namespace Game.GUI
{
    public sealed class ViewToggleSwitchOverviewUI : TabbedWindowPanel
    {
        private ToggleSwitch         m_mechanism;
        private Controls.Label       m_systemPowerLabel;
        private Controls.Label       m_systemEngagedLabel;
        private Controls.Label       m_systemReversedLabel;

        private const int kPanelWidth = 200;
        /// <summary>
        /// Power shown when the mechanism has no system attached.
        /// </summary>
        private const float kEmptyPower = 0f;

        public ViewToggleSwitchOverviewUI(Controls.Manager manager, ToggleSwitch mechanism) 
            :   base(manager)
        {
            m_mechanism = mechanism;
        }

        public override void SetupPanel()
        {
            Controls.Manager manager = GnomanEmpire.Instance.GuiManager.Manager;

            m_systemPowerLabel = new Controls.Label(manager);
            m_systemPowerLabel.Init();
            m_systemPowerLabel.Top = m_systemPowerLabel.Margins.Top;
            m_systemPowerLabel.Left = m_systemPowerLabel.Margins.Left;
            m_systemPowerLabel.Width = kPanelWidth;
            // Falls back to kEmptyPower when System is null, so an unconnected switch still shows
            // a value.
            m_systemPowerLabel.Text = String.Format(TextLibrary.ControlPower, m_mechanism.System != null ? m_mechanism.System.Power : kEmptyPower);
            Add(m_systemPowerLabel);

            Controls.Label systemPowerRequiredLabel = new Controls.Label(manager);
            systemPowerRequiredLabel.Init();
            systemPowerRequiredLabel.Top = m_systemPowerLabel.Top + m_systemPowerLabel.Height + m_systemPowerLabel.Margins.Bottom + systemPowerRequiredLabel.Margins.Top;
            systemPowerRequiredLabel.Left = m_systemPowerLabel.Margins.Left;
            systemPowerRequiredLabel.Width = kPanelWidth;
            systemPowerRequiredLabel.Text = String.Format(TextLibrary.SystemPower, m_mechanism.System != null ? m_mechanism.System.PowerRequired : kEmptyPower);
            Add(systemPowerRequiredLabel);

            m_systemEngagedLabel = new Controls.Label(manager);
            m_systemEngagedLabel.Init();
            m_systemEngagedLabel.Top = systemPowerRequiredLabel.Top + systemPowerRequiredLabel.Height + systemPowerRequiredLabel.Margins.Bottom + m_systemEngagedLabel.Margins.Top;
            m_systemEngagedLabel.Left = m_systemEngagedLabel.Margins.Left;
            m_systemEngagedLabel.Width = kPanelWidth;
            m_systemEngagedLabel.Text = m_mechanism.Engaged ? TextLibrary.ControlEngaged : TextLibrary.ControlDisengaged;
            Add(m_systemEngagedLabel);

            // The definition, looked up by the mechanism's ID, decides which control set is built
            // below.
            MechanismDef def = GnomanEmpire.Instance.GameDefs.MechanismDef(m_mechanism.MechanismID);
            if (def.PressureSwitch)
            {
                m_systemReversedLabel = new Controls.Label(manager);
                m_systemReversedLabel.Init();
                m_systemReversedLabel.Top = m_systemEngagedLabel.Top + m_systemEngagedLabel.Height + m_systemEngagedLabel.Margins.Bottom + m_systemReversedLabel.Margins.Top;
                m_systemReversedLabel.Left = m_systemReversedLabel.Margins.Left;
                m_systemReversedLabel.Width = kPanelWidth;
                m_systemReversedLabel.Text = m_mechanism.Reversed ? TextLibrary.ControlReversed : TextLibrary.ControlUnreversed;
                Add(m_systemReversedLabel);

                Controls.Button toggleReversedButton = new Controls.Button(manager);
                toggleReversedButton.Init();
                toggleReversedButton.Top = m_systemReversedLabel.Top + m_systemReversedLabel.Height + m_systemReversedLabel.Margins.Bottom + toggleReversedButton.Margins.Top;
                toggleReversedButton.Left = toggleReversedButton.Margins.Left;
                toggleReversedButton.Width = kPanelWidth;
                // A pending job turns the button into a cancel action.
                toggleReversedButton.Text = m_mechanism.Job == null ? TextLibrary.SwitchToggleReverseJob : TextLibrary.CancelJob;
                toggleReversedButton.Click += (object button, Controls.EventArgs evt) =>
                        {
                            m_mechanism.ToggleReverseJob();
                            // Re-reads Job after the toggle, so the text follows whether a job was
                            // created or cancelled.
                            toggleReversedButton.Text = m_mechanism.Job != null ? TextLibrary.CancelJob : TextLibrary.SwitchToggleReverseJob;
                        };
                Add(toggleReversedButton);
            }
            else
            {
                Controls.Button toggleButton = new Controls.Button(manager);
                toggleButton.Init();
                // With no reversed row, the button goes straight below the engaged label.
                toggleButton.Top = m_systemEngagedLabel.Top + m_systemEngagedLabel.Height + m_systemEngagedLabel.Margins.Bottom + toggleButton.Margins.Top;
                toggleButton.Left = toggleButton.Margins.Left;
                toggleButton.Width = kPanelWidth;
                toggleButton.Text = m_mechanism.Job == null ? TextLibrary.SwitchToggleJob : TextLibrary.CancelJob;
                toggleButton.Click += (object button, Controls.EventArgs evt) =>
                        {
                            m_mechanism.ToggleJob();
                            // Same relabelling as the reverse button, using the toggle-job wording
                            // when no job remains.
                            toggleButton.Text = m_mechanism.Job != null ? TextLibrary.CancelJob : TextLibrary.SwitchToggleJob;
                        };
                Add(toggleButton);
            }
        }
    }
}
