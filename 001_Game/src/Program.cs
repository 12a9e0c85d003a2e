/*
 * Entry point: runs the single game instance, disposing it once Run returns.
 */
namespace Game
{
	public static class Program
	{
		public static void Main()
		{
			using (GnomanEmpire game = GnomanEmpire.Instance)
			{
				game.Run();
			}
		}
	}
}
