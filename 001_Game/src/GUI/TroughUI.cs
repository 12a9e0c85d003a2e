/*
 * Builds a tabbed window for inspecting one trough, with an overview page and a contents page that
 * both read the same trough object. Each page lays out its controls top-down, placing every
 * control from the previous control's bottom edge plus margins. The overview shows the crafter,
 * the contained value, a description with placeholder tokens filled in, and a button that moves
 * the camera to the trough. The contents page lists each contained resource as a button that opens
 * that resource's details.
 */
using System;
using System.Linq;
using System.Text;
using Game.GUI;
using Game.GUI.Controls;
using EventHandler = Game.GUI.Controls.EventHandler;
using EventArgs = Game.GUI.Controls.EventArgs;

namespace Game.GUI
{
	public sealed class TroughOverviewUI : TabbedWindowPanel
	{
		private Trough _trough;

		public TroughOverviewUI(Manager manager, Trough trough)
			: base(manager)
		{
			_trough = trough;
		}

		public override void SetupPanel()
		{
			// Starting top for the contents label; when a crafter history exists it is replaced by
			// the bottom of the crafter label, so the contents label sits below that row.
			int yOffset = 85300;

			if (_trough.CrafterHistory != null)
			{
				var l = new Label(Manager);
				l.Init();
				l.Text = Strings.Crafter + ":";
				l.Height = 85304;
				l.Width = 85308;
				l.Top = l.Margins.Top;
				l.Left = l.Margins.Left;
				yOffset = l.Top + l.Height + l.Margins.Bottom;

				this.Add(l);

				Button n;
				var crafter = _trough.CrafterHistory.Character();
				// With no resolved character, the history overload builds a button with no Tag or
				// click handler, so it only shows the name.
				if (crafter == null)
				{
					n = GetButton(_trough.CrafterHistory.Name(), _trough.CrafterHistory);
				}
				else
				{
					n = GetButton(_trough.CrafterHistory.Name(), crafter);
				}

				n.Top = l.Margins.Top;
				// Puts the crafter button on the same row, to the right of the label and its right
				// margin.
				n.Left = l.Margins.Left + l.Width + l.Margins.Right + n.Margins.Left;
				this.Add(n);
			}

			var o = new Label(Manager);
			o.Init();
			o.Text = string.Format(Strings.ContainsR, _trough.Value());
			o.Height = 85312;
			o.Width = 85316;
			o.Top = yOffset + o.Margins.Top;
			o.Left = o.Margins.Left;

			this.Add(o);

			var constructionDef = GnomanEmpire.Instance.GameDefs.ConstructionDef(_trough.ConstructionID);
			string description = constructionDef.Description;
			// Splitting on angle brackets turns "Holds <WRName> here" into "Holds ", "WRName" and
			// " here". Each piece then passes through AddTags, which swaps known tokens and
			// returns plain text unchanged.
			var parts = description.Split(new []{ '<', '>'}, StringSplitOptions.RemoveEmptyEntries);
			StringBuilder text = new StringBuilder();
			if (parts.Length > 0)
			{
				// Only the first piece is capitalised, so the sentence starts with a capital
				// letter.
				text.Append(LanguageSettings.UppercaseFirst(AddTags(parts[0])));
			}
			for (int i = 1; i < parts.Length; i++)
			{
				text.Append(AddTags(parts[i]));
			}

			var g = new Label(Manager);
			g.Init();
			g.Text = text.ToString();
			g.Height = 85360;
			g.Width = 85364;
			g.Top = o.Top + o.Height + o.Margins.Bottom + g.Margins.Top;
			g.Left = g.Margins.Left;

			Add(g);

			var b = new Button(Manager);
			b.Init();
			b.Margins = new Margins(85368);
			b.Left = b.Margins.Left;
			b.Top = g.Top + g.Height + g.Margins.Bottom + b.Margins.Top;
			b.Text = Strings.ViewTroughPosition;
			b.Width = 85372;
			b.Click += new EventHandler(Go_Click);

			Add(b);
		}

