namespace Game {
public sealed class LeaveRegionJob : Job
{
	public LeaveRegionJob(Microsoft.Xna.Framework.Vector3 position)
		: base((GameLibrary.JobType)A.c06e20ef4ff40d34b3efb1fbaea234a1b.ce712b56bdc0366b254182b3172155410(67436), position, A.c06e20ef4ff40d34b3efb1fbaea234a1b.ce712b56bdc0366b254182b3172155410(67440) != 0, A.c06e20ef4ff40d34b3efb1fbaea234a1b.c4d14004e36fb94c7a25cae5c71e848e5(67444), A.c06e20ef4ff40d34b3efb1fbaea234a1b.ce712b56bdc0366b254182b3172155410(67448), null, A.c06e20ef4ff40d34b3efb1fbaea234a1b.ce712b56bdc0366b254182b3172155410(67452) != 0)
	{
	}
	/// <summary>
	/// After loading, a cell that still proposes this job is cleared so the job is not offered
	/// twice.
	/// </summary>
	public LeaveRegionJob(System.IO.BinaryReader reader) : base(reader)
	{
		MapCell cell = GnomanEmpire.Instance.Map.GetCell(this.Position);
		if (cell.ProposedJob == this)
		{
			cell.ProposedJob = null;
		}
	}
	public override bool Progress(Character character, float dt)
	{
		return A.c06e20ef4ff40d34b3efb1fbaea234a1b.ce712b56bdc0366b254182b3172155410(67432) != 0;
	}
	/// <summary>
	/// The character leaves the region only after the base completion has run.
	/// </summary>
	public override void Complete(Character character)
	{
		base.Complete(character);
		character.LeftRegion();
	}
}
}
