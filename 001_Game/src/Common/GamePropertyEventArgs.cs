/*
 * Empty event arguments sent by GameProperty when its value changes.
 */
using System;

namespace Game.Common
{
    public sealed class GamePropertyEventArgs<T> : EventArgs
    {
    }
}
