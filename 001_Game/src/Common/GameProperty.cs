using System;
using System.Collections.Generic;

namespace Game.Common
{
    /// <summary>
    /// A value that tells its listeners when it changes, so the HUD can follow the world's state
    /// without polling it.
    /// </summary>
    public sealed class GameProperty<T>
    {
        private T mValue;

        public event EventHandler<GamePropertyEventArgs<T>> Changed;

        public GameProperty(T value)
        {
            mValue = value;
        }

        /// <summary>
        /// Setting the value it already holds sends no event.
        /// </summary>
        public T Value
        {
            get { return mValue; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(mValue, value))
                {
                    return;
                }
                mValue = value;
                if (Changed != null)
                {
                    Changed(this, new GamePropertyEventArgs<T>());
                }
            }
        }

        public static implicit operator T(GameProperty<T> property)
        {
            return property.mValue;
        }

        public override string ToString()
        {
            return mValue.ToString();
        }
    }
}
