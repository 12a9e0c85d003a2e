using System;
using Microsoft.Xna.Framework;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// A self-generating stone vein
    /// </summary>
    public sealed class Vein
    {
        private Vector3 _direction;

        private Vector3 _position;

        private string _materialType;

        private Random _random;

        /// <summary>
        /// Construct a vein with the given seed
        /// </summary>
        /// <param name="seed">Seed for the veins random generator</param>
        public Vein(int seed)
        {
            _random = new Random(seed);
        }

        /// <summary>
        /// Generates a stone vein
        /// </summary>
        ///
        /// <param name="startPos">start position of the vein</param>
        /// <param name="minSize">minimum size of the vein</param>
        /// <param name="maxSize">maximum size of the vein</param>
        /// <param name="materialID">material of the vein</param>
        public void Generate(Vector3 startPos, int minSize, int maxSize, string materialID)
        {
            // Next excludes the upper bound, so size lies in minSize..maxSize-1 and minSize must
            // not exceed maxSize.
            int size = _random.Next(minSize, maxSize);
            _materialType = materialID;
            // NextDouble is non-negative, so the first heading has X and Y at or above zero and no
            // Z.
            _direction = new Vector3((float)_random.NextDouble(), (float)_random.NextDouble(), 0.0f);
            _direction.Normalize();
            _position = startPos;
            for (int i = 0; i < size; i++)
            {
                if (!ConnectNextCell())
                {
                    // A failed step restarts the walk at the start point but still counts toward
                    // size.
                    _position = startPos;
                }
            }
        }

        // Updates the position and direction for the next block and connects it with the previous one
        // Only turns up/down or left/right but not forward/backward
        private bool ConnectNextCell()
        {
            // randomly turn up/down or randomly turn left/right
            if (_random.NextDouble() > 0.5)
            {
                // turn up/down
                _position.Z += _random.NextDouble() > 0.2 ? 1 : -1;
                // Rises with 0.8 probability and otherwise falls; no cell is written on this step.
                return true; // return to skip bresenham line for connecting
            }
            // turn left/right
            float spreadX = ((float)_random.NextDouble() - 0.5f) * 2.0f * MathHelper.PiOver2;
            // Turns up to a quarter turn either way about Z, so the heading stays flat and unit
            // length.
            _direction = Vector3.Transform(_direction, Matrix.CreateRotationZ(spreadX));
            // Find orthogonal vector in 2d
            Vector3 orthogonal = Vector3.Cross(_direction, Vector3.UnitZ);
            // Random distance and connect both end vectors
            int distance = _random.Next(1, 4);
            Vector3 direction3D = _position + (_direction * distance);
            // A second line offset one unit sideways makes the vein two cells wide.
            Vector3 startOrtho = _position + orthogonal;
            Vector3 directionOrtho3D = direction3D + orthogonal;
            // The second line is drawn only if the first succeeds; only _position keeps the moved
            // end.
            return Bresenham(ref _position, direction3D) && Bresenham(ref startOrtho, directionOrtho3D);
        }

        // Sets the vein blocks between x1, y1 and x2, y2
        private bool Bresenham(ref Vector3 first, Vector3 sec)
        {
            // derived from Wikipedia
            // https://secure.wikimedia.org/wikipedia/en/wiki/Bresenham's_line_algorithm
            int x1 = (int)first.X;
            int y1 = (int)first.Y;
            int x2 = (int)sec.X;
            int y2 = (int)sec.Y;

            int dx = Math.Abs(x2 - x1);
            int dy = Math.Abs(y2 - y1);

            int stepX = x1 < x2 ? 1 : -1;
            int stepY = y1 < y2 ? 1 : -1;

            int err = dx - dy;

            // The end cell is never written, and ends that truncate to the same cell write nothing
            // and succeed.
            while (x1 != x2 || y1 != y2)
            {
                first.X = x1;
                first.Y = y1;
                if (!CreateVein(first))
                {
                    return false;
                }

                int e2 = 2 * err;

                if (e2 > -dy)
                {
                    err -= dy;
                    x1 += stepX;
                }

                if (e2 < dx)
                {
                    err += dx;
                    y1 += stepY;
                }
            }
            return true;
        }

        // set discovered wall to the vein material
        private bool CreateVein(Vector3 curBlockPos)
        {
            Map map = GnomanEmpire.Instance.Map;

            if (!map.InBounds(curBlockPos))
            {
                return false;
            }

            MapCell curBlock = map.GetCell(curBlockPos);
            MaterialProperty oldMaterial = GnomanEmpire.Instance.GameDefs.MaterialDef(curBlock.Wall);

            // only stone walls should become veins
            if (oldMaterial.Type != MaterialType.Stone)
            {
                return false;
            }

            // don't overwrite existing veins
            if (!curBlock.HasEmbeddedWall())
            {
                // Cells already holding an embedded wall count as success, so a line passes
                // through them.
                Mineral mineral = new Mineral(curBlockPos, _materialType);
                GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(mineral);
            }

            return true;
        }
    }
}
