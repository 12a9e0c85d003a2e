using Game.GUI.Controls;
using Microsoft.Xna.Framework;

namespace Game.GUI
{
	/// <summary>
	/// Full-screen transparent overlay pushed on the menu stack while a save runs; it shows a
	/// centred notice and takes the mouse so nothing under it can be clicked.
	/// </summary>
	public sealed class SavingMenu : Panel
	{
		private Label m_Label;

		public SavingMenu(Manager manager)
			: base(manager)
		{
			Init();
			Anchor = Anchors.All;
			Color = Color.Transparent;
			Passive = false;
			m_Label = new Label(Manager);
			m_Label.Init();
			m_Label.Text = "Saving...";
			m_Label.Width = 120;
			m_Label.Alignment = Alignment.MiddleCenter;
			Add(m_Label);
			CenterLabel();
			GnomanEmpire.Instance.GuiManager.Add(this);
			// Re-centres after a device reset; unsubscribed in Dispose.
			GnomanEmpire.Instance.Graphics.DeviceReset += OnDeviceReset;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				GnomanEmpire.Instance.Graphics.DeviceReset -= OnDeviceReset;
			}
			base.Dispose(disposing);
		}

		private void CenterLabel()
		{
			Width = Manager.ScreenWidth;
			Height = Manager.ScreenHeight;
			m_Label.Left = (Width - m_Label.Width) / 2;
			m_Label.Top = (Height - m_Label.Height) / 2;
		}

		private void OnDeviceReset(object sender, System.EventArgs e)
		{
			CenterLabel();
		}
	}
}
