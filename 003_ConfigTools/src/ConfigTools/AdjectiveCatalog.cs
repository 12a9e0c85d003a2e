/*
 * Rewrites the names and descriptions of workshop definitions from a fixed lookup table when the
 * configuration check passes. Definitions are changed in place, and the same array is returned.
 */
using GameLibrary;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ConfigTools
{
    public partial class AdjectiveCatalog
    {
		
		private const int NoneValue = 0;

        private const int MaxEntries = 5;

		private static Func<string, byte, string> StringTransform;

		[DllImport("kernel32.dll")]
		public static extern bool AllocConsole();
		[DllImport("kernel32.dll")]
		public static extern bool FreeConsole();
		[DllImport("kernel32.dll")]
		private static extern IntPtr GetConsoleWindow();
		[DllImport("user32.dll")]
		private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
		
		
		public WorkshopDef[] workshopdef(WorkshopDef[] defs)
		{
            // The result of LoadConfig decides whether any rewriting happens; when it is false,
            // the array comes back untouched.
            LocalizationEnabled = LoadConfig("");

            if (LocalizationEnabled == true) { 
				
				// Each value holds the replacement name at index 0 and the replacement description
				// at index 1.
				Dictionary<string, List<string>> dict = new Dictionary<string, List<string>>();
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});
				dict.Add("", new List<string>() {"",""});

				// Assigning to the loop variable's members compiles only for a reference type, so
				// the elements of the caller's array are changed; names not in the table stay as
				// they are.
				foreach (WorkshopDef def in defs) {
					if (dict.ContainsKey(def.Name)) {
						// The description is read before the name is overwritten because the
						// lookup key is the current name; in the other order, the second lookup
						// would use the new name.
						def.Description = dict[def.Name][1];
						
						def.Name = dict[def.Name][0];
					}
				}
				return defs;
			} else {
			    return defs;
			}
		}
    }
}
