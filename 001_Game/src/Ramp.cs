/*
 * Manages a ramp construction that registers itself in two vertically adjacent map cells: its own
 * and the one at Z-1. Spawning registers both cells, rebuilds navigation links when a graph
 * exists, and starts fortress tracking. Deletion preparation unregisters both cells, deletes
 * embedded grass and, unless cleaning up, rebuilds navigation. Deletion then stops tracking.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.IO;

namespace Game
{
    public sealed class Ramp : Construction
    {
        /// <summary>Levels between a ramp and the cell it leads to.</summary>
        public const int RAMP_DIFF_Z = 1;

		public Ramp( Vector3 position, String constructionID, List<Item> components ) : 
            base( position, constructionID, components )
        { }

        public Ramp( BinaryReader reader, GameEntityManager entMan ) :
            base(reader, entMan)
        { }

		/// <summary>
		/// No fields are added, so the reader constructor reads exactly what the base writes.
		/// </summary>
		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);
		}

        public override int TypeID()
        {
            return (int)GameEntityType.Ramp;
        }

        public override void OnSpawn()
        {
            Cell().AddRamp(this);

			// Ramps are two cells high, the cell above this ramp needs to be
			// notified as well
			Map map = GnomanEmpire.Instance.Map;
			map.GetCell((int)Position.Z - 1, (int)Position.Y, (int)Position.X).AddRamp(this);

			if (map.NavGraph != null)
			{
				map.NavGraph.ReestablishConnections(Position);
			}

            GnomanEmpire.Instance.Fortress.TrackConstruction(this);
        }

        public override void OnDelete()
        {
            GnomanEmpire.Instance.Fortress.StopTrackingConstruction(this);
        }
        
        // Ramps are registered in _two_ cells
        public override void PrepareForDeletion( bool cleanUp = false)
        {
            Cell().RemoveRamp();

			Map map = GnomanEmpire.Instance.Map;
			map.GetCell((int)Position.Z - 1, (int)Position.Y, (int)Position.X).RemoveRamp();

			MapCell cell = Cell();
			Grass grass = cell.EmbeddedFloor as Grass;
			if (grass != null)
			{
				GnomanEmpire.Instance.EntityManager.DeleteEntity(grass);
			}

			// Cleanup skips only the navigation rebuild; both cells are still unregistered and
			// grass still deleted.
			if (!cleanUp)
			{
				if (map.NavGraph != null)
				{
					map.NavGraph.ReestablishConnections(this.Position);
				}
			}

			// The base runs last, after both cell registrations are already gone.
			base.PrepareForDeletion(cleanUp);
		}

		public override void OnFloorRemoved(MapCell cell)
		{
			// Losing the floor of the Z-1 cell leaves the ramp standing; only its own cell's floor
			// triggers deconstruction.
			if (cell == this.Cell())
			{
				this.Deconstruct();
			}
		}
    }
}
