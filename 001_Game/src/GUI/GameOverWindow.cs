/*
 * Shows a game-over message containing the player faction's name, with a button that closes the
 * window. The constructor sets the size, centers the window and then builds the controls;
 * InitControls ends by registering the window with the GUI manager.
 */
using Game.GUI.Controls;

namespace Game.GUI
{
	public sealed class GameOverWindow : Window
	{
		public GameOverWindow(Manager manager) : base(manager)
		{
			this.Init();
			base.Text = A.StringPool.GetString(36157);
			base.Height = A.ConstantPool.GetInt32(63796);
			base.Width = A.ConstantPool.GetInt32(63800);
			this.Resizable = (A.ConstantPool.GetInt32(63804) != 0);
			this.Center();
			this.InitControls();
		}

		private void InitControls()
		{
			Label label = new Label(base.Manager);
			label.Init();
			label.Text = string.Format(A.StringPool.GetString(36121), GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Name);
			label.Alignment = (Alignment)A.ConstantPool.GetInt32(63768);
			label.Left = label.Margins.Left;
			label.Top = label.Margins.Top;
			// Stretches the label across the client area, leaving its left and right margins.
			label.Width = this.ClientWidth - label.Left - label.Margins.Right;
			this.Add(label);
			Button button = new Button(GnomanEmpire.Instance.GuiManager.Manager);
			button.Init();
			button.Text = A.StringPool.GetString(36152);
			button.Margins = new Margins(A.ConstantPool.GetInt32(63772), A.ConstantPool.GetInt32(63776), A.ConstantPool.GetInt32(63780), A.ConstantPool.GetInt32(63784));
			button.Width = A.ConstantPool.GetInt32(63788);
			button.Top = label.Top + label.Height + label.Margins.Bottom + button.Margins.Top;
			button.Left = (this.ClientWidth - button.Width) / A.ConstantPool.GetInt32(63792);
			button.Click += new EventHandler(this.OnCloseButtonClick);
			this.Add(button);
			// Registration happens here, so it comes after the window has been sized and centered.
			GnomanEmpire.Instance.GuiManager.Add(this);
		}

		private void OnCloseButtonClick(object sender, EventArgs e)
		{
			this.Close();
		}
	}
}
