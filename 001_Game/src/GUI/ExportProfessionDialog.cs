/*
 * Builds the export page: a prompt label, a filename text box prefilled with a default name, and
 * Export and Cancel buttons, each placed below or beside the previous control using its margins.
 * Export first strips characters the file system rejects. If anything was removed, it only writes
 * the cleaned name back into the box so the user can see it. A second click with an unchanged,
 * non-empty name exports the professions and pops the window off the menu stack.
 */
using System;
using System.Linq;
using Game.GUI.Controls;

namespace Game.GUI
{
	/// <summary>
	/// Accepts the filename and export directory for profession export
	/// </summary>
	public sealed class ExportProfessionDialog : TabbedWindowPanel
	{
		public ExportProfessionDialog( Manager manager ) : base( manager ) { }

		public override void SetupPanel()
		{
			//	Header
			var	label = new Game.GUI.Controls.Label( Manager );
			label.Init();
			label.Top = label.Margins.Top;
			label.Left = label.Margins.Left;
			label.Text = "Please enter a filename for your exported professions:";
			label.Width = ClientWidth - label.Margins.Horizontal;

			Add( label );

			//	Filename Input
			var	filenameEntry = new Game.GUI.Controls.TextBox( Manager );
			filenameEntry.Init();
			filenameEntry.Top = label.Top + label.Height;
			filenameEntry.Left = filenameEntry.Margins.Left;
			filenameEntry.Width = ClientWidth - filenameEntry.Left - filenameEntry.Margins.Right;
			filenameEntry.Text = "Professions.xml";

			Add( filenameEntry );

			//	Export
			var	saveButton = new Game.GUI.Controls.Button( Manager );
			// Places the buttons 20 pixels below the text box, beyond both controls' margins.
			saveButton.Top = filenameEntry.Top + filenameEntry.Height + filenameEntry.Margins.Bottom + saveButton.Margins.Top + 20;
			saveButton.Left = saveButton.Margins.Left;
			saveButton.Text = "Export";
			saveButton.Click += ( sender, args ) =>
				{
					var	newName = MakeValidFileName( filenameEntry.Text );

					// Example: typing "a/b.xml" gives "ab.xml". The box is updated and the click
					// ends here, so nothing is written until the user clicks again.
					if ( filenameEntry.Text != newName )
					{
						filenameEntry.Text = newName;
						return;
					}

					// An empty name is ignored and leaves the dialog open, including one made only
					// of invalid characters that has just been cleared.
					if ( filenameEntry.Text == "" )
						return;

					GnomanEmpire.Instance.Fortress.ExportProfessions( filenameEntry.Text );
					
					GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow();
				};

			Add( saveButton );

			//	Cancel
			var	cancelButton = new Game.GUI.Controls.Button( Manager );
			cancelButton.Top = saveButton.Top;
			cancelButton.Left = saveButton.Left + saveButton.Width + saveButton.Margins.Right + cancelButton.Margins.Left;
			cancelButton.Text = "Cancel";
			cancelButton.Click += ( sender, args ) =>
				{
					GnomanEmpire.Instance.GuiManager.MenuStack.PopWindow();
				};

			Add( cancelButton );
		}
		/// <summary>
		/// Folds over the platform's invalid filename characters, deleting every occurrence of each
		/// one from the running string in turn.
		/// </summary>
		static string MakeValidFileName( string name )
		{
			char[]	invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
			return invalidFileNameChars.Aggregate( name, ( cumulative, invalidChar ) => cumulative.Replace( invalidChar.ToString(), "" ) );
		}
	}
}
