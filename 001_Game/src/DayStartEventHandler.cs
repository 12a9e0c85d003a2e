/*
 * Handler signature of a sender and plain EventArgs for day-start events.
 */
using System;

namespace Game
{
    public delegate void DayStartEventHandler(object sender, EventArgs e);
}
