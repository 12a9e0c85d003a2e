using GameLibrary;
using Microsoft.Xna.Framework;

#region Using Statements
using Game.BehaviorTree;
#endregion

namespace Game.Behaviors
{
	/// <summary>
	/// Bring a character.
	/// </summary>
	public sealed class GatherCharacter : Selector<Character>
	{
		public GatherCharacter()
		{
			AddNode(new Condition<Character>(hasRequiredCharacter));
			AddNode(new FindCharacter());
		}

		private TaskResult hasRequiredCharacter(Character character, float dt)
		{
			// Succeeds once the job no longer needs a companion; while one is required, the
			// selector falls through to FindCharacter.
			if (character.Job.RequiredCharacter == null)
			{
				return TaskResult.Success;
			}
			else return TaskResult.Failure;
		}
	}


	/// <summary>
	/// Go with a character to the place they will be working, if they are still alive.
	/// </summary>
	public sealed class FindCharacter : Sequence<Character>
	{
		public FindCharacter()
		{
			AddNode(new Condition<Character>(isRequiredCharacterAlive));
			AddNode(new LeadCharacter());
		}

		private TaskResult isRequiredCharacterAlive(Character character, float dt)
		{
			// A companion with no body or a dead body cannot be led, so the whole job is
			// cancelled.
			if (character.Job.RequiredCharacter.Body == null ||
				character.Job.RequiredCharacter.Body.IsDead)
			{
				character.CancelJob();
				return TaskResult.Failure;
			}
			return TaskResult.Success;
		}
	}

	/// <summary>
	/// Lead a character to the place they will be working.
	/// </summary>
	public sealed class LeadCharacter : Selector<Character>
	{
		public LeadCharacter()
		{
			AddNode(new Condition<Character>(isWithinRange));
			AddNode(new PathToCharacter());
		}

		private TaskResult isWithinRange(Character character, float dt)
		{
			// Distance is compared squared to avoid a square root; within range the leading step
			// succeeds, otherwise pathing continues.
			if ((character.Position - character.Job.RequiredCharacter.Position).LengthSquared() <= 2)
			{
				return TaskResult.Success;
			}
			return TaskResult.Failure;
		}
	}
}
