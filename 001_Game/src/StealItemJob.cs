namespace Game {
public sealed class StealItemJob : Job
{
	public StealItemJob(Microsoft.Xna.Framework.Vector3 position) : base((GameLibrary.JobType)A.c06e20ef4ff40d34b3efb1fbaea234a1b.ce712b56bdc0366b254182b3172155410(67460), position, A.c06e20ef4ff40d34b3efb1fbaea234a1b.ce712b56bdc0366b254182b3172155410(67464) != 0, A.c06e20ef4ff40d34b3efb1fbaea234a1b.c4d14004e36fb94c7a25cae5c71e848e5(67468), A.c06e20ef4ff40d34b3efb1fbaea234a1b.ce712b56bdc0366b254182b3172155410(67472), null, A.c06e20ef4ff40d34b3efb1fbaea234a1b.ce712b56bdc0366b254182b3172155410(67476) != 0)
	{
	}
	/// <summary>
	/// After loading, the cell's proposed job is cleared when it is this job, so the job is not
	/// left sitting on the map.
	/// </summary>
	public StealItemJob(System.IO.BinaryReader reader) : base(reader)
	{
		MapCell cell = GnomanEmpire.Instance.Map.GetCell(this.Position);
		if (cell.ProposedJob == this)
		{
			cell.ProposedJob = null;
		}
	}
	public override bool Progress(Character character, float dt)
	{
		return A.c06e20ef4ff40d34b3efb1fbaea234a1b.ce712b56bdc0366b254182b3172155410(67456) != 0;
	}
	/// <summary>
	/// A character without a known faction keeps nothing; it leaves the region only when its
	/// faction accepts the stolen item.
	/// </summary>
	public override void Complete(Character character)
	{
		base.Complete(character);
		Faction faction = GnomanEmpire.Instance.World.AIDirector.Faction(character.FactionID);
		if (faction == null)
		{
			return;
		}
		if (faction.StealingItem(character))
		{
			character.LeftRegion();
		}
	}
}
}
