/*
 * Keeps history records for characters and items, each keyed by its entity id, and carries them
 * through saving and loading. The reading constructor restores both maps in the same layout
 * Serialize writes: a count, then key and record pairs, with characters first. While loading, it
 * attaches each history to the live entity the entity manager returns for that key.
 * OnSerializationComplete then lets every record finish its own post-load work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Game
{
    public sealed class HistoryManager
    {
        Dictionary<uint, CharacterHistory> m_characterHistories;
        Dictionary<uint, ItemHistory> m_itemHistories;

        public HistoryManager()
        {
            m_characterHistories = new Dictionary<uint, CharacterHistory>();
            m_itemHistories = new Dictionary<uint, ItemHistory>();
        }

        public HistoryManager(BinaryReader reader)
        {
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            int characterHistoryEntries = reader.ReadInt32();
            // The capacity is taken from the stored count. A negative count from a corrupt stream
            // would make this constructor throw.
            m_characterHistories = new Dictionary<uint, CharacterHistory>(characterHistoryEntries);
            for (int c = 0; c < characterHistoryEntries; c++)
            {
                uint key = reader.ReadUInt32();
                var characterHistory = new CharacterHistory(reader);
                m_characterHistories.Add(key, characterHistory);

                // If no entity with this key is a Character, the history is still kept but is
                // linked to nothing.
                var character = entityManager.Entity(key) as Character;
                if (character != null)
                {
                    character.History = characterHistory;
                }
            }

            int itemHistoryEntries = reader.ReadInt32();
            m_itemHistories = new Dictionary<uint, ItemHistory>(itemHistoryEntries);
            for (int c = 0; c < itemHistoryEntries; c++)
            {
                uint key = reader.ReadUInt32();
                var itemHistory = new ItemHistory(reader);

                var item = entityManager.Entity(key) as Item;
                // An item history is dropped when no live item has its key, unless its quality is
                // Masterful. A dropped record is not written by the next Serialize.
                if (item == null && itemHistory.Quality != GameLibrary.ItemQuality.Masterful) // ignore unreferenced historys
                {
                    continue;
                }

                // The record's ID is overwritten with the stream key, so it always matches its
                // dictionary entry.
                itemHistory.ID = key;
                m_itemHistories.Add(key, itemHistory);
                if (item != null)
                {
                    item.History = itemHistory;
                }

                // This step runs only for saves older than version 2638. It sets each component's
                // Parent to the owning item. For a kept Masterful history with no live item, item
                // is null here, so its components get a null parent.
                if (GnomanEmpire.Instance.LoadingSaveVersion < 2638U)
                {
                    foreach (Item component in itemHistory.Components)
                    {
                        component.Parent = item;
                    }
                }
            }
        }

        /// <summary>
        /// The layout must mirror the reading constructor exactly, or the two counts and the key
        /// and record pairs will be read out of step.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(m_characterHistories.Count);
            foreach (KeyValuePair<uint, CharacterHistory> characterEntry in m_characterHistories)
            {
                writer.Write(characterEntry.Key);
                characterEntry.Value.Serialize(writer);
            }

            writer.Write(m_itemHistories.Count);
            foreach (KeyValuePair<uint, ItemHistory> itemEntry in m_itemHistories)
            {
                writer.Write(itemEntry.Key);
                itemEntry.Value.Serialize(writer);
            }
        }

        public void OnSerializationComplete()
        {
            foreach (KeyValuePair<uint, CharacterHistory> characterEntry in m_characterHistories)
            {
                characterEntry.Value.OnSerializationComplete();
            }

            foreach (KeyValuePair<uint, ItemHistory> itemEntry in m_itemHistories)
            {
                itemEntry.Value.OnSerializationComplete();
            }
        }

        /// <summary>
        /// The id is stamped on the record first. Dictionary.Add throws ArgumentException if the id
        /// is already present.
        /// </summary>
        public void AddHistory(uint id, CharacterHistory history)
        {
            history.CharacterID = id;
            m_characterHistories.Add(id, history);
        }

        public void RemoveHistory(uint id)
        {
            m_characterHistories.Remove(id);
        }

        /// <summary>
        /// Returns null when no character history is stored for the id.
        /// </summary>
        public CharacterHistory History(uint id)
        {
            CharacterHistory result = null;
            if (m_characterHistories.TryGetValue(id, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Same as AddHistory: ID is set, then a duplicate id throws ArgumentException.
        /// </summary>
        public void AddItemHistory(uint id, ItemHistory history)
        {
            history.ID = id;
            m_itemHistories.Add(id, history);
        }

        public void RemoveItemHistory(uint id)
        {
            m_itemHistories.Remove(id);
        }

        /// <summary>
        /// Returns null when no item history is stored for the id.
        /// </summary>
        public ItemHistory ItemHistory(uint id)
        {
            ItemHistory result = null;
            if (m_itemHistories.TryGetValue(id, out result))
            {
                return result;
            }

            return null;
        }
    }
}
