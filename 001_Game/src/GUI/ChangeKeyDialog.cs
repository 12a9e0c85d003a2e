/*
 * Shows a small window that waits for the player to press a key, optionally combined with a held
 * modifier, and then binds that key to a given keyboard action. The constructor builds the labels
 * and a close button, seeds the pending binding from the current key map and registers the window
 * with the GUI manager. Update polls the keyboard every frame and closes the window once a
 * non-modifier key is seen. The Closing handler then writes the pending pair into the settings,
 * refreshes the caller's button text and removes the window.
 */
using Game.GUI.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;

namespace Game.GUI
{
	public sealed class ChangeKeyDialog : Window
	{
		private Keys modifierKey;

		/// <summary>
		/// Pending binding written back on close; an Item2 of Keys.None means a single-key binding,
		/// otherwise the pair is assigned together.
		/// </summary>
		private Tuple<Keys, Keys> newKeys;

		public ChangeKeyDialog(Manager manager, Button button, KeyboardActions action) : base(manager)
		{
			this.Init();
			base.Text = A.StringPool.GetString(36190);
			base.Width = A.ConstantPool.GetInt32(63892);
			base.Height = A.ConstantPool.GetInt32(63896);
			this.Resizable = (A.ConstantPool.GetInt32(63900) != 0);
			this.Center();
			Label label = new Label(base.Manager);
			label.Init();
			label.Top = label.Margins.Top;
			label.Left = label.Margins.Left;
			label.Text = A.StringPool.GetString(36219);
			label.Width = this.ClientWidth - label.Margins.Horizontal;
			label.Alignment = (Alignment)A.ConstantPool.GetInt32(63904);
			this.Add(label);
			Label label2 = new Label(base.Manager);
			label2.Init();
			label2.Text = ControlOptions.KeyboardActionFriendlyName(action);
			label2.Width = this.ClientWidth - label2.Margins.Horizontal;
			label2.Alignment = (Alignment)A.ConstantPool.GetInt32(63908);
			label2.Top = label.Top + label.Height;
			label2.Left = label2.Margins.Left;
			this.Add(label2);
			Button button2 = new Button(base.Manager);
			button2.Top = label2.Top + label2.Height + label2.Margins.Bottom + button2.Margins.Top;
			button2.Left = (this.ClientWidth - button2.Width) / A.ConstantPool.GetInt32(63912);
			button2.Text = A.StringPool.GetString(8956);
			button2.Click += delegate(object sender, Game.GUI.Controls.EventArgs e)
			{
				this.Close();
			};
			this.Add(button2);
			// Seeded with the current mapping, so closing through the button without pressing a
			// key re-assigns the existing keys unchanged.
			this.newKeys = GnomanEmpire.Instance.Settings.ActionKeyMap[action];
			this.modifierKey = (Keys)A.ConstantPool.GetInt32(63916);
			// Every close path, whether the button or Update, commits the pending binding here.
			this.Closing += delegate(object sender, WindowClosingEventArgs e)
			{
				GameSettings settings = GnomanEmpire.Instance.Settings;
				if (this.newKeys.Item2 == Keys.None)
				{
					settings.AssignAction(action, this.newKeys.Item1);
				}
				else
				{
					settings.AssignAction(action, this.newKeys.Item1, this.newKeys.Item2);
				}
				button.Text = settings.GetFriendlyKeyString(action);
				settings.ApplyControlChanges();
				// Undoes the GuiManager.Add made at the end of the constructor.
				GnomanEmpire.Instance.GuiManager.Remove(this);
			};
			GnomanEmpire.Instance.GuiManager.Add(this);
		}

		protected internal override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			InputManager inputManager = GnomanEmpire.Instance.InputManager;
			Keys[] pressedKeys = inputManager.GetPressedKeys();
			Keys[] modifierKeys = new Keys[A.ConstantPool.GetInt32(63808)];
			modifierKeys[A.ConstantPool.GetInt32(63812)] = (Keys)A.ConstantPool.GetInt32(63816);
			modifierKeys[A.ConstantPool.GetInt32(63820)] = (Keys)A.ConstantPool.GetInt32(63824);
			modifierKeys[A.ConstantPool.GetInt32(63828)] = (Keys)A.ConstantPool.GetInt32(63832);
			modifierKeys[A.ConstantPool.GetInt32(63836)] = (Keys)A.ConstantPool.GetInt32(63840);
			modifierKeys[A.ConstantPool.GetInt32(63844)] = (Keys)A.ConstantPool.GetInt32(63848);
			modifierKeys[A.ConstantPool.GetInt32(63852)] = (Keys)A.ConstantPool.GetInt32(63856);
			// Reset each frame so a modifier released since the last frame is not carried over.
			this.modifierKey = (Keys)A.ConstantPool.GetInt32(63860);
			// The first modifier in array order that is currently held wins, even if several are
			// down.
			for (int i = A.ConstantPool.GetInt32(63864); i < modifierKeys.Length; i += A.ConstantPool.GetInt32(63868))
			{
				Keys modifier = modifierKeys[i];
				if (pressedKeys.Contains(modifier))
				{
					this.modifierKey = modifier;
					break;
				}
			}
			for (int j = A.ConstantPool.GetInt32(63872); j < pressedKeys.Length; j += A.ConstantPool.GetInt32(63888))
			{
				Keys pressedKey = pressedKeys[j];
				// Modifier keys are skipped, so holding only a modifier keeps the dialog open and
				// waiting.
				if (!modifierKeys.Contains(pressedKey))
				{
					// This one key does not get bound; it closes the dialog with a fixed pair
					// instead.
					if ((int)pressedKey == A.ConstantPool.GetInt32(63876))
					{
						this.newKeys = new Tuple<Keys, Keys>((Keys)A.ConstantPool.GetInt32(63880), (Keys)A.ConstantPool.GetInt32(63884));
						this.Close();
						return;
					}
					// With no modifier the tuple is (key, None), which the Closing handler treats
					// as a single-key binding; otherwise the modifier goes first, e.g. (modifier,
					// key).
					if (this.modifierKey == Keys.None)
					{
						this.newKeys = new Tuple<Keys, Keys>(pressedKey, this.modifierKey);
					}
					else
					{
						this.newKeys = new Tuple<Keys, Keys>(this.modifierKey, pressedKey);
					}
					this.Close();
					return;
				}
			}
		}
	}
}
