/*
 * Keeps the fortress's rooms: bedrooms split into unclaimed and claimed lists, every other room
 * grouped by RoomType, and an optional great hall taken from the GreatHall rooms. CreateRoom first
 * asks ConnectedRooms whether the painted rectangle touches exactly one room of the same type. If
 * it does, that room is extended; otherwise a new room is built and kept only when it gets at
 * least one area. Serialize and the BinaryReader constructor write and read the same field order,
 * so a change to one needs the same change in the other. The Find methods walk the hospitals,
 * ordered by distance or by Priority then distance, and turn the first usable bed into a job for
 * the asking character, clearing proposed jobs on unclaimed furniture as they pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using System.Linq;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// One instance holds the room lists that CreateRoom, RemoveRoom, the claim methods, the Find
    /// methods and Serialize all read and change.
    /// </summary>
    public sealed class RoomManager
    {
        /// <summary>
        /// Bedrooms nobody has claimed. CreateRoom adds new bedrooms here, and
        /// ClaimPersonalQuarters moves them to m_stakedBedrooms.
        /// </summary>
        private List<PersonalQuarters> m_unstakedBedrooms;
        /// <summary>
        /// Claimed bedrooms. Claim and Unclaim remove from one list before adding to the other, so
        /// a bedroom moved only through them sits in exactly one list.
        /// </summary>
        private List<PersonalQuarters> m_stakedBedrooms;
        /// <summary>
        /// Non-bedroom rooms keyed by type. A key appears only once a room of that type has been
        /// created or loaded, so lookups go through TryGetValue. Rooms under RoomType.Hospital are
        /// built as Hospital objects.
        /// </summary>
        private Dictionary<RoomType, List<CommunityRoom>> m_communityRooms;
        /// <summary>
        /// Null when no great hall is chosen. Serialize stores it as an index into the GreatHall
        /// list, not as a room.
        /// </summary>
        private CommunityRoom m_greatHall;

        /// <summary>
        /// Empty manager with no rooms and no great hall.
        /// </summary>
        public RoomManager()
        {
            m_unstakedBedrooms = new List<PersonalQuarters>();
            m_stakedBedrooms = new List<PersonalQuarters>();
            m_communityRooms = new Dictionary<RoomType, List<CommunityRoom>>();
            m_greatHall = null;
        }

        /// <summary>
        /// Reads the layout Serialize writes: unclaimed bedrooms, then claimed bedrooms, then
        /// community rooms type by type, then the great hall index. Any difference in order or
        /// count leaves later reads misaligned, and ReadInt32 throws if the stream ends early.
        /// </summary>
        public RoomManager(BinaryReader reader)
        {
            int numUnstakedBedrooms = reader.ReadInt32();
            // The count read first sizes the list, so no reallocation happens while the rooms
            // load.
            m_unstakedBedrooms = new List<PersonalQuarters>(numUnstakedBedrooms);
            m_stakedBedrooms = new List<PersonalQuarters>();
            for (int i = 0; i < numUnstakedBedrooms; ++i)
            {
                // Bedrooms receive this manager while they load; community rooms are read without
                // it.
                m_unstakedBedrooms.Add(new PersonalQuarters(reader, this));
            }
            // The same variable is reused here to hold the claimed-bedroom count.
            numUnstakedBedrooms = reader.ReadInt32();
            // Capacity is set to the count just read, matching how the first list was sized
            // through its constructor.
            m_stakedBedrooms.Capacity = numUnstakedBedrooms;
            for (int i = 0; i < numUnstakedBedrooms; ++i)
            {
                m_stakedBedrooms.Add(new PersonalQuarters(reader, this));
            }

            // Each type block holds the type as an Int32, a room count, and then that many rooms.
            int numTypes = reader.ReadInt32();
            m_communityRooms = new Dictionary<RoomType, List<CommunityRoom>>(numTypes);
            for (int i = 0; i < numTypes; ++i)
            {
                RoomType type = (RoomType)reader.ReadInt32();
                int numRooms = reader.ReadInt32();
                List<CommunityRoom> list = new List<CommunityRoom>(numRooms);
                for (int j = 0; j < numRooms; ++j)
                {
                    // Only the Hospital type is rebuilt as the Hospital subclass, matching
                    // CreateRoom, so Hospital rooms loaded here pass the Hospital casts in the
                    // Find methods.
                    if (type == RoomType.Hospital)
                        list.Add(new Hospital(reader));
                    else
                        list.Add(new CommunityRoom(reader));
                }
                // Indexer assignment, so if a type appeared twice in the stream the later list
                // would replace the earlier one.
                m_communityRooms[type] = list;
            }

            // A value of -1 means no great hall. Any other value indexes the GreatHall list loaded
            // above, so that key must exist and the index must be in range, or the lookup throws.
            int greatHallIndex = reader.ReadInt32();
            if (greatHallIndex > -1)
                m_greatHall = m_communityRooms[RoomType.GreatHall][greatHallIndex];
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made through it skip the bookkeeping in
        /// Claim and Unclaim.
        /// </summary>
        public List<PersonalQuarters> UnclaimedBedrooms
        {
            get { return m_unstakedBedrooms; }
        }

        public List<PersonalQuarters> ClaimedBedrooms
        {
            get { return m_stakedBedrooms; }
        }

        /// <summary>
        /// Also the live dictionary; a type key can be present with an empty list once rooms are
        /// removed.
        /// </summary>
        public Dictionary<RoomType, List<CommunityRoom>> CommunityRooms
        {
            get { return m_communityRooms; }
        }

        /// <summary>
        /// May be null, and is only kept across a save if it is in the GreatHall list at save time.
        /// </summary>
        public CommunityRoom GreatHall
        {
            get { return m_greatHall; }
        }

        /// <summary>
        /// Writes the layout the BinaryReader constructor reads back. Dictionary enumeration
        /// decides the order in which types are written; loading rebuilds the dictionary by key, so
        /// that order does not affect lookups.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(m_unstakedBedrooms.Count);
            foreach (PersonalQuarters room in m_unstakedBedrooms)
            {
                room.Serialize(writer);
            }
            writer.Write(m_stakedBedrooms.Count);
            foreach (PersonalQuarters room in m_stakedBedrooms)
            {
                room.Serialize(writer);
            }

            writer.Write(m_communityRooms.Count);
            foreach (KeyValuePair<RoomType, List<CommunityRoom>> pair in m_communityRooms)
            {
                // The type is stored as its Int32 value, so renumbering RoomType changes which
                // type a saved block loads as.
                writer.Write((Int32)pair.Key);
                writer.Write(pair.Value.Count);
                foreach (CommunityRoom room in pair.Value)
                {
                    room.Serialize(writer);
                }
            }

            // The great hall is saved as its position in the GreatHall list. IndexOf gives -1 if
            // the room is not in that list, which loads as no great hall; with no GreatHall list
            // at all, the -1 below is written.
            if (m_greatHall != null)
            {
                List<CommunityRoom> greatHallList;
                if (m_communityRooms.TryGetValue(RoomType.GreatHall, out greatHallList))
                {
                    // The return skips the trailing -1, so exactly one index is written in every
                    // case.
                    writer.Write(greatHallList.IndexOf(m_greatHall));
                    return;
                }
            }
            writer.Write(-1);
        }

        /// <summary>
        /// Either grows one existing room or adds a new one. Example: a rectangle that touches
        /// exactly one existing bedroom extends that bedroom, while one touching no bedrooms or two
        /// bedrooms creates a new bedroom over the area.
        /// </summary>
        public void CreateRoom(RoomType type, Rectangle area, int level)
        {
            // The merge check runs first. When the rectangle touches two or more rooms of the type
            // they are not joined; a new room is created over it instead.
            if (CheckForPermissionToMerge(type, area, level))
            {
                return;
            }

            if (type == RoomType.PersonalQuarters)
            {
                // DivideIntoAllowedAreas decides which parts of the rectangle the room keeps. A
                // room left with no areas is dropped and is never registered or shown.
                PersonalQuarters room = new PersonalQuarters(level);
                room.DivideIntoAllowedAreas(area);
                if (room.Areas.Count > 0)
                {
                    // New bedrooms always start unclaimed.
                    m_unstakedBedrooms.Add(room);
                    room.ShowUI();
                }
            }
            else
            {
                // Hospitals need the subclass so the Find methods can read Suspended and Priority
                // from them.
                CommunityRoom room = type == RoomType.Hospital
						? new Hospital(type, level)
						: new CommunityRoom(type, level);
                room.DivideIntoAllowedAreas(area);
                if (room.Areas.Count > 0)
                {
                    // The UI is shown before the room is added to the dictionary; both happen only
                    // when the room has areas.
                    room.ShowUI();
                    List<CommunityRoom> list;
                    // The first room of a type creates the key and its list; later rooms of that
                    // type are appended to the existing list.
                    if (!m_communityRooms.TryGetValue(type, out list))
                    {
                        list = new List<CommunityRoom>();
                        list.Add(room);
                        m_communityRooms[type] = list;
                        return;
                    }
                    m_communityRooms[type].Add(room);
                }
            }
        }

        /// <summary>
        /// Collects the distinct rooms of the given type that cover any cell of the rectangle on
        /// that level. Bedrooms are matched by class alone, and community rooms by class and
        /// RoomType, so each kind has its own helper.
        /// </summary>
        public List<Room> ConnectedRooms(RoomType type, Rectangle area, int level)
        {
            if (type == RoomType.PersonalQuarters)
            {
                return ConnectedPersonalQuarters(area, level);
            }
            else
            {
                return ConnectedCommunityRooms(type, area, level);
            }
        }

        /// <summary>
        /// Scans every cell from Left to Right and from Top to Bottom inclusive. XNA's Right and
        /// Bottom are X+Width and Y+Height, so a rectangle at X=2, Y=3 with width 2 and height 1
        /// visits x from 2 to 4 and y from 3 to 4. Cells for which GetCell returns null are
        /// skipped.
        /// </summary>
        private List<Room> ConnectedPersonalQuarters(Rectangle bounds, int level)
        {
            List<Room> rooms = new List<Room>();
            Map map = GnomanEmpire.Instance.Map;
            for (int y = bounds.Top; y <= bounds.Bottom; y += 1)
            {
                for (int x = bounds.Left; x <= bounds.Right; x += 1)
                {
                    Vector3 location = new Vector3(x, y, level);
                    MapCell cell = map.GetCell(location);
                    if (cell != null)
                    {
                        if (cell.Designation is PersonalQuarters)
                        {
                            PersonalQuarters room = cell.Designation as PersonalQuarters;
                            // Contains keeps each room once, however many of its cells lie in the
                            // rectangle. The check is linear in the number of rooms found so far.
                            if (!rooms.Contains(room))
                            {
                                rooms.Add(room);
                            }
                        }
                    }
                }
            }
            return rooms;
        }

        private List<Room> ConnectedCommunityRooms(RoomType type, Rectangle bounds, int level)
        {
            List<Room> rooms = new List<Room>();
            Map map = GnomanEmpire.Instance.Map;
            for (int y = bounds.Top; y <= bounds.Bottom; y += 1)
            {
                for (int x = bounds.Left; x <= bounds.Right; x += 1)
                {
                    Vector3 location = new Vector3(x, y, level);
                    MapCell cell = map.GetCell(location);
                    if (cell != null)
                    {
                        if (cell.Designation is CommunityRoom)
                        {
                            CommunityRoom room = cell.Designation as CommunityRoom;
                            // Community rooms of any other type in the rectangle are ignored, so
                            // they never count toward a merge.
                            if (room.RoomType == type)
                            {
                                if (!rooms.Contains(room)) 
                                {
                                    rooms.Add(room);
                                }
                            }
                        }
                    }
                }
            }
            return rooms;
        }

        /// <summary>
        /// Returns true only when exactly one room of the type is touched, after extending that
        /// room over the new rectangle. When no room or several rooms are touched it returns false
        /// and changes nothing.
        /// </summary>
        private bool CheckForPermissionToMerge(RoomType type, Rectangle bounds, int level)
        {
            List<Room> rooms = ConnectedRooms(type, bounds, level);
            if (rooms.Count == 1)
            {
                rooms[0].DivideIntoAllowedAreas(bounds);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes a room from whichever list holds it and only then calls its Remove. A room the
        /// manager does not hold is ignored and Remove is not called on it.
        /// </summary>
        public void RemoveRoom(Room room)
        {
            if (room.RoomType == RoomType.PersonalQuarters)
            {
                PersonalQuarters personalQuarters = room as PersonalQuarters;
                // The unclaimed list is tried first; the claimed list is checked only when the
                // room was not found there.
                if (m_unstakedBedrooms.Remove(personalQuarters))
                {
                    personalQuarters.Remove();
                    return;
                }
                if (m_stakedBedrooms.Remove(personalQuarters))
                {
                    personalQuarters.Remove();
                    return;
                }
            }
            else
            {
                CommunityRoom communityRoom = room as CommunityRoom;
                List<CommunityRoom> communityRooms;
                // A type with no key has nothing to remove, so the call ends quietly.
                if (m_communityRooms.TryGetValue(room.RoomType, out communityRooms))
                {
                    if (communityRooms.Remove(communityRoom))
                    {
                        communityRoom.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// Moves a bedroom only if it is currently unclaimed. A repeated call, or a call for a
        /// bedroom the manager does not hold, does nothing, so no bedroom ends up in both lists.
        /// </summary>
        public void ClaimPersonalQuarters(PersonalQuarters room)
        {
            if (m_unstakedBedrooms.Remove(room))
            {
                m_stakedBedrooms.Add(room);
            }
        }

        /// <summary>
        /// Mirror of ClaimPersonalQuarters: only a claimed bedroom goes back to the unclaimed list.
        /// </summary>
        public void UnclaimPersonalQuarters(PersonalQuarters room)
        {
            if (m_stakedBedrooms.Remove(room))
            {
                m_unstakedBedrooms.Add(room);
            }
        }

        /// <summary>
        /// Stores the room as given, without checking the GreatHall list; Serialize keeps it only
        /// if it is in that list when saving.
        /// </summary>
        public void SetGreatHall(CommunityRoom room)
        {
            m_greatHall = room;
        }

        /// <summary>
        /// Returns the first unclaimed furniture with a positive Sleep effect in the nearest
        /// non-suspended hospital, or null when there is none. It does not claim the bed, so two
        /// calls made before a claim return the same furniture.
        /// </summary>
        public Construction FindHospitalBed(Character character)
        {
            List<CommunityRoom> list;
            if (!m_communityRooms.TryGetValue(RoomType.Hospital, out list))
            {
                return null;
            }
            // Rooms are ordered by biased squared distance from each room's center to the
            // character. Rooms in the list that are not Hospital objects are skipped by the cast
            // below.
            var sortedList = from room in list
                             orderby Map.DistanceSquaredWithBias(room.CenterPosition(), character.Position)
                             select room;
            foreach (CommunityRoom room in sortedList)
            {
                Hospital hospital = room as Hospital;

                if (null != hospital)
                {
                    if (false == hospital.Suspended)
                    {
                        foreach (Construction furniture in room.Furniture)
                        {
                            if (furniture.EffectAmount(ItemEffectType.Sleep) > 0)
                            {
                                if (false == furniture.Claimed)
                                {
                                    return furniture;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks for the first claimed bed with no job proposed on its cell, whose occupant needs a
        /// cast or a bandage, and for which a healing item for the occupant's race is in stock. It
        /// then builds a HealPatientJob the character can path to. A character is never given a job
        /// to treat itself.
        /// </summary>
        public HealPatientJob FindHealPatientJob(Character character)
        {
            List<CommunityRoom> list;
            if (!m_communityRooms.TryGetValue(RoomType.Hospital, out list))
            {
                return null;
            }

            Map map = GnomanEmpire.Instance.Map;

            var sortedList = from room in list
                                orderby (room as Hospital).Priority, Map.DistanceSquaredWithBias(room.CenterPosition(), character.Position)
                                select room;

            foreach (CommunityRoom room in sortedList)
            {
                Hospital hospital = room as Hospital;

                if (null != hospital)
                {
                    if (false == hospital.Suspended)
                    {
                        foreach (Construction furniture in room.Furniture)
                        {
                            // The occupant of claimed furniture is read through ClaimedBy.
                            if (furniture.Claimed)
                            {
                                MapCell cell = map.GetCell(furniture.Position);
                                if (null != cell)
                                {
                                    // A cell that already has any proposed job is skipped, so a
                                    // bed carries at most one pending job at a time.
                                    if (null == cell.ProposedJob)
                                    {
                                        // Only the need for a cast or a bandage starts this job;
                                        // other injuries leave the bed for the other Find methods.
                                        if (furniture.ClaimedBy.Body.NeedsCast() || furniture.ClaimedBy.Body.NeedsBandage())
                                        {
                                            if (furniture.ClaimedBy != character)
                                            {
                                                StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
                                                // Searches any material (Map.ANY) outward from the
                                                // character's position, not the bed's, for the item
                                                // ID the occupant's race uses for healing.
                                                Item item = stockManager.FindClosestItem(character.Position,
                                                                                          furniture.ClaimedBy.RaceDef.HealingItemID, Map.ANY, ItemQuality.Legendary,
                                                                                          true, true, true);
                                                if (null != item)
                                                {
                                                    HealPatientJob job = new HealPatientJob(furniture.Position);
                                                    // A job the character cannot reach is cleared, and
                                                    // the search moves on to the next furniture instead
                                                    // of returning.
                                                    if (job.PathTo(character))
                                                    {
                                                        // The healing item is recorded as a component by
                                                        // item ID and material ID, not as the particular
                                                        // item found.
                                                        job.RequiredComponents.Add(new JobComponent(item.ItemID, item.MaterialID));
                                                        return job;
                                                    }
                                                    else
                                                    {
                                                        job.Clear();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // An unclaimed bed has no occupant, so a HealPatientJob still
                                // proposed on its cell is cleared. This cleanup happens only in
                                // non-suspended hospitals reached before a job is returned.
                                MapCell cell = map.GetCell(furniture.Position);
                                if (null != cell)
                                {
                                    if (cell.ProposedJob is HealPatientJob)
                                    {
                                        cell.ProposedJob.Clear();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same scan as FindHealPatientJob, but for occupants who are hungry or thirsty. The job
        /// needs a food or drink item chosen for the occupant's most urgent need.
        /// </summary>
        public FeedPatientJob FindFeedPatientJob(Character character)
        {
            List<CommunityRoom> list;
            if (false == m_communityRooms.TryGetValue(RoomType.Hospital, out list))
            {
                return null;
            }

            Map map = GnomanEmpire.Instance.Map;

            var sortedList = from room in list
                                orderby (room as Hospital).Priority, Map.DistanceSquaredWithBias(room.CenterPosition(), character.Position)
                                select room;

            foreach (CommunityRoom room in sortedList)
            {
                Hospital hospital = room as Hospital;

                if (null != hospital)
                {
                    if (false == hospital.Suspended)
                    {
                        foreach (Construction furniture in room.Furniture)
                        {
                            if (furniture.Claimed)
                            {
                                MapCell cell = map.GetCell(furniture.Position);
                                if (null != cell)
                                {
                                    if (null == cell.ProposedJob)
                                    {
                                        // A patient who is neither hungry nor thirsty gets no
                                        // feeding job, whatever other needs it has.
                                        if (furniture.ClaimedBy.Body.IsHungry || furniture.ClaimedBy.Body.IsThirsty)
                                        {
                                            if (furniture.ClaimedBy != character)
                                            {
                                                StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
                                                Item food = null;
                                                // The order of urgency is dying of thirst, then
                                                // starving, then thirsty, then hungry. For example,
                                                // a patient who is thirsty and starving but not
                                                // dying of thirst gets food.
                                                if (furniture.ClaimedBy.Body.IsDyingOfThirst)
                                                {
                                                    // GetFoodItem searches through the feeding
                                                    // character, so the item comes from that character's
                                                    // own search, not the patient's.
                                                    food = GetFoodItem(character, ItemEffectType.Drink);
                                                }
                                                else if (furniture.ClaimedBy.Body.IsStarving)
                                                {
                                                    food = GetFoodItem(character, ItemEffectType.Food);
                                                }
                                                else if (furniture.ClaimedBy.Body.IsThirsty)
                                                {
                                                    food = GetFoodItem(character, ItemEffectType.Drink);
                                                }
                                                else if (furniture.ClaimedBy.Body.IsHungry)
                                                {
                                                    food = GetFoodItem(character, ItemEffectType.Food);
                                                }
                                                // When no matching food or drink is found, this bed
                                                // is passed over.
                                                if (null != food)
                                                {
                                                    FeedPatientJob job = new FeedPatientJob(furniture.Position);
                                                    if (job.PathTo(character))
                                                    {
                                                        job.RequiredComponents.Add(new JobComponent(food.ItemID, food.MaterialID));
                                                        return job;
                                                    }
                                                    else
                                                    {
                                                        job.Clear();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                MapCell cell = map.GetCell(furniture.Position);
                                if (null != cell)
                                {
                                    if (cell.ProposedJob is FeedPatientJob)
                                    {
                                        cell.ProposedJob.Clear();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// For the first occupant with a body section that needs an artificial limb, maps that
        /// section to an item ID, finds a limb item in stock, and builds an InstallLimbJob that
        /// carries that item.
        /// </summary>
        public InstallLimbJob FindInstallLimbJob(Character character)
        {
            List<CommunityRoom> list;
            if (!m_communityRooms.TryGetValue(RoomType.Hospital, out list))
            {
                return null;
            }

            Map map = GnomanEmpire.Instance.Map;

            var sortedList = from room in list
                             orderby (room as Hospital).Priority, Map.DistanceSquaredWithBias(room.CenterPosition(), character.Position)
                             select room;

            foreach (CommunityRoom room in sortedList)
            {
                Hospital hospital = room as Hospital;

                if (null != hospital)
                {
                    if (false == hospital.Suspended)
                    {
                        // The settings are fetched once for each hospital, before its furniture
                        // loop.
                        ItemSettings settings = GnomanEmpire.Instance.GameDefs.ItemSettings;
                        foreach (Construction furniture in room.Furniture)
                        {
                            if (furniture.Claimed)
                            {
                                MapCell cell = map.GetCell(furniture.Position);
                                if (null != cell)
                                {
                                    if (null == cell.ProposedJob)
                                    {
                                        // Only the single section returned here is handled; any
                                        // other missing limbs are left to later calls.
                                        BodySection part = furniture.ClaimedBy.Body.NeedsArtificialLimb();
                                        if (null != part)
                                        {
                                            if (furniture.ClaimedBy != character)
                                            {
                                                // A body part with no mapped item ID means the bed
                                                // is skipped.
                                                string itemID = settings.BodyPartToItemID(part.BodyPartID);
                                                if (null != itemID)
                                                {
                                                    // The search starts from the character's position
                                                    // and tries the materials in the order of the
                                                    // settings list.
                                                    Item item = GetArtificialLimbItem(character.Position, itemID, ItemQuality.Legendary, true, true);
                                                    if (null != item)
                                                    {
                                                        // The item itself goes into the job, unlike the heal
                                                        // and feed jobs, which add a JobComponent.
                                                        InstallLimbJob job = new InstallLimbJob(furniture.Position, item);
                                                        if (job.PathTo(character))
                                                        {
                                                            return job;
                                                        }
                                                        else
                                                        {
                                                            job.Clear();
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                MapCell cell = map.GetCell(furniture.Position);
                                if (null != cell)
                                {
                                    if (cell.ProposedJob is InstallLimbJob)
                                    {
                                        cell.ProposedJob.Clear();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same scan for occupants whose body reports an artificial limb to take off. No item is
        /// needed, so the job is built as soon as such a bed is found and can be reached.
        /// </summary>
        public RemoveLimbJob FindRemoveLimbJob(Character character)
        {
            List<CommunityRoom> list;
            if (!m_communityRooms.TryGetValue(RoomType.Hospital, out list))
            {
                return null;
            }

            Map map = GnomanEmpire.Instance.Map;

            var sortedList = from room in list
                             orderby (room as Hospital).Priority, Map.DistanceSquaredWithBias(room.CenterPosition(), character.Position)
                             select room;

            foreach (CommunityRoom room in sortedList)
            {
                Hospital hospital = room as Hospital;

                if (null != hospital)
                {
                    if (false == hospital.Suspended)
                    {
                        foreach (Construction furniture in room.Furniture)
                        {
                            if (furniture.Claimed)
                            {
                                MapCell cell = map.GetCell(furniture.Position);
                                if (null != cell)
                                {
                                    if (null == cell.ProposedJob)
                                    {
                                        // The returned item is only checked against null here; it
                                        // is not passed to the job.
                                        Item part = furniture.ClaimedBy.Body.NeedsArtificialLimbRemoved();
                                        if (null != part)
                                        {
                                            if (furniture.ClaimedBy != character)
                                            {
                                                RemoveLimbJob job = new RemoveLimbJob(furniture.Position);
                                                if (job.PathTo(character))
                                                {
                                                    return job;
                                                }
                                                else
                                                {
                                                    job.Clear();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // As in the other Find methods, a RemoveLimbJob proposed on the
                                // cell of an unclaimed bed is cleared.
                                MapCell cell = map.GetCell(furniture.Position);
                                if (null != cell)
                                {
                                    if (cell.ProposedJob is RemoveLimbJob)
                                    {
                                        cell.ProposedJob.Clear();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Tries each material in ArtificialLimbMaterialIDs in list order and returns the closest
        /// item of the first material that yields any, so material order outranks distance.
        /// Example: with materials listed as A then B, a distant A limb wins over a nearby B limb.
        /// An empty material list returns null.
        /// </summary>
        private Item GetArtificialLimbItem(Vector3 position, string materialTypeId, ItemQuality minQuality = ItemQuality.Poor,
            bool remoteStockpiles = true, bool finishedGoods = true)
        {
            StockManager stockManager = GnomanEmpire.Instance.Fortress.StockManager;
            List<string> artLimbMats = GnomanEmpire.Instance.GameDefs.ItemSettings.ArtificialLimbMaterialIDs;
            foreach (string artLimbMat in artLimbMats)
            {
                Item item = stockManager.FindClosestItem(position, materialTypeId, artLimbMat,
                    minQuality, remoteStockpiles, finishedGoods, true);
                if (null != item)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Asks the character to find an entity with the given effect. On success it takes the Item
        /// that FindEntity left in CurrentNeedGoal and then resets that goal to null. It returns
        /// null when the search fails or the goal is not an Item.
        /// </summary>
        private Item GetFoodItem(Character character, ItemEffectType foodEffect)
        {
            Item item = null;
            if (character.FindEntity(foodEffect))
            {
                item = character.CurrentNeedGoal as Item;
                character.CurrentNeedGoal = null;
            }
            return item;
        }
    }
}
