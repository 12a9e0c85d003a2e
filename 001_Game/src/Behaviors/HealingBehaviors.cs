using GameLibrary;
using Microsoft.Xna.Framework;
using Game.BehaviorTree;

namespace Game.Behaviors
{
	/// <summary>
	/// Runs only while the body reports a bandage is needed.
	/// </summary>
	public sealed class SatisfyWounds : Sequence<Character>
	{
		public SatisfyWounds()
			: base()
		{
			AddNode(new Condition<Character>(This_NeedsBandage));
			AddNode(new BandageWound());
		} // end of Constructor()

		private TaskResult This_NeedsBandage(Character character, float deltaTime)
		{
			if(character.Body.NeedsBandage())
			{
				return TaskResult.Success;
			}

			return TaskResult.Failure;
		} // end of This_NeedsBandage()
	} // end of class SatisfyWounds

	/// <summary>
	/// Self-bandaging is tried first; if it fails, the character seeks a hospital bed.
	/// </summary>
	public sealed class BandageWound : Selector<Character>
	{
		public BandageWound()
			: base()
		{
			AddNode(new BandageSelf());
			AddNode(new GetBandaged());
		} // end of Constructor()
	} // end of class BandageWound

	public sealed class GetBandaged : Sequence<Character>
	{
		public GetBandaged()
			: base()
		{
			AddNode(new LookForHospitalBed());
			AddNode(new PathToNeedGoal());
		} // end of Constructor()
	} // end of class GetBandaged

	public sealed class BandageSelf : Sequence<Character>
	{
		public BandageSelf()
			: base()
		{
			AddNode(new Condition<Character>(This_CanGrip));
			AddNode(new LookForBandage());
			AddNode(new UseBandage());
		} // end of Constructor()

		private TaskResult This_CanGrip(Character character, float deltaTime)
		{
			// Passes only while the body keeps some practical-craft ability, so one unable to work
			// with hands falls back to GetBandaged.
			if(character.Body.AbilityLevel(BodyFunction.Grip) > 0)
			{
				return TaskResult.Success;
			}

			return TaskResult.Failure;
		} // end of This_CanGrip()
	} // end of class BandageSelf

	public sealed class SeekMedicalHelp : Sequence<Character>
	{
		public SeekMedicalHelp()
			: base()
		{
			AddNode(new Condition<Character>(This_NeedsHelp));
			AddNode(new LookForHospitalBed());
			AddNode(new PathToNeedGoal());
		} // end of Constructor()

		private TaskResult This_NeedsHelp(Character character, float deltaTime)
		{
			// Check if character needs a cast
			if(character.Body.NeedsCast())
			{
				return TaskResult.Success;
			}

			// Check artificial organs
			StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;

			// Check if character needs an artificial limb
			BodySection section = character.Body.NeedsArtificialLimb();
			if(section != null)
			{
				string itemID = GnomanEmpire.Instance.GameDefs.ItemSettings.BodyPartToItemID(section.BodyPartID);
				// A missing limb counts only if a replacement item is in stock, or an install job
				// is already proposed at the current goal.
				if(stockManager.IsItemAvailable(character.Position, itemID, Map.ANY, ItemQuality.Average, false))
				{
					return TaskResult.Success;
				}
				else if(character.CurrentNeedGoal is Construction)
				{
					if(character.CurrentNeedGoal.Cell().ProposedJob is InstallLimbJob)
					{
						return TaskResult.Success;
					}
				}
			}

			// Check if character needs an artificial limb removed
			Item limbToRemove = character.Body.NeedsArtificialLimbRemoved();
			if(limbToRemove != null)
			{
				return TaskResult.Success;
			}

			return TaskResult.Failure;
		} // end of This_NeedsHelp()
	} // end of class SeekMedicalHelp

	public sealed class LookForBandage : Selector<Character>
	{
		public LookForBandage()
			: base()
		{
			AddNode(new Condition<Character>(This_HasGoalAndNeedsBandages));
			AddNode(new Action<Character>(This_FindBandages));
		} // end of Constructor()

		/// <summary>
		/// Keeps an existing bandage goal (an item, not a hospital bed); any current job is cancelled
		/// so it won't compete with the healing.
		/// </summary>
		private TaskResult This_HasGoalAndNeedsBandages(Character character, float deltaTime)
		{
			if(!(character.CurrentNeedGoal is Item) || !character.EntityHasEffect(character.CurrentNeedGoal, ItemEffectType.Heal))
			{
				return TaskResult.Failure;
			}

			if(character.Job != null)
			{
				character.CancelJob();
			}

			return TaskResult.Success;
		} // end of This_HasGoalAndNeedsBandages()

		private TaskResult This_FindBandages(Character character, float deltaTime)
		{
			// Check for nearby bandages
			if(character.FindEntity(ItemEffectType.Heal))
			{
				// Running when a bandage was found, so the selector stops here this tick.
				return TaskResult.Running;
			}

			return TaskResult.Failure;
		} // end of This_FindBandages()
	} // end of class LookForBandage

	public sealed class UseBandage : Sequence<Character>
	{
		public UseBandage()
			: base()
		{
			AddNode(new PathToBandage());
			AddNode(new FreeHandsForItem());
			AddNode(new Action<Character>(This_UseBandage));
		} // end of Constructor()

		private TaskResult This_UseBandage( Character character, float deltaTime )
		{
			// The goal is assumed to be an Item bandage set by LookForBandage.
			Item bandage = character.CurrentNeedGoal as Item;
	
			// Pretend to pick up the bandage
			character.PickupItem(bandage);

			// Use bandage (which will destroy it)
			character.HealWound(bandage);

			// Reset goal
			character.CurrentNeedGoal = null;

			return TaskResult.Success;
		} // end of This_UseBandage()
	} // end of class UseBandage

	/// <summary>
	/// Walks to the bandage that is the current goal
	/// </summary>
	public sealed class PathToBandage : Selector<Character>
	{
		public PathToBandage()
			: base()
		{
			AddNode(new Condition<Character>(IsAtOrPathingToBandage));
			AddNode(new Action<Character>(This_PathForBandage));
		} // end of Constructor()

		/// <summary>
		/// Returns running if a path to the bandage was started
		/// </summary>
		private TaskResult This_PathForBandage(Character character, float deltaTime)
		{
			// Try and walk to the bandage
			if(character.PathTo(character.CurrentNeedGoal.Position, true))
			{
				return TaskResult.Running;
			}

			return TaskResult.Failure;
		} // end of This_PathForBandage()

		/// <summary>
		/// Returns running while moving towards the bandage, success when it has been reached
		/// </summary>
		private TaskResult IsAtOrPathingToBandage(Character character, float deltaTime)
		{
			// Make sure path isn't deadend
			if(character.Pathfinder.Pathing)
			{
				// Make sure we are still moving towards the bandage
				if(character.CurrentNeedGoal.Position == character.DesiredPosition)
				{
					return TaskResult.Running;
				}

				return TaskResult.Failure;
			}

			// Check if at ending location
			if(character.AtEndPosition())
			{
				// Success only when the walk ended at the bandage; failure makes the selector
				// start a new path.
				if(character.CurrentNeedGoal.Position == character.DesiredPosition)
				{
					return TaskResult.Success;
				}
			}

			// If we can't path to it, i.e. its lost or an error somewhere then fail
			return TaskResult.Failure;
		} // end of IsAtOrPathingToBandage()
	} // end of class PathToBandage
} // end of namespace Game.Behaviors
