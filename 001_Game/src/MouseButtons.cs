namespace Game
{
	/// <summary>
	/// Mouse buttons the game asks about; the values equal XnaInput.MouseHelper.Button.
	/// </summary>
	public enum MouseButtons
	{
		Left,
		Right,
		Middle,
	}
}
