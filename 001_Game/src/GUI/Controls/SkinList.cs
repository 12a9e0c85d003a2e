/*
 * Keeps skin elements in the order they were added and looks them up by name or position, giving
 * null on a miss instead of throwing.
 */
using System.Collections;
using System.Collections.Generic;

namespace Game.GUI.Controls
{
    /// <summary>
    /// Skin entries addressable by name and by index; a name or index that is not there gives null.
    /// </summary>
    public class SkinList<T> : IEnumerable<T> where T : SkinElement
    {
        private List<T> items = new List<T>();

        public T this[string name]
        {
            get
            {
                // Linear search comparing names ordinally and ignoring case, so "button" finds
                // "Button"; Add does not check for duplicates, and with duplicate names the first
                // one added wins.
                foreach (T item in items)
                    if (string.Equals(item.Name, name, System.StringComparison.OrdinalIgnoreCase))
                        return item;
                return null;
            }
        }

        public T this[int index]
        {
            get { return index >= 0 && index < items.Count ? items[index] : null; }
        }

        public int Count { get { return items.Count; } }

        public void Add(T item)
        {
            items.Add(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
