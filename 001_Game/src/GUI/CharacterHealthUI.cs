/*
 * Shows a character's health as a vertical stack of multi-line labels: torso, head, legs, right
 * arm and left arm status, then the ailment text. Any text that comes back null gets no label.
 * Each label is placed under the one before it and follows that label when it moves or resizes.
 * When every text is null, one fallback label is built from a pooled format string and the
 * character's name.
 */
using GameLibrary;
using Game.GUI.Controls;
using Microsoft.Xna.Framework.Graphics;

namespace Game.GUI
{
	/// <summary>
	/// Displays a character's health.
	/// </summary>
	public sealed class CharacterHealthUI : TabbedWindowPanel
	{
		private Character character;

		public CharacterHealthUI(Manager manager, Character character)
			: base(manager)
		{
			this.character = character;
		}

		public override void SetupPanel()
		{
			// The last label added; it stays null until some text is shown, which later selects
			// the fallback label.
			Control prev = null;

			string head, torso, leftArm, rightArm, legs;
			character.Body.SectionStatusText(out head, out torso, out leftArm, out rightArm,
			                                 out legs);
			// Labels are stacked torso, head, legs, right arm, left arm, which is not the order of
			// the out parameters.
			if(torso != null)
			{
				Label lbl = CreateLabel(torso, prev);

				Add(lbl);
				prev = lbl;
			}
			if(head != null)
			{
				Label lbl = CreateLabel(head, prev);

				Add(lbl);
				prev = lbl;
			}
			if(legs != null)
			{
				Label lbl = CreateLabel(legs, prev);

				Add(lbl);
				prev = lbl;
			}
			if(rightArm != null)
			{
				Label lbl = CreateLabel(rightArm, prev);

				Add(lbl);
				prev = lbl;
			}
			if(leftArm != null)
			{
				Label lbl = CreateLabel(leftArm, prev);

				Add(lbl);
				prev = lbl;
			}
			string ailment = character.Body.AilmentText();
			if(ailment != null)
			{
				Label lbl = CreateLabel(ailment, prev);

				Add(lbl);
				prev = lbl;
			}
			// Reached only when all five section texts and the ailment text were null.
			if(prev == null)
			{
				// With a unique name, heName is just Name(); otherwise the pooled prefix goes in
				// front of it.
				string heName = "";
				// Only a creature without a unique name gets the prefix before its name, as in
				// Body.AilmentText.
				if(!character.HasUniqueName())
					heName = A.StringPool.GetString(10863);
				heName += character.Name();
				// prev is null here, so the label keeps the top-margin position.
				Label lbl = CreateLabel(string.Format(
					A.StringPool.GetString(155), heName),
				                               prev);

				Add(lbl);
			}
		}

		public override void OnActivate()
		{

		}

		private Label CreateLabel(string labelText, GUI.Controls.Control prev)
		{
			MultilineLabel lbl = new MultilineLabel(Manager);

			lbl.Init();
			lbl.Margins = new Margins(4, 4, 4, 4);
			lbl.Left = lbl.Margins.Left;
			lbl.Top = lbl.Margins.Top;
			lbl.Anchor = Anchors.Left | Anchors.Top | Anchors.Right;
			lbl.Text = labelText;
			lbl.Alignment = Alignment.TopLeft;
			// Fills the panel's client width less the label's left margin.
			lbl.Width = Width - ClientMargins.Horizontal - lbl.Margins.Left;
			if(prev != null)
			{
				// Example: prev has Top 4, Height 30 and bottom margin 4, and this label has top
				// margin 4, so Top = 4 + 4 + 30 + 4 = 42.
				lbl.Top = lbl.Top + prev.Top + prev.Height + prev.Margins.Bottom;
				// Both handlers recompute the same position as above, so the label stays directly
				// under prev when prev moves or changes height.
				prev.Move += delegate(object sender, MoveEventArgs e) {
					lbl.Top = prev.Top + prev.Height + prev.Margins.Bottom +
					                     lbl.Margins.Top;
				};
				prev.Resize += delegate(object sender, ResizeEventArgs e) {
					lbl.Top = prev.Top + prev.Height + prev.Margins.Bottom +
					                     lbl.Margins.Top;
				};
			}

			return lbl;
		}
	}
}
