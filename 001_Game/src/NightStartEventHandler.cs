/*
 * Signature of handlers called when night starts, taking plain EventArgs.
 */
using System;

namespace Game
{
    public delegate void NightStartEventHandler(object sender, EventArgs e);
}
