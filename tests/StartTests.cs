using Game;
using Game.GUI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Start and main menu: the game object the program creates comes up on the main menu.
    /// </summary>
    [Collection("Game")]
    public class StartTests
    {
        [Fact]
        public void TheGameStartsOnTheMainMenu()
        {
            GnomanEmpire game = GnomanEmpire.Instance;
            game.RunOneFrame();

            Assert.Equal(GnomanEmpire.GameState.MainMenu, game.State);
            Assert.IsType<MainMenuWindow>(game.GuiManager.MenuStack.PeekTop());
        }
    }
}
