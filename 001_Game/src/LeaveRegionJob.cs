/*
 * Job whose completion runs the base completion and then makes the completing character leave the
 * region; its job type, flags and numeric settings all come from A.ConstantPool.
 */
namespace Game {
public sealed class LeaveRegionJob : Job
{
	public LeaveRegionJob(Microsoft.Xna.Framework.Vector3 position)
		: base((GameLibrary.JobType)A.ConstantPool.GetInt32(67436), position, A.ConstantPool.GetInt32(67440) != 0, A.ConstantPool.GetSingle(67444), A.ConstantPool.GetInt32(67448), null, A.ConstantPool.GetInt32(67452) != 0)
	{
	}
	public LeaveRegionJob(System.IO.BinaryReader reader) : base(reader)
	{
		MapCell cell = GnomanEmpire.Instance.Map.GetCell(this.Position);
		if (cell.ProposedJob == this)
		{
			cell.ProposedJob = null;
		}
	}
	/// <summary>
	/// The result ignores both the character and dt and is a fixed flag from A.ConstantPool.
	/// </summary>
	public override bool Progress(Character character, float dt)
	{
		return A.ConstantPool.GetInt32(67432) != 0;
	}
	public override void Complete(Character character)
	{
		base.Complete(character);
		character.LeftRegion();
	}
}
}
