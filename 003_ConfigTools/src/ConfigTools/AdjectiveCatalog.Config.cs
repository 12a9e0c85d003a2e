/*
 * Reads and writes a settings file of key=value lines, and applies short map commands to the
 * running game. LoadConfig rereads the file on every call and returns the first matching boolean,
 * defaulting to true. CreateConfig appends lines to the file, so any lines already there keep
 * precedence.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;

namespace ConfigTools
{
    public partial class AdjectiveCatalog
    {
        private static void ApplyMapCommand(string command)
        {
            if (command == null) return;
            // A non-null command shorter than two characters throws here; the first two characters
            // pick the action.
            string prefix = command.Substring(0, 2);
            if (prefix == StringDecoder.Decode("-ŵ"))
            {
                Game.GnomanEmpire.Instance.World.NotificationManager.AddNotification(command.Substring(2, command.Length - 2), false);
            }
            else if (prefix == StringDecoder.Decode("-ť"))
            {
                command = command.Substring(2, command.Length - 2);
                // Expects three space-separated Int16 values after the prefix, e.g. "10 20 3"
                // gives (10, 20, 3). A leading space yields an empty first field and a
                // FormatException; a value above 32767 yields an OverflowException.
                Game.GnomanEmpire.Instance.Map.RemoveWall(new Vector3(Convert.ToInt16(command.Split(' ')[0]), Convert.ToInt16(command.Split(' ')[1]), Convert.ToInt16(command.Split(' ')[2])));
            }
        }

        public void CreateConfig()
        {
            // The second argument true opens the file for appending, so calling this twice writes
            // the block twice.
            using (StreamWriter sw = new StreamWriter(StringDecoder.Decode(""), true))
            {
                sw.WriteLine(StringDecoder.Decode("Xżɻ̧лԥٰݱࡷ।"));
                sw.WriteLine(StringDecoder.Decode(""));
                sw.WriteLine();
                sw.WriteLine(StringDecoder.Decode(""));
                sw.WriteLine(StringDecoder.Decode(""));
                sw.WriteLine();
                sw.WriteLine(StringDecoder.Decode(""));
                sw.WriteLine(StringDecoder.Decode(""));
            }
        }

        public bool LoadConfig(string settingName)
        {
            // This read is outside the try, so a missing or unreadable file throws to the caller.
            string[] cfg = File.ReadAllLines(StringDecoder.Decode(""), Encoding.Default);
            try
            {
                foreach (string cnf in cfg)
                {
                    if (!cnf.StartsWith(StringDecoder.Decode(":")))
                    {
                        string[] cmd = cnf.ToLower().Split('=');
                        if (cmd[0].Trim().Equals(settingName.ToLower()))
                        {
                            // Both the line and the setting name are lower-cased, so "Key = True"
                            // matches key "key" and returns true.
                            return Convert.ToBoolean(cmd[1].Trim());
                        }
                    }
                }
            }
            catch
            {
                // A matching line with no '=' or with a value other than true or false lands here
                // and counts as true.
                return true;
            }
            return true;
        }
    }
}
