/*
 * Holds a level's rows in a fixed-size array whose slots start at their default value until filled
 * through Rows.
 */
namespace Game
{
	public sealed class Level
	{
		private MapRow[] m_rows;

		public MapRow[] Rows
		{
			get
			{
				return this.m_rows;
			}
		}

		public Level(int capacity)
		{
			this.m_rows = new MapRow[capacity];
		}
	}
}
