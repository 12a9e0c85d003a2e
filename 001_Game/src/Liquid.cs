/*
 * Simulates one cell's worth of liquid on the game map as a cellular automaton that works in two
 * phases. Update looks at the cells below, beside and above, then schedules transfers by changing
 * goal amounts through AddAmountQuiet. Move later copies each goal into the visible amount and
 * marks the liquid stable when it barely changed. Stable liquids leave the update and move lists
 * until TryActivate puts them back, which happens when a neighbour, a wall or a floor changes.
 * When lava meets another liquid, the PrepLiquidMix overloads turn cells into obsidian or push
 * objects and characters aside.
 */
using System;
using System.IO;
using GameLibrary;
using Game.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    public sealed class Liquid : GameEntity
    {
        /// <summary>
        /// Material of this liquid; it selects the LiquidDef, the colour and the name, and decides
        /// when two liquids merge or mix.
        /// </summary>
        private string mMaterialID;
        /// <summary>
        /// Level that is drawn and read by neighbours, where 1.0 is a full cell; it changes only in
        /// Move.
        /// </summary>
        private float mAmount;
        /// <summary>
        /// Pending level built up by transfers during Update and copied into mAmount by Move.
        /// </summary>
        private float mGoalAmount;
        /// <summary>
        /// Cap used when spilling in the constructor, and a level that neighbouring liquids set on
        /// each other while flowing.
        /// </summary>
        private float mTargetAmount;
        /// <summary>
        /// Copied from the LiquidDef; CalcGoal adds it to a combined amount, so it sets how much
        /// liquid stacks before pushing into other cells.
        /// </summary>
        private float mCompression;
        /// <summary>
        /// True once Move sees the level settle; Update then takes the liquid off both entity
        /// lists.
        /// </summary>
        private bool mStable;
        /// <summary>
        /// An infinite liquid has its goal reset to 1.0 on every Move, so draining never empties it
        /// and it is never marked stable there.
        /// </summary>
        private bool mInfinite;
        /// <summary>
        /// Set by Update and cleared by Move, so Move only commits after Update has scheduled work.
        /// </summary>
        private bool mMove;
        /// <summary>
        /// Seconds of accumulated time needed between flow steps; higher values make the liquid
        /// spread more slowly.
        /// </summary>
        private float mViscosity;
        /// <summary>
        /// Time banked toward the next flow step, compared against mViscosity.
        /// </summary>
        private float mUpdateAccumulator;
        /// <summary>
        /// Time banked toward the next one-cell fall, compared against 0.05 seconds.
        /// </summary>
        private float mMoveAccumulator;

        /// <summary>
        /// A generated liquid starts at its full amount; otherwise it starts empty and rises toward
        /// the amount through Move. Anything above 1.0 spills one cell further in dir, and the
        /// spill repeats in each new cell. For example, 2.5 sent toward +X keeps 1.0 here and
        /// spawns 1.5 next door, which keeps 1.0 and spawns 0.5. If the next cell is blocked or
        /// already holds liquid, the excess stays in this goal.
        /// </summary>
        public Liquid(Vector3 pos, string materialID, float amount, Vector3 dir, bool infinite = false, bool generated = false)
            : base(pos)
        {
            LiquidDef def = GnomanEmpire.Instance.GameDefs.LiquidDefFromMaterial(materialID);
            mMaterialID = materialID;
            mAmount = generated ? amount : 0.0f;
            mGoalAmount = amount;
            mTargetAmount = generated ? mGoalAmount : 1.0f;
            mCompression = def.Compression;
            mInfinite = infinite;
            mStable = false;
            mMove = true;
            mViscosity = def.Viscosity;
            mUpdateAccumulator = 0.0f;
            mMoveAccumulator = 0.0f;
            // Only non-generated liquid can get here, because a generated liquid has its target
            // equal to its goal.
            if (mGoalAmount > mTargetAmount)
            {
                MapCell target = GnomanEmpire.Instance.Map.GetCell(pos + dir);
                if (target != null && !target.BlocksMovement())
                {
                    if (target.Liquid == null)
                    {
                        // Spawned at once so that the chain of spills finishes inside this
                        // constructor.
                        Liquid l = new Liquid(pos + dir, materialID, mGoalAmount - mTargetAmount, dir, infinite, false);
                        GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(l);
                        mGoalAmount = mTargetAmount;
                    }
                }
            }
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            // Placing water (not generated) on the underground farm floor material, with no
            // embedded floor, also spawns Mud in that cell.
            if (mMaterialID == gameDefs.TerrainSettings.WaterMaterialID && !generated)
            {
                MapCell cell = GnomanEmpire.Instance.Map.GetCell(pos);
                if (cell.Floor == gameDefs.IndexOfMaterial(gameDefs.DesignationSettings.UndergroundFarmMaterialID) && !cell.HasEmbeddedFloor())
                {
                    GnomanEmpire.Instance.EntityManager.SpawnEntity(new Mud(pos));
                }
            }
        }
        
        /// <summary>
        /// Reads fields in exactly the order Serialize writes them. The material ID is converted
        /// first, using the converter that matches the save version being loaded.
        /// </summary>
        public Liquid(BinaryReader reader, GameEntityManager entMan) : base(reader, entMan)
        {
            if (GnomanEmpire.Instance.LoadingSaveVersion < GnomanEmpire.Full_MaterialID)
            {
                mMaterialID = Map.ConvertMaterialID(reader.ReadInt32());
            }
            else if (GnomanEmpire.Instance.LoadingSaveVersion < GnomanEmpire.New_RND_MaterialIDs)
            {
                mMaterialID = Map.ConvertMaterialID_Pre76(reader.ReadString());
            }
            else if (GnomanEmpire.Instance.LoadingSaveVersion < 87)
            {
                mMaterialID = Map.ConvertMaterialID_Pre78(reader.ReadString());
            }
            else
            {
                mMaterialID = reader.ReadString();
            }
            mAmount = reader.ReadSingle();
            mGoalAmount = reader.ReadSingle();
            mTargetAmount = reader.ReadSingle();
            mCompression = reader.ReadSingle();
            mInfinite = reader.ReadBoolean();
            mStable = reader.ReadBoolean();
            mMove = reader.ReadBoolean();
            mViscosity = reader.ReadSingle();
            mUpdateAccumulator = reader.ReadSingle();
            mMoveAccumulator = reader.ReadSingle();
        }

        public string MaterialID
        {
            get
            {
                return mMaterialID;
            }
        }

        public float Amount
        {
            get
            {
                return mAmount;
            }
        }

        /// <summary>
        /// The write order here must match the loading constructor field for field.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write(mMaterialID);
            writer.Write(mAmount);
            writer.Write(mGoalAmount);
            writer.Write(mTargetAmount);
            writer.Write(mCompression);
            writer.Write(mInfinite);
            writer.Write(mStable);
            writer.Write(mMove);
            writer.Write(mViscosity);
            writer.Write(mUpdateAccumulator);
            writer.Write(mMoveAccumulator);
        }

        public override int TypeID()
        {
            return (int)GameEntityType.Liquid;
        }

        public override string Name()
        {
            return GnomanEmpire.Instance.GameDefs.MaterialDef(mMaterialID).Name;
        }

        public override void ShowDetailsUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new ViewLiquidUI(GnomanEmpire.Instance.GuiManager.Manager, this), true);
        }

        /// <summary>
        /// Puts a new liquid on both entity lists and registers it with its cell, so it starts
        /// unstable and is simulated right away.
        /// </summary>
        public override void OnSpawn()
        {
            GnomanEmpire.Instance.EntityManager.AddToUpdateList(this);
            GnomanEmpire.Instance.EntityManager.AddToMoveList(this);
            Cell().AddLiquid(this);
        }

        /// <summary>
        /// Clears the cell's liquid slot so later GetCell(...).Liquid checks see the cell as empty.
        /// </summary>
        public override void OnDelete()
        {
            Cell().RemoveLiquid();
        }

        /// <summary>
        /// Draws the top surface raised by the current level, then strips of wall sprite down the
        /// left and right faces. Each strip is 8 pixels apart. How tall a face is depends on what
        /// lies in the neighbouring cell: open ground shows the full side, while a lower neighbour
        /// shows only the difference in height.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            LiquidDef def = gameDefs.LiquidDefFromMaterial(mMaterialID);
            Map map = GnomanEmpire.Instance.Map;
            Color color = gameDefs.MaterialDef(mMaterialID).ConvertColor(Cell().LightLevel);
            // Settled liquid is drawn with the definition's own fixed alpha.
            if (mStable == true)
            {
                color.A = def.StaticAlpha;
            }
            Vector2 midPoint = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(Position);
            // Levels above 1.0 are drawn as full. For example, with a tile height of 32 and
            // mAmount 0.5, the surface is lifted 16 pixels.
            int top = (int)(Math.Min(1.0f, mAmount) * map.TileSet.mTileSize.Y);
            midPoint.Y -= top;
            GnomanEmpire.Instance.EntityManager.DrawObjectIsoTile(spriteBatch,
                gameDefs.SpriteDef(def.SpriteID), midPoint, color);
            Camera camera = GnomanEmpire.Instance.Camera;
            // The two screen-facing neighbours depend on how the camera is rotated, so they are
            // found with RotateMapVector3 and not from fixed map axes.
            Vector3 left = Position + camera.RotateMapVector3(new Vector2(1.0f, 0.0f));
            Vector3 right = Position + camera.RotateMapVector3(new Vector2(0.0f, 1.0f));
            MapCell lCell = map.GetCell(left);
            MapCell rCell = map.GetCell(right);
            int bottom = 0;
            if (lCell != null)
            {
                if (lCell.Liquid == null)
                {
                    // An empty neighbour exposes the whole face plus 8 pixels. A part-filled
                    // liquid one level down (Z plus one) lengthens the face by its shortfall from
                    // 0.95.
                    bottom = top + 8;
                    MapCell drCell = map.GetCell(left + Vector3.UnitZ);
                    if (drCell != null && drCell.Liquid != null)
                    {
                        if (drCell.Liquid.mAmount < 0.95f)
                        {
                            bottom += (int)((0.95f - drCell.Liquid.mAmount) * map.TileSet.mTileSize.Y);
                        }
                    }
                    else
                    {
                        // With no liquid below the neighbour, the cell directly under this liquid
                        // is checked instead.
                        MapCell ldCell = map.GetCell((int)Position.Z + 1, (int)Position.Y, (int)Position.X);
                        if (ldCell != null && ldCell.Liquid != null && ldCell.Liquid.mAmount < 0.95f)
                        {
                            bottom += (int)((0.95f - ldCell.Liquid.mAmount) * map.TileSet.mTileSize.Y);
                        }
                    }
                }
                else if (lCell.Liquid != null && lCell.Liquid.mAmount < mAmount)
                {
                    // A shallower liquid next door exposes only the gap between the two levels,
                    // each capped at 0.95. For example, 0.9 against 0.4 with a tile height of 32
                    // gives 28 minus 12, which is 16 pixels.
                    bottom = (int)(Math.Min(0.95f, mAmount) * map.TileSet.mTileSize.Y)
                        - (int)(Math.Min(0.95f, lCell.Liquid.mAmount) * map.TileSet.mTileSize.Y);
                }
            }
            else
            {
                // Off the map edge the whole height of the liquid is shown.
                bottom = (int)(Math.Min(1.0f, mAmount) * map.TileSet.mTileSize.Y);
            }
            SpriteDef spriteDef = gameDefs.SpriteDef(def.LeftWallSpriteID);
            for (int i = 0; i < bottom; i += 8)
            {
                GnomanEmpire.Instance.EntityManager.DrawObjectIsoTile(spriteBatch, spriteDef,
                    midPoint + new Vector2(0, i + 2), color);
            }
            // Resets the height before the right face is measured, using the same rules as the
            // left face.
            bottom = 0;
            if (rCell != null)
            {
                if (rCell.Liquid == null)
                {
                    bottom = top + 8;
                    MapCell drCell = map.GetCell(right + Vector3.UnitZ);
                    if (drCell != null && drCell.Liquid != null)
                    {
                        if (drCell.Liquid.mAmount < 0.95f)
                        {
                            bottom += (int)((0.95f - drCell.Liquid.mAmount) * map.TileSet.mTileSize.Y);
                        }
                    }
                    else
                    {
                        MapCell ldCell = map.GetCell((int)Position.Z + 1, (int)Position.Y, (int)Position.X);
                        if (ldCell != null && ldCell.Liquid != null && ldCell.Liquid.mAmount < 0.95f)
                        {
                            bottom += (int)((0.95f - ldCell.Liquid.mAmount) * map.TileSet.mTileSize.Y);
                        }
                    }
                }
                else if (rCell.Liquid != null && rCell.Liquid.mAmount < mAmount)
                {
                    bottom = (int)(Math.Min(0.95f, mAmount) * map.TileSet.mTileSize.Y)
                        - (int)(Math.Min(0.95f, rCell.Liquid.mAmount) * map.TileSet.mTileSize.Y);
                }
            }
            else
            {
                bottom = (int)(Math.Min(1.0f, mAmount) * map.TileSet.mTileSize.Y);
            }
            spriteDef = gameDefs.SpriteDef(def.RightWallSpriteID);
            for (int i = 0; i < bottom; i += 8)
            {
                GnomanEmpire.Instance.EntityManager.DrawObjectIsoTile(spriteBatch, spriteDef,
                    midPoint + new Vector2(31, i + 2), color);
            }
            base.Draw(spriteBatch, position);
        }

        /// <summary>
        /// One simulation step. The order of checks matters. A stable liquid leaves the lists, and
        /// an unsupported liquid falls. A liquid whose cell has become solid is deleted. Next the
        /// viscosity timer gates the flow step, which moves liquid down, then sideways, then up.
        /// Every transfer changes goal amounts only, and Move commits them.
        /// </summary>
        public override void Update(float dt)
        {
            if (mStable == true)
            {
                GnomanEmpire.Instance.EntityManager.RemoveFromUpdateList(this);
                GnomanEmpire.Instance.EntityManager.RemoveFromMoveList(this);
                return;
            }
            Map map = GnomanEmpire.Instance.Map;
            // With no floor under it and an empty cell below, the whole liquid moves down one
            // level every 0.05 seconds instead of flowing.
            if (!Cell().HasFloor())
            {
                Vector3 fallPos = Position + new Vector3(0, 0, 1);
                MapCell fallCell = map.GetCell(fallPos);
                if (fallCell != null && fallCell.Liquid == null)
                {
                    mMoveAccumulator += dt;
                    if (mMoveAccumulator > 0.05f)
                    {
                        mMoveAccumulator = 0.0f;
                        Cell().RemoveLiquid();
                        Position = fallPos;
                        Cell().AddLiquid(this);
                        mMove = true;
                    }
                    return;
                }
            }
            // A wall now fills this cell, so the liquid is removed.
            if (Cell().BlocksMovement())
            {
                GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
                return;
            }
            mUpdateAccumulator += dt;
            if (mUpdateAccumulator < mViscosity)
            {
                return;
            }
            mMove = true;
            // Subtracts instead of zeroing, so leftover time carries into the next step.
            mUpdateAccumulator -= mViscosity;
            if (GnomanEmpire.Instance.World.Paused == true)
            {
                mUpdateAccumulator = 0.0f;
            }
            MapCell cellAbove = GnomanEmpire.Instance.Map.GetCell((int)Position.Z - 1, (int)Position.Y, (int)Position.X);
            // Wakes the liquid above so it can flow down into the space that this step may free.
            if (cellAbove != null && cellAbove.Liquid != null && cellAbove.Liquid.IsValid())
            {
                cellAbove.Liquid.TryActivate();
            }
            float total = mAmount;
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            if (!Cell().HasFloor())
            {
                Vector3 downPos = Position + new Vector3(0, 0, 1);
                MapCell downCell = map.GetCell(downPos);
                if (downCell != null && downCell.Liquid != null && downCell.Liquid.IsValid())
                {
                    if (downCell.Liquid.MaterialID == MaterialID)
                    {
                        // CalcGoal gives the share the lower cell should hold, and half the
                        // shortfall is moved per step. For example, with compression 1.2, this
                        // amount 0.6 and the lower amount 0.8: the goal is 1.3, the shortfall 0.5
                        // is clamped to 0.6, and 0.25 is moved.
                        float difference = MathHelper.Clamp(CalcGoal(total + downCell.Liquid.mAmount) - downCell.Liquid.mAmount, 0, total);
                        difference *= 0.5f;
                        downCell.Liquid.mTargetAmount = Math.Max(downCell.Liquid.mAmount + difference, 0);
                        if (downCell.Liquid.mAmount < downCell.Liquid.mTargetAmount)
                        {
                            AddAmountQuiet(-difference);
                            total -= difference;
                            downCell.Liquid.AddAmountQuiet(difference);
                            if (total <= 0)
                            {
                                return;
                            }
                        }
                    }
                    else if (downCell.Liquid.MaterialID == gameDefs.TerrainSettings.LavaMaterialID
                        || MaterialID == gameDefs.TerrainSettings.LavaMaterialID)
                    {
                        // When two different liquids meet and either one is lava, both are
                        // consumed and the lower cell becomes obsidian. The lower liquid survives
                        // only when it sits in the last two levels of the map.
                        if (downPos.Z + 2 < map.mMapDepth)
                        {
                            GnomanEmpire.Instance.EntityManager.DeleteEntity(downCell.Liquid);
                        }
                        GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
                        PrepLiquidMix(downPos);
                        return;
                    }
                }
            }
            // Horizontal flow checks the four neighbours on the same level.
            Vector3[] dirs = new Vector3[] {
                new Vector3(1, 0, 0),
                new Vector3(-1, 0, 0),
                new Vector3(0, 1, 0),
                new Vector3(0, -1, 0)
            };
            // Every open neighbour counts toward the divisor, even an empty one, so empty space
            // pulls the average down. For example, a total of 1.0 with one open empty neighbour
            // averages to 0.5.
            float averageAmount = total;
            int cells = 1;
            float averageTargetAmount = mTargetAmount;
            foreach (Vector3 d in dirs)
            {
                Vector3 targetPos = d + Position;
                MapCell targetCell = map.GetCell(targetPos);
                if (targetCell != null && !targetCell.BlocksMovement())
                {
                    ++cells;
                    if (targetCell.Liquid != null && targetCell.Liquid.IsValid() && targetCell.Liquid.MaterialID == MaterialID)
                    {
                        averageAmount += targetCell.Liquid.mAmount;
                        averageTargetAmount += targetCell.Liquid.mAmount;
                    }
                }
            }
            averageAmount = averageAmount / cells;
            averageTargetAmount = averageTargetAmount / cells;
            // This cell drops 0.4 of its gap to the average, while the local total drops by 0.375
            // of it. With the numbers above, the goal falls by 0.2 and the total becomes 0.8125.
            AddAmountQuiet((averageAmount - total) * 0.4f);
            total += ((averageAmount - total) * 0.375f);
            mTargetAmount = Math.Max(averageTargetAmount, 0.0f);
            foreach (Vector3 d in dirs)
            {
                Vector3 targetPos = d + Position;
                MapCell targetCell = map.GetCell(targetPos);
                if (targetCell != null && !targetCell.BlocksMovement())
                {
                    if (targetCell.Liquid != null)
                    {
                        if (targetCell.Liquid.IsValid())
                        {
                            if (targetCell.Liquid.MaterialID == MaterialID)
                            {
                                // When this cell is noticeably higher, its objects and characters
                                // are pushed into the lower neighbour.
                                if (mAmount - targetCell.Liquid.mAmount > 0.01f)
                                {
                                    PrepLiquidMix(Position, targetPos);
                                }
                                targetCell.Liquid.mTargetAmount = Math.Max(averageTargetAmount, 0.0f);
                                // The neighbour closes a fifth of its gap to the average; changes
                                // under 0.01 are ignored by AddAmountQuiet.
                                targetCell.Liquid.AddAmountQuiet((averageAmount - targetCell.Liquid.mAmount) * 0.2f);
                            }
                            else if (MaterialID == gameDefs.TerrainSettings.LavaMaterialID)
                            {
                                GnomanEmpire.Instance.EntityManager.DeleteEntity(targetCell.Liquid);
                                GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
                                PrepLiquidMix(Position);
                                return;
                            }
                            else if (targetCell.Liquid.MaterialID == gameDefs.TerrainSettings.LavaMaterialID)
                            {
                                GnomanEmpire.Instance.EntityManager.DeleteEntity(targetCell.Liquid);
                                GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
                                PrepLiquidMix(targetPos);
                                return;
                            }
                        }
                    }
                    else if (averageAmount >= 0.01f)
                    {
                        if (mAmount > 0.01f)
                        {
                            PrepLiquidMix(Position, targetPos);
                        }
                        Liquid l = new Liquid(targetPos, mMaterialID, averageAmount * 0.85f, d, false, false);
                        GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(l);
                    }
                }
            }
            // Pressure pushes liquid upward only when the total exceeds CalcGoal, which means the
            // total is above the compression value. For example, with compression 0.8 and a total
            // of 1.0 the goal is 0.9, so 0.4 of the 0.1 excess, which is 0.04, rises.
            if (total > 0.01f)
            {
                if (!cellAbove.HasFloor())
                {
                    if (cellAbove.Liquid != null)
                    {
                        if (cellAbove.Liquid.IsValid())
                        {
                            float moved = MathHelper.Clamp(total - CalcGoal(total + cellAbove.Liquid.mAmount), 0, total) * 0.4f;
                            mTargetAmount = Math.Max(total - moved, 0);
                            if (total > mTargetAmount)
                            {
                                cellAbove.Liquid.AddAmountQuiet(moved);
                                AddAmountQuiet(-moved);
                                total -= moved;
                                // After feeding an existing liquid above, the step ends.
                                return;
                            }
                        }
                    }
                    else
                    {
                        // With nothing in the cell above, a new liquid is spawned in that open
                        // cell above.
                        float moved = MathHelper.Clamp(total - CalcGoal(total), 0, total) * 0.4f;
                        mTargetAmount = Math.Max(total - moved, 0);
                        if (total > mTargetAmount)
                        {
                            Liquid l = new Liquid(Position - Vector3.UnitZ, mMaterialID, moved, new Vector3(0, 0, -1), false, false);
                            GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(l);
                            AddAmountQuiet(-moved);
                            total -= moved;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Second phase: commits the goal that Update scheduled. A change under 0.001 marks the
        /// liquid stable, and a level under 0.01 deletes it.
        /// </summary>
        public override void Move()
        {
            if (mMove == false)
            {
                return;
            }
            mMove = false;
            if (mInfinite == true)
            {
                mGoalAmount = 1.0f;
            }
            else
            {
                const float minDifference = 0.001f;
                if (Math.Abs(mGoalAmount - mAmount) < minDifference)
                {
                    mStable = true;
                }
            }
            mAmount = mGoalAmount;
            if (mAmount < 0.01f)
            {
                GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
                return;
            }
        }

        /// <summary>
        /// Drains only when the goal can cover the whole amount. Cells within five levels of the
        /// map bottom keep their level but are still woken.
        /// </summary>
        public void RemoveAmount(float amount)
        {
            if (mGoalAmount >= amount)
            {
                if (Position.Z < GnomanEmpire.Instance.Map.mMapDepth - 5)
                {
                    mGoalAmount -= amount;
                }
                TryActivate();
            }
        }

        /// <summary>
        /// Requests smaller than 0.01 in either direction are ignored; negative amounts drain.
        /// </summary>
        public void AddAmount(float amount)
        {
            const float mMinimum = 0.01f;
            if (Math.Abs(amount) < mMinimum)
            {
                return;
            }
            mGoalAmount += amount;
            TryActivate();
        }

        /// <summary>
        /// Same rule as AddAmount; it is used for transfers inside the simulation.
        /// </summary>
        private void AddAmountQuiet(float amount)
        {
            const float mMinimum = 0.01f;
            if (Math.Abs(amount) < mMinimum)
            {
                return;
            }
            mGoalAmount += amount;
            TryActivate();
        }

        /// <summary>
        /// Turns the cell at pos into obsidian after lava meets another liquid. If any character
        /// stands there, nothing changes. Otherwise items are destroyed, other objects and the
        /// ramp, embedded wall, grass or mud are deleted, and a wall is set unless the cell lies in
        /// the bottom two levels. The cell's navigation tile is removed, and an air floor here or
        /// in the cell one level up (Z minus one) becomes obsidian.
        /// </summary>
        private void PrepLiquidMix(Vector3 pos)
        {
            MapCell setLiquidCell = GnomanEmpire.Instance.Map.GetCell(pos);
            if (setLiquidCell.Characters.Count > 0)
            {
                return;
            }
            GameEntityManager em = GnomanEmpire.Instance.EntityManager;
            foreach (GameEntity entity in setLiquidCell.Objects)
            {
                if (entity is Item)
                {
                    (entity as Item).Destroy();
                }
                else
                {
                    em.DeleteEntity(entity);
                }
            }
            if (setLiquidCell.HasRamp())
            {
                em.DeleteEntity(setLiquidCell.Ramp);
            }
            if (setLiquidCell.HasEmbeddedWall())
            {
                em.DeleteEntity(setLiquidCell.EmbeddedWall);
            }
            if (setLiquidCell.EmbeddedFloor is Grass || setLiquidCell.EmbeddedFloor is Mud)
            {
                em.DeleteEntity(setLiquidCell.EmbeddedFloor);
            }
            Map map = GnomanEmpire.Instance.Map;
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            if (pos.Z + 2 < map.mMapDepth)
            {
                setLiquidCell.SetWallFromMaterialID(gameDefs.TerrainSettings.ObsidianMaterialID);
            }
            map.NavGraph.RemoveTile(pos);
            int air = gameDefs.IndexOfMaterial(gameDefs.TerrainSettings.AirMaterialID);
            if (pos.Z + 2 < map.mMapDepth)
            {
                if (setLiquidCell.Floor == air)
                {
                    if (setLiquidCell.HasEmbeddedFloor())
                    {
                        em.DeleteEntity(setLiquidCell.EmbeddedFloor);
                    }
                    setLiquidCell.Floor = gameDefs.IndexOfMaterial(gameDefs.TerrainSettings.ObsidianMaterialID);
                    map.AddFloor(pos);
                }
            }
            MapCell floorCell = GnomanEmpire.Instance.Map.GetCell(pos - Vector3.UnitZ);

            if (floorCell.Floor == air)
            {
                if (floorCell.HasEmbeddedFloor())
                {
                    em.DeleteEntity(floorCell.EmbeddedFloor);
                }
                floorCell.Floor = gameDefs.IndexOfMaterial(gameDefs.TerrainSettings.ObsidianMaterialID);
                map.AddFloor(pos - Vector3.UnitZ);
            }
        }

        /// <summary>
        /// Moves every object and then every character from the cell at pos to newPos. Items leave
        /// their stockpile first. The loops always take index 0, so each MoveTo must take the entry
        /// out of this cell's lists or the loop would not end.
        /// </summary>
        private void PrepLiquidMix(Vector3 pos, Vector3 newPos)
        {
            Map map = GnomanEmpire.Instance.Map;
            MapCell setLiquidCell = map.GetCell(pos);
            while (setLiquidCell.Objects.Count > 0)
            {
                if (setLiquidCell.Objects[0] is Item)
                {
                    Item item = setLiquidCell.Objects[0] as Item;
                    if (item.InStockpile == true)
                    {
                        item.InStockpile = false;
                    }
                }
                setLiquidCell.Objects[0].MoveTo(newPos, true);
            }
            while (setLiquidCell.Characters.Count > 0)
            {
                setLiquidCell.Characters[0].MoveTo(newPos, true);
            }
        }

        public override void OnWallRemoved(MapCell cell)
        {
            TryActivate();
        }

        /// <summary>
        /// Losing a floor can let this liquid and the liquids around it fall or flow, so all of
        /// them are woken.
        /// </summary>
        public override void OnFloorRemoved(MapCell cell)
        {
            TryActivate();
            ActivateNeighbours();
        }

        /// <summary>
        /// Wakes any liquid in the six cells that share a face with this one, including the cells
        /// above and below.
        /// </summary>
        public void ActivateNeighbours()
        {
            Vector3[] dirs = new Vector3[] {
                new Vector3(1, 0, 0),
                new Vector3(-1, 0, 0),
                new Vector3(0, 1, 0),
                new Vector3(0, -1, 0),
                new Vector3(0, 0, 1),
                new Vector3(0, 0, -1)
            };
            Map map = GnomanEmpire.Instance.Map;
            foreach (Vector3 dir in dirs)
            {
                MapCell targetCell = map.GetCell(Position + dir);
                if (targetCell != null && targetCell.Liquid != null)
                {
                    targetCell.Liquid.TryActivate();
                }
            }
        }

        /// <summary>
        /// Only a stable liquid is re-added to the lists, so a liquid that is already active is not
        /// added twice.
        /// </summary>
        private void TryActivate()
        {
            if (mStable == true)
            {
                mStable = false;
                GnomanEmpire.Instance.EntityManager.AddToUpdateList(this);
                GnomanEmpire.Instance.EntityManager.AddToMoveList(this);
            }
        }

        /// <summary>
        /// Share a cell should hold out of a combined amount: half of the amount plus compression.
        /// For example, a combined 1.4 with compression 1.2 gives 1.3; zero or less gives 0.
        /// </summary>
        private float CalcGoal(float newAmount)
        {
            if (newAmount <= 0)
            {
                return 0;
            }
            else
            {
                return (newAmount + mCompression) / 2;
            }
        }
    }
}
