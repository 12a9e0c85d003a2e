/*
 * Provides the state shared by map entities: an ID, a delete mark and a cell position, plus
 * virtual hooks that subclasses override for spawning, updating, drawing, deletion and map
 * changes. Saving writes the ID, the mark and the position, and the reader constructor reads them
 * back in that order, so subclasses append their own fields after the base call. An entity finds
 * its map cell from Position. CastLight walks eight octants with recursive shadowcasting and
 * reports each reached cell through VisibleCell.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;


namespace Game
{
    public partial class GameEntity
    {
        public const uint INVALID = GameConstants.INVALID_ENTITY_ID;
        /// <summary>The index a list gives for an entry it does not hold.</summary>
        public const int InvalidID = -1;

        uint m_id;
        bool m_markForDelete;
        Vector3 m_position;

        public GameEntity(Vector3 position)
        {
            m_id = INVALID;
            m_position = position;
            m_markForDelete = false;
        }

        public GameEntity(BinaryReader reader, GameEntityManager entMan)
        {
            m_id = reader.ReadUInt32();
            m_markForDelete = reader.ReadBoolean();
            // Position is read back as three integers, so any fractional part dropped on saving
            // stays dropped.
            m_position = new Vector3(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
        }

        public virtual uint ID
        {
            get
            {
                return m_id;
            }

            set
            {
                m_id = value;
            }
        }
        public virtual Vector3 Position
        {
            get
            {
                return m_position;
            }
            set
            {
                m_position = value;
            }
        }
        /// <summary>
        /// An entity counts as off the map when its position is exactly (-1, -1, -1).
        /// </summary>
        public bool IsOffMap { get { return Position == -Vector3.One; } }

        public virtual void Serialize(BinaryWriter writer)
        {
            writer.Write(m_id);
            writer.Write(m_markForDelete);
            // The casts truncate toward zero, so an X of 3.7 is saved as 3.
            writer.Write((Int32)m_position.X);
            writer.Write((Int32)m_position.Y);
            writer.Write((Int32)m_position.Z);
        }

        public virtual void OnSerializationComplete() { }

        public virtual int TypeID()
        {
            return (int)GameEntityType.Base;
        }
        public virtual void MoveTo(Vector3 position, bool stopPathing = false)
        {
            // Removal must come before the position changes, because Cell() finds the cell from
            // Position and would otherwise look in the new cell.
            this.Cell().RemoveObject(this);
            m_position = position;
            this.Cell().AddObject(this);
        }
        public MapCell Cell()
        {
            return GnomanEmpire.Instance.Map.GetCell(Position);
        }
        public virtual void PrepareForDeletion(bool cleanUp = false)
        {
            m_markForDelete = true;
        }
        public bool IsValid()
        {
            // True only once an ID other than INVALID has been assigned and before
            // PrepareForDeletion has set the delete mark.
            return m_id != INVALID && !m_markForDelete;
        }
        public virtual string Name()
        {
            return "Entity";
        }

        public virtual void ShowDetailsUI() { }

        public virtual void Draw(SpriteBatch spriteBatch, Vector3 position) { }
        public virtual void Draw(SpriteBatch spriteBatch, Vector3 position, SpriteEffects spriteEffect) { }
        
        public virtual void OnSpawn()
        {
            Cell().AddObject(this);
        }
        public virtual void Update(float dt) { }
        public virtual void Move() { }
        
        public virtual void OnDelete()
        {
            Cell().RemoveObject(this);
        }
        public virtual void OnWallRemoved(MapCell cell) { }
        public virtual void OnFloorRemoved(MapCell cell) { }
        public virtual void OnFloorAdded(MapCell cell) { }

        public virtual float EffectAmount(ItemEffectType effectType)
        {
            return 0.0f;
        }

        protected void CastLight(int radius)
        {
            // Column i of these rows gives the xx, xy, yx, yy transform for one octant; all eight
            // columns are used, which gives eight octants.
            int[][] mult = new[]{
                new[]{1,  0,  0, -1, -1,  0,  0,  1},
                new[]{0,  1, -1,  0,  0, -1,  1,  0},
                new[]{0,  1,  1,  0,  0, -1, -1,  0},
                new[]{1,  0,  0,  1, -1,  0,  0, -1}
            };
            // The light's own cell is reported here, since every octant pass starts at row 1.
            VisibleCell(Cell(), Position);
            for (int i = 0; i < 8; i++)
                CastLight(1, 1.0f, 0.0f, radius, mult[0][i], mult[1][i], mult[2][i], mult[3][i]);
        }

        /// <summary>
        /// Scans rows outward from row to radius within one octant, keeping only cells whose slopes
        /// lie between startSlope and endSlope. A blocker splits the scan: the open part above it
        /// is handed to a recursive call on the next row, and this scan resumes past the blocker
        /// with a narrower start slope.
        /// </summary>
        void CastLight(int row, float startSlope, float endSlope, int radius, int xx, int xy, int yx, int yy)
        {
            if (startSlope < endSlope)
                return;
            Map map = GnomanEmpire.Instance.Map;
            Vector3 lightPos = Position;
            int lightX = (int)lightPos.X, lightY = (int)lightPos.Y;
            // Compared against squared distance, so lit cells lie strictly inside a circle of the
            // given radius.
            float maxDist = radius * radius;
            for (int i = row; i <= radius; i++)
            {
                // dx is raised before use, so each row covers dx from -i to 0 with dy fixed at -i.
                int dx = -i - 1;
                int dy = -i;
                bool blocking = false;
                float newStart = 0.0f;
                while (dx <= 0)
                {
                    dx++;

                    int x = lightX + dx * xx + dy * xy;
                    int y = lightY + dx * yx + dy * yy;

                    // These are the slopes of the cell's two corners; at dx -1 and dy -2, left is
                    // -1.5 / -1.5 = 1 and right is -0.5 / -2.5 = 0.2.
                    float leftSlope = (dx - 0.5f) / (dy + 0.5f);
                    float rightSlope = (dx + 0.5f) / (dy - 0.5f);

                    // Cells wholly beyond the start slope are skipped. Once a cell lies wholly
                    // beyond the end slope, the rest of the row is outside the beam.
                    if (startSlope < rightSlope)
                        continue;
                    else if (endSlope > leftSlope)
                        break;

                    if (dx * dx + dy * dy < maxDist)
                    {
                        // Up to seven cells above are also reported, stopping at a missing cell or
                        // at one that blocks vertical sight; VisibleCell can receive a null cell.
                        int p = 0;
                        Vector3 tilePos = new Vector3(x, y, Position.Z);
                        MapCell c = map.GetCell(tilePos);
                        VisibleCell(c, tilePos);
                        while (c != null && (!c.BlocksVerticalLOS() && (++p) < 8))
                        {
                            tilePos.Z = Position.Z + p;
                            c = map.GetCell(tilePos);
                            VisibleCell(c, tilePos);
                        }
                    }
                    if (blocking)
                    {
                        // This GetCell overload takes z, y, x, and a missing cell counts as
                        // blocking.
                        MapCell blockCheck = map.GetCell((int)Position.Z, y, x);
                        if (blockCheck == null || blockCheck.BlocksLOS())
                        {
                            newStart = rightSlope;
                        }
                        else
                        {
                            blocking = false;
                            // Leaving a run of blockers restarts the beam at the last blocker's
                            // right edge.
                            startSlope = newStart;
                        }
                    }
                    else
                    {
                        MapCell blockCheck = map.GetCell((int)Position.Z, y, x);
                        if (blockCheck != null && !blockCheck.BlocksLOS())
                            continue;
                        // On the last row there is no further row to recurse into, so a blocker
                        // there starts no new scan.
                        if (i < radius)
                        {
                            blocking = true;
                            CastLight(i + 1, startSlope, leftSlope, radius, xx, xy, yx, yy);
                            newStart = rightSlope;
                        }
                    }
                }
                // A row that ends on a blocker has already been handed to the recursive calls, so
                // this scan stops.
                if (blocking)
                    break;
            }
        }

        protected virtual void VisibleCell(MapCell cell, Vector3 position) { }

        /// <summary>
        /// Visibility stays 1 up to radius times 10, then falls linearly to zero at twice that
        /// range and is squared. With radius 2 and distance 30, the excess is 10 of a range of 20,
        /// giving 0.5 and then 0.25.
        /// </summary>
        protected virtual float CalculateVisibility(Vector3 position, int radius)
        {
            float distance = Vector3.Distance(Position, position);
            float visibility = 1.0f;
            float range = radius * 10.0f;
            if (distance > range)
            {
                distance -= range;
                visibility = Math.Max(0.0f, 1.0f - (distance / range));
                visibility *= visibility;
            }
            return visibility;
        }

        /// <summary>
        /// Scales red, green and blue by visibility, truncating to whole values, and leaves alpha
        /// unchanged.
        /// </summary>
        public static Color Darken(Color color, float visibility)
        {
            return new Color((int)(color.R * visibility), (int)(color.G * visibility), (int)(color.B * visibility), color.A);
        }
    }
}