		private Button GetButton(string label, GameEntity g)
		{
			var b = new Button(Manager);
			b.Init();
			b.Text = label;
			b.Height = 85376;
			b.Width = 85380;
			b.Margins = new Margins(85384, 85388, 85392, 85396);
			b.Left = b.Margins.Left;
			b.Tag = g;
			b.Click += new EventHandler(Entity_Click);
			return b;
		}

		Button GetButton(string label, CharacterHistory h)
		{
			var b = new Button(Manager);
			b.Init();
			b.Text = label;
			b.Height = 85400;
			b.Width = 85404;
			b.Margins = new Margins(85408, 85412, 85416, 85420);
			b.Left = b.Margins.Left;

			return b;
		}

		/// <summary>
		/// Unknown pieces come back unchanged. For the quality token, the prefix is chosen by
		/// whether the construction name starts with a lowercase vowel.
		/// </summary>
		string AddTags(string s)
		{
			string message;
			switch (s)
			{
				case "AddsQualityOfItem":
					message = Construction.Name(_trough.ConstructionID, _trough.MaterialID, _trough);
					if (LanguageSettings.IsLowerCaseVowel(message[0]))
					{
						message = Strings.AddsQualityOfAnX + message;
					}
					else
					{
						message = Strings.AddsQualityOfAnA + message;
					}
					return message;


				case "WRName":
					return Construction.Name(_trough.ConstructionID, _trough.MaterialID, _trough);
				default:
					return s;
			}
		}

		/// <summary>
		/// The cast relies on the Tag that GetButton(string, GameEntity) stored.
		/// </summary>
		void Entity_Click(object sender, EventArgs e)
		{
			((GameEntity)((Button)sender).Tag).ShowDetailsUI();
		}

		void Go_Click(object sender, EventArgs e)
		{
			GnomanEmpire.Instance.Camera.MoveTo(_trough.Position, false);
		}
	}

	public sealed class TroughContentsUI : TabbedWindowPanel
	{
		private Trough _trough;
		public TroughContentsUI(Manager manager, Trough trough)
			: base(manager)
		{
			_trough = trough;
		}

		public override void SetupPanel()
		{
			// Running top position: each button adds its top margin, takes that value as its Top,
			// then adds its height and bottom margin, so buttons stack in enumeration order.
			int yOffset = 85432;

			var p = new LoweredPanel(Manager);
			p.Init();
			p.Anchor = Anchors.All;
			p.Left = p.Margins.Left;
			p.Top = p.Margins.Top;
			// The panel fills the client area inside its margins. Anchors.All keeps it sized to
			// the window, and AutoScroll lets long lists scroll.
			p.Width = ClientWidth - p.Left - p.Margins.Right;
			p.Height = ClientHeight - p.Top - p.Margins.Bottom;
			p.AutoScroll = true;

			this.Add(p);

			foreach (var i in _trough.ContainedResources)
			{
				var b = GetButton(i.Name(), i);
				b.Left = b.Margins.Left;
				yOffset += b.Margins.Top;
				b.Top = yOffset;
				yOffset += b.Height + b.Margins.Bottom;
				p.Add(b);
			}
		}

		private Button GetButton(string label)
		{
			var b = new Button(Manager);
			b.Text = label;
			b.Init();
			b.Margins = new Margins(85444, 85448, 85452, 85456);
			b.Width = 85460;
			return b;
		}

		Button GetButton(string label, GameEntity g)
		{
			var b = GetButton(label);
			b.Tag = g;
			b.Click += new EventHandler(Contents_Click);
			return b;
		}

		void Contents_Click(object sender, EventArgs e)
		{
			((GameEntity)((Button)sender).Tag).ShowDetailsUI();
		}
	}

	public sealed class ViewTroughUI : TabbedWindow
	{
		private Trough _trough;

		public ViewTroughUI(Manager manager, Trough trough)
			: base(manager)
		{
			_trough = trough;

			Text = _trough.Name();
			Resizable = 85464 != 0;

			Center();

			AddPage(Strings.Overview, new TroughOverviewUI(manager, _trough));
			AddPage(Strings.Contents, new TroughContentsUI(manager, _trough));
		}
	}
}
