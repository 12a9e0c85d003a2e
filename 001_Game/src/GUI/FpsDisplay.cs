/*
 * A label that shows the game's sampled frame rate, replacing its text with "N FPS" after each
 * base update.
 */
using System;
using Game.GUI.Controls;
using Microsoft.Xna.Framework;

namespace Game.GUI
{
	public sealed class FpsDisplay : Label
	{
		public FpsDisplay(Manager manager) : base(manager)
		{
			Text = "0";
		}
		protected internal override void InitSkin()
		{
			// Throws when the manager, skin or control table is missing.
			if (Manager != null && Manager.Skin != null && Manager.Skin.Controls != null)
			{
				SkinControl skinControl = Manager.Skin.Controls["Label"];
				if (skinControl != null)
				{
					Skin = new SkinControl(skinControl);
					return;
				}
				// Falls back to the generic "Control" skin entry when "Label" is absent.
				Skin = new SkinControl(Manager.Skin.Controls["Control"]);
				return;
			}
			throw new Exception("Can't find 'Label' in skin");
		}
		protected internal override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			Text = string.Format("{0} FPS", GnomanEmpire.Instance.SampledFPS);
		}
	}
}
