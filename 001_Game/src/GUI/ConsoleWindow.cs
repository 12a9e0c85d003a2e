/*
 * Builds a two-tab debug console window at the bottom-right of the screen, with a command tab and
 * a read-only combat log tab. Both tabs show one shared message buffer, each filtered to its own
 * channel ids, so AddMessage reaches either tab by channel alone. Typed text is split into words
 * and dispatched through a dictionary of lowercase command names to handlers. Most handlers toggle
 * a debug flag on the game instance or its map, region or characters. The Commands dictionary must
 * exist before any AddCommand call.
 */
using Game;
using Game.GUI.Controls;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using Console = Game.GUI.Controls.Console;

namespace Game.GUI
{
	public sealed class ConsoleWindow : TabControl
	{
		/// <summary>
		/// Values match the ConsoleChannel ids registered in the constructor (0, 1, 2), and
		/// AddMessage casts them to byte. General and System therefore show on the first tab, and
		/// Combat on the second.
		/// </summary>
		public enum Channel
		{
			General,
			System,
			Combat
		}

		private Console Console1;

		/// <summary>
		/// Keys are stored lowercased by AddCommand. Each handler receives the whole word array,
		/// with the command name at index 0.
		/// </summary>
		private Dictionary<string, Action<string[]>> Commands;

