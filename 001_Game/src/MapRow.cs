/*
 * Holds one row's cells in a fixed-size array whose slots start at their default value until
 * filled through Columns.
 */
namespace Game
{
	public sealed class MapRow
	{
		private MapCell[] m_columns;

		public MapCell[] Columns
		{
			get
			{
				return this.m_columns;
			}
		}

		public MapRow(int capacity)
		{
			this.m_columns = new MapCell[capacity];
		}
	}
}
