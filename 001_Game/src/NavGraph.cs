/*
 * Splits the walkable cells of a layered cell map into rectangular navigation nodes and stores
 * each node on the MapCells it covers. Each node is linked to the nodes beside it, on the same
 * level or, across ramps and stairs, on the next level index. GenerateFromMap tiles a region with
 * nodes grown by GenerateRectangleNode, and each new node is linked by LinkNodes and given a graph
 * ID by FixMismatchedIDs. AddTile and RemoveTile patch the graph when one cell changes, and
 * MergeNodeWithNeighbours rebuilds a group of nodes over a larger walkable rectangle. The node
 * references on the cells of GnomanEmpire.Instance.Map are the state every method shares, and
 * ReplaceIDsConnected spreads NavGraphIDs along links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;

namespace Game
{
    /// <summary>
    /// The nodes live on the map's cells rather than in this class; its one field is the dictionary
    /// used when loading or saving.
    /// </summary>
    public sealed class NavGraph
    {
        #region member variables

        /// <summary>
        /// Nodes keyed by the uint written before each node in the stream. The Map-based
        /// constructor does not set it, and the loading constructor fills it and then sets it back
        /// to null, so it holds nodes at other times only if assigned through Nodes.
        /// </summary>
        private Dictionary<uint, NavGraphNode> mNodes;

        #endregion

        #region initialize and destroy

        /// <summary>
        /// Builds the graph directly onto the map's cells; nothing is put into mNodes here.
        /// </summary>
        public NavGraph(Map map)
        {
            Initialize(map);
        }

        #endregion

        #region serialization

        /// <summary>
        /// Stream layout read here: an Int32 count, then for each node a UInt32 key followed by the
        /// node's own data as read by NavGraphNode(reader, map). Serialize writes the same layout
        /// in the same order.
        /// </summary>
        public NavGraph(BinaryReader reader, Map map)
        {
            int numNodes = reader.ReadInt32();
            // The count sizes the dictionary up front; a repeated key makes Dictionary.Add throw,
            // since keys must be unique.
            mNodes = new Dictionary<uint, NavGraphNode>(numNodes);

            for (int nodeIndex = 0; nodeIndex < numNodes; ++nodeIndex )
            {
                mNodes.Add(reader.ReadUInt32(), new NavGraphNode(reader, map));
            }

            // The completion hook runs in a second pass, after every node has been read, so each
            // hook receives this graph while mNodes holds all loaded nodes.
            foreach (var node in mNodes)
            {
                node.Value.OnSerializationComplete(this);
            }

            // Free up some memory
            mNodes.Clear();
            // From here on Nodes returns null, so callers must not read Nodes after loading.
            mNodes = null;
        }

        #endregion

        #region Accessors

        /// <summary>
        /// Hands out the dictionary object itself rather than a copy, so changes made through it
        /// change what Serialize writes.
        /// </summary>
        public Dictionary<uint, NavGraphNode> Nodes
        {
            get { return mNodes; }
            set { mNodes = value; }
        }

        #endregion

        #region methods

        /// <summary>
        /// Writes the count, then each key followed by the node's data, matching the order the
        /// loading constructor reads. mNodes must have been set through Nodes before this is
        /// called, since its Count is read first.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(mNodes.Count);

            foreach (var node in mNodes)
            {
                writer.Write(node.Key);
                node.Value.Serialize(writer);
            }

            // NodeID is reset in a separate pass after all nodes are written, so no node's NodeID
            // changes while the others are still being serialized.
            foreach (var node in mNodes)
            {
                node.Value.NodeID = 0;
            }

        }

        #endregion

        #region helper methods

        /// <summary>
        /// Starts at row, column and level 1, so index 0 on each axis is never scanned.
        /// GenerateFromMap reads the rectangle's Right and Bottom as inclusive, and levels run from
        /// 1 up to but not including mMapDepth.
        /// </summary>
        private void Initialize(Map map)
        {
            GenerateFromMap(new Rectangle(1, 1, map.mMapWidth - 1, map.mMapHeight - 1), 1, map.mMapDepth);
        }

        /// <summary>
        /// Tiles the walkable cells of area on levels begin to end-1 with new nodes, visiting rows
        /// Top to Bottom and columns Left to Right, both bounds inclusive. A walkable cell with no
        /// node starts a new node grown from it. After that, the column index jumps past the node,
        /// and a cell already in a node makes it jump past that node's right edge on this row.
        /// </summary>
        private void GenerateFromMap(Rectangle area, int begin, int end)
        {
            // Cells are read from the global map; Initialize takes only the sizes from its own map
            // argument.
            Map map = GnomanEmpire.Instance.Map;

            // RemoveTile and CleanupMergeArea pass end = begin + 1, so they scan a single level.
            for (int i = begin; i < end; i += 1)
            {
                // We go from top to bottom and left to right, row by row
                for (int j = area.Top; j <= area.Bottom; j++)
                {
                    for (int k = area.Left; k <= area.Right; k++)
                    {
                        // GetCell takes level, row, column here, while the Vector3 forms below are
                        // (column, row, level); both address the same cell.
                        MapCell cell = map.GetCell(i, j, k);
                        // If this cell is walkable and it doesn't already have a node create a rectangle node
                        if (map.IsWalkable(new Vector3(k, j, i)))
                        {
                            if (cell.NavGraphNode == null)
                            {
                                // The search rectangle runs from this cell to area's bottom-right
                                // corner. A new node therefore never reaches above or left of its
                                // start cell, and those cells were visited earlier in the scan.
                                NavGraphNode rectangleNode = GenerateRectangleNode(new Rectangle(k, j, area.Right - k, area.Bottom - j), i);
                                // Area.Width is Right minus Left, so adding it puts k on the
                                // node's last column, and the loop's k++ moves to the first column
                                // after it. Example: a node starting at column 5 with width 2
                                // leaves k at 7, then 8.
                                k += rectangleNode.Area.Width;
                                // Run for each node right after it is built and linked, so it
                                // takes the ID of any neighbour built earlier before the next node
                                // is grown.
                                FixMismatchedIDs(rectangleNode);
                            }
                            else
                            {
                                // If it already has a node, we skip over it to the end of that node..
                                k = cell.NavGraphNode.Area.Right;
                            }
                        }
                    }
                }
            }
        }

        private NavGraphNode GenerateSquareNode(Rectangle area, int level)
        {
            bool right = true;
            bool bottom = true;
            bool goLeft = false;

            int r = area.Top;
            int c = area.Left;

            NavGraphNode ngn = new NavGraphNode();

            Map map = GnomanEmpire.Instance.Map;

            MapCell cell = map.GetCell(new Vector3(c, r, level));
            cell.NavGraphNode = ngn;

            while (right || bottom)
            {
                goLeft = (goLeft == false);
                if (goLeft)
                {
                    if(right)
                    {
                        c += 1;
                        if(c > area.Right)
                        {
                            c = area.Right;
                            right = false;
                        }
                        else
                        {
                            if(!bottom)
                            {
                                MapCell temp = map.GetCell(new Vector3(c, r + 1, level));

                                // If the cell on the next row is walkable and free, stop at the column we were on.
                                if (temp != null)
                                {
                                    if (map.IsWalkable(new Vector3(c, r + 1, level)))
                                    {
                                        if(temp.NavGraphNode == null)
                                        {
                                            c = c - 1;
                                            break;
                                        }
                                    }
                                }
                            }

                            for (int i = area.Top; i <= r; i += 1)
                            {
                                MapCell temp = map.GetCell(new Vector3(c, i, level));
                                // If they cell is not walkable (wall) or already has a node (someone else's node) check the next row
                                if (map.IsWalkable(new Vector3(c, i, level)))
                                {
                                    if (temp.NavGraphNode == null)
                                        continue;
                                }

                                // This has an existing node or is not walkable, we are done
                                c = c - 1;
                                if (c < area.Left)
                                    bottom = false;
                                right = false;
                                break;
                            }

                            if(right)
                            {
                                for (int i = area.Top; i <= r; i += 1)
                                {
                                    MapCell temp = map.GetCell(new Vector3(c, i, level));
                                    temp.NavGraphNode = ngn;
                                }
                            }
                        }
                    }
                }
                else if (bottom)
                {
                    r += 1;
                    if(r > area.Bottom)
                    {
                        r = area.Bottom;
                        bottom = false;
                    }
                    else
                    {
                        if(!right)
                        {
                            MapCell temp = map.GetCell(new Vector3(c + 1, r, level));

                            // If the cell on the next column is walkable and free, stop at the row we were on.
                            if (temp != null)
                            {
                                if (map.IsWalkable(new Vector3(c + 1, r, level)))
                                {
                                    if (temp.NavGraphNode == null)
                                    {
                                        r = r - 1;
                                        break;
                                    }
                                }
                            }
                        }

                        for (int i = area.Left; i <= c; i += 1)
                        {
                            MapCell temp = map.GetCell(new Vector3(i, r, level));
                            // If they cell is not walkable (wall) or already has a node (someone else's node) check the next column
                            if (map.IsWalkable(new Vector3(i, r, level)))
                            {
                                if (temp.NavGraphNode == null)
                                    continue;
                            }

                            // This has an existing node or is not walkable, we are done
                            r = r - 1;
                            if (r < area.Top)
                                right = false;
                            bottom = false;
                            break;
                        }

                        if (bottom)
                        {
                            for (int i = area.Left; i <= c; i += 1)
                            {
                                MapCell temp = map.GetCell(new Vector3(i, r, level));
                                temp.NavGraphNode = ngn;
                            }
                        }
                    }
                }

            }

            ngn.SetArea(new Rectangle(area.Left, area.Top,
                c - area.Left, r - area.Top), level);

            LinkNodes(ngn);

            // Try to merge with eligible neighbors.
            MergeNodeWithNeighbours(ngn);

            return ngn;
        }

        /// <summary>
        /// Grows a node from area's top-left cell one column and one row per step, so the result is
        /// always square, with a side of at most the smaller of area's width and height plus one. A
        /// step tests column c+1 over rows Top..r, then row r+1 over columns Left..c. If either
        /// test meets a cell that is unwalkable or already in a node, the step is undone and growth
        /// stops. Cells are marked only after both tests pass.
        /// </summary>
        private NavGraphNode GenerateRectangleNode(Rectangle area, int level)
        {
            bool bottom = true;

            int r = area.Top;
            int c = area.Left;

            NavGraphNode ngn = new NavGraphNode();

            Map map = GnomanEmpire.Instance.Map;

            MapCell cell = map.GetCell(new Vector3(c, r, level));
            // The start cell is claimed without a test; GenerateFromMap only calls this for a
            // walkable cell that has no node.
            cell.NavGraphNode = ngn;

            while (bottom)
            {
                // The candidate column is tested before the candidate row, and the row test below
                // depends on this new c.
                c += 1;
                if(c > area.Right)
                {
                    c = area.Right;
                    // Reached only when the last kept column was already area.Right, so c is set
                    // back to it and nothing is added.
                    break;
                }

                // The candidate column covers only rows Top..r, the rows the node already has; the
                // cell at row r+1 is covered by the row test.
                for (int i = area.Top; i <= r; i += 1)
                {
                    MapCell temp = map.GetCell(new Vector3(c, i, level));
                    // If they cell is not walkable (wall) or already has a node (someone else's node) check the next row
                    if (map.IsWalkable(new Vector3(c, i, level)))
                    {
                        if (temp.NavGraphNode == null)
                            continue;
                    }

                    // This has an existing node or is not walkable, we are done
                    c = c - 1;
                    bottom = false;
                    break;
                }

                if (!bottom)
                    break;

                r += 1;
                if (r > area.Bottom)
                {
                    r = area.Bottom;
                    // The column that passed at c is dropped as well, since it has not been marked
                    // yet; this keeps the node square.
                    c = c - 1;
                    break;
                }

                // Row r+1 spans columns Left..c, so it includes the corner cell (c, r+1) of the
                // new column.
                for (int i = area.Left; i <= c; i += 1)
                {
                    MapCell temp = map.GetCell(new Vector3(i, r, level));
                    // If they cell is not walkable (wall) or already has a node (someone else's node) check the next column
                    if (map.IsWalkable(new Vector3(i, r, level)))
                    {
                        if (temp.NavGraphNode == null)
                            continue;
                    }

                    // This has an existing node or is not walkable, we are done
                    r = r - 1;
                    // Both the row and the column tested just before it are undone, leaving the
                    // last square that fully passed.
                    c = c - 1;
                    bottom = false;
                    break;
                }

                if (!bottom)
                    break;

                // Go back through the area we just checked and okay all the spots
                // Do the top first so we extend rectangle instead of a square
                // Go from top to bottom
                for (int i = area.Top; i <= r; i += 1)
                {
                    MapCell temp = map.GetCell(new Vector3(c, i, level));
                    temp.NavGraphNode = ngn;
                }
                // Go from left to right
                for(int i = area.Left; i < c; i += 1)
                {
                    // The row loop stops before c because the column loop above already claimed
                    // the corner cell (c, r).
                    MapCell temp = map.GetCell(new Vector3(i, r, level));
                    temp.NavGraphNode = ngn;
                }
            }

            // Width and height are end minus start, so a one-cell node is 0 by 0, and with XNA's
            // Right = X + Width the Area's Right and Bottom are the last column and row. Example:
            // growth from (5,3) ending at c=7, r=5 gives Rectangle(5,3,2,2) with Right 7 and
            // Bottom 5.
            ngn.SetArea(new Rectangle(area.Left, area.Top,
                c - area.Left, r - area.Top), level);

            // Linked before returning, so the FixMismatchedIDs call in GenerateFromMap can see the
            // neighbours it may take an ID from.
            LinkNodes(ngn);

            return ngn;
        }

        /// <summary>
        /// Connects node to the nodes touching its border. Cells on the left, right, top and bottom
        /// edges each test the cell just outside that edge, and every cell tests for stairs. A
        /// corner cell tests two sides and a one-cell node tests all four, so MakeConnection can be
        /// called for the same neighbour once for each border cell they share. The same-level
        /// neighbour is the default target, swapped for the cell at level index Level-1 or Level+1
        /// when a ramp joins them.
        /// </summary>
        private void LinkNodes(NavGraphNode node)
        {
            Map map = GnomanEmpire.Instance.Map;

            // Loop through all cells of this node's area and connect to other nodes.
            for (int cellRow = node.Area.Top; cellRow <= node.Area.Bottom; ++cellRow)
            {
                for (int cellColumn = node.Area.Left; cellColumn <= node.Area.Right; ++cellColumn)
                {
                    // cell is this column and row at level index Level+1; it is used for the
                    // support test in the Level+1 ramp case and for the stair tests.
                    MapCell cell = map.GetCell(node.Level + 1, cellRow, cellColumn);

                    // Cell links for directional movement:
                    // Connect with cell to the West.
                    if (cellColumn == node.Area.Left)
                    {
                        // Three outcomes. If the neighbour has support, the Level-1 cell in the
                        // neighbour's column is walkable and in a node, and this node's own edge
                        // cell has a ramp, the link goes to that Level-1 cell. If the neighbour
                        // has no floor, this cell's Level+1 counterpart has support, and the
                        // Level+1 neighbour is walkable, in a node and itself has a ramp, the link
                        // goes there. Otherwise the link goes to the same-level neighbour if it
                        // has a node.
                        MapCell westCell = map.GetCell(node.Level, cellRow, node.Area.Left - 1);
                        if (westCell != null)
                        {
                            if (westCell.HasSupport())
                            {
                                MapCell westCellBelow = map.GetCell(node.Level - 1, cellRow, node.Area.Left - 1);
                                if (westCellBelow != null)
                                {
                                    // IsWalkable takes (column, row, level), the reverse of
                                    // GetCell's argument order.
                                    if (map.IsWalkable(new Vector3(node.Area.Left - 1, cellRow, node.Level - 1)) && westCellBelow.NavGraphNode != null)
                                    {
                                        MapCell linkCell = map.GetCell(node.Level, cellRow, node.Area.Left);
                                        if (linkCell.HasRamp())
                                            westCell = westCellBelow;
                                    }
                                }
                            }
                            else if (!westCell.HasFloor())
                            {
                                MapCell westCellAbove = map.GetCell(node.Level + 1, cellRow, node.Area.Left - 1);
                                if (cell.HasSupport() && westCellAbove != null)
                                {
                                    if (map.IsWalkable(new Vector3(node.Area.Left - 1, cellRow, node.Level + 1)) && westCellAbove.NavGraphNode != null)
                                    {
                                        if (westCellAbove.HasRamp())
                                            westCell = westCellAbove;
                                    }
                                }
                            }

                            // The target's node is tested again because the unchanged same-level
                            // neighbour may have no node.
                            if (westCell.NavGraphNode != null)
                                node.MakeConnection(westCell.NavGraphNode);
                        }
                    }

                    // Check East.
                    if (cellColumn == node.Area.Right)
                    {
                        // Same three cases as the west side, mirrored to column Right+1; in the
                        // Level-1 case the ramp is still tested on this node's own edge cell, in
                        // the Level+1 case on the neighbour.
                        MapCell eastCell = map.GetCell(node.Level, cellRow, node.Area.Right + 1);
                        if (eastCell != null)
                        {
                            if (eastCell.HasSupport())
                            {
                                MapCell eastCellBelow = map.GetCell(node.Level - 1, cellRow, node.Area.Right + 1);
                                if (eastCellBelow != null)
                                {
                                    if (map.IsWalkable(new Vector3(node.Area.Right + 1, cellRow, node.Level - 1)) && eastCellBelow.NavGraphNode != null)
                                    {
                                        MapCell linkCell = map.GetCell(node.Level, cellRow, node.Area.Right);
                                        if (linkCell.HasRamp())
                                            eastCell = eastCellBelow;
                                    }
                                }
                            }
                            else if (!eastCell.HasFloor())
                            {
                                MapCell eastCellAbove = map.GetCell(node.Level + 1, cellRow, node.Area.Right + 1);
                                if (cell.HasSupport() && eastCellAbove != null)
                                {
                                    if (map.IsWalkable(new Vector3(node.Area.Right + 1, cellRow, node.Level + 1)) && eastCellAbove.NavGraphNode != null)
                                    {
                                        if (eastCellAbove.HasRamp())
                                            eastCell = eastCellAbove;
                                    }
                                }
                            }

                            if (eastCell.NavGraphNode != null)
                                node.MakeConnection(eastCell.NavGraphNode);
                        }
                    }

                    // Check North
                    if (cellRow == node.Area.Top)
                    {
                        // Same three cases as the west side, applied to row Top-1 in this cell's
                        // column.
                        MapCell northCell = map.GetCell(node.Level, node.Area.Top - 1, cellColumn);
                        if (northCell != null)
                        {
                            if (northCell.HasSupport())
                            {
                                MapCell northCellBelow = map.GetCell(node.Level - 1, node.Area.Top - 1, cellColumn);
                                if (northCellBelow != null)
                                {
                                    if (map.IsWalkable(new Vector3(cellColumn, node.Area.Top - 1, node.Level - 1)) && northCellBelow.NavGraphNode != null)
                                    {
                                        MapCell linkCell = map.GetCell(node.Level, node.Area.Top, cellColumn);
                                        if (linkCell.HasRamp())
                                            northCell = northCellBelow;
                                    }
                                }
                            }
                            else if (!northCell.HasFloor())
                            {
                                MapCell northCellAbove = map.GetCell(node.Level + 1, node.Area.Top - 1, cellColumn);
                                if (cell.HasSupport() && northCellAbove != null)
                                {
                                    if (map.IsWalkable(new Vector3(cellColumn, node.Area.Top - 1, node.Level + 1)) && northCellAbove.NavGraphNode != null)
                                    {
                                        if (northCellAbove.HasRamp())
                                            northCell = northCellAbove;
                                    }
                                }
                            }

                            if (northCell.NavGraphNode != null)
                                node.MakeConnection(northCell.NavGraphNode);
                        }
                    }

                    // Check South
                    if (cellRow == node.Area.Bottom)
                    {
                        // Same three cases as the west side, applied to row Bottom+1 in this
                        // cell's column.
                        MapCell southCell = map.GetCell(node.Level, node.Area.Bottom + 1, cellColumn);
                        if (southCell != null)
                        {
                            if (southCell.HasSupport())
                            {
                                MapCell southCellBelow = map.GetCell(node.Level - 1, node.Area.Bottom + 1, cellColumn);
                                if (southCellBelow != null)
                                {
                                    if (map.IsWalkable(new Vector3(cellColumn, node.Area.Bottom + 1, node.Level - 1)) && southCellBelow.NavGraphNode != null)
                                    {
                                        MapCell linkCell = map.GetCell(node.Level, node.Area.Bottom, cellColumn);
                                        if (linkCell.HasRamp())
                                            southCell = southCellBelow;
                                    }
                                }
                            }
                            else if (!southCell.HasFloor())
                            {
                                MapCell southCellAbove = map.GetCell(node.Level + 1, node.Area.Bottom + 1, cellColumn);
                                if (cell.HasSupport() && southCellAbove != null)
                                {
                                    if (map.IsWalkable(new Vector3(cellColumn, node.Area.Bottom + 1, node.Level + 1)) && southCellAbove.NavGraphNode != null)
                                    {
                                        if (southCellAbove.HasRamp())
                                            southCell = southCellAbove;
                                    }
                                }
                            }

                            if (southCell.NavGraphNode != null)
                                node.MakeConnection(southCell.NavGraphNode);
                        }
                    }

                    // Stairs connect this cell with the cells on the neighbouring levels
                    MapCell stair = map.GetCell(node.Level, cellRow, cellColumn);

                    // stair is this cell on its own level and cell is its Level+1 counterpart.
                    // When this cell has stairs, it links to the Level-1 cell's node unless that
                    // cell has a natural floor. It also links to the Level+1 node when both cells
                    // hold Scaffolding. When only the Level+1 cell has stairs, that cell's node is
                    // linked only if this cell has no natural floor.
                    if (stair.HasStairs() || cell.HasStairs())
                    {
                        if (stair.HasStairs())
                        {
                            MapCell stairAbove = map.GetCell(node.Level - 1, cellRow, cellColumn);

                            // If the stair goes up to a natural floor then we don't need to connect it, because people can't go up, only work
                            // and nothing walkable can be built above a stair meaning it won't generate a node to connect to.
                            if (!stairAbove.HasNaturalFloor())
                            {
                                if (stairAbove.NavGraphNode != null)
                                {
                                    node.MakeConnection(stairAbove.NavGraphNode);
                                }
                            }
                            // If there is a stair above, we need to make sure it links to the stair heading up and not around (through a hole a scaffolding, etc)
                            if (stair.EmbeddedWall is Scaffolding)
                            {
                                if (cell.EmbeddedWall is Scaffolding)
                                {
                                    // If it exists, make the connection

                                    if (cell.NavGraphNode != null)
                                        node.MakeConnection(cell.NavGraphNode);
                                }
                            }
                        }
                        else if (!stair.HasNaturalFloor())
                        {
                            if (cell.HasStairs())
                            {
                                if (cell.NavGraphNode != null)
                                    node.MakeConnection(cell.NavGraphNode);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The walkable cell beside a structure at pos, from which it is used: the first of the
        /// four side cells on its level that lies in a node; pos itself when none does.
        /// </summary>
        public Vector3 GetNeighbor(Vector3 pos)
        {
            Map map = GnomanEmpire.Instance.Map;
            // Sides are tested in the order y-1, x+1, y+1, x-1 on the same level, so when several
            // qualify the y-1 side wins.
            Vector3[] sides = { new Vector3(0, -1, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(-1, 0, 0) };
            foreach (Vector3 side in sides)
            {
                MapCell cell = map.GetCell(pos + side);
                if (cell != null && cell.NavGraphNode != null)
                {
                    return pos + side;
                }
            }
            return pos;
        }

        /// <summary>
        /// Rebuilds the links of the node at pos, then repairs IDs. Old neighbours that lost their
        /// link may now be cut off, so each gets a fresh ID spread through what it still reaches,
        /// and the node then takes the ID of its first remaining link. A pos with no node only logs
        /// a message and returns.
        /// </summary>
        public void ReestablishConnections(Vector3 pos)
        {
            Map map = GnomanEmpire.Instance.Map;

            MapCell cell = map.GetCell(pos);

            if (cell.NavGraphNode == null)
            {
                Console.WriteLine(@"FixThis:Reestablish graph at a non-walkable location");
                return;
            }

            List<NavGraphNode> connections = new List<NavGraphNode>();

            // The old links are copied first because they are needed after ClearConnections and
            // LinkNodes have rebuilt the node's links.
            foreach (var gni in cell.NavGraphNode.Connections)
            {
                connections.Add(gni);
            }

            cell.NavGraphNode.ClearConnections();
            LinkNodes(cell.NavGraphNode);

            List<uint> ids = new List<uint>();

            foreach (var node in connections)
            {
                // ids holds the fresh IDs handed out in this call. An old neighbour whose ID is
                // already among them was reached by an earlier neighbour's walk, so it is in the
                // same component and needs no second ID. Example: old links A and B still joined
                // through C; A gets a fresh ID, its walk reaches B, so B is skipped.
                if (!ids.Contains(node.NavGraphID))
                {
                    // Neighbours that are linked again keep their ID here; the final
                    // ReplaceIDsConnected call below brings them under one ID.
                    if (!cell.NavGraphNode.Connections.Contains(node))
                    {
                        uint id = NavGraphNode.AssignNavGraphID();
                        ids.Add(id);

                        ReplaceIDsConnected(node, id);
                    }
                }
            }

            // This only happens when the node has at least one link, so a node left with no links
            // keeps the ID given before this step.
            if (cell.NavGraphNode.Connections.Count > 0)
                ReplaceIDsConnected(cell.NavGraphNode, cell.NavGraphNode.Connections[0].NavGraphID);

            return;
        }

        /// <summary>
        /// Adds a one-cell node at pos, where pos is (column, row, level), links it, and merges
        /// while merging keeps changing the cell's node, then settles its ID. A pos that already
        /// has a node only logs a message and returns.
        /// </summary>
        public void AddTile(Vector3 pos)
        {
            Map map = GnomanEmpire.Instance.Map;

            MapCell cell = map.GetCell(pos);

            if (cell.NavGraphNode != null)
            {
                Console.WriteLine(@"Trying to add a tile that already exists.");
                return;
            }

            cell.NavGraphNode = new NavGraphNode();
            // A size of 0 by 0 means a single cell whose Right and Bottom equal pos's column and
            // row.
            cell.NavGraphNode.SetArea(new Rectangle((int)pos.X, (int)pos.Y, 0, 0), (int)pos.Z);

            LinkNodes(cell.NavGraphNode);

            // Merging can make bigger nodes and those can merge again, so keep going until nothing changes.
            NavGraphNode n = null;
            bool equal;
            do
            {
                // A merge that succeeds clears the merged cells and re-tiles them, so the cell can
                // then point at a node built by GenerateFromMap. A merge that finds no room leaves
                // the same node in place, and the Equals test then ends the loop.
                n = cell.NavGraphNode;
                MergeNodeWithNeighbours(cell.NavGraphNode);
                // Guards the case where the re-tiled area leaves this cell with no node; the loop
                // stops and the ID step below is skipped.
                if(cell.NavGraphNode == null)
                    break;
                equal = n.Equals(cell.NavGraphNode);
            } while(!equal);

            // Only the final node is fixed here, because any nodes built during merging were
            // already given IDs inside GenerateFromMap.
            if (cell.NavGraphNode != null)
                 FixMismatchedIDs(cell.NavGraphNode);

            return;
        }

        /// <summary>
        /// Drops the node at pos and rebuilds its area. Its cells are cleared, GenerateFromMap
        /// re-tiles the old rectangle on its level with whatever cells are walkable and free now,
        /// and each old neighbour gets a fresh ID spread through the nodes it still reaches. A pos
        /// with no node only logs a message and returns.
        /// </summary>
        public void RemoveTile(Vector3 pos)
        {
            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(pos);

            if (cell.NavGraphNode == null)
            {
                Console.WriteLine(@"Trying to remove a tile that doesn't exist.");
                return;
            }

            NavGraphNode node = cell.NavGraphNode;

            List<NavGraphNode> connections = new List<NavGraphNode>();

            // Copied before ClearConnections so the old neighbours are still known when IDs are
            // repaired below.
            foreach (var gni in node.Connections)
            {
                connections.Add(gni);
            }

            node.ClearConnections();
            SetCellNodeArea(node, null);

            // node.Area and node.Level still describe the old rectangle even though no cell points
            // at node any more. That is why the local node is used and not the cell, and end is
            // Level+1 so only that level is scanned.
            GenerateFromMap(node.Area, node.Level, node.Level + 1);

            List<uint> ids = new List<uint>();
            // One fresh ID per reached component: a neighbour whose ID is already among this
            // call's fresh IDs was reached by an earlier neighbour's walk and is skipped.
            foreach (var n in connections)
            {
                if (!ids.Contains(n.NavGraphID))
                {
                    uint id = NavGraphNode.AssignNavGraphID();
                    ids.Add(id);

                    ReplaceIDsConnected(n, id);
                }
            }
        }

        private bool CleanUpMergeArea(NavGraphNode node, Vector3 pos, List<NavGraphNode> nBorder)
        {
            // Ignore nodes that are already merged
            if (pos.X > node.Area.Left && pos.X < node.Area.Right && pos.Y > node.Area.Top && pos.Y < node.Area.Bottom)
                return true;

            Map map = GnomanEmpire.Instance.Map;

            // loop to left, right, up, down to find the nodes in our border list and see if they connect, if they do it's very dirty (stair upwards).
            NavGraphNode right = null;
            NavGraphNode left = null;
            NavGraphNode above = null;
            NavGraphNode below = null;

            if (pos.X == node.Area.Left)
            {
                MapCell cell = map.GetCell(pos + Vector3.Left);
                NavGraphNode gnode = cell.NavGraphNode;

                if (nBorder.Contains(gnode))
                    left = gnode;
            }

            if (pos.X == node.Area.Right)
            {
                MapCell cell = map.GetCell(pos + Vector3.Right);
                NavGraphNode gnode = cell.NavGraphNode;

                if (nBorder.Contains(gnode))
                    right = gnode;
            }

            if (pos.Y == node.Area.Top)
            {
                MapCell cell = map.GetCell(pos + Vector3.Down);
                NavGraphNode gnode = cell.NavGraphNode;

                if (nBorder.Contains(gnode))
                    above = gnode;
            }

            if (pos.Y == node.Area.Bottom)
            {
                MapCell cell = map.GetCell(pos + Vector3.Up);
                NavGraphNode gnode = cell.NavGraphNode;

                if (nBorder.Contains(gnode))
                    below = gnode;
            }

            if (left == null && right == null && above == null && below == null)
                return InteriorInMergeArea(node, pos);

            if (CleanUpMergeAreaLoop(node, left, pos, Vector3.Left) || CleanUpMergeAreaLoop(node, right, pos, Vector3.Right) || CleanUpMergeAreaLoop(node, above, pos, Vector3.Down) || CleanUpMergeAreaLoop(node, below, pos, Vector3.Up))
                return true;

            return false;
        }

        private bool InteriorInMergeArea(NavGraphNode node, Vector3 pos)
        {
            // inside a node that is a single row
            if (pos.X > node.Area.Left && pos.X < node.Area.Right)
                return pos.Y == node.Area.Top && pos.Y == node.Area.Bottom;

            // or inside a node that is a single column
            if (pos.Y > node.Area.Top && pos.Y < node.Area.Bottom)
            {
                if (pos.X == node.Area.Left && pos.X == node.Area.Right)
                    return true;
            }

            return false;
        }

        private bool CleanUpMergeAreaLoop(NavGraphNode node, NavGraphNode gni, Vector3 pos, Vector3 direction)
        {
            // They weren't in the merge area, we're done..
            if (gni == null)
                return true;

            // It's merge area is invalid we don't need to clean up anything
            if (node.Area.Width == 0 && node.Area.Height == 0)
                return true;

            // The initial merge area is unmergeable, clean up if we need to, i.e. are we connected to the offending node
            if (direction.X == 0)
            {
                if (gni.Area.Left == gni.Area.Right)
                    return ConnectionCheck(node, gni, pos, direction) == true;
                else if (pos.X > node.Area.Left && pos.X < node.Area.Right)
                    return true;
                else if (node.Area.Left == node.Area.Right)
                    return ConnectionCheck(node, gni, pos, direction) == true;
                else if (pos.X == node.Area.Left && pos.X == gni.Area.Right)
                    return ConnectionCheck(node, gni, pos, direction) == true;
                else if (pos.X == node.Area.Right && pos.X == gni.Area.Left)
                    return ConnectionCheck(node, gni, pos, direction) == true;
            }
            else
            {
                if (gni.Area.Top == gni.Area.Bottom)
                    return ConnectionCheck(node, gni, pos, direction) == true;
                else if (pos.Y > node.Area.Top && pos.Y < node.Area.Bottom)
                    return true;
                else if (node.Area.Top == node.Area.Bottom)
                    return ConnectionCheck(node, gni, pos, direction) == true;
                else if (pos.Y == node.Area.Top && pos.Y == gni.Area.Bottom)
                    return ConnectionCheck(node, gni, pos, direction) == true;
                else if (pos.Y == node.Area.Bottom && pos.Y == gni.Area.Top)
                    return ConnectionCheck(node, gni, pos, direction) == true;
            }

            return false;
        }

        private bool ConnectionCheck(NavGraphNode node, NavGraphNode toCheck, Vector3 pos, Vector3 direction)
        {
            // No existent connection is fine...?
            if (toCheck == null)
                return true;

            Map map = GnomanEmpire.Instance.Map;

            MapCell cell = map.GetCell(pos);
            if (cell == null || cell.NavGraphNode == null)
                return true;

            // Okay we are on the border, see if we are connected to the offending node.
            foreach (var gni in cell.NavGraphNode.Connections)
            {
                if (gni == toCheck || gni.Connections.Contains(toCheck))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Starts from the widest node among node and its same-level links and grows a rectangle of
        /// walkable cells as far as it will go. It then clears every node the growth touched and
        /// re-tiles the covering rectangle with GenerateFromMap. Returns false when the rectangle
        /// could not grow past that node's own area, and true after a re-tile.
        /// </summary>
        private bool CleanupMergeArea(NavGraphNode node)
        {
            NavGraphNode biggest = CleanupMergeAreaGetMostArea(node);
            if (biggest == null)
                return false;

            // The bounds are inclusive cell indices, matching how Area.Right and Area.Bottom are
            // used elsewhere in the class.
            int left = biggest.Area.Left;
            int right = biggest.Area.Right;
            int top = biggest.Area.Top;
            int bottom = biggest.Area.Bottom;
            int level = biggest.Level;

            List<NavGraphNode> mergedNodes = new List<NavGraphNode>();

            while (true)
            {
                List<NavGraphNode> foundNodes = new List<NavGraphNode>();

                // foundNodes is new for each step, and the nodes from every successful step are
                // gathered into mergedNodes without duplicates.
                bool grew = CleanupMergeAreaGrow(ref left, ref right, ref top, ref bottom, level, ref foundNodes);

                if (!grew)
                    break;

                foreach (var n in foundNodes)
                {
                    if (!mergedNodes.Contains(n))
                        mergedNodes.Add(n);
                }
            }

            Rectangle mergeArea = new Rectangle(left, top, right - left, bottom - top);

            // Equal bounds mean no step succeeded, so no node is touched and the caller sees no
            // change.
            if (mergeArea == biggest.Area)
                return false;

            mergedNodes.Add(biggest);

            // Every touched node has all of its cells cleared below, so the bounds are widened to
            // cover each whole node; otherwise cleared cells outside the rectangle would get no
            // new node. Example: bounds columns 4..7 with a found node spanning columns 6..9 widen
            // right to 9.
            foreach (var n in mergedNodes)
            {
                if (n.Area.Left < left)
                    left = n.Area.Left;
                if (n.Area.Right > right)
                    right = n.Area.Right;
                if (n.Area.Top < top)
                    top = n.Area.Top;
                if (n.Area.Bottom > bottom)
                    bottom = n.Area.Bottom;

                // The touched nodes leave the graph here; the replacement nodes get their links
                // and IDs inside GenerateFromMap.
                n.ClearConnections();
                SetCellNodeArea(n, null);
            }

            mergeArea = new Rectangle(left, top, right - left, bottom - top);

            // Only this one level is scanned, and GenerateFromMap skips cells in the widened
            // rectangle that still belong to untouched nodes.
            GenerateFromMap(mergeArea, level, level + 1);

            return true;
        }

        /// <summary>
        /// Returns the node with the largest Area.Width among node and its links on the same level.
        /// node keeps ties because only a strictly larger width replaces the pick, height is not
        /// compared, and links on other levels are ignored.
        /// </summary>
        private NavGraphNode CleanupMergeAreaGetMostArea(NavGraphNode node)
        {
            NavGraphNode bestOne = node;

            foreach (var gni in node.Connections)
            {
                if (bestOne.Level == gni.Level)
                {
                    if (gni.Area.Width > bestOne.Area.Width)
                        bestOne = gni;
                }
            }

            return bestOne;
        }

        /// <summary>
        /// Tries to add a column on the right, then on the left. Each column must come with a row
        /// added below, or else above, and every new cell must be walkable. On failure the bounds
        /// are put back and foundNodes is emptied.
        /// </summary>
        private bool CleanupMergeAreaGrow(ref int left, ref int right, ref int top, ref int bottom, int level, ref List<NavGraphNode> foundNodes)
        {
            int tempLeft = left;
            int tempRight = right;

            // Grow one column to the right together with one row below or above
            right = right + 1;
            if (CleanupMergeAreaCheckTopToBottomRight(right, top, bottom, level, ref foundNodes))
            {
                // The row test spans left..right including the new column, so the corner cell of
                // the grown rectangle is tested as well. Example: bounds 4..6 by 4..5 grow right
                // to 7, then row 6 is tested over columns 4..7.
                if (CleanupMergeAreaGrowVertical(left, right, ref top, ref bottom, level, ref foundNodes))
                    return true;
            }

            // The right-hand try is fully undone before the left-hand try, so the left column is
            // tested against the original right edge.
            right = tempRight;
            foundNodes.Clear();

            // Otherwise grow one column to the left together with one row below or above
            left = left - 1;
            if (CleanupMergeAreaCheckTopToBottomLeft(left, top, bottom, level, ref foundNodes))
            {
                if (CleanupMergeAreaGrowVertical(left, right, ref top, ref bottom, level, ref foundNodes))
                    return true;
            }

            left = tempLeft;
            foundNodes.Clear();

            return false;
        }

        /// <summary>
        /// Tests column left from top to bottom inclusive on one level. It returns false at the
        /// first unwalkable cell and adds each distinct node it meets to foundNodes. Cells already
        /// in a node still count as room to grow, which lets the rectangle spread over existing
        /// nodes that will be merged.
        /// </summary>
        private bool CleanupMergeAreaCheckTopToBottomLeft(int left, int top, int bottom, int level, ref List<NavGraphNode> foundNodes)
        {
            Map map = GnomanEmpire.Instance.Map;
            for (int i = top; i <= bottom; ++i)
            {
                // we aren't checking for height levels or stairs multiple levels, don't know how it will handle, similar things existing already
                Vector3 pos = new Vector3(left, i, level);
                MapCell cell = map.GetCell(pos);
                if (!map.IsWalkable(pos))
                    return false;

                if (cell.NavGraphNode != null)
                {
                    if (!foundNodes.Contains(cell.NavGraphNode))
                        foundNodes.Add(cell.NavGraphNode);
                }
            }

            return true;
        }

        /// <summary>
        /// Mirror of the left-column test for column right; nodes met before an unwalkable cell
        /// stay in foundNodes, and CleanupMergeAreaGrow clears them.
        /// </summary>
        private bool CleanupMergeAreaCheckTopToBottomRight(int right, int top, int bottom, int level, ref List<NavGraphNode> foundNodes)
        {
            Map map = GnomanEmpire.Instance.Map;
            for (int i = top; i <= bottom; ++i)
            {
                // we aren't checking for height levels or stairs multiple levels, don't know how it will handle, similar things existing already
                Vector3 pos = new Vector3(right, i, level);
                MapCell cell = map.GetCell(pos);
                if (!map.IsWalkable(pos))
                    return false;

                if (cell.NavGraphNode != null)
                {
                    if (!foundNodes.Contains(cell.NavGraphNode))
                        foundNodes.Add(cell.NavGraphNode);
                }
            }

            return true;
        }

        /// <summary>
        /// Tries row bottom+1 first and row top-1 only if that fails, putting back whichever bound
        /// it moved when its test fails. Returns true when either row was added.
        /// </summary>
        private bool CleanupMergeAreaGrowVertical(int left, int right, ref int top, ref int bottom, int level, ref List<NavGraphNode> foundNodes)
        {
            bottom = bottom + 1;
            if (!CleanupMergeAreaCheckLeftToRightBottom(left, right, bottom, level, ref foundNodes))
            {
                bottom = bottom - 1;
                foundNodes.Clear();

                top = top - 1;
                if (!CleanupMergeAreaCheckLeftToRightTop(left, right, top, level, ref foundNodes))
                {
                    top = top + 1;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Row form of the column tests: walks columns left..right on row top, failing at the first
        /// unwalkable cell and collecting distinct nodes.
        /// </summary>
        private bool CleanupMergeAreaCheckLeftToRightTop(int left, int right, int top, int level, ref List<NavGraphNode> foundNodes)
        {
            Map map = GnomanEmpire.Instance.Map;
            for (int i = left; i <= right; ++i)
            {
                // we aren't checking for height levels or stairs multiple levels, don't know how it will handle, similar things existing already
                Vector3 pos = new Vector3(i, top, level);
                MapCell cell = map.GetCell(pos);
                if (!map.IsWalkable(pos))
                    return false;

                if (cell.NavGraphNode != null)
                {
                    if (!foundNodes.Contains(cell.NavGraphNode))
                        foundNodes.Add(cell.NavGraphNode);
                }
            }

            return true;
        }

        /// <summary>
        /// Same row test as above, for row bottom.
        /// </summary>
        private bool CleanupMergeAreaCheckLeftToRightBottom(int left, int right, int bottom, int level, ref List<NavGraphNode> foundNodes)
        {
            Map map = GnomanEmpire.Instance.Map;
            for (int i = left; i <= right; ++i)
            {
                // we aren't checking for height levels or stairs multiple levels, don't know how it will handle, similar things existing already
                Vector3 pos = new Vector3(i, bottom, level);
                MapCell cell = map.GetCell(pos);
                if (!map.IsWalkable(pos))
                    return false;

                if (cell.NavGraphNode != null)
                {
                    if (!foundNodes.Contains(cell.NavGraphNode))
                        foundNodes.Add(cell.NavGraphNode);
                }
            }

            return true;
        }

        /// <summary>
        /// Entry point used by AddTile; returns true when a group of nodes was cleared and
        /// re-tiled, false when nothing changed.
        /// </summary>
        public bool MergeNodeWithNeighbours(NavGraphNode node)
        {
            return CleanupMergeArea(node);
        }

        private void MergeIntoBorders(NavGraphNode node, NavGraphNode other)
        {
            other.BreakConnection(node);
            other.CombineConnections(node.Connections);
            node.ClearConnections();

            other.SetArea(Rectangle.Union(node.Area, other.Area), other.Level);
            SetCellNodeArea(node, other);
        }

        /// <summary>
        /// Points every cell of node's area on node's level at other; passing null clears those
        /// cells.
        /// </summary>
        private void SetCellNodeArea(NavGraphNode node, NavGraphNode other)
        {
            SetCellNodeArea(node.Area, node.Level, other);
        }

        /// <summary>
        /// Bounds are inclusive, matching Area.Right and Area.Bottom, and cells for which GetCell
        /// returns null are skipped.
        /// </summary>
        private void SetCellNodeArea(Rectangle area, int level, NavGraphNode other)
        {
            Map map = GnomanEmpire.Instance.Map;

            for (int py = area.Top; py <= area.Bottom; py++)
            {
                for (int px = area.Left; px <= area.Right; px++)
                {
                    MapCell cell = map.GetCell(level, py, px);
                    if (cell != null)
                    {
                        cell.NavGraphNode = other;
                    }                    
                }
            }
        }

        private void TrySoftFill(NavGraphNode node)
        {

        }

        private bool FullInBorders(NavGraphNode node)
        {
            return true;
        }

        private bool ClosedOffBorders(NavGraphNode gni)
        {
            Map map = GnomanEmpire.Instance.Map;
            for (int py = gni.Area.Top; py <= gni.Area.Bottom; py++)
            {
                if (!map.IsWalkable(new Vector3(gni.Area.Left - 1, py, gni.Level)) ||
                    !map.IsWalkable(new Vector3(gni.Area.Right + 1, py, gni.Level)))
                    return true;
            }

            for (int px = gni.Area.Left; px <= gni.Area.Right; px++)
            {
                map.GetCell(gni.Level, gni.Area.Top - 1, px);
                map.GetCell(gni.Level, gni.Area.Bottom + 1, px);

                if (!map.IsWalkable(new Vector3(px, gni.Area.Top - 1, gni.Level)) ||
                    !map.IsWalkable(new Vector3(px, gni.Area.Bottom + 1, gni.Level)))
                    return true;
            }

            return false;
        }

        private void SplitGraph(NavGraphNode node, NavGraphNode bigger, Rectangle splitter)
        {
            node.SetArea(Rectangle.Union(node.Area, splitter), node.Level);
            SetCellNodeArea(splitter, node.Level, node);
            node.ClearConnections();
            bigger.ClearConnections();
            
            Rectangle lArea = Rectangle.Empty;
            Rectangle rArea = Rectangle.Empty;

            if (bigger.Area.Width > splitter.Width) // we are the updown split one
            {
                lArea = new Rectangle(bigger.Area.Left, bigger.Area.Top,
                    splitter.Left - bigger.Area.Left - 1, bigger.Area.Height);

                rArea = new Rectangle(splitter.Right + 1, bigger.Area.Top,
                    bigger.Area.Right - splitter.Right - 1, bigger.Area.Height);
            }
            else // we are the leftright split one
            {
                lArea = new Rectangle(bigger.Area.Left, bigger.Area.Top,
                    bigger.Area.Width, splitter.Top - bigger.Area.Top - 1);

                rArea = new Rectangle(bigger.Area.Left, splitter.Bottom + 1,
                    bigger.Area.Width, bigger.Area.Bottom - splitter.Bottom - 1);
            }

            NavGraphNode lNode = null;
            NavGraphNode rNode = null;

            if (lArea.Width >= 1 && lArea.Height >= 1)
            {
                lNode = new NavGraphNode();
                lNode.SetArea(lArea, bigger.Level);

                SetCellNodeArea(lArea, bigger.Level, lNode);
            }

            if (rArea.Width >= 1 && rArea.Height >= 1)
            {
                rNode = new NavGraphNode();
                rNode.SetArea(rArea, bigger.Level);

                SetCellNodeArea(rArea, bigger.Level, rNode);
            }

            LinkNodes(node);
            if (lNode != null)
                LinkNodes(lNode);
            if (rNode != null)
                LinkNodes(rNode);

            if (lNode != null)
                FixMismatchedIDs(lNode);
            else if (rNode != null)
                FixMismatchedIDs(rNode);
        }

        /// <summary>
        /// Makes node and everything linked to it share one ID, taken from the first linked ID that
        /// is set. A node with no links gets a new ID only when it has none yet, so a node that is
        /// already alone keeps its ID.
        /// </summary>
        public void FixMismatchedIDs(NavGraphNode node)
        {
            if (node.Connections.Count == 0)
            {
                // unchecked((uint)-1) is uint.MaxValue, the mark used throughout for a node that
                // has no ID.
                if (node.NavGraphID != unchecked((uint)-1))
                    return;

                node.NavGraphID = NavGraphNode.AssignNavGraphID();
                return;
            }

            // graphIds lists the distinct link IDs in link order. Example: links with IDs
            // MaxValue, 7, 7, 9 give [MaxValue, 7, 9], and the loop below skips the unset first
            // entry, so id becomes 7.
            List<uint> graphIds = new List<uint>();
            foreach (var gni in node.Connections)
            {
                if (!graphIds.Contains(gni.NavGraphID))
                    graphIds.Add(gni.NavGraphID);
            }

            uint id = graphIds[0];

            int i = 1;
            while (id == unchecked((uint)-1) && i < graphIds.Count)
            {
                id = graphIds[i++];
            }

            // No link has an ID. This only posts a message, and the unset ID is used anyway.
            if (id == unchecked((uint)-1))
            {
                GnomanEmpire.Instance.GuiManager.AddMessage(@"FixThis:Found no real graph id", GUI.ConsoleWindow.Channel.System);
            }

            node.NavGraphID = id;

            // Each link whose ID differs is walked by ReplaceIDsConnected, so everything reached
            // through it takes id. In the example, the nodes behind the link with 9 and the link
            // with no ID both become 7, and the walks stop at node, which already holds 7.
            foreach (var gni in node.Connections)
            {
                if (gni.NavGraphID != id)
                    ReplaceIDsConnected(gni, id);
            }
        }

        public void GenerateNewNavGraphID(NavGraphNode node)
        {
            // Spreads the ID returned by AssignNavGraphID to node and every node reachable from it
            // through links.
            ReplaceIDsConnected(node, NavGraphNode.AssignNavGraphID());
        }

        /// <summary>
        /// Breadth-first walk from node that sets id on every node it reaches through links. A node
        /// that already has id is not walked through, so a region that already has that ID stops
        /// the walk. queued holds the nodes waiting in the queue and visited the nodes already
        /// visited, so each node is handled once even in cycles.
        /// </summary>
        private void ReplaceIDsConnected(NavGraphNode node, uint id)
        {
            LinkedList<NavGraphNode> queue = new LinkedList<NavGraphNode>();
            // queued mirrors the queue's contents as a HashSet, so the membership test does not
            // have to scan the linked list.
            HashSet<NavGraphNode> queued = new HashSet<NavGraphNode>();
            HashSet<NavGraphNode> visited = new HashSet<NavGraphNode>();

            queue.AddFirst(node);
            queued.Add(node);

            while (queue.Count > 0)
            {
                NavGraphNode next = queue.First();
                queue.RemoveFirst();
                queued.Remove(next);
                visited.Add(next);

                // The start node is always set, even if it already had id; only neighbours are
                // filtered by their ID.
                next.NavGraphID = id;

                foreach (var neighbour in next.Connections)
                {
                    if (neighbour.NavGraphID != id)
                    {
                        if (!queued.Contains(neighbour))
                        {
                            if (!visited.Contains(neighbour))
                            {
                                queue.AddLast(neighbour);
                                queued.Add(neighbour);
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
