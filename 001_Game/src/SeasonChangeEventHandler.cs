/*
 * Delegate with the standard sender and EventArgs event handler signature.
 */
using System;

namespace Game
{
    public delegate void SeasonChangeEventHandler(object sender, EventArgs e);
}
