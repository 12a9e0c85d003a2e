using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// NavGraphNode is an optimized representation of a rectangular area on the map grid with connections to other areas on the grid
    /// It is used for pathfinding, and is regenerated whenever map cells are modified in a way that could limit traversal, such as
    /// when a wall, floor or doorway is placed/removed. 
    /// NavGraphNodes are never generated over unwalkable Cells such as walls/floors/doorways and abysses
    /// </summary>
    public sealed class NavGraphNode : IEquatable<NavGraphNode>
    {
        // Nodes cover their area cell by cell.
        private const int GridSize = 1;

        private Rectangle mArea;
        private Vector3 mCenter;
        private int mLevel;
        private uint mNodeID;
        private uint mNavGraphID;
        private List<NavGraphNode> mConnections;
        private List<uint> mSerializedConnections;

        #region Constructors
        public NavGraphNode()
        {
            // All bits set marks a node with no ID yet; AssignID and OnSerializationComplete both
            // test for this value.
            mNodeID = unchecked((uint)-1);
            mConnections = new List<NavGraphNode>();

            DebugColor = new Color(mRand.Next(120), mRand.Next(120), mRand.Next(120), 255);
            mNavGraphID = unchecked((uint)-1);
        }

        /// <summary>
        /// NavGraphNode requires a BinaryReader to deserialize. 
        /// First 5 ints are area/level (x/y/width/height/level)
		/// If the version of the save file is at least 7 the map cells of the area are pointed to this node
        /// Then follow the NavGraph ID and the number of connections
        /// NumOfConnections number of uints follow with NodeIDs for connections
        /// </summary>
        /// <param name="reader">Savefile Stream</param>
        public NavGraphNode(BinaryReader reader, Map map)
        {
            mArea = new Rectangle(reader.ReadInt32(),
                                  reader.ReadInt32(),
                                  reader.ReadInt32(),
                                  reader.ReadInt32());
            UpdateCenter();

            mLevel = reader.ReadInt32();
            if (GnomanEmpire.Instance.LoadingSaveVersion >= 7)
            {
                // Bounds are inclusive: Rectangle.Bottom and Right are Y+Height and X+Width, so
                // the edge row and column are visited too, matching Contains.
                for (int row = mArea.Top; row <= mArea.Bottom; row += GridSize)
                {
                    for (int col = mArea.Left; col <= mArea.Right; col += GridSize)
                    {
                        map.GetCell(mLevel, row, col).NavGraphNode = this;
                    }
                }
            }

            mNavGraphID = reader.ReadUInt32();

            // Keeps the static counter above every loaded graph ID so AssignNavGraphID cannot hand
            // out an ID already in use; the unset marker is skipped so it cannot wrap the counter
            // to zero.
            if (mNavGraphID >= mGlobalNavGraphID && mNavGraphID != unchecked((uint)-1))
                mGlobalNavGraphID = mNavGraphID + 1;

            int conCount = reader.ReadInt32();
            // Connections are kept as raw node IDs until OnSerializationComplete, because the
            // nodes they name may not be loaded yet.
            mSerializedConnections = new List<uint>(conCount);
            mConnections = new List<NavGraphNode>(conCount);
            for (int i = 0; i < conCount; i++)
            {
                mSerializedConnections.Add(reader.ReadUInt32());
            }

            DebugColor = new Color(mRand.Next(120), mRand.Next(120), mRand.Next(120), 255);
        }
        #endregion


        public Rectangle Area { get { return mArea; } }
        public Vector3 Center { get { return mCenter; } }
        public int Level { get { return mLevel; } }

        public uint NodeID
        {
            get { return mNodeID; }
            set { mNodeID = value; }
        }

        private static uint mGlobalGUID = 0;
        private static uint mGlobalNavGraphID = 0;

		public static void ResetGUIDs()
		{
			// Starts at 1, not 0, after a reset; the static initial value is 0.
			mGlobalGUID = 1;
			mGlobalNavGraphID = 1;
		}

        /// <summary>
        /// The nav graph ID increases with every distinct area of the graph
        /// On map generation, each disjointed graph gets one ID.
        /// </summary>       
        public uint NavGraphID
        {
            get { return mNavGraphID; }
            set { mNavGraphID = value; }
        }

        private static Random mRand = new Random (GnomanEmpire.Instance.Rand.Next());

        public static uint AssignNavGraphID()
        {
            // Post-increment: returns the current value, then advances it.
            return mGlobalNavGraphID++;
        }

        public List<NavGraphNode> Connections
        {
            get { return mConnections; }
        }


        #region Saving and loading

        /// <summary>
        /// Writes all the NavGraphNode's information to BinaryWriter. Writes the Area, Level, NavGraph ID, number of connections and
		/// the IDs of the connected nodes.
        /// </summary>
        /// <param name="writer">The BinaryWriter generated by the savefile</param>
        public void Serialize(BinaryWriter writer)
        {
            // area(x,y,width,height), Level
            writer.Write(mArea.X);
            writer.Write(mArea.Y);
            writer.Write(mArea.Width);
            writer.Write(mArea.Height);
            writer.Write(mLevel);

            writer.Write(mNavGraphID);

            // connections count
            writer.Write(mConnections.Count);
            foreach(NavGraphNode node in mConnections)
            {
                // Writes each neighbour's current NodeID, so neighbours should hold real IDs by
                // the time this runs.
                writer.Write(node.NodeID);
            }
        }

        public void OnSerializationComplete(NavGraph navGraph)
        {
            foreach (uint nodeId in mSerializedConnections)
            {
                // Every stored ID must be a key in navGraph.Nodes, or the dictionary lookup
                // throws.
                mConnections.Add(navGraph.Nodes[nodeId]);
            }
            // Cleared because a second call would add every connection again.
            mSerializedConnections = null;

            // The loaded node ID is dropped; AssignID will give the node a fresh one from the
            // global counter and register it.
            mNodeID = unchecked((uint)-1);

            if (mNavGraphID == unchecked((uint)-1))
            {
                // Ok, found a map without a valid NavGraph
                navGraph.GenerateNewNavGraphID(this);
            }

            // Perform sanity checks
            foreach (var other in mConnections)
            {
                // Connected nodes must share one graph ID; one mismatch is enough to hand the node
                // to FixMismatchedIDs, so the loop stops there.
                if (other.NavGraphID != mNavGraphID)
                {
                    // Oops, more navgraph ids are messed up
                    navGraph.FixMismatchedIDs (this);
                    break;
                }
            }
        }

        public void AssignID()
        {
            if (mNodeID == unchecked((uint)-1))
            {
                // Only nodes still without an ID get one and are added to the map's node table, so
                // calling this twice does not register a node twice.
                mNodeID = mGlobalGUID++;
                GnomanEmpire.Instance.Map.NavGraph.Nodes.Add(mNodeID, this);
            }
        }
        #endregion

        #region Setting Area


        public void SetArea(Rectangle area, int level)
        {
            mArea = area;
            mLevel = level;
            UpdateCenter();

            CheckConnections();
        }


        private void UpdateCenter()
        {
            // Uses Rectangle.Center, integer math: an area at X 4 with width 5 gives a centre X of
            // 6. Z holds the level.
            mCenter = new Vector3(mArea.Center.X, mArea.Center.Y, mLevel);
        }
        #endregion

        #region Helper functions
        public Vector3 ClosestPoint(Vector3 pos)
        {
            // Inside the area the point is kept as is, only its level replaced; outside, each axis
            // is clamped to the inclusive edges.
            if (Contains2D(pos))
                return new Vector3(pos.X, pos.Y, mLevel);
            return new Vector3(
                Math.Min(Math.Max(mArea.Left, pos.X), mArea.Right),
                Math.Min(Math.Max(mArea.Top, pos.Y), mArea.Bottom),
                mLevel);
        }

        public bool HasDryLand()
        {
            Vector3 temp = Vector3.Zero;
            return HasDryLand(ref temp);
        }

        public bool HasDryLand(ref Vector3 pos)
        {
            Map map = GnomanEmpire.Instance.Map;

            // Scans from the top-left corner row by row and returns the first cell that neither
            // suffocates nor has lava; pos is left untouched when none is found.
            for (int row = 0; row <= mArea.Height; row += GridSize)
            {
                for (int col = 0; col <= mArea.Width; col += GridSize)
                {
                    MapCell cell = map.GetCell(mLevel, row + mArea.Top, col +mArea.Left);
                    if (!cell.WillSuffocate() && ! cell.HasLava())
                    {
                        pos = new Vector3(col + mArea.Left, row + mArea.Top, mLevel);
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        #region Helper functions
        private void AddConnection(NavGraphNode conn)
        {
            // No duplicate links: MakeConnection may run for pairs that are already linked.
            if (!mConnections.Contains(conn))
            {
                mConnections.Add(conn);
            }
        }

        private void RemoveConnection(NavGraphNode conn)
        {
            bool success = mConnections.Remove(conn);

            // Only checked in debug builds; release builds ignore a missing link.
            System.Diagnostics.Debug.Assert(success, "Removed connection to other node. But it was already gone.");
        }

        /// <summary>
        /// Nodes are equal by area and level, not by reference, so List.Contains and Remove match
        /// any node covering the same rectangle on the same level.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is NavGraphNode)
            {
                // If it's the same one it's equal
                if (((NavGraphNode)obj).mArea.Equals(mArea))
                {
                    return ((NavGraphNode)obj).mLevel == mLevel;
                }
            }

            return false;
        }

        public bool Equals(NavGraphNode other)
        {
            if (other != null)
            {
                // If it's the same one it's equal
                if (other.mArea.Equals(mArea))
                {
                    return other.Level == mLevel;
                }
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Level is left out of the hash; nodes with the same area on different levels collide
            // but still compare unequal.
            return mArea.GetHashCode();
        }
        #endregion

        public Color DebugColor;

        #region Comparison

        /// <summary>
        /// Comparison function for sorting the NavNodes in a list
        /// This function should never be VERY expensive as it will be called multiple times
        /// </summary>
        /// <param name="other">Node to compare with this node</param>
        /// <returns>int representing if this node is larger/smaller/the same as the 
        /// other node.</returns>
        public int CompareTo(NavGraphNode other)
        {
            // Orders by X, then Y, then level.
            if (mArea.Location.X == other.Area.Location.X)
            {
                if (mArea.Location.Y == other.Area.Location.Y)
                {
                    return mLevel.CompareTo(other.Level);
                }
                return mArea.Location.Y.CompareTo(other.Area.Location.Y);
            }
            return mArea.Location.X.CompareTo(other.Area.Location.X);
        }

        #endregion

        #region Node management - connect/disconnect/endpoint
        public void MakeConnection(NavGraphNode node)
        {
            AddConnection(node);
            // Links are kept two-way: each side adds the other.
            node.AddConnection(this);

            CheckConnections();
        }

        //Destroys connection to another node
        public void BreakConnection(NavGraphNode node)
        {
            // The neighbour's side goes through RemoveConnection and asserts in debug if the link
            // was absent; this side's removal is silent.
            node.RemoveConnection(this);
            mConnections.Remove(node);
            CheckConnections();
        }

        //Clear all connections from this node
        public void ClearConnections()
        {
            // RemoveConnection changes the neighbour's list, not this one, so enumerating
            // Connections here is allowed; it is cleared only after the loop.
            foreach (NavGraphNode n in Connections)
            {
                n.RemoveConnection(this);
            }
            Connections.Clear();

            CheckConnections();
        }

        //Combine the connections from another graph into this one
        //If they already contain a connection, its not created
        public void CombineConnections(List<NavGraphNode> connections)
        {
            foreach (NavGraphNode node in connections)
            {
                //Do not infinitely add connections to ourselves
                if (!ReferenceEquals (node, this))
                {
                    //Make a connection between this node and the one we are checking
                    MakeConnection(node);
                }
            }
            CheckConnections();
        }
        #endregion

        public bool Contains(Vector3 pos)
        {
            // Z is truncated to an int to pick the level before the inclusive 2D bounds test.
            if (mLevel != (int)pos.Z)
                return false;

            if(pos.X >= mArea.Left && pos.X <= mArea.Right)
                if (pos.Y >= mArea.Top && pos.Y <= mArea.Bottom)
                    return true;

            return false;
        }

        public bool Contains2D(Vector3 pos)
        {
            if (pos.X >= mArea.Left && pos.X <= mArea.Right)
                if (pos.Y >= mArea.Top && pos.Y <= mArea.Bottom)
                    return true;

            return false;
        }

        public void Draw(SpriteBatch spriteBatch, Vector3 pos)
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            Vector2 mapScreenPos = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(pos);
            // Graph ID 1 gets the normal spotlight, every other graph ID the "bad" one, so nodes
            // outside graph 1 stand out in debug drawing.
            if (mNavGraphID == 1)
                GnomanEmpire.Instance.EntityManager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(TileID.Spotlight.ToString()), 
                    mapScreenPos, DebugColor);
            else
                GnomanEmpire.Instance.EntityManager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(TileID.SpotlightBad.ToString()), 
                    mapScreenPos, DebugColor);
        }

        public void DrawNode(SpriteBatch spriteBatch, Color color)
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;

            SpriteDef def = gameDefs.SpriteDef(TileID.Selected.ToString());

            // Steps one map unit at a time, inclusive of Right and Bottom, unlike the GridSize
            // step used in loading and HasDryLand.
            for (int y = mArea.Top; y <= mArea.Bottom; ++y)
                for (int x = mArea.Left; x <= mArea.Right; ++x)
                {
                    Vector2 mapScreenPos = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords (new Vector3 (x, y, mLevel));
                    entityManager.DrawObjectIsoTile (spriteBatch, def, mapScreenPos, color);
                }

            CheckConnections();
        }

        public void CheckConnections()
        {
            //assert is dumb in debug when diconnecting a tile after jobs come into play
        }
    }
}
