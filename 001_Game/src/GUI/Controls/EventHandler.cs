/*
 * Handler signature for GUI events carrying the game's own EventArgs.
 */
namespace Game.GUI.Controls
{
    public delegate void EventHandler(object sender, EventArgs e);
}
