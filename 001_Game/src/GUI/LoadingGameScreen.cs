/*
 * Shows a centered loading label and an indefinite progress bar while a save file is loaded on a
 * background task. The constructor starts the load right away, passing the save path as the task
 * state, lays the bar out under the label, centers the screen and adds itself to the GUI manager.
 */
using System.Threading.Tasks;

using Microsoft.Xna.Framework;

using Game.GUI.Controls;

namespace Game.GUI
{
    public sealed class LoadingGameScreen : LoadScreen
    {
        public LoadingGameScreen(Manager manager, string saveFile, bool fallenKingdom = false)
            : base(manager)
        {
            mLoadTask = Task.Factory.StartNew((csaveFile) =>
            {
                GnomanEmpire.Instance.LoadGame((string)csaveFile, fallenKingdom);
            }, saveFile);

            mLoadingLabel = new Label(Manager);
            mLoadingLabel.Width = 256;
            mLoadingLabel.Alignment = Alignment.TopCenter;
            mLoadingLabel.Text = "Loading...";
            Add(mLoadingLabel);

            mLoadingProgress = new ProgressBar(Manager);
            mLoadingProgress.Mode = ProgressBarMode.Indefinite;
            mLoadingProgress.Width = 256;
            // The gap between label and bar is the label's bottom margin plus the bar's top
            // margin.
            mLoadingProgress.Top = mLoadingLabel.Top + mLoadingLabel.Height + mLoadingLabel.Margins.Bottom
                + mLoadingProgress.Margins.Top;
            Add(mLoadingProgress);

            Width = mLoadingProgress.Width;
            Height = mLoadingProgress.Top + mLoadingProgress.Height;
            // Integer centering, e.g. a 1280-wide screen and width 256 give Left = 512.
            Left = (Manager.ScreenWidth - Width) / 2;
            Top = (Manager.ScreenHeight - Height) / 2;
            GnomanEmpire.Instance.GuiManager.Add(this);
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Polled every frame; FinishLoadingGame runs on the update thread once the load task
            // ends successfully. If it faulted, its error is written out and the game goes back
            // to the main menu.
            if (mLoadTask.IsFaulted)
            {
                System.Console.WriteLine(mLoadTask.Exception.InnerException.Message);
                GnomanEmpire.Instance.MoveToMainMenu();
                return;
            }
            // A faulted task also counts as completed, which is why the faulted check must come
            // first.
            if (mLoadTask.IsCompleted)
            {
                GnomanEmpire.Instance.FinishLoadingGame();
            }
        }

        private Task mLoadTask;
        private Label mLoadingLabel;
        private ProgressBar mLoadingProgress;
    }
}
