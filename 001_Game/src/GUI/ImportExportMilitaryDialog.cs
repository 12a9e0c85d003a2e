using Game.GUI.Controls;

namespace Game.GUI
{
	/// <summary>
	/// Import/Export combination dialog used for exporting or importing the military setup.
	/// </summary>
	public sealed class ImportExportMilitaryDialog : ImportExportProfessionDialog
	{
		public ImportExportMilitaryDialog(Manager manager)
			: base(manager, "Import Military", new ImportMilitaryDialog(manager), "Export Military", new ExportMilitaryDialog(manager))
		{
		}
	}
}
