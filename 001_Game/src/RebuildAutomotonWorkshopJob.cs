/*
 * Rebuilds an automaton core as a legendary-quality workshop job, tying the core to the workshop
 * until the job completes or is removed. Saving writes the core's ID after the base data, and
 * loading reads it back in that same order.
 */
using System.Collections.Generic;
using System.IO;
using GameLibrary;

namespace Game
{
	public sealed class RebuildAutomotonWorkshopJob : WorkshopJob
	{
		public AutomatonCore Core;
		uint coreID;

		public RebuildAutomotonWorkshopJob( Workshop workshop, CraftableItem craftableItem, List<string> materialIDs, AutomatonCore core )
			: base( workshop, craftableItem, materialIDs, ItemQuality.Legendary, true )
		{
			this.Core = core;
			this.Core.Workshop = workshop;
		}

		public RebuildAutomotonWorkshopJob( BinaryReader reader, GameEntityManager entMan, Workshop workshop )
			: base( reader, entMan, workshop )
		{
			// Core stays null here until OnSerializationComplete resolves this ID.
			this.coreID = reader.ReadUInt32();
		}

		public override void Serialize( BinaryWriter writer )
		{
			base.Serialize( writer );
			writer.Write( Core.ID );
		}

		public override void OnSerializationComplete()
		{
			base.OnSerializationComplete();
			// The cast yields null if the ID names some other kind of entity.
			this.Core = GnomanEmpire.Instance.EntityManager.Entity( coreID ) as AutomatonCore;
		}

		public override void JobComplete()
		{
			base.JobComplete();
			Core.Workshop = null;
		}

		public override void RemoveJob()
		{
			base.RemoveJob();
			Core.Workshop = null;
		}
	}
}
