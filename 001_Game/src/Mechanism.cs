using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;

using Microsoft.Xna.Framework;

using GameLibrary;

using Game.GUI;

namespace Game
{
    /// <summary>
    /// Represents a construct that propagates power from a power source to minions
    /// and other mechanisms.
    /// </summary>
    public class Mechanism : Construction
    {
        #region Data
        /// <summary>
        /// A category used to identify the mechanism by its id.
        /// </summary>
        protected string mMechanismID;

        /// <summary>
        /// What other mechanisms or minions to whom this instance propagates energy.
        /// For the sake of the game, all mechanisms are bidirectional.
        /// </summary>
        protected List<Mechanism> mConnections;

        /// <summary>
        /// Serialization container.
        /// </summary>
        List<uint> mSerializedConnections;

        /// <summary>
        /// True if the mechanism will take part in system construction and unification.
        /// This is toggled to false for mechanisms that have already made connections to their neighbors.
        /// </summary>
        protected bool mAcceptingNewConnections;

        /// <summary>
        /// Is the mechanism supplying power?
        /// </summary>
        protected bool mEngaged;

        /// <summary>
        /// Each mechanism is part of a machine.
        /// </summary>
        MechanicalSystem mSystem;

        /// <summary>
        /// What we need to do to make power, like shake a hoist, push a lever, paddle.
        /// </summary>
        protected Job mMechanismJob;

        /// <summary>
        /// Serialization cache
        /// </summary>
        int mSerializedJobIndex;

        /// <summary>
        /// Does mMechanismJob point to a job on our fortress' "to do" or "in progess" list?
        /// Cached until the serialization complete event is fired.
        /// </summary>
        bool mJobOpen;
        #endregion
        #region Constructors
        /// <summary>
        /// Primary constructor
        /// </summary>
        /// <param name="position"></param>
        /// <param name="mechanismID"></param>
        public Mechanism(Vector3 position, string mechanismID, List<Item> components)
            : base(position, GnomanEmpire.Instance.GameDefs.MechanismDef(mechanismID).ConstructionID, components)
        {
            // mMechanismID is the key for every MechanismDef lookup in this class and its
            // subclasses.
            mMechanismID = mechanismID;

            mConnections = new List<Mechanism>();

            // A new mechanism accepts connections. MakeConnection refuses any neighbour whose flag
            // is false.
            mAcceptingNewConnections = true;

            mEngaged = false;

            mSystem = null;

            mMechanismJob = null;
        }

        /// <summary>
        /// Serialization constructor
        /// </summary>
        /// <param name="reader">Reader stream to read state from</param>
        /// <param name="entMan">The entity manager that owns the instance being created</param>
        public Mechanism(BinaryReader reader, GameEntityManager entMan)
            : base(reader, entMan)
        {
            #region restore old mechanism ids
            // Saves older than version 7 stored the ID as an enum integer. It is converted to the
            // string name so both formats load to the same value.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 7)
            {
                mMechanismID = ((GameLibrary.MechanismID)reader.ReadInt32()).ToString();
            }
            else
            {
                mMechanismID = reader.ReadString();
            }
            #endregion
            // Only IDs are kept here. The real references are resolved in OnSerializationComplete,
            // once every entity exists.
            int mconnectioncount = reader.ReadInt32();
            mSerializedConnections = new List<uint>(mconnectioncount);
            mConnections = new List<Mechanism>(mconnectioncount);
            for (int i = 0; i < mconnectioncount; i += 1)
            {
                mSerializedConnections.Add(reader.ReadUInt32());
            }

            mAcceptingNewConnections = reader.ReadBoolean();
            mEngaged = reader.ReadBoolean();

            mSystem = null;

            mMechanismJob = null;
            // These are read in the same order Serialize writes them: the open flag, then the job
            // index.
            mJobOpen = reader.ReadBoolean();
            mSerializedJobIndex = reader.ReadInt32();
        }
        #endregion

