// Stand-in for the System.Windows.Forms members the game calls (Windows Forms does not exist on
// .NET for Linux). The desktop's primary and secondary mouse buttons are taken as not swapped.
namespace System.Windows.Forms
{
	public static class SystemInformation
	{
		public static bool MouseButtonsSwapped { get { return false; } }
	}
}
