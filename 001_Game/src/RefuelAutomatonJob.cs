/*
 * A refuel job bound to an automaton, whose position follows that automaton. On completion every
 * claimed fuel item is taken off its cell and out of fortress stock, then added to the automaton.
 * The automaton is saved by entity ID after the base state and looked up again on load.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;
using Game.GUI;
namespace Game
{
	public sealed class RefuelAutomatonJob : Job
	{
		private Automaton mAutomaton;
		public RefuelAutomatonJob(Vector3 position, Automaton automaton) : base(JobType.RefuelAutomaton, position, false, 1, 1, null, true)
		{
			this.mAutomaton = automaton;
		}
		public RefuelAutomatonJob(BinaryReader reader) : base(reader)
		{
			this.mAutomaton = (GnomanEmpire.Instance.EntityManager.Entity(reader.ReadUInt32()) as Automaton);
			// Loading clears this job from its cell's ProposedJob slot if it is recorded there.
			MapCell mapCell = GnomanEmpire.Instance.Map.GetCell(this.mPosition);
			if (mapCell.ProposedJob == this)
			{
				mapCell.ProposedJob = null;
			}
		}
		public Automaton Automaton
		{
			get
			{
				return this.mAutomaton;
			}
		}
		/// <summary>
		/// Tracks the automaton as it moves, falling back to the stored position only when no
		/// automaton is set.
		/// </summary>
		public override Vector3 Position
		{
			get
			{
				if (this.Automaton != null)
				{
					return this.Automaton.Position;
				}
				return base.Position;
			}
		}
		/// <summary>
		/// False when the automaton did not resolve on load or reports itself invalid.
		/// </summary>
		public bool ValidAutomaton()
		{
			return this.Automaton != null && this.Automaton.IsValid();
		}
		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);
			writer.Write(this.mAutomaton.ID);
		}
		public override void Complete(Character character)
		{
			base.Complete(character);
			Fortress fortress = GnomanEmpire.Instance.Fortress;
			foreach (Item fuel in this.ClaimedComponents)
			{
				fuel.Cell().RemoveObject(fuel);
				fortress.RemoveItem(fuel);
				this.Automaton.AddFuel(fuel);
			}
		}
	}
}
