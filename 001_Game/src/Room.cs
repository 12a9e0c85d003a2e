/*
 * Keeps a room designation's furniture and bordering constructions, saves them by entity ID and
 * works out privacy. Cells that join or leave through the Designation base move the constructions
 * on them into or out of the furniture list. Bordering constructions are added and removed by
 * outside callers, who choose whether privacy is rechecked then. Privacy is recomputed once the
 * areas are divided. Serialize and the reader constructor must keep the same field order: type,
 * privacy, furniture IDs, then bordering IDs.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// A designated room. It keeps the constructions standing inside it (its furniture) and the
    /// constructed walls and doors around it; together they make up its worth. A room is private
    /// when every cell next to it is a wall, a door or part of the room.
    /// </summary>
    public abstract class Room : Designation
    {
        protected RoomType mRoomType;
        protected List<Construction> mFurniture;
        protected List<Construction> mBorderingConstructions;
        protected bool mHasPrivacy;

        /// <summary>
        /// These are the eight neighbours of a cell on the same level. Diagonals are included, so
        /// an open corner cell also breaks privacy.
        /// </summary>
        private static readonly Vector3[] sNeighbours = new Vector3[] {
            new Vector3(-1, -1, 0), new Vector3(0, -1, 0), new Vector3(1, -1, 0),
            new Vector3(-1, 0, 0), new Vector3(1, 0, 0),
            new Vector3(-1, 1, 0), new Vector3(0, 1, 0), new Vector3(1, 1, 0)
        };

        /// <summary>
        /// A new room starts with empty lists and no privacy. The flag changes only when
        /// UpdatePrivacyStatus runs, for example after the areas are divided.
        /// </summary>
        public Room(RoomType type, int level) : base(level)
        {
            mRoomType = type;
            mFurniture = new List<Construction>();
            mBorderingConstructions = new List<Construction>();
            mHasPrivacy = false;
        }

        /// <summary>
        /// Reads what Serialize writes. Furniture is stored by entity ID; the entities are loaded
        /// before the fortress, so they are looked up at once.
        /// </summary>
        public Room(BinaryReader reader) : base(reader)
        {
            mRoomType = (RoomType)reader.ReadInt32();
            mHasPrivacy = reader.ReadBoolean();
            mFurniture = ReadConstructions(reader);
            mBorderingConstructions = ReadConstructions(reader);
        }

        /// <summary>
        /// An ID that no longer resolves to a Construction is dropped, so the loaded list can be
        /// shorter than the count read.
        /// </summary>
        private static List<Construction> ReadConstructions(BinaryReader reader)
        {
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            int count = reader.ReadInt32();
            List<Construction> constructions = new List<Construction>(count);
            for (int i = 0; i < count; ++i)
            {
                Construction construction = entityManager.Entity(reader.ReadUInt32()) as Construction;
                if (construction != null)
                    constructions.Add(construction);
            }
            return constructions;
        }

        public RoomType RoomType { get { return mRoomType; } }

        public List<Construction> Furniture { get { return mFurniture; } }

        public bool HasPrivacy { get { return mHasPrivacy; } }

        /// <summary>
        /// Constructions are written by ID only. An ID that does not resolve to a Construction when
        /// the save is loaded is skipped by ReadConstructions.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write((int)mRoomType);
            writer.Write(mHasPrivacy);
            writer.Write(mFurniture.Count);
            foreach (Construction construction in mFurniture)
                writer.Write(construction.ID);
            writer.Write(mBorderingConstructions.Count);
            foreach (Construction construction in mBorderingConstructions)
                writer.Write(construction.ID);
        }

        /// <summary>
        /// Returns false for a construction already listed, so one piece is never counted twice by
        /// TotalWorth or HasBed.
        /// </summary>
        public virtual bool AddFurniture(Construction furniture)
        {
            if (mFurniture.Contains(furniture))
                return false;
            mFurniture.Add(furniture);
            return true;
        }

        public virtual bool RemoveFurniture(Construction furniture)
        {
            return mFurniture.Remove(furniture);
        }

        /// <summary>
        /// A duplicate is not added again, but privacy is still rechecked when asked. Passing false
        /// lets a caller make several changes and recheck once.
        /// </summary>
        public void AddBorderingConstruction(Construction construction, bool updatePrivacy)
        {
            if (!mBorderingConstructions.Contains(construction))
                mBorderingConstructions.Add(construction);
            if (updatePrivacy)
                UpdatePrivacyStatus();
        }

        public void RemoveBorderingConstruction(Construction construction, bool updatePrivacy)
        {
            mBorderingConstructions.Remove(construction);
            if (updatePrivacy)
                UpdatePrivacyStatus();
        }

        /// <summary>
        /// Sums the values of both lists, for example furniture worth 10 and 5 plus a wall worth 20
        /// gives 35.
        /// </summary>
        public uint TotalWorth()
        {
            uint worth = 0;
            foreach (Construction construction in mFurniture)
                worth += construction.Value();
            foreach (Construction construction in mBorderingConstructions)
                worth += construction.Value();
            return worth;
        }

        /// <summary>
        /// Any furniture with a positive Sleep effect counts as a bed. An empty room returns false.
        /// </summary>
        public bool HasBed()
        {
            foreach (Construction construction in mFurniture)
            {
                if (construction.EffectAmount(ItemEffectType.Sleep) > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The room is private when no cell around it is open: each neighbour of each room cell is
        /// in this room, has a wall or holds a door.
        /// </summary>
        public void UpdatePrivacyStatus()
        {
            // Rectangle edges are walked inclusively, so cells on Right and Bottom are scanned
            // too. The scan stops at the first open neighbour: a cell that exists, is not in this
            // room, has no wall and holds no Door. A neighbour off the map (null) counts as
            // closed. For example, a one-cell room whose east neighbour is bare floor is not
            // private.
            Map map = GnomanEmpire.Instance.Map;
            foreach (Rectangle rec in mAreas)
            {
                for (int y = rec.Top; y <= rec.Bottom; y += 1)
                {
                    for (int x = rec.Left; x <= rec.Right; x += 1)
                    {
                        foreach (Vector3 offset in sNeighbours)
                        {
                            MapCell cell = map.GetCell(new Vector3(x, y, mLevel) + offset);
                            if (cell == null || cell.Designation == this || cell.HasWall())
                                continue;
                            if (!cell.Objects.Exists(obj => obj is Door))
                            {
                                mHasPrivacy = false;
                                return;
                            }
                        }
                    }
                }
            }
            // This is reached only when no neighbour was open, which includes a room with no
            // areas.
            mHasPrivacy = true;
        }

        public override void RemoveFromManager()
        {
            GnomanEmpire.Instance.Fortress.RoomManager.RemoveRoom(this);
        }

        /// <summary>
        /// A cell can join only if it is walkable, has no wall and no other designation already
        /// claims it.
        /// </summary>
        protected override bool CanDesignateCell(MapCell cell, Vector3 pos)
        {
            return GnomanEmpire.Instance.Map.IsWalkable(pos) && !cell.HasWall() && !cell.HasDesignation();
        }

        /// <summary>
        /// Privacy depends on the room's final shape, so it is recomputed once the areas are
        /// settled.
        /// </summary>
        protected override void FinishedDividingAreas()
        {
            UpdatePrivacyStatus();
        }

        /// <summary>
        /// The embedded floor and every object on the cell that is a Construction become furniture.
        /// AddFurniture skips duplicates.
        /// </summary>
        protected override void AddingCell(MapCell cell)
        {
            if (cell.EmbeddedFloor is Construction)
                AddFurniture(cell.EmbeddedFloor as Construction);
            foreach (GameEntity obj in cell.Objects)
            {
                if (obj is Construction)
                    AddFurniture(obj as Construction);
            }
        }

        /// <summary>
        /// This mirrors AddingCell, so furniture leaves the room together with its cell.
        /// </summary>
        protected override void RemovingCell(MapCell cell)
        {
            if (cell.EmbeddedFloor is Construction)
                RemoveFurniture(cell.EmbeddedFloor as Construction);
            foreach (GameEntity obj in cell.Objects)
            {
                if (obj is Construction)
                    RemoveFurniture(obj as Construction);
            }
        }
    }
}
