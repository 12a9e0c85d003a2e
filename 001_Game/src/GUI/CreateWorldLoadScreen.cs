/*
 * Runs world creation as two background tasks while polling their progress from the GUI update
 * loop. The constructor creates the region, starts map generation and builds a centered label and
 * progress bar. Each Update checks whether the current task has finished. When map generation
 * ends, it starts liquid settling. When that ends, it calls FinishGeneratingWorld.
 */
using System.Threading.Tasks;

using Microsoft.Xna.Framework;

using Game.GUI.Controls;

namespace Game.GUI
{
	public sealed class CreateWorldLoadScreen : LoadScreen
	{
		private enum LoadState
		{
			CreateWorld = 0,
			SettleLiquids = 1
		}

		private LoadState state;

		/// <summary>
		/// Options for how to create the world
		/// </summary>
		private CreateWorldOptions worldOptions;
		private Task asyncTask;

		/// <summary>
		/// Displays the state of world creation
		/// </summary>
		private Label stateLabel;

		/// <summary>
		/// A progress bar
		/// </summary>
		private ProgressBar bar;

		public CreateWorldLoadScreen(Manager manager, CreateWorldOptions worldOptions) : base(manager)
		{
			this.state = LoadState.CreateWorld;
			this.worldOptions = worldOptions;

			World world = GnomanEmpire.Instance.World;

			world.CreateRegion(this.worldOptions);

			// The string is the task's async state, not an argument that GenerateMap uses.
			this.asyncTask = Task.Factory.StartNew((taskState) =>
			{
				world.Region.Map.GenerateMap(this.worldOptions);
			}, "GenerateMap");

			this.stateLabel = new Label(Manager);
			// Both controls are 640 pixels wide (80% of 800).
			this.stateLabel.Width = (int)(800 * .8);
			this.stateLabel.Alignment = Alignment.MiddleCenter;
			this.stateLabel.Text = "Generating world...";
			Add(this.stateLabel);

			this.bar = new ProgressBar(Manager);
			this.bar.Width = (int)(800 * .8);
			this.bar.Top = this.stateLabel.Top + this.stateLabel.Height + this.stateLabel.Margins.Bottom + this.bar.Margins.Top;
			Add(this.bar);

			this.Width = this.bar.Width;
			this.Height = this.bar.Top + this.bar.Height;
			// Centers the screen; for example, a width of 1280 gives Left = (1280 - 640) / 2 =
			// 320.
			this.Left = (Manager.ScreenWidth - this.Width) / 2;
			this.Top = (Manager.ScreenHeight - this.Height) / 2;
			GnomanEmpire.Instance.GuiManager.Add(this);
		}

		public override void Update(float dt)
		{
			base.Update(dt);

			// Phase changes happen before the bar is updated, so once liquid settling starts, the
			// bar keeps its last value.
			if (asyncTask.IsCompleted)
			{
				switch (state)
				{
				case LoadState.CreateWorld:
					this.asyncTask = Task.Factory.StartNew((taskState) =>
						GnomanEmpire.Instance.SettleLiquids(), "SettleLiquids");
					this.stateLabel.Text = "Settling liquids...";
					this.state = LoadState.SettleLiquids;
					break;
				case LoadState.SettleLiquids:
					GnomanEmpire.Instance.FinishGeneratingWorld(worldOptions);
					// Returns without updating the bar, since no phase remains to track.
					return;
				}
			}

			switch (this.state)
			{
			case LoadState.CreateWorld:
				// CreatePercent is a 0 to 1 fraction, so 0.42 shows as 42.
				this.bar.Value = (int)(GnomanEmpire.Instance.Map.CreatePercent * 100);
				break;
			}
		}
	}
}
