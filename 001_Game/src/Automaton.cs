/*
 * Models a fuel-driven construct built around a core item. It counts whole fuel units plus a
 * countdown on the unit being burned, asks for more fuel as units run out, and hands its parts
 * back to the fortress when killed or taken apart. BurnFuel drains the countdown and, through
 * RemoveFuel, swaps in the next unit, while AddFuel, the fuel search and the refuel job refill it.
 * The core is held as an object at run time but saved as an ID, so a loaded automaton has no core
 * until OnSerializationComplete resolves it. Killed and Disassemble both scatter the core's
 * component items, destroy the core, record the death and delete the entity.
 */
#region USINGZ

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.IO;
using System.Linq;
using GameLibrary;

#endregion USINGZ

namespace Game
{
	/// <summary>
	/// A Character powered by fuel units, each worth 300 of the time passed to BurnFuel; a newly
	/// built one starts with 5 units plus a full countdown.
	/// </summary>
	public sealed class Automaton : Character
	{
		/// <summary>
		/// The built item the automaton is made from; its History.Components are the parts handed
		/// back on death or disassembly, and its Value stands in for the automaton's.
		/// </summary>
		private Item _Core;
		/// <summary>
		/// Holds the core's entity ID only between the loading constructor and
		/// OnSerializationComplete; Serialize writes _Core.ID instead.
		/// </summary>
		private uint _CoreID;
		/// <summary>
		/// Whole fuel units in reserve, not counting the one being burned.
		/// </summary>
		private int _FuelAmount;
		/// <summary>
		/// Time left on the unit being burned; RemoveFuel adds 300 for each unit it consumes.
		/// </summary>
		private float _FuelTimeLeftOnCurrentFuel;
		private bool _RequestedDisassemble;

		public Automaton(Vector3 position, Item automatonPart, GameLibrary.RaceClassDef raceClass, uint factionID)
			: base(position, raceClass, factionID)
		{
			_Core = automatonPart;
			_Core.Parent = this;
			_Core.Claim(this);

			_FuelAmount = 5;
			_FuelTimeLeftOnCurrentFuel = 300f;
			_RequestedDisassemble = false;
		}

		public Automaton(System.IO.BinaryReader reader, GameEntityManager entMan)
			: base(reader, entMan)
		{
			// Fields are read in the same order Serialize writes them, after the base data; _Core
			// stays null until OnSerializationComplete looks this ID up.
			_CoreID = reader.ReadUInt32();
			_FuelAmount = reader.ReadInt32();
			_FuelTimeLeftOnCurrentFuel = reader.ReadSingle();

			// The disassemble flag is read only from saves of version 20 or later; older saves
			// load as not requested.
			if (GnomanEmpire.Instance.LoadingSaveVersion >= 20)
				_RequestedDisassemble = reader.ReadBoolean();
			else
				_RequestedDisassemble = false;
		}

		public int Fuel
		{
			get { return _FuelAmount; }
		}

		public override void OnSerializationComplete()
		{
			base.OnSerializationComplete();

            // Get the core
            GameEntityManager entityMan = GnomanEmpire.Instance.EntityManager;

			// The lookup needs the core entity to be registered with the entity manager already; a
			// missing or non-Item entity leaves _Core null.
			_Core = entityMan.Entity(_CoreID) as Item;

			// For saves before version 18 the core is parented, claimed and added to the fortress
			// here.
			if (GnomanEmpire.Instance.LoadingSaveVersion < 18)
			{
				_Core.Parent = this;
				_Core.Claim(this);
				GnomanEmpire.Instance.Fortress.AddItem(_Core);
			}

			// For saves before version 19 the core's quality is reset to Average, with the core
			// taken out of the fortress before the change and added back after it.
			if (GnomanEmpire.Instance.LoadingSaveVersion < 19)
			{
				Fortress fort = GnomanEmpire.Instance.Fortress;

				fort.RemoveItem(_Core);
				_Core.Quality = ItemQuality.Average;
				fort.AddItem(_Core);
			}
		}

		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);