        #region Accessors
        /// <summary>
        /// Returns the id of the mechanism. Useful for quickly determining what type of mechanism this instance embodies.
        /// </summary>
        public string MechanismID { get { return mMechanismID; } }
        public bool Engaged { get { return mEngaged; } }
        public MechanicalSystem System { get { return mSystem; } }
        public Job Job { get { return mMechanismJob; } }
        #endregion

        #region Events
        /// <summary>
        /// When we finish serializing and everything exists, we get a notification
        /// to hookup to any entities that we need.
        /// </summary>
        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();

            GameEntityManager gem = GnomanEmpire.Instance.EntityManager;
            // A stale ID gives a null entry through the "as" cast, and that null would be
            // dereferenced later when connections are walked.
            foreach (uint id in mSerializedConnections)
            {
                mConnections.Add(gem.Entity(id) as Mechanism);
            }
            mSerializedConnections = null;

            // The open flag picks the list the index refers to. If it is false, the index is the
            // in-progress position plus one, and 0 restores no job.
            if (mJobOpen)
            {
                mMechanismJob = GnomanEmpire.Instance.Fortress.JobBoard.Jobs[mSerializedJobIndex];
            }
            else if (mSerializedJobIndex > 0)
            {
                mMechanismJob = GnomanEmpire.Instance.Fortress.JobBoard.InProgressJobs[mSerializedJobIndex - 1];
            }
        }

        /// <summary>
        /// Write state to the given stream
        /// </summary>
        /// <param name="writer">Stream to write state to</param>
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            writer.Write(mMechanismID);

            writer.Write(mConnections.Count);
            foreach (Mechanism mechanism in mConnections)
            {
                writer.Write(mechanism.ID);
            }

            writer.Write(mAcceptingNewConnections);
            writer.Write(mEngaged);

