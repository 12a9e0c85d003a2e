using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace XnaInput
{
	/// <summary>
	/// Polls keyboard and mouse once a frame and answers named controls. Controls are assigned
	/// to player one.
	/// </summary>
	public sealed class InputManager
	{
		readonly Dictionary<PlayerIndex, Dictionary<string, InputMethod>> controls = new Dictionary<PlayerIndex, Dictionary<string, InputMethod>>();

		public InputManager()
		{
			Mouse = new MouseHelper();
			Keyboard = new KeyboardHelper();
		}

		public MouseHelper Mouse { get; private set; }
		public KeyboardHelper Keyboard { get; private set; }

		public void Update(GameTime gameTime)
		{
			Keyboard.Update();
			Mouse.Update();
		}

		public void AssignControl(string name, InputMethod method)
		{
			Dictionary<string, InputMethod> player;
			if (!controls.TryGetValue(PlayerIndex.One, out player))
			{
				controls[PlayerIndex.One] = player = new Dictionary<string, InputMethod>();
			}
			player[name] = method;
		}

		/// <summary>
		/// 0 for a control the player has not been assigned.
		/// </summary>
		public float ControlState(PlayerIndex playerIndex, string name)
		{
			Dictionary<string, InputMethod> player;
			InputMethod method;
			if (controls.TryGetValue(playerIndex, out player) && player.TryGetValue(name, out method))
			{
				return method();
			}
			return 0f;
		}
	}
}
