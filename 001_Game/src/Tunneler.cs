/*
 * Lets a character of a goblin faction dig a pair of linked tunnels. The entrance is stored on the
 * faction, not on the tunneler, so every tunneler of that faction shares it. DigTunnelEntrance
 * must run first, because CompleteTunnel spawns an exit only when the faction already holds an
 * entrance, then links the two.
 */
using Microsoft.Xna.Framework;

using GameLibrary;

namespace Game
{
    public sealed class Tunneler : Character
    {
        #region == Public Methods ==

        public Tunneler(Vector3 position, string raceID, uint factionID) :
            base(position, raceID, factionID)
	    {
	    }

        public Tunneler(Vector3 position, RaceClassDef raceClassDef, uint factionID) :
			base(position, raceClassDef, factionID)
		{
		}

	    public Tunneler(System.IO.BinaryReader reader, GameEntityManager entMan) : 
			base(reader, entMan)
		{
			
		}

        #endregion

        #region == Public Methods ==

        public override void OnSerializationComplete()
		{
		    base.OnSerializationComplete();
		}

		/// <summary>
		/// Tunneler adds no persisted fields, so saving and loading rely only on the base Character
		/// data.
		/// </summary>
		public override void Serialize(System.IO.BinaryWriter writer)
		{
		    base.Serialize(writer);
		}
			
	    public override int TypeID()
        {
            return GameConstants.TUNNELER_ID;
        }
	
	    public void DigTunnelEntrance(Vector3 position)
	    {
            //Validate a tunnel entrance
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(position);
            // Only a cell with a floor and no wall or ramp is accepted; otherwise nothing is
            // spawned and the faction keeps its current entrance.
            if (!cell.HasFloor() || cell.HasWall() || cell.HasRamp())
                return;
            
            //Spawn the tunnel entrance and remember it!
            GoblinTunnel tunnelEntrance = new GoblinTunnel(position);
            GoblinFaction factions = GnomanEmpire.Instance.World.AIDirector.Faction(FactionID) as GoblinFaction;
            // Registering on the faction replaces any entrance the faction held before.
            factions.SetTunnelEntrance(tunnelEntrance);
            GnomanEmpire.Instance.EntityManager.SpawnEntity(tunnelEntrance);
	    }

        public void CompleteTunnel(Vector3 tunnelExit)
        {
            //Validate a tunnel entrance
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(tunnelExit);
            if (!cell.HasFloor() || cell.HasWall() || cell.HasRamp())
                return;

            //Validate that there is a tunnel entrance
            //And spawn the exit
            GoblinTunnel tunnelEntrance = GetTunnelEntrance();
            // Without an earlier DigTunnelEntrance there is nothing to link, so no exit is
            // spawned.
            if (tunnelEntrance == null)
                return;

            GoblinTunnel tunnelExitEntity = new GoblinTunnel(tunnelExit);
            GnomanEmpire.Instance.EntityManager.SpawnEntity(tunnelExitEntity);
            // The exit is reachable only through this link, which GetTunnelExit reads back as
            // LinkedTunnel.
            tunnelEntrance.Link(tunnelExitEntity);
        }

        public GoblinTunnel GetTunnelEntrance()
        {
            GoblinFaction factions = GnomanEmpire.Instance.World.AIDirector.Faction(FactionID) as GoblinFaction;
            return factions.TunnelEntrance;
        }

        public GoblinTunnel GetTunnelExit()
        {
            GoblinTunnel tunnelEntrance = GetTunnelEntrance();
            // No entrance means no exit can be found, even if exit entities exist.
            if (tunnelEntrance == null)
                return null;

            return tunnelEntrance.LinkedTunnel;
        }
        #endregion
    }
}
