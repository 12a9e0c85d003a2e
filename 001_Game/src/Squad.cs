/*
 * Groups characters into a squad with a fixed-size member array, an optional formation, one
 * military station per shift, and two lists of characters marked for attack or not to defend.
 * AddMember keeps both sides of membership in step by calling LeaveSquad on a displaced or
 * already-squadded character and JoinSquad on the new one. Serialize writes the name, formation
 * index, member IDs, one station entry per shift and both target lists, and the loading
 * constructor reads them back in that order, branching on the save version. The formation bonus
 * methods count qualifying members and scale pooled constants when the formation's perk matches.
 */
using System.Collections.Generic;
using System.IO;

namespace Game
{
	public sealed partial class Squad
	{
		private string _name;
		private Formation _formation;
		/// <summary>
		/// Slot-indexed members; a slot's index is also the index into the formation's Positions,
		/// and empty slots hold null.
		/// </summary>
		private Character[] _members;
		/// <summary>
		/// One entry per shift, indexed by shift number; Station reads the entry for
		/// MilitaryStation.CurrentShift().
		/// </summary>
		private MilitaryStation[] _stations;
		/// <summary>
		/// AddAttackTarget and RemoveAttackTarget move a character between this list and the defend
		/// list, so those two methods never leave a character in both.
		/// </summary>
		private List<Character> _attackTargets;
		private List<Character> _defendTargets;

		/// <summary>
		/// Most bounds, slot indices and defaults in this class are read from the shared pool by
		/// key rather than written as literals.
		/// </summary>
		private static int IntConstant(int key)
		{
			return A.ConstantPool.GetInt32(key);
		}

		private static float FloatConstant(int key)
		{
			return A.ConstantPool.GetSingle(key);
		}

		public Squad(string name)
		{
			this._name = name;
			this._formation = null;
			this._members = new Character[(uint)IntConstant(57680)];
			this._stations = new MilitaryStation[IntConstant(57684)];
			for (int i = 0; i < this._stations.Length; i++)
			{
				this._stations[i] = null;
			}
			this._attackTargets = new List<Character>();
			this._defendTargets = new List<Character>();
		}

