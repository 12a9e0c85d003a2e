/*
 * Defines an attack order job at a world position, built either from a position or by reading its
 * saved state through the base Job reader.
 */
using GameLibrary;
using Microsoft.Xna.Framework;
using System.IO;

namespace Game
{
    public sealed class AttackOrder : Job
    {
        public AttackOrder(Vector3 pos)
            : base(JobType.AttackOrder, pos, false, 1f, 0, null, false)
        {
        }

        /// <summary>
        /// deserialize constructor
        /// </summary>
        /// <param name="reader"></param>
        public AttackOrder(BinaryReader reader)
            : base(reader)
        {
        }
    }
}