			// Writes _Core.ID, so _Core must be set; the write order must match the loading
			// constructor.
			writer.Write(_Core.ID);
			writer.Write(_FuelAmount);
			writer.Write(_FuelTimeLeftOnCurrentFuel);
			writer.Write(_RequestedDisassemble);

		}

		public override void OnSpawn()
		{
			base.OnSpawn();

			// An automaton that spawns with no fuel at all posts a refuel job straight away.
			CheckFuelLevel();
		}

		public override Int32 TypeID()
		{
			return (Int32)GameEntityType.Automaton;
		}

		/// <summary>
		/// Powered while any whole unit remains or the current countdown is above zero; only both
		/// at zero counts as unpowered.
		/// </summary>
		public bool IsPowered()
		{
			if (_FuelAmount > 0)
				return true;

			if (_FuelTimeLeftOnCurrentFuel > 0f)
				return true;

			return false;
		}

		/// <summary>
		/// True only at exactly one unit; zero units reports false here even though it is lower.
		/// </summary>
		public bool IsLowPower()
		{
			if (_FuelAmount == 1)
				return true;

			return false;
		}

		/// <summary>
		/// Counts the partial unit as a fraction of 300 and divides by 5 units: with 2 units and
		/// 150 left that is (2 + 0.5) / 5 = 0.5.
		/// </summary>
		public float FuelPercent()
		{
			return (_FuelAmount + (_FuelTimeLeftOnCurrentFuel / 300f)) / 5f;
		}

		public void BurnFuel(float dt)
		{
			_FuelTimeLeftOnCurrentFuel -= dt;
			// Once the countdown drops below zero RemoveFuel swaps in the next unit.
			if (_FuelTimeLeftOnCurrentFuel < 0.0f)
				RemoveFuel();
		}

		/// <summary>
		/// With no whole unit left the countdown is clamped to 0 and the count is left as is;
		/// CheckFuelLevel then posts a refuel job if IsPowered is false.
		/// </summary>
		private void RemoveFuel()
		{
			if (_FuelAmount <= 0)
			{
				_FuelTimeLeftOnCurrentFuel = 0f;

				// Add a refuel job
				CheckFuelLevel();
				return;
			}

			// The 300 is added to the remaining time rather than set, so overdraw is carried: a
			// countdown at -2 becomes 298.
			_FuelAmount -= 1;
			_FuelTimeLeftOnCurrentFuel += 300f;

			// Below 5 units the automaton tries to fetch more fuel itself.
			if (_FuelAmount < 5)
				FindClosestFuelAndRefuel();
		}

		public void AddFuel(Item fuel)
		{
			if (fuel == null)
				return;

			AutomatonSettings settings = GnomanEmpire.Instance.GameDefs.AutomatonSettings;

			// Items other than the configured fuel item are ignored and not consumed.
			if (fuel.ItemID != settings.FuelItemID)
				return;

			// The fuel item is destroyed and the count rises by one with no upper limit checked
			// here; while still under 5 it looks for another.
			fuel.Destroy();
			_FuelAmount += 1;

			if (_FuelAmount < 5)
				FindClosestFuelAndRefuel();
		}

		/// <summary>
		/// Acts only at exactly one unit left, as IsLowPower defines it.
		/// </summary>
		public void FindFuelIfLow()
		{
			if (!IsLowPower())
				return;

			FindClosestFuelAndRefuel();
		}

		private void FindClosestFuelAndRefuel()
		{
			// Does nothing while another need goal is set, so a current errand is not replaced.
			if (CurrentNeedGoal != null)
				return;

			AutomatonSettings settings = GnomanEmpire.Instance.GameDefs.AutomatonSettings;

			// Searches the stock for the nearest fuel item of any material; if TryToUseItem does
			// not take it nothing more happens, and a later RemoveFuel or AddFuel tries again.
			Item fuel = GnomanEmpire.Instance.Fortress.StockManager.FindClosestItem(Position, settings.FuelItemID, Map.ANY, ItemQuality.Poor, true, false, false);
			if (TryToUseItem(fuel))
				return;
		}

		private void CheckFuelLevel()
		{
			if (IsPowered())
				return;

			// A job is posted only when IsPowered is false; it requires one fuel item of any
			// material and names this automaton, which PrepareForDeletion uses to find it again.
			AutomatonSettings settings = GnomanEmpire.Instance.GameDefs.AutomatonSettings;

			RefuelAutomatonJob job = new RefuelAutomatonJob(Position, this);
			job.RequiredComponents.Add(new JobComponent(settings.FuelItemID, Map.ANY));

			GnomanEmpire.Instance.Fortress.JobBoard.AddJob(job);
		}

		public bool FindEngineerShop()
		{
			AutomatonSettings settings = GnomanEmpire.Instance.GameDefs.AutomatonSettings;

			// Repair workshops are sorted nearest first by the biased squared distance to their
			// component position, so the first reachable, unsuspended one wins.
			var shops = GnomanEmpire.Instance.Fortress.Workshops
							.Where((ws) => ws.WorkshopID == settings.RepairWorkshopID)
							.OrderBy((ws) => Map.DistanceSquaredWithBias(Position, ws.ComponentsPos())).ToList();

			foreach (Workshop ws in shops)
			{
				if (ws.Suspended)
					continue;
				
				if (CanReach(ws.ComponentsPos(), true))
				{
					// Setting CurrentNeedGoal also makes FindClosestFuelAndRefuel skip its search
					// until the goal is cleared.
					CurrentNeedGoal = ws;
					return true;
				}
			}

			return false;
		}

		public override BodyPartItem Killed()
		{
			List<BodyPart> allIntegratedParts = new List<BodyPart>();
			// The first integrated part is the core, so an empty list means there is nothing to
			// salvage.
			Body.GetBodyPartsWithFuction(BodyFunction.InternalOrgan, ref allIntegratedParts);

			if (allIntegratedParts.Count == 0)
				return null;

			// Returns before any salvage when the faction is gone or already lists this ID among
			// its deceased.
			Faction faction = GnomanEmpire.Instance.World.AIDirector.Faction(FactionID);
			if (faction == null || faction.DeceasedMembers.ContainsKey(ID))
				return null;

			// Blunt damage on the first integrated part decides the fate of core components: at
			// 0.5 or more each is replaced by a new AutomatonCore item at the automaton's
			// position.
			float damageAmount = allIntegratedParts[0].DamageLevel(DamageType.Blunt);

			Fortress fort = GnomanEmpire.Instance.Fortress;
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;

			foreach (Item item in _Core.History.Components)
			{
				item.Parent = null;
				if (gameDefs.IsGolemOrAutomatonCore(item.ItemID) && damageAmount >= 0.50f)
				{
					AutomatonCore core = new AutomatonCore(Position, item.MaterialID, this);
					fort.CreateItem(core);
					item.Destroy();
					continue;
				}

				// Every other component, including a core when damage is below 0.5, has an 80%
				// chance to drop at the position and is destroyed otherwise.
				if (GnomanEmpire.Instance.Rand.NextDouble() <= 0.80)
				{
					item.MoveTo(Position);
					fort.AddItem(item);					
				}
				else
				{
					item.Destroy();
				}
			}

			// The component list is cleared before the core is destroyed, then the death is
			// recorded and the entity deleted; the method always returns null, so no body part
			// item comes from it.
			_Core.History.Components.Clear();
			_Core.Destroy();
			faction.MemberDied(this);

			LeaveCombat();

			GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
			return null;
		}

		public void Disassemble()
		{
            Faction faction = GnomanEmpire.Instance.World.AIDirector.Faction(FactionID);
            if (faction == null || faction.DeceasedMembers.ContainsKey(ID))
                return;

			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			Fortress fort = GnomanEmpire.Instance.Fortress;

			foreach (Item item in _Core.History.Components)
			{
				item.Parent = null;
				// Unlike Killed there is no damage check or random loss: each core component
				// becomes a new AutomatonCore and every other part is dropped.
				if (gameDefs.IsGolemOrAutomatonCore(item.ItemID))
				{
					AutomatonCore core = new AutomatonCore(Position, item.MaterialID, this);
					fort.CreateItem(core);
					item.Destroy();
				}
				else
				{
					item.MoveTo(Position);
					fort.AddItem(item);
				}
			}

			AutomatonSettings automatonSettings = gameDefs.AutomatonSettings;

			// One fuel item is created per whole unit left and the partly burned unit is not
			// returned, so 3 units with 120 on the countdown give 3 items.
			for (int i = 0; i < _FuelAmount; i += 1)
			{
				Item item = new Item(Position, automatonSettings.FuelItemID, automatonSettings.FuelMaterialID);
				fort.CreateItem(item);
			}

			_Core.History.Components.Clear();
			_Core.Destroy();
			faction.MemberDied(this);

			LeaveCombat();

			GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
		}

		/// <summary>
		/// Removes at most one refuel job naming this automaton, returning as soon as one is found;
		/// the in-progress list is searched only when the waiting list has none.
		/// </summary>
		public override void PrepareForDeletion(bool cleanUp = false)
        {
            base.PrepareForDeletion(cleanUp);

            List<Job> jobs = GnomanEmpire.Instance.Fortress.JobBoard.Jobs;
            foreach (Job job in jobs)
            {
                if (job is RefuelAutomatonJob)
                {
                    if ((job as RefuelAutomatonJob).Automaton == this)
                    {
                        job.RemoveJob();
                        return;
                    }
                }
            }

            jobs = GnomanEmpire.Instance.Fortress.JobBoard.InProgressJobs;
            foreach (Job job in jobs)
            {
                if (job is RefuelAutomatonJob)
                {
                    if ((job as RefuelAutomatonJob).Automaton == this)
                    {
                        job.RemoveJob();
                        return;
                    }
                }
            }
        }

		/// <summary>
		/// Hides the base Value with new rather than overriding it, so this version runs only when
		/// called through an Automaton reference; it returns the core's value.
		/// </summary>
		new public float Value()
		{
			return _Core.Value();
		}

		public void RequestDisassemble()
		{
			// The flag is saved and loaded, and nothing in this class clears it or acts on it;
			// Disassemble does not check it.
			_RequestedDisassemble = true;
		}

		public bool WaitingToDisassemble()
		{
			return _RequestedDisassemble;
		}

	}
}