            if (null != mMechanismJob)
            {
                // The job's position is looked up on the open list first. If it is not there, its
                // in-progress index plus one is written with the flag false.
                int openIndex = GnomanEmpire.Instance.Fortress.JobBoard.OpenIndex(mMechanismJob);
                if (GameEntity.InvalidID == openIndex)
                {
                    writer.Write(false);
                    openIndex = GnomanEmpire.Instance.Fortress.JobBoard.InProgressIndex(mMechanismJob) + 1;
                }
                else
                {
                    writer.Write(true);
                }
                writer.Write(openIndex);
            }
            else
            {
                // False with index 0 means no job. On load, only an index above 0 restores a job
                // from the in-progress list, at that index less one.
                writer.Write(false);
                writer.Write(0);
            }
        }

        /// <summary>
        /// All entities need a type id
        /// </summary>
        /// <returns>Type ID</returns>
        public override int TypeID()
        {
            return (int)GameEntityType.Mechanism;
        }

        /// <summary>
        /// Show the mechanism user interface.
        /// </summary>
        public override void ShowDetailsUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new ViewMechanismUI(GnomanEmpire.Instance.GuiManager.Manager, this), true);
        }

        /// <summary>
        /// Hookup mechanism behavior
        /// </summary>
        public override void OnSpawn()
        {
            // Floor mechanisms are placed in the cell floor and the nav graph themselves, instead
            // of going through the base construction spawn.
            if (MechanismDef.BuildSlot.Floor == GnomanEmpire.Instance.GameDefs.MechanismDef(mMechanismID).BuildsIn)
            {
                Map map = GnomanEmpire.Instance.Map;

                MapCell cell = map.GetCell(Position);
                cell.SetInFloor(this);

                map.NavGraph.AddTile(Position);

                GnomanEmpire.Instance.Fortress.TrackConstruction(this);
            }
            else
            {
                base.OnSpawn();
            }

            //
            // If we are engaged or accepting connections, propagate power.
            //
            if (mEngaged || mAcceptingNewConnections)
            {
                MakeConnections();
            }

            //
            // Update any internal state of the mechanism
            //
            OnSystemUpdate();
        }

        /// <summary>
        /// Unhook mechanism behavior
        /// Note: Don't call this on the Floor Mechanism types, that will deconstruct the floor
        /// </summary>
        public override void OnDelete()
        {
            if (MechanismDef.BuildSlot.Floor == GnomanEmpire.Instance.GameDefs.MechanismDef(mMechanismID).BuildsIn)
            {
                MapCell cell = Cell();
                cell.SetInFloor(null);

                Map map = GnomanEmpire.Instance.Map;
                map.NavGraph.RemoveTile(Position);

                GnomanEmpire.Instance.Fortress.StopTrackingConstruction(this);
            }
            else
            {
                base.OnDelete();
            }

            // Connections are broken after the cell is unhooked, so neighbours are split into new
            // systems without this mechanism.
            BreakConnections();

            if (null != mMechanismJob)
            {
                mMechanismJob.RemoveJob();
            }
        }

        public override void Deconstruct()
        {
            base.Deconstruct();
            //
            // mechanismJob might be null if it's a wheel/axle combo.
            // RemoveJob will clear everything if we try removing a
            // job, so we can just tell it to remove the next wheel job
            // for us.
            //
            if (null != mMechanismJob)
            {
                GnomanEmpire.Instance.Fortress.JobBoard.RemoveJob(mMechanismJob);
            }
        }
        #endregion

        #region Connections
        /// <summary>
        /// Propagates connections to adjacent mechanisms. Merging systems.
        /// </summary>
        protected virtual void MakeConnections()
        {
            Map map = GnomanEmpire.Instance.Map;
            MechanismDef mechanismDef = GnomanEmpire.Instance.GameDefs.MechanismDef(mMechanismID);

            //
            // Hold the systems we find during the algorithm, so we don't add connections
            // to the same system twice.
            //
            List<MechanicalSystem> connectedSystems = new List<MechanicalSystem>();

            //
            // Figure out the cells to which we attempt connections
            //
            Vector3[] basecells = mechanismDef.ConnectionCells;
            // Each connection cell is an offset from Position. For example, offset (1,0,0) at
            // (5,5,2) tests cell (6,5,2).
            for (int i = 0; i < basecells.Length; i += 1)
            {
                //
                // Figure out the cell
                //
                Vector3 oafs = basecells[i];
                Vector3 currentpos = Position + oafs;
                MapCell cell = map.GetCell(currentpos);

                //
                // If it's a null, they configured a bogus position.
                //
                if (null != cell)
                {
                    //
                    // See if the floor is a mechanism
                    //
                    Mechanism tempMechanism = cell.EmbeddedFloor as Mechanism;
                    // Floor, then wall, then axle are tried in that order. The first connection
                    // that succeeds skips the rest of that cell, so one cell adds at most one
                    // floor or wall link.
                    if (null != tempMechanism && tempMechanism != this)
                    {
                        if (AttemptConnection(tempMechanism, ref connectedSystems))
                            continue;
                    }
                    //
                    // See if the wall is a mechanism
                    //
                    tempMechanism = cell.EmbeddedWall as Mechanism;
                    if (null != tempMechanism && tempMechanism != this)
                    {
                        if (AttemptConnection(tempMechanism, ref connectedSystems))
                           continue;
                    }
                    //
                    // See if an axle is there
                    //
                    tempMechanism = cell.Axle;
                    if (null != tempMechanism && tempMechanism != this)
                    {
                        AttemptConnection(tempMechanism, ref connectedSystems);
                    }
                }
            }

            //
            // Machines unify the following ways
            // * no nearby systems - create a new system; attach this to the new system
            // * 1 nearby system - attach outselves to that system
            // * many nearby systems - consolidate all connected systems into the largest
            //
            if (0 == connectedSystems.Count) // No nearby systems (just this)
            {
                //
                // Create a new system for this mechanism to call it's own.
                //
                SetSystem(new MechanicalSystem());
                // A fresh system is registered with the fortress so it receives power updates.
                // Without that it would never be updated.
                OnSystemUpdate();

                // Register the new system with the Fortress for power updates
                GnomanEmpire.Instance.Fortress.AddMechanicalSystem(mSystem);
            }
            else
            {
                //
                // We already made our connections, so attach ourselves to the first system.
                //
                SetSystem(connectedSystems[0]);

                //
                // If we detected more than one system, merge the systems together consolidating
                // into the larger of the two connected systems.
                //
                if (connectedSystems.Count > 1)
                {
                    //
                    // A new connection has been made with another system. Consolidate
                    // systems into one and only one.
                    //
                    foreach (Mechanism mechanism in mConnections)
                    {
                        // Every neighbour whose system differs is flooded into mSystem. This is
                        // done through mConnections, not connectedSystems, so every merged network
                        // is reached.
                        if (mechanism.mSystem != mSystem)
                        {
                            MergeSystem(mechanism, mSystem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Break and recreate connections to other mechanisms. Useful when 
        /// deconstructing or moving the mechanism.
        /// </summary>
        protected virtual void BreakConnections()
        {
            //
            // Notify the system we no longer belong
            //
            SetSystem(null);

            //
            // Remove all connections to this mechanism
            //
            foreach (Mechanism mechanism in mConnections)
            {
                // One-sided removal: the back-links on the neighbours are cut first, so the flood
                // fill below does not run back through this mechanism.
                mechanism.RemoveConnection(this);
            }

            //
            // Create new systems for each termination point
            // and call MergeSystem on it.
            //
            List<MechanicalSystem> recycledSystems = new List<MechanicalSystem>();
            foreach (Mechanism mechanism in mConnections)
            {
                // Each neighbour whose network has not already been given a new system gets one of
                // its own. Neighbours that are still linked to each other through other mechanisms
                // share one system, because MergeSystem has already moved them.
                if (!recycledSystems.Contains(mechanism.mSystem))
                {
                    MechanicalSystem newSystem = new MechanicalSystem();
                    recycledSystems.Add(newSystem);
                    GnomanEmpire.Instance.Fortress.AddMechanicalSystem(newSystem);
                    MergeSystem(mechanism, newSystem);
                }
            }

            //
            // Removes any connections
            //
            mConnections.Clear();
        }

        public virtual Vector3[] ConnectionCells()
        {
            MechanismDef def = GnomanEmpire.Instance.GameDefs.MechanismDef(mMechanismID);
            return def.ConnectionCells;
        }

        /// <summary>
        /// Attaches a mechanism that is nearby to us, synchronizing the start and ends.
        /// </summary>
        /// <param name="mechanism"></param>
        protected virtual bool MakeConnection(Mechanism mechanism)
        {
            // Neighbours that no longer accept new connections are skipped, so they do not join
            // systems again.
            if (!mechanism.mAcceptingNewConnections)
            {
                return false;
            }

            //
            // Correlate the connections between floor types here.
            // I.e., minions accept connections to floors on a given
            // connectivity plane. Get the connection cells, and
            // see if our adjacencies match up.
            //
            Vector3[] connections = mechanism.ConnectionCells();
            // The link is made only if this mechanism's offset from the neighbour is one of the
            // neighbour's own connection cells. This keeps links symmetric with the neighbour's
            // layout.
            Vector3 adjacency = Position - mechanism.Position;
            bool found = false ;
            foreach (Vector3 connection in connections)
            {
                if (connection == adjacency)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                return false;
            }

            // Both sides record the link. Connect ignores duplicates.
            Connect(mechanism);
            mechanism.Connect(this);

            //
            // Mechanism is accepting new connections, so deemed legal to connect
            //
            return true;
        }

        protected void ForceConnection(Mechanism mechanism)
        {
            Connect(mechanism);
            mechanism.Connect(this);
        }

        //
        // Helper method for making connections
        //
        protected bool AttemptConnection(Mechanism mechanism, ref List<MechanicalSystem> connectedSystems)
        {
            if (MakeConnection(mechanism))
            {
                // The neighbour's system is recorded once. MakeConnections uses the count to
                // decide between creating a new system, joining one, or merging several.
                if (!connectedSystems.Contains(mechanism.mSystem))
                {
                    connectedSystems.Add(mechanism.mSystem);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called by MakeConnection to record the connection
        /// for future referencing.
        /// </summary>
        /// <param name="mechanism"></param>
        protected void Connect(Mechanism mechanism)
        {
            if (!mConnections.Contains(mechanism))
            {
                mConnections.Add(mechanism);
            }
        }

        /// <summary>
        /// Remove a connection between two mechanisms in both directions
        /// </summary>
        /// <param name="mechanism"></param>
        private void RemoveConnectionBothWays(Mechanism mechanism)
        {
            RemoveConnection(mechanism);
            mechanism.RemoveConnection(this);
        }
        private void RemoveConnection(Mechanism mechanism)
        {
            bool okay = mConnections.Remove(mechanism);
            // Every removal expects an existing link. A missing one trips the assert in debug
            // builds.
            Debug.Assert(okay, "A mechanism was asked to remove a connection to another mechanism to which it doesn't have a connection.");
        }

        public virtual void OnSystemUpdate()
        {
        }

        /// <summary>
        /// Set a pointer to the system object
        /// </summary>
        /// <param name="system"></param>
        public void SetSystem(MechanicalSystem system)
        {
            // Leaving the old system first keeps a mechanism in at most one system at a time.
            if (null != mSystem)
            {
                mSystem.RemoveMechanism(this);
            }

            mSystem = system;

            if (null != mSystem)
            {
                mSystem.AddMechanism(this);
            }
        }

        /// <summary>
        /// Merge the system into another by consolidating pointers in all of mechanisms
        /// in the network. First execute a Depth-first search to capture our initial connection
        /// list. Then, set this mechanism's system. Then, push this mechanism and all
        /// of its connections onto a stack. Pop the first mechanism off the stack and visit
        /// the mechanism and its connections and add them to the stack. Set the discovered
        /// mechanism's system pointer to the reference supplied to MergeSystem(). Repeat until
        /// the stack is empty.
        /// </summary>
        protected void MergeSystem(Mechanism mechanism, MechanicalSystem newSystem)
        {
            LinkedList<Mechanism> toDiscover = new LinkedList<Mechanism>();
            LinkedList<Mechanism> discovered = new LinkedList<Mechanism>();

            toDiscover.AddFirst(mechanism);

            // This is a breadth-first flood: it takes from the front and adds to the back, across
            // every mechanism reachable from the start. Those already in newSystem are not
            // re-queued.
            while (toDiscover.Count > 0)
            {
                Mechanism current = toDiscover.First();
                toDiscover.RemoveFirst();

                discovered.AddLast(current);

                current.SetSystem(newSystem);

                foreach (Mechanism currentConnection in current.mConnections)
                {
                    if (currentConnection.mSystem != newSystem)
                    {
                        if (!toDiscover.Contains(currentConnection) && !discovered.Contains(currentConnection))
                        {
                            toDiscover.AddLast(currentConnection);
                        }
                    }
                }
            }
            //
            // Ummm, since we haven't actually fired any power updates, get the system
            // to rebalance the power distribution on it's customers.
            //
            newSystem.Update();
        }
        #endregion

        #region Power
        public virtual float Power()
        {
            MechanismDef mechanismDef = GnomanEmpire.Instance.GameDefs.MechanismDef(mMechanismID);
            return mechanismDef.Power;
        }
        #endregion

        #region Copypasta from mechanism settings
        public bool IsPowersource () 
        {
            MechanismDef mechanismDef = GnomanEmpire.Instance.GameDefs.MechanismDef(mMechanismID);
            // Any positive defined power makes this a power source, whether or not it is currently
            // powered.
            return (mechanismDef.Power > 0);
        }
        #endregion
    }
}
