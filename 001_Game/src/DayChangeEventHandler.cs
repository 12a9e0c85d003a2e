/*
 * Handler signature of a sender and plain EventArgs for day-change events.
 */
using System;

namespace Game
{
    public delegate void DayChangeEventHandler(object sender, EventArgs e);
}
