using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Microsoft.Xna.Framework;

namespace Game
{
    /// <summary>
    /// One named tuning value from Content/Vars.txt. Each line there is category, name and value,
    /// tab separated; a notification line has a fourth column, its message, and the number is then
    /// its flag. The value converts to whatever number or text its caller reads it as.
    /// </summary>
    public sealed class Var
    {
        private static Dictionary<string, Var> sVars;

        private readonly string mNumber;
        private readonly string mText;

        private Var(string number, string text)
        {
            mNumber = number;
            mText = text;
        }

        public static Var Get(string category, string name)
        {
            if (sVars == null)
            {
                sVars = Load();
            }
            return sVars[category + "." + name];
        }

        private static Dictionary<string, Var> Load()
        {
            Dictionary<string, Var> vars = new Dictionary<string, Var>();
            using (StreamReader reader = new StreamReader(TitleContainer.OpenStream(Path.Combine("Content", "Vars.txt"))))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] columns = line.Split('\t');
                    if (columns.Length < 3 || line.StartsWith("#"))
                    {
                        continue;
                    }
                    vars[columns[0] + "." + columns[1]] = new Var(columns[2], columns.Length > 3 ? columns[3] : columns[2]);
                }
            }
            return vars;
        }

        private double Number
        {
            get { return double.Parse(mNumber, CultureInfo.InvariantCulture); }
        }

        public static explicit operator float(Var v) { return (float)v.Number; }
        public static explicit operator double(Var v) { return v.Number; }
        public static explicit operator int(Var v) { return (int)v.Number; }
        public static explicit operator uint(Var v) { return (uint)v.Number; }
        public static explicit operator string(Var v) { return v.mText; }

        public override string ToString()
        {
            return mText;
        }
    }
}