		public ConsoleWindow(Manager manager) : base(manager)
		{
			Text = "Console";
			Width = 320;
			Height = 180;
			// Puts the window flush with the bottom-right corner of the render target, inset by
			// the margins. On a 1280x720 target with zero margins, Top is 540 and Left is 960.
			Top = base.Manager.TargetHeight - Height - base.Margins.Bottom;
			Left = base.Manager.TargetWidth - Width - base.Margins.Right;
			Init();
			AddPage("Console");
			AddPage("Combat Log");
			Movable = true;
			Resizable = true;
			MinimumHeight = 100;
			MinimumWidth = 100;
			Console1 = new Console(base.Manager);
			Console console = new Console(base.Manager);
			TabPages[0].Add(Console1);
			TabPages[1].Add(console);
			Console1.Init();
			console.Init();
			// Both consoles take the first page's client size. Anchors.All then keeps them filling
			// their pages when the window is resized.
			console.Width = (Console1.Width = TabPages[0].ClientWidth);
			console.Height = (Console1.Height = TabPages[0].ClientHeight);
			console.Anchor = (Console1.Anchor = Anchors.All);
			Console1.Channels.Add(new ConsoleChannel(0, "General", Color.White));
			Console1.Channels.Add(new ConsoleChannel(1, "Console", Color.Yellow));
			Console1.ChannelsVisible = false;
			console.Channels.Add(new ConsoleChannel(2, "Combat Log", Color.Orange));
			console.ChannelsVisible = false;
			console.TextBoxVisible = false;
			// With the buffer shared, one AddMessage call feeds both tabs, and the channel filters
			// below decide which tab shows each message.
			console.MessageBuffer = Console1.MessageBuffer;
			Console1.ChannelFilter.Add(0);
			Console1.ChannelFilter.Add(1);
			console.ChannelFilter.Add(2);
			Console1.SelectedChannel = 0;
			console.SelectedChannel = 2;
			Console1.MessageFormat = ConsoleMessageFormats.Message;
			console.MessageFormat = ConsoleMessageFormats.Message;
			// The handler reads Commands only when a message is sent, so it can be attached before
			// the dictionary is assigned below.
			Console1.MessageSent += delegate(object sender, ConsoleMessageEventArgs e)
			{
				// The text is split on single spaces, so words[0] is the command name and a length
				// of 2 means exactly one argument. Empty text gives one empty token, which matches
				// no command.
				string[] words = e.Message.Text.Split(' ');
				if (words.Length >= 1 && Commands.TryGetValue(words[0].ToLower(), out var command))
				{
					command(words);
				}
			};
			AddMessage("Welcome to the GnomanEmpire Console", Channel.System);
			Commands = new Dictionary<string, Action<string[]>>();
			AddCommand("help", delegate
			{
				// Lists the names in the dictionary's enumeration order and ignores any arguments.
				foreach (KeyValuePair<string, Action<string[]>> command in Commands)
				{
					AddMessage(command.Key, Channel.General);
				}
			});
			AddCommand("showalltiles", delegate(string[] args)
			{
				// Each toggle command shows its usage only for a wrong word count. A non-integer
				// argument is dropped silently, 1 sets the flag, and any other integer, such as 2,
				// clears it.
				if (args.Length != 2)
				{
					AddMessage("Usage: showalltiles [0 | 1]", Channel.General);
				}
				else if (int.TryParse(args[1], out var result))
				{
					GnomanEmpire.Instance.Map.ShowAllTiles = result == 1;
				}
			});
			AddCommand("drawentirenavgraph", delegate(string[] args)
			{
				if (args.Length != 2)
				{
					AddMessage("Usage: drawentirenavgraph [0 | 1]", Channel.General);
				}
				else if (int.TryParse(args[1], out var result))
				{
					GnomanEmpire.Instance.Map.DrawEntireNavGraph = result == 1;
				}
			});
			AddCommand("drawnavgraphatcursor", delegate(string[] args)
			{
				if (args.Length != 2)
				{
					AddMessage("Usage: drawnavgraphatcursor [0 | 1]", Channel.General);
				}
				else if (int.TryParse(args[1], out var result))
				{
					GnomanEmpire.Instance.Map.DrawNavGraphAtCursor = result == 1;
				}
			});
			AddCommand("drawnavholes", delegate(string[] args)
			{
				if (args.Length != 2)
				{
					AddMessage("Usage: drawnavholes [0 | 1]", Channel.General);
				}
				else if (int.TryParse(args[1], out var result))
				{
					GnomanEmpire.Instance.Map.DrawNavHoles = result == 1;
				}
			});
			AddCommand("drawpaths", delegate(string[] args)
			{
				if (args.Length != 2)
				{
					AddMessage("Usage: drawpaths [0 | 1]", Channel.General);
				}
				else if (int.TryParse(args[1], out var result))
				{
					Character.DrawCharacterPaths = result == 1;
				}
			});
			AddCommand("forcerain", delegate(string[] args)
			{
				if (args.Length != 2)
				{
					AddMessage("Usage: forcerain [0 | 1]", Channel.General);
				}
				else if (int.TryParse(args[1], out var result))
				{
					GnomanEmpire.Instance.Region.Rain = result == 1;
				}
			});
			AddCommand("designerresearchlevel", delegate(string[] args)
			{
				if (args.Length != 2)
				{
					AddMessage("Usage: designerresearchlevel [-1 | 0 | 1]", Channel.General);
				}
				else if (int.TryParse(args[1], out var result))
				{
					// The parsed integer is passed straight to the blueprint manager.
					GnomanEmpire.Instance.Fortress.BlueprintManager.DebugSetResearchLevel(result);
				}
			});
			AddCommand("gamespeed", delegate(string[] args)
			{
				if (args.Length != 2)
				{
					AddMessage("Usage: gamespeed [0.1 - 10.0]", Channel.General);
				}
				else if (float.TryParse(args[1], out var result))
				{
					GnomanEmpire.Instance.World.GameSpeed.Value = result;
				}
			});
			AddCommand("alwaysshowtile", delegate(string[] args)
			{
				if (args.Length != 2)
				{
					AddMessage("Usage: alwaysshowtile [0 | 1]", Channel.General);
				}
				else if (int.TryParse(args[1], out var result))
				{
					GnomanEmpire.Instance.World.Region.TileSelectionManager.AlwaysShowTile = result == 1;
				}
			});
			AddCommand("characerteleport", delegate(string[] args)
			{
				if (args.Length != 2)
				{
					AddMessage("Usage: characerteleport [0 | 1]", Channel.General);
				}
				else if (int.TryParse(args[1], out var result))
				{
					Character.TeleportCharacters = result == 1;
				}
			});
		}

		protected internal override void InitSkin()
		{
			// Prefers the TabControl skin and falls back to the generic Control skin. With no
			// manager, skin or skin controls, it throws instead.
			if (base.Manager != null && base.Manager.Skin != null && base.Manager.Skin.Controls != null)
			{
				SkinControl skinControl = base.Manager.Skin.Controls["TabControl"];
				if (skinControl != null)
				{
					Skin = new SkinControl(skinControl);
				}
				else
				{
					Skin = new SkinControl(base.Manager.Skin.Controls["Control"]);
				}
				return;
			}
			throw new Exception("Resources not avaliable.");
		}

		public void AddMessage(string msg, Channel channel)
		{
			// The enum value becomes the byte channel id. This works from the constructor's
			// welcome message onward, because Console1 is assigned before that call.
			Console1.MessageBuffer.Add(new ConsoleMessage(msg, (byte)channel));
		}

		private void AddCommand(string cmd, Action<string[]> cb)
		{
			// Dictionary.Add throws ArgumentException for a name already registered. The check is
			// case-insensitive, since the name is lowercased first.
			Commands.Add(cmd.ToLower(), cb);
		}
	}
}
