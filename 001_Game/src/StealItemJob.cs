/*
 * Job whose completion looks up the character's faction through the AI director and asks whether
 * the character is stealing an item; if so, the character leaves the region. With no faction, only
 * the base completion runs.
 */
namespace Game {
public sealed class StealItemJob : Job
{
	public StealItemJob(Microsoft.Xna.Framework.Vector3 position) : base((GameLibrary.JobType)A.ConstantPool.GetInt32(67460), position, A.ConstantPool.GetInt32(67464) != 0, A.ConstantPool.GetSingle(67468), A.ConstantPool.GetInt32(67472), null, A.ConstantPool.GetInt32(67476) != 0)
	{
	}
	public StealItemJob(System.IO.BinaryReader reader) : base(reader)
	{
		MapCell cell = GnomanEmpire.Instance.Map.GetCell(this.Position);
		if (cell.ProposedJob == this)
		{
			cell.ProposedJob = null;
		}
	}
	/// <summary>
	/// Returns a fixed pooled flag, whatever the character or dt.
	/// </summary>
	public override bool Progress(Character character, float dt)
	{
		return A.ConstantPool.GetInt32(67456) != 0;
	}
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
