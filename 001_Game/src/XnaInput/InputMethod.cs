namespace XnaInput
{
	/// <summary>
	/// Reads one control's state: 1 when it fires, 0 when not.
	/// </summary>
	public delegate float InputMethod();
}
