using System.Collections.Generic;
using GameLibrary;
using System.IO;
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    /// <summary>
    /// Owns every GameEntity by ID and queues spawn, update, move and delete work so that each kind
    /// runs at a fixed point inside Update.
    /// </summary>
    public sealed class GameEntityManager
    {
        uint mNextID;
        List<GameEntity> mAddEntityList;    // Entities to be added in the next cycle
        List<GameEntity> mAddUpdateList;    // Entities in order of population for update calls
        List<GameEntity> mRemoveUpdateList; // Entities to be removed from update in next cycle
        List<GameEntity> mUpdateList;       // Entities to be updated
        List<GameEntity> mMoveList;         // Entities to be moved
        List<GameEntity> mDeleteEntityList; // Entities to be deleted in next cycle
        Dictionary<uint, GameEntity> mContainer; // Main container of all entityies. Used for easy retrieval by ID
        List<GameEntity> mSerializationFinishedCallbackList;

        public GameLibrary.HelpTopic[] HelpTopics
        {
            get { return mHelpTopics; }
        }
        GameLibrary.HelpTopic[] mHelpTopics;

        public Dictionary<uint, GameEntity> Entities
        {
            get { return mContainer; }
        }

        public GameEntityManager()
        {
            this.mNextID = 1;
            this.mAddEntityList = new List<GameEntity>();
            this.mUpdateList = new List<GameEntity>();
            this.mAddUpdateList = new List<GameEntity>();
            this.mRemoveUpdateList = new List<GameEntity>();
            this.mMoveList = new List<GameEntity>();
            this.mDeleteEntityList = new List<GameEntity>();

            this.mContainer = new Dictionary<uint, GameEntity>();

            LoadAllContent();
        }

        #region Serialization

        public GameEntityManager(BinaryReader reader)
        {
            LoadAllContent();
            // This list exists only on the load path. AddToSerializationFinishedCallback can only
            // be used between this constructor and OnSerializationComplete.
            this.mSerializationFinishedCallbackList = new List<GameEntity>();
            // The read order must match Serialize exactly: next ID, entities, then the add,
            // update, add-update, remove-update, move and delete ID lists.
            this.mNextID = reader.ReadUInt32();

            // Entities that fail IsValid, repeat an ID, or have an unknown type tag are skipped.
            // Every list below resolves IDs through Entity() and drops such IDs.
            int amount = reader.ReadInt32();

            #region Populating Entities
            this.mContainer = new Dictionary<uint, GameEntity>(amount);

            for (int i = 0; i < amount; i++)
            {

                // Each entity constructor receives this manager while it is still being built, so
                // at that point mContainer holds only the entities read so far. The update and
                // move lists are not created yet.
                GameEntity iEnt = GetDerrivedEntityFromFile(reader);

                if (iEnt != null)
                {
                    if (iEnt.IsValid())
                    {
                        if (!this.mContainer.ContainsKey(iEnt.ID))
                            this.mContainer.Add(iEnt.ID, iEnt);
                        else
                            Console.WriteLine("There was a duplicate {0}", iEnt.ID);
                    }
                }
                else
                {
                    Console.WriteLine("GameEntityManager: unable to load entity.");
                }
            }
            #endregion

            #region Populate Add Entity List
            amount = reader.ReadInt32();
            this.mAddEntityList = new List<GameEntity>(amount);
            for (int i = 0; i < amount; i++)
            {
                GameEntity e = Entity(reader.ReadUInt32());

                if (e != null)
                    mAddEntityList.Add(e);
            }
            #endregion

            #region Populate Update List

            amount = reader.ReadInt32();

            this.mUpdateList = new List<GameEntity>(amount);

            for (int i = 0; i < amount; i++)
            {
                GameEntity e = Entity(reader.ReadUInt32());

                if (e != null)
                    this.mUpdateList.Add(e);
            }
            #endregion

            #region Populate Add Update List
            amount = reader.ReadInt32();
            this.mAddUpdateList = new List<GameEntity>(amount);
            for (int i = 0; i < amount; i++)
            {
                GameEntity e = Entity(reader.ReadUInt32());

                if (e != null)
                    mAddUpdateList.Add(e);
            }
            #endregion

            #region Populate Remove Update List
            amount = reader.ReadInt32();
            this.mRemoveUpdateList = new List<GameEntity>(amount);
            for (int i = 0; i < amount; i++)
            {
                GameEntity e = Entity(reader.ReadUInt32());

                if (e != null)
                    this.mRemoveUpdateList.Add(e);
            }
            #endregion

            #region Populate Move List
            amount = reader.ReadInt32();
            this.mMoveList = new List<GameEntity>(amount);
            for (int i = 0; i < amount; i++)
            {
                GameEntity e = Entity(reader.ReadUInt32());

                if (e != null)
                    mMoveList.Add(e);
            }
            #endregion

            #region Populate Delete Entity List
            amount = reader.ReadInt32();
            this.mDeleteEntityList = new List<GameEntity>(amount);
            for (int i = 0; i < amount; i++)
            {
                GameEntity e = Entity(reader.ReadUInt32());

                if (e != null)
                    mDeleteEntityList.Add(e);
            }
            #endregion
        }
        #endregion

        #region Load/Serialize

        private void LoadAllContent()
        {
            // The help topics are loaded on both the new-game and load paths.
            mHelpTopics = GnomanEmpire.Instance.Content.Load<GameLibrary.HelpTopic[]>("Help/Help_Topics_All");
        }

        /// <summary>
        /// This function checks the incoming stream for what kind of derrived GameEntity is held,
        /// and load the proper derrived version of the entity, as we as the base GameEntity data.
        /// </summary>
        /// <param name="reader">The binary stream reader that the GameEntity info is being given from.</param>
        /// <returns>The new GameEntity of derrived type</returns>
        GameEntity GetDerrivedEntityFromFile(BinaryReader reader)
        {
            // The tag is the Int32 that Serialize writes before each entity body. An unmapped tag
            // returns null without reading the body, so every later read in the stream starts at
            // the wrong place.
            GameEntityType type = (GameEntityType)reader.ReadInt32();
            switch (type)
            {
                case GameEntityType.Base:
                    return new GameEntity(reader, this);

                case GameEntityType.Ramp:
                    return new Ramp(reader, this);
                
                case GameEntityType.Stairs:
                    return new Stairs(reader, this);
                
                case GameEntityType.Door:
                    return new Door(reader, this);
                
                case GameEntityType.Well:
                    return new Well(reader, this);

                case GameEntityType.Construction:
                    return new Construction(reader, this);

                case GameEntityType.Torch:
                    return new Torch(reader, this);

                case GameEntityType.ConstructedTerrain:
                    return new ConstructedTerrain(reader, this);

                case GameEntityType.Mechanism:
                    return new Mechanism(reader, this);

                case GameEntityType.Axle:
                    return new Axle(reader, this);

                case GameEntityType.Trap:
                    return new Trap(reader, this);

                case GameEntityType.ToggleSwitch:
                    return new ToggleSwitch(reader, this);

                case GameEntityType.FloodGate:
                    return new FloodGate(reader, this);

                case GameEntityType.Hatch:
                    return new Hatch(reader, this);

                case GameEntityType.Powersource:
                    return new Powersource(reader, this);

                case GameEntityType.Handcrank:
                    return new Handcrank(reader, this);

                case GameEntityType.SteamEngine:
                    return new SteamEngine(reader, this);

                case GameEntityType.Mineral:
                    return new Mineral(reader, this);

                case GameEntityType.Tree:
                    return new Tree(reader, this);

                case GameEntityType.Crop:
                    return new Crop(reader, this);

                case GameEntityType.Sapling:
                    return new Sapling(reader, this);

                case GameEntityType.Grass:
                    return new Grass(reader, this);

                case GameEntityType.TilledSoil:
                    return new TilledSoil(reader, this);

                case GameEntityType.Item:
                    return new Item(reader, this);

                case GameEntityType.StorageContainer:
                    return new StorageContainer(reader, this);

                case GameEntityType.ResourcePile:
                    return new ResourcePile(reader, this);

                case GameEntityType.Liquid:
                    return new Liquid(reader, this);

                case GameEntityType.Workshop:
                    return new Workshop(reader, this);

                case GameEntityType.Butchershop:
                    return new ButcherShop(reader, this);

                case GameEntityType.TinkerBench:
                    return new TinkerBench(reader, this);

                case GameEntityType.MarketStall:
                    return new MarketStall(reader, this);

                case GameEntityType.Character:
                    return new Character(reader, this);

                case GameEntityType.Merchant:
                    return new Merchant(reader, this);

                case GameEntityType.BodyPartItem:
                    return new BodyPartItem(reader, this);

                case GameEntityType.Blood:
                    return new Blood(reader, this);

                case GameEntityType.ConstructedContainer:
                    return new ConstructedContainer(reader, this);

                case GameEntityType.TrainingGrounds:
                    return new TrainingGrounds(reader, this);

                case GameEntityType.Cocoon:
                    return new Cocoon(reader, this);

                case GameEntityType.Beetle:
                    return new Beetle(reader, this);

                case GameEntityType.Zombie:
                    return new Zombie(reader, this);

                case GameEntityType.Fence:
                    return new Fence(reader, this);

                case GameEntityType.Pump:
                    return new Pump(reader, this);

                case GameEntityType.Smelter:
                    return new Smelter(reader, this);

                case GameEntityType.Trough:
                    return new Trough(reader, this);

                case GameEntityType.Mud:
                    return new Mud(reader, this);

                case GameEntityType.Prospector:
                    return new Prospector(reader, this);

                case GameEntityType.AlarmBell:
                    return new AlarmBell(reader, this);

                case GameEntityType.Ambassador:
                    return new Ambassador(reader, this);

                case GameEntityType.GoblinTunnel:
                    return new GoblinTunnel(reader, this);

                case GameEntityType.Tunneler:
                    return new Tunneler(reader, this);

                case GameEntityType.Scaffolding:
                    return new Scaffolding(reader, this);

                case GameEntityType.Golem:
                    return new Golem(reader, this);

                case GameEntityType.Automaton:
                    return new Automaton(reader, this);

                case GameEntityType.AutomatonCore:
                    return new AutomatonCore(reader, this);

                default:
                    return null;
            }
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(this.mNextID);

            writer.Write(mContainer.Count);
            foreach (KeyValuePair<uint, GameEntity> iEnt in mContainer)
            {
                // The type tag must come first so GetDerrivedEntityFromFile can choose the
                // constructor before reading the body.
                writer.Write(iEnt.Value.TypeID());
                iEnt.Value.Serialize(writer);
            }


            // Queues are saved as IDs only. Each ID must also be a key in mContainer, or loading
            // cannot resolve it.
            writer.Write(this.mAddEntityList.Count);
            foreach (GameEntity ent in this.mAddEntityList)
            {
                writer.Write(ent.ID);
            }


            writer.Write(this.mUpdateList.Count);
            foreach (GameEntity ent in this.mUpdateList)
            {
                writer.Write(ent.ID);
            }

            writer.Write(this.mAddUpdateList.Count);
            foreach (GameEntity ent in this.mAddUpdateList)
            {
                writer.Write(ent.ID);
            }

            writer.Write(this.mRemoveUpdateList.Count);
            foreach (GameEntity ent in this.mRemoveUpdateList)
            {
                writer.Write(ent.ID);
            }

            writer.Write(this.mMoveList.Count);
            foreach (GameEntity ent in this.mMoveList)
            {
                writer.Write(ent.ID);
            }

            writer.Write(this.mDeleteEntityList.Count);
            foreach (GameEntity ent in this.mDeleteEntityList)
            {
                writer.Write(ent.ID);
            }

        }

        /// <summary>
        /// Call this once, after loading finishes and every entity has been created. The list is
        /// set to null afterward, so a second call or a later AddToSerializationFinishedCallback
        /// throws NullReferenceException.
        /// </summary>
        public void OnSerializationComplete()
        {
            foreach (GameEntity e in mSerializationFinishedCallbackList)
            {
                e.OnSerializationComplete();
            }

            this.mSerializationFinishedCallbackList.Clear();
            this.mSerializationFinishedCallbackList = null;
        }
        #endregion

        #region Inherited Methods

        /// <summary>
        /// The order matters. New entities spawn before the update list absorbs pending additions,
        /// so an entity spawned last tick first updates this tick. Moves follow updates so they see
        /// this tick's changes. Removals and deletions run last, so nothing is dropped mid-sweep.
        /// </summary>
        public void Update(float dt)
        {
            // Do not merge this with UpdateUpdateList. OnSpawn may queue more additions, which
            // UpdateUpdateList then picks up in the same tick.
            AddEntities(); // Entities should ONLY be added, no update calls on new ones from new adds
            UpdateUpdateList();
            UpdateEntities(dt);
            MoveEntities();
            RemoveUpdateEntities();
            DeleteEntities();
        }

        #endregion

        #region Entity Methods

        /// <summary>
        /// Adds an entity to the container.
        /// NOTE, this prepends ID, and delays adding until update(), so any new entity is not active until the update call.
        /// </summary>
        /// <param name="gameEnt">Reference to an GameEntity you wish to add to the game. It will be given an unique ID.</param>
        public void SpawnEntity(GameEntity gameEnt)
        {
            uint id;
            // IDs advance in steps of two, so starting from 1 every handed-out ID is odd (1, 3, 5,
            // ...). The post-increment form stores the old value in id before mNextID moves on.
            this.mNextID = (id = this.mNextID) + 2;
            // Dictionary.Add throws ArgumentException if the ID is already present, for example
            // after mNextID is restored lower than an existing key.
            this.mContainer.Add(id, gameEnt);
            gameEnt.ID = id;

            // The entity is already in mContainer and can be found by ID now. OnSpawn runs only at
            // the start of the next Update.
            this.mAddEntityList.Add(gameEnt);
        }

        /// <summary>
        /// Adds an entity to the container immediately, with no update to it.
        /// NOTE, you run the risk on placing an item where collisions with other objects may occur.
        /// </summary>
        /// <param name="gameEnt">Reference to an GameEntity you wish to add to the game. It will be given an unique ID.</param>
        public void SpawnEntityImmediate(GameEntity gameEnt)
        {
            uint id;
            // Same stepping as SpawnEntity. Both spawn paths must keep the same step so IDs from
            // either path never collide.
            this.mNextID = (id = this.mNextID) + 2;
            this.mContainer.Add(id, gameEnt);
            gameEnt.ID = id;

            // OnSpawn runs right away, before the current sweep finishes.
            this.AddEntity(gameEnt);
        }

        /// <summary>
        /// Adds an entity to the update list. This can be added to at almost anytime, and gets added to a temporary holder during the update sweep.
        /// </summary>
        /// <param name="gameEnt"></param>
        public void AddToUpdateList(GameEntity gameEnt)
        {
            // The entity joins mUpdateList only at the next UpdateUpdateList, so it is never
            // updated in the tick it was queued.
            if (!this.mAddUpdateList.Contains(gameEnt))
                this.mAddUpdateList.Add(gameEnt);
        }

        /// <summary>
        /// Removes the entity from update list.
        /// </summary>
        /// <param name="gameEnt"></param>
        public void RemoveFromUpdateList(GameEntity gameEnt)
        {
            // The entity stays in mUpdateList and keeps updating until RemoveUpdateEntities runs
            // at the end of the tick.
            if (!this.mRemoveUpdateList.Contains(gameEnt))
                this.mRemoveUpdateList.Add(gameEnt);
        }

        /// <summary>
        /// Adds an entity to the move list. This can be added to at almost anytime, and gets added to a temporary holder during the update sweep.
        /// </summary>
        /// <param name="gameEnt"></param>
        public void AddToMoveList(GameEntity gameEnt)
        {
            if (!this.mMoveList.Contains(gameEnt))
                this.mMoveList.Add(gameEnt);
        }

        /// <summary>
        /// Removes the entity from move list
        /// </summary>
        /// <param name="gameEnt"></param>
        public void RemoveFromMoveList(GameEntity gameEnt)
        {
            this.mMoveList.Remove(gameEnt);
        }

        public void AddToSerializationFinishedCallback(GameEntity gameEnt)
        {
            this.mSerializationFinishedCallbackList.Add(gameEnt);
        }

        /// <summary>
        /// Deletes the entity from the game. Note that deletes happen at the end of each update, in batches.
        /// </summary>
        /// <param name="gameEnt"></param>
        public void DeleteEntity(GameEntity gameEnt)
        {
            // The Contains check makes repeat deletes in one tick a no-op, so PrepareForDeletion
            // runs only once. The entity is dropped from pending update additions so it cannot
            // join mUpdateList after deletion.
            if (!this.mDeleteEntityList.Contains(gameEnt))
            {
                gameEnt.PrepareForDeletion(true);
                this.mDeleteEntityList.Add(gameEnt);

                this.mAddUpdateList.Remove(gameEnt);
            }
        }

        /// <summary>
        /// Deletes the entity from the game immediately. It does not wait for an update call, and is not advised where collisions with other entities may come up.
        /// </summary>
        /// <param name="gameEnt"></param>
        public void DeleteEntityImmediate(GameEntity gameEnt)
        {
            // An entity already queued for batched deletion is left to that batch, so it is not
            // removed twice.
            if (!this.mDeleteEntityList.Contains(gameEnt))
            {
                gameEnt.PrepareForDeletion(true);
                this.RemoveEntity(gameEnt);
            }
        }

        /// <summary>
        /// Find an entity from the global container.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public GameEntity Entity(uint id)
        {
            // Returns null for an ID that is unknown or already removed.
            GameEntity ent = null;
            this.mContainer.TryGetValue(id, out ent);
            return ent;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Adds any entities waiting to be added into the update containers
        /// </summary>
        private void AddEntities()
        {
            // The list is copied and cleared before OnSpawn runs. Spawns triggered from OnSpawn
            // then go into the fresh list for the next tick, instead of changing the collection
            // being enumerated.
            List<GameEntity> addCopy = new List<GameEntity>(this.mAddEntityList);
            this.mAddEntityList.Clear();

            foreach (GameEntity e in addCopy)
                // Added this way since add can be delayed until the end of the gameloop
                AddEntity(e);
        }

        /// <summary>
        /// Updates to all entities in the game. Most updates will mean all other entities get checked for.
        /// </summary>
        private void UpdateEntities(float dt)
        {
            // mUpdateList must not change during this loop. Calls from Update to AddToUpdateList
            // or RemoveFromUpdateList only queue changes, and those are applied by
            // UpdateUpdateList and RemoveUpdateEntities.
            foreach (GameEntity ent in this.mUpdateList)
            {
                if (ent.IsValid()) // Object survived adding etc.
                    ent.Update(dt);
            }
        }

        /// <summary>
        /// Moves all entities that moved during update, doing redraws if something new is uncovered.
        /// </summary>
        private void MoveEntities()
        {
            // Move() must not call RemoveFromMoveList directly while this loop runs, because that
            // changes the list during enumeration. Entities stay in the move list across ticks
            // until something removes them.
            foreach (GameEntity ent in this.mMoveList)
            {
                ent.Move();
            }
        }
        /// <summary>
        /// Adds any newly added entities to the update list.
        /// </summary>
        private void UpdateUpdateList()
        {
            // The Contains check keeps each entity in the update list at most once. It is a linear
            // scan, so this costs O(n*m).
            foreach (GameEntity ent in this.mAddUpdateList)
            {
                if (!this.mUpdateList.Contains(ent))
                    this.mUpdateList.Add(ent);
            }

            this.mAddUpdateList.Clear();
        }

        /// <summary>
        /// Removes any entities that are removed from the update list.
        /// </summary>
        private void RemoveUpdateEntities()
        {
            foreach (GameEntity ent in this.mRemoveUpdateList)
            {
                this.mUpdateList.Remove(ent);
            }

            this.mRemoveUpdateList.Clear();
        }

        /// <summary>
        /// Removes any entities that are in the mDeleteEntityList queue.
        /// </summary>
        private void DeleteEntities()
        {
            Map map = GnomanEmpire.Instance.Map;

            // RemoveEntity only queues update-list removal, and RemoveUpdateEntities has already
            // run this tick. A deleted entity therefore leaves mUpdateList during the next tick's
            // RemoveUpdateEntities, and UpdateEntities skips it through IsValid in the meantime.
            foreach (GameEntity ent in this.mDeleteEntityList)
            {
                RemoveEntity(ent);
            }

            // Empty this list now that our deletions have finished
            this.mDeleteEntityList.Clear();
        }

        /// <summary>
        /// Add an entity to all neccessary places
        /// </summary>
        /// <param name="ent"></param>
        private void AddEntity(GameEntity ent)
        {
            ent.OnSpawn();
        }

        /// <summary>
        /// Removes an entity from the game, removing all references to it.
        /// </summary>
        /// <param name="ent"></param>
        private void RemoveEntity(GameEntity ent)
        {
            // Removing from mContainer first makes Entity(id) return null before OnDelete runs.
            this.mContainer.Remove(ent.ID); // Main removal
            RemoveFromUpdateList(ent);
            this.mMoveList.Remove(ent);
            this.mAddUpdateList.Remove(ent);
            this.mAddEntityList.Remove(ent);

            ent.OnDelete();
        }

        #endregion

        #region Static Methods

        public void ClearAll()
        {
            // Passing false skips visible deletion effects. OnDelete is not called, and entities
            // are not taken out of any other structures.
            foreach (KeyValuePair<uint, GameEntity> kvp in this.mContainer)
                kvp.Value.PrepareForDeletion(false); // Clear all, no sprites should appear

            this.mContainer.Clear();

            this.mAddEntityList.Clear();

            this.mAddUpdateList.Clear();
            this.mUpdateList.Clear();
            this.mRemoveUpdateList.Clear();
            this.mMoveList.Clear();
            this.mDeleteEntityList.Clear();

            // This resets ID assignment to match the constructor, so IDs restart at 1, 3, 5, ...
            this.mNextID = 1;
        }
        #endregion

        #region Draw functions

        public void DrawObjectIsoTile(SpriteBatch spriteBatch, SpriteDef tileDef, Vector2 pos,
            Color color, SpriteEffects spriteEffect, float rotation = 0.0f)
        {
            // A horizontal flip mirrors the X offset too, so the sprite stays on the same side of
            // its anchor.
            Vector2 offset = tileDef.Offset;
            if (spriteEffect == SpriteEffects.FlipHorizontally)
            {
                offset.X = -offset.X;
            }

            spriteBatch.Draw(GnomanEmpire.Instance.Map.TileSet.mTexture,
                pos + offset,
                tileDef.SourceRectangle, color,
                rotation,
                new Vector2((int)(tileDef.SourceRectangle.Width * 0.5f), (int)(tileDef.SourceRectangle.Height * .5f)),
                1.0f,
                spriteEffect,
                0);
        }

        public void DrawObjectIsoTile(SpriteBatch spriteBatch, SpriteDef tileDef, Vector2 pos,
            Color color)
        {
            // Uses the flip stored in the sprite definition, with no rotation.
            DrawObjectIsoTile(spriteBatch, tileDef, pos, color, tileDef.SpriteEffect, 0.0f);
        }
        #endregion

        #region Liquids
		public void SettleLiquids()
		{
            // This is a fixed step of roughly one 60 Hz frame. Liquids settle as if that much time
            // passed on each pass.
            float dt = 0.016f;
            int liquidCount = 128;
            // Each pass counts liquids starting from 2, so passes repeat until no more than 18
            // liquid entities are still on the update list. With 128 the first test always passes,
            // so at least one pass runs. If liquids never leave the update list, this never
            // returns.
            while (liquidCount > 20)
            {
                // Runs the same add, update-list, move, remove and delete phases as Update, but
                // only Liquid entities get Update calls. Other entities wait until normal ticks
                // resume.
                AddEntities();
                UpdateUpdateList();
                liquidCount = 2;
                foreach (GameEntity e in this.mUpdateList)
                {
                    if (e is Liquid && e.IsValid())
                    {
                        liquidCount++;
                        e.Update(dt);
                    }
                }
                MoveEntities();
                RemoveUpdateEntities();
                DeleteEntities();
            }
		}
        #endregion
    }
}
