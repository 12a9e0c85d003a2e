using System;
using Game;
using Game.GUI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Start and main menu: the game object the program creates builds its main menu and reads its
    /// definitions, then stops where the world preview's options first read the hidden constant pool.
    /// </summary>
    [Collection("Game")]
    public class StartTests
    {
        [Fact]
        public void TheGameBuildsItsMainMenuAndStopsAtThePreviewOptionsPool()
        {
            GnomanEmpire game = GameStart.Game;

            Assert.IsType<MainMenuWindow>(game.GuiManager.MenuStack.PeekTop());
            Assert.Equal(GnomanEmpire.GameState.MainMenu, game.State);
            Assert.NotEmpty(game.GameDefs.Materials);

            TypeInitializationException stop = Assert.IsType<TypeInitializationException>(GameStart.Stop);
            Assert.Equal("A.ConstantPool", stop.TypeName);
            Assert.Contains("CreateWorldOptions..ctor", GameStart.StopTrace);
        }
    }
}
