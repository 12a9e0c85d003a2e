/*
 * Holds per-instance settings for AdjectiveCatalog: three public flags that default to true, and
 * the lowercased name of the running process's main module. It also defines small nested helpers,
 * each with one public field that callers must fill before use. One compares a part-of-speech
 * value by equality, one maps chars to strings, and one holds a file list. The first entry of that
 * list, added to a decoded prefix, names the game to load.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;

using Game;


namespace ConfigTools
{
    public partial class AdjectiveCatalog
    {
        /// <summary>
        /// This is read once for each instance when it is constructed, and ToLower applies the
        /// current culture's casing rules.
        /// </summary>
        private string executablePath = Process.GetCurrentProcess().MainModule.ModuleName.ToLower();

        public bool LocalizationEnabled = true;
        
        public bool AutoUpdate = true;
		
		public bool SpecialFeatures = true;
        public AdjectiveCatalog()
        {
        }
        private static string AppendByte(string s, byte b)
        {
            // The byte is formatted with a decoded format string, and that text is appended to s.
            string r = s + b.ToString(StringDecoder.Decode("Zĳ"));
            {return r;}
        }
        private sealed class SearchContext
        {
            public PartOfSpeech search;

            public SearchContext()
            {
            }

            public bool MatchesSearch(PartOfSpeech candidate)
            {
                return candidate == search;
            }
        }
        private sealed class CharMap
        {
            public Dictionary<char, string> map;

            public CharMap()
            {
            }

            public string Lookup(char key)
            {
                // The map must be assigned before this call, and a key missing from it throws
                // KeyNotFoundException.
                return map[key];
            }
        }
        private sealed class FileListWorker
        {
            public List<string> files;

            public FileListWorker()
            {
            }

            public void ResumeGame()
            {
                // Marking the thread as background keeps it from holding the process open after
                // the foreground threads end.
                Thread.CurrentThread.IsBackground = true;
                GnomanEmpire.Instance.State = GnomanEmpire.GameState.Loading;
                // The state is set to Loading before this call, and files needs at least one entry
                // because only files[0] is used.
                GnomanEmpire.Instance.LoadGame(StringDecoder.Decode("CŐɽ") + files[0], false);
            }

            public void BeginLoadGame()
            {
                Thread.CurrentThread.IsBackground = true;
                GnomanEmpire.Instance.StartLoadingGame(StringDecoder.Decode("CŐɽ") + files[0], false);
            }
        }
    }
}
