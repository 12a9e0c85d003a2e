namespace Game.Common
{
	/// <summary>
	/// A def that holds one string, such as the content root or the window title.
	/// </summary>
	public sealed class DefString
	{
		public DefString(string value)
		{
			Value = value;
		}

		public string Value { get; private set; }
	}
}