		/// <summary>
		/// Reads fields in exactly the order Serialize writes them; military must be the one whose
		/// formation and station lists the saved indices refer to.
		/// </summary>
		public Squad(BinaryReader reader, Military military)
		{
			this._name = reader.ReadString();
			int formationIndex = reader.ReadInt32();
			this._formation = null;
			// An index outside the pooled lower bound and Formations.Count leaves the squad
			// without a formation instead of throwing.
			if (formationIndex >= IntConstant(57696) && formationIndex < military.Formations.Count)
			{
				this._formation = military.Formations[formationIndex];
			}
			GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
			this._members = new Character[(uint)IntConstant(57700)];
			for (uint i = 0; i < this._members.Length; i++)
			{
				// Each saved ID is resolved through the entity manager; one that is not a
				// Character gives null, and AddMember returns at its equality check when both the
				// slot and the new member are null.
				AddMember(i, entityManager.Entity(reader.ReadUInt32()) as Character);
			}
			this._stations = new MilitaryStation[IntConstant(57712)];
			for (int i = 0; i < this._stations.Length; i++)
			{
				this._stations[i] = null;
			}
			// Older saves hold a single station and a patrol flag, and that station is assigned to
			// three shifts.
			if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)IntConstant(57724))
			{
				bool isPatrolRoute = reader.ReadBoolean();
				int stationIndex = reader.ReadInt32();
				if (stationIndex > IntConstant(57728))
				{
					MilitaryStation station;
					if (isPatrolRoute)
					{
						station = military.PatrolRoutes[stationIndex];
					}
					else
					{
						station = military.GuardStations[stationIndex];
					}
					station.AssignSquad(this, IntConstant(57732));
					station.AssignSquad(this, IntConstant(57736));
					station.AssignSquad(this, IntConstant(57740));
				}
			}
			else
			{
				// Newer saves hold one entry per shift, with the shift count itself chosen by
				// version; when it equals a pooled value, each station read is also assigned to
				// two further shifts.
				int shiftCount = GnomanEmpire.Instance.LoadingSaveVersion < (uint)IntConstant(57744) ? IntConstant(57752) : IntConstant(57748);
				for (int shift = 0; shift < shiftCount; shift++)
				{
					int stationType = reader.ReadInt32();
					// An empty shift was saved as a single int, so this check must fail for it and
					// no index is read; otherwise a type and an index form a pair.
					if (stationType > IntConstant(57760))
					{
						MilitaryStationType type = (MilitaryStationType)stationType;
						int stationIndex = reader.ReadInt32();
						if (stationIndex > IntConstant(57764))
						{
							MilitaryStation station = null;
							// A type outside the three cases leaves station null and the entry is
							// skipped, though its index has already been consumed from the stream.
							switch (type)
							{
								case MilitaryStationType.GuardArea:
									station = military.GuardStations[stationIndex];
									break;
								case MilitaryStationType.PatrolRoute:
									station = military.PatrolRoutes[stationIndex];
									break;
								case MilitaryStationType.TrainingStation:
									station = military.TrainingStations[stationIndex];
									break;
							}
							if (station != null)
							{
								station.AssignSquad(this, shift);
								if (shiftCount == IntConstant(57768))
								{
									station.AssignSquad(this, IntConstant(57772));
									station.AssignSquad(this, IntConstant(57776));
								}
							}
						}
					}
				}
			}
			// Target lists exist only in newer saves; IDs that no longer resolve to a Character
			// are dropped, so a loaded list can be shorter than its saved count.
			if (GnomanEmpire.Instance.LoadingSaveVersion >= (uint)IntConstant(57784))
			{
				int count = reader.ReadInt32();
				this._attackTargets = new List<Character>(count);
				for (int i = 0; i < count; i++)
				{
					Character target = entityManager.Entity(reader.ReadUInt32()) as Character;
					if (target != null)
					{
						this._attackTargets.Add(target);
					}
				}
				count = reader.ReadInt32();
				this._defendTargets = new List<Character>(count);
				for (int i = 0; i < count; i++)
				{
					Character target = entityManager.Entity(reader.ReadUInt32()) as Character;
					if (target != null)
					{
						this._defendTargets.Add(target);
					}
				}
				// Returning here skips the fallback below, which gives older saves empty target
				// lists.
				return;
			}
			this._attackTargets = new List<Character>();
			this._defendTargets = new List<Character>();
		}

		public string Name
		{
			get { return this._name; }
			set { this._name = value; }
		}

		public Formation Formation
		{
			get { return this._formation; }
		}

		public Character[] Members
		{
			get { return this._members; }
		}

		public Character SquadLeader
		{
			// The leader is whichever member sits in a pooled slot, and may be null.
			get { return this._members[IntConstant(57316)]; }
		}

		public MilitaryStation Station
		{
			// Unlike GetStation, this indexes the array directly with no range check.
			get { return this._stations[MilitaryStation.CurrentShift()]; }
		}

		/// <summary>
		/// Every member slot is written, so the reader's slot count must match this array's length
		/// for the stream to stay aligned.
		/// </summary>
		public void Serialize(BinaryWriter writer)
		{
			Military military = GnomanEmpire.Instance.Fortress.Military;
			writer.Write(this._name);
			writer.Write(military.Formations.IndexOf(this._formation));
			for (int i = 0; i < this._members.Length; i++)
			{
				if (this._members[i] == null)
				{
					// An empty slot is written as a pooled ID value instead of a character ID.
					writer.Write((uint)IntConstant(57324));
				}
				else
				{
					writer.Write(this._members[i].ID);
				}
			}
			foreach (MilitaryStation station in this._stations)
			{
				if (station == null)
				{
					// An empty station is one int with no index after it; the reader depends on
					// this value failing its type check.
					writer.Write(IntConstant(57336));
				}
				else
				{
					writer.Write((int)station.Type);
					switch (station.Type)
					{
						case MilitaryStationType.GuardArea:
							writer.Write(military.GuardStations.IndexOf(station as GuardStation));
							break;
						case MilitaryStationType.PatrolRoute:
							writer.Write(military.PatrolRoutes.IndexOf(station as PatrolRoute));
							break;
						case MilitaryStationType.TrainingStation:
							writer.Write(military.TrainingStations.IndexOf(station as TrainingStation));
							break;
					}
				}
			}
			writer.Write(this._attackTargets.Count);
			foreach (Character target in this._attackTargets)
			{
				writer.Write(target.ID);
			}
			writer.Write(this._defendTargets.Count);
			foreach (Character target in this._defendTargets)
			{
				writer.Write(target.ID);
			}
		}

		public void SetFormation(Formation formation)
		{
			this._formation = formation;
		}

		public void RemoveFormation()
		{
			this._formation = null;
		}

		/// <summary>
		/// Slots at or past the pooled limit are ignored, and placing the same member again does
		/// nothing. The current occupant is made to leave first, then the new member leaves any
		/// squad it is in, possibly this one at another slot, before the slot is written and
		/// JoinSquad is called. member must be non-null unless the slot is already empty, since
		/// member.Squad is read.
		/// </summary>
		public void AddMember(uint positionIndex, Character member)
		{
			if (positionIndex >= (uint)IntConstant(57344))
			{
				return;
			}
			if (this._members[positionIndex] == member)
			{
				return;
			}
			if (this._members[positionIndex] != null)
			{
				this._members[positionIndex].LeaveSquad();
			}
			if (member.Squad != null)
			{
				member.LeaveSquad();
			}
			this._members[positionIndex] = member;
			member.JoinSquad(this);
		}

		/// <summary>
		/// Clears only the first slot holding member, calling LeaveSquad before the slot is nulled.
		/// </summary>
		public void RemoveMember(Character member)
		{
			if (member == null)
			{
				return;
			}
			for (int i = 0; i < this._members.Length; i++)
			{
				if (this._members[i] == member)
				{
					this._members[i].LeaveSquad();
					this._members[i] = null;
					return;
				}
			}
		}

		public void RemoveMember(uint positionIndex)
		{
			if (positionIndex >= (uint)IntConstant(57356))
			{
				return;
			}
			if (this._members[positionIndex] != null)
			{
				this._members[positionIndex].LeaveSquad();
			}
			this._members[positionIndex] = null;
		}

		/// <summary>
		/// Unlike RemoveMember, this clears every matching slot and calls nothing on the character.
		/// </summary>
		public void LeavingSquad(Character member)
		{
			if (member == null)
			{
				return;
			}
			for (int i = 0; i < this._members.Length; i++)
			{
				if (this._members[i] == member)
				{
					this._members[i] = null;
				}
			}
		}

		/// <summary>
		/// Null slots pass straight through RemoveMember's null check.
		/// </summary>
		public void Disband()
		{
			foreach (Character member in this._members)
			{
				RemoveMember(member);
			}
		}

		/// <summary>
		/// Chains PositionIndex into Position(uint); a member not in the squad gets the pooled
		/// not-found index.
		/// </summary>
		public SquadPosition Position(Character member)
		{
			return Position(PositionIndex(member));
		}

		/// <summary>
		/// The formation's position at a slot; null without a formation or for the sentinel index.
		/// </summary>
		public SquadPosition Position(uint index)
		{
			if (this._formation == null || index >= this._formation.Positions.Length)
			{
				return null;
			}
			return this._formation.Positions[index];
		}

		/// <summary>
		/// Matches by reference and returns the first slot; null and absent members each return a
		/// pooled value.
		/// </summary>
		public uint PositionIndex(Character member)
		{
			if (member == null)
			{
				return (uint)IntConstant(57376);
			}
			for (uint i = 0; i < this._members.Length; i++)
			{
				if (this._members[i] == member)
				{
					return i;
				}
			}
			return (uint)IntConstant(57388);
		}

		public MilitaryStation GetStation(int shift)
		{
			if (shift < IntConstant(57392) || shift >= this._stations.Length)
			{
				return null;
			}
			return this._stations[shift];
		}

		/// <summary>
		/// Shifts out of range are ignored; the previous station is told to drop this squad for
		/// that shift before the slot is overwritten.
		/// </summary>
		public void AssignStation(MilitaryStation station, int shift)
		{
			if (shift < IntConstant(57396) || shift >= this._stations.Length)
			{
				return;
			}
			MilitaryStation current = GetStation(shift);
			if (current != null)
			{
				current.RemoveSquad(shift);
			}
			this._stations[shift] = station;
		}

		public void UnassignStation(int shift)
		{
			if (shift < IntConstant(57400) || shift >= this._stations.Length)
			{
				return;
			}
			MilitaryStation current = GetStation(shift);
			if (current != null)
			{
				current.RemoveSquad(shift);
			}
			this._stations[shift] = null;
		}

		public Character SquadLeaderTarget()
		{
			if (SquadLeader != null)
			{
				return SquadLeader.CurrentTarget;
			}
			return null;
		}

		/// <summary>
		/// A character already in the attack list is left as it is, and the defend list is not
		/// touched.
		/// </summary>
		public void AddAttackTarget(Character enemy)
		{
			if (!this._attackTargets.Contains(enemy))
			{
				this._attackTargets.Add(enemy);
				this._defendTargets.Remove(enemy);
			}
		}

		/// <summary>
		/// Does nothing if enemy was not an attack target; otherwise it is added to the defend list
		/// without duplicates and every non-null member is notified.
		/// </summary>
		public void RemoveAttackTarget(Character enemy)
		{
			if (this._attackTargets.Remove(enemy))
			{
				if (!this._defendTargets.Contains(enemy))
				{
					this._defendTargets.Add(enemy);
				}
				foreach (Character member in this._members)
				{
					if (member != null)
					{
						member.RemovingAttackTarget(enemy);
					}
				}
			}
		}

		public void RemoveDefendTarget(Character enemy)
		{
			this._defendTargets.Remove(enemy);
		}

		public bool IsAttackTarget(Character enemy)
		{
			return this._attackTargets.Contains(enemy);
		}

		public bool DontDefendTarget(Character enemy)
		{
			return this._defendTargets.Contains(enemy);
		}

		/// <summary>
		/// Returns the first target in list order that the character will not flee from and can
		/// target, or null if none qualifies.
		/// </summary>
		public Character FindAttackTarget(Character character)
		{
			foreach (Character target in this._attackTargets)
			{
				if (!character.ShouldRunFromTarget(target) && character.CanTarget(target))
				{
					return target;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the same pooled value whatever the formation or members.
		/// </summary>
		public float FormationMoveSpeedBonus()
		{
			return FloatConstant(57412);
		}

		/// <summary>
		/// Applies only when the formation's perk equals a pooled value. With three filled slots,
		/// count becomes its pooled start plus three pooled steps, and the result is base + count ×
		/// scale.
		/// </summary>
		public float FormationVisionBonus()
		{
			if (this._formation == null || (int)this._formation.Perk != IntConstant(57416))
			{
				return FloatConstant(57420);
			}
			float count = FloatConstant(57424);
			foreach (Character member in this._members)
			{
				if (member != null)
				{
					count += FloatConstant(57432);
				}
			}
			return FloatConstant(57440) + count * FloatConstant(57444);
		}

		/// <summary>
		/// Counts members whose MaxRange is above a pooled threshold, so only ranged members raise
		/// the bonus.
		/// </summary>
		public float FormationRangedDamageBonus()
		{
			if (this._formation == null || (int)this._formation.Perk != IntConstant(57448))
			{
				return FloatConstant(57452);
			}
			float count = FloatConstant(57456);
			foreach (Character member in this._members)
			{
				if (member != null && member.Body.MaxRange() > FloatConstant(57464))
				{
					count += FloatConstant(57468);
				}
			}
			return FloatConstant(57476) + count * FloatConstant(57480);
		}

		/// <summary>
		/// Counts members whose MaxRange is at or below a pooled threshold, the opposite test to
		/// the ranged bonus.
		/// </summary>
		public float FormationMeleeDamageBonus()
		{
			if (this._formation == null || (int)this._formation.Perk != IntConstant(57484))
			{
				return FloatConstant(57488);
			}
			float count = FloatConstant(57492);
			foreach (Character member in this._members)
			{
				if (member != null && member.Body.MaxRange() <= FloatConstant(57500))
				{
					count += FloatConstant(57504);
				}
			}
			return FloatConstant(57512) + count * FloatConstant(57516);
		}

		/// <summary>
		/// Uses the same at-or-below range test as the melee bonus, under a different perk.
		/// </summary>
		public float FormationAttackSpeedBonus()
		{
			if (this._formation == null || (int)this._formation.Perk != IntConstant(57520))
			{
				return FloatConstant(57524);
			}
			float count = FloatConstant(57528);
			foreach (Character member in this._members)
			{
				if (member != null && member.Body.MaxRange() <= FloatConstant(57536))
				{
					count += FloatConstant(57540);
				}
			}
			return FloatConstant(57548) + count * FloatConstant(57552);
		}

		/// <summary>
		/// Uses the above-threshold range test like the ranged bonus, under a different perk.
		/// </summary>
		public float FormationAttackSkillBonus()
		{
			if (this._formation == null || (int)this._formation.Perk != IntConstant(57556))
			{
				return FloatConstant(57560);
			}
			float count = FloatConstant(57564);
			foreach (Character member in this._members)
			{
				if (member != null && member.Body.MaxRange() > FloatConstant(57572))
				{
					count += FloatConstant(57576);
				}
			}
			return FloatConstant(57584) + count * FloatConstant(57588);
		}

		/// <summary>
		/// The inner break counts each member once even if it holds two shields.
		/// </summary>
		public float FormationBlockChanceBonus()
		{
			if (this._formation == null || (int)this._formation.Perk != IntConstant(57592))
			{
				return FloatConstant(57596);
			}
			UniformSettings uniformSettings = GnomanEmpire.Instance.GameDefs.UniformSettings;
			float count = FloatConstant(57600);
			foreach (Character member in this._members)
			{
				if (member != null)
				{
					foreach (Item item in member.Body.HeldItems)
					{
						if (uniformSettings.IsShield(item.ItemID))
						{
							count += FloatConstant(57608);
							break;
						}
					}
				}
			}
			return FloatConstant(57616) + count * FloatConstant(57620);
		}

		public float FormationBlockRateBonus()
		{
			if (this._formation == null || (int)this._formation.Perk != IntConstant(57624))
			{
				return FloatConstant(57628);
			}
			UniformSettings uniformSettings = GnomanEmpire.Instance.GameDefs.UniformSettings;
			float count = FloatConstant(57632);
			foreach (Character member in this._members)
			{
				if (member != null)
				{
					foreach (Item item in member.Body.HeldItems)
					{
						if (uniformSettings.IsShield(item.ItemID))
						{
							count += FloatConstant(57640);
							break;
						}
					}
				}
			}
			// Subtracts rather than adds, so each extra shield holder lowers the result.
			return FloatConstant(57648) - count * FloatConstant(57652);
		}

		/// <summary>
		/// Scans other members whose current target equals squadMember's; when both targets are
		/// null they also match. The first such member whose position perk matches and whose pooled
		/// equipment slot is empty yields the bonus, otherwise the default is returned.
		/// </summary>
		public float CommanderDamageBonus(Character squadMember)
		{
			foreach (Character member in this._members)
			{
				if (member != squadMember && member != null && squadMember.CurrentTarget == member.CurrentTarget)
				{
					SquadPosition position = member.SquadPosition();
					if (position != null && (int)position.Perk == IntConstant(57660))
					{
						List<Item> items = member.Body.EquippedItemsInSlot((GameLibrary.EquipmentType)IntConstant(57664));
						if (items.Count == 0)
						{
							return FloatConstant(57668);
						}
					}
				}
			}
			return FloatConstant(57676);
		}
	}
}
