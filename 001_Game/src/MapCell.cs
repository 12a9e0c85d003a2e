using Game;
using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;

namespace Game
{
    public sealed class MapCell
    {
        /// <summary>
        /// Index of the material used for the wall
        /// </summary>
        private int wallMaterial;

        /// <summary>
        /// Index of the material used for the floor
        /// </summary>
        private int floorMaterial;

        /// <summary>
        /// Embedded entity, usually a construction
        /// </summary>
        private GameEntity embeddedWall;

        /// <summary>
        /// Embedded object; usually a rug
        /// </summary>
        private GameEntity embeddedFloor;

        /// <summary>
        /// Connecting axle segment
        /// </summary>
        private Axle axle;

        /// <summary>
        /// All entities in the cell that are not part of the terrain
        /// </summary>
        private List<GameEntity> objects;

        /// <summary>
        /// All characters currently in the cell
        /// </summary>
        private List<Character> characters;

        /// <summary>
        /// Ramp attached to the cell
        /// </summary>
        private Ramp ramp;

        /// <summary>
        /// The Liquid sitting in the cell
        /// </summary>
        private Liquid liquid;

        /// <summary>
        /// The Designation that is attached to this cell via the designation manager on the map
        /// </summary>
        private Designation designation;

        private NavGraphNode navGraphNode;

        private Job proposedJob;

        /// <summary>
        /// Whether the cell is visible to the player
        /// </summary>
        private bool isVisible;

        /// <summary>
        /// Whether the cell has been drawn
        /// </summary>
        private bool hasBeenDrawn;

        /// <summary>
        /// Actual light level that is used for rendering.
        /// Values above 0 are lit, below are darkness - darker by the amount given.
        /// </summary>
        public float LightLevel;

        /// <summary>
        /// Visibility offset that is added to the light level of the cell.
        /// </summary>
        public float Visibility;

        /// <summary>
        /// True if part of the top layer of tiles
        /// </summary>
        public bool Outside;

        /// <summary>
        /// MapCell constructor
        /// </summary>
        /// <param name="type">String representation of a material type to use for both floor and walls</param>
        public MapCell(string type)
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            this.wallMaterial = gameDefs.IndexOfMaterial(type);
            this.floorMaterial = gameDefs.IndexOfMaterial(type);
            this.embeddedWall = null;
            this.embeddedFloor = null;
            this.axle = null;
            this.objects = new List<GameEntity>();
            this.characters = new List<Character>();
            this.ramp = null;
            this.liquid = null;
            this.isVisible = false;
            this.LightLevel = 0f;
            this.Visibility = 0f;
            this.Outside = true;
            this.designation = null;
        }

        /// <summary>
        /// MapCell constructor
        /// </summary>
        /// <param name="reader">Binary reader stream that contains the data for constructing a MapCell</param>
        public MapCell(BinaryReader reader)
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            // The read order must match Serialize field for field. Save versions below 40 stored
            // materials as an int enum value, which is turned into its name and then into an
            // index. Later versions store the material name as a string.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 40u)
            {
                this.wallMaterial = gameDefs.IndexOfMaterial(((Material)reader.ReadInt32()).ToString());
            }
            else
            {
                this.wallMaterial = gameDefs.IndexOfMaterial(reader.ReadString());
            }
            // Save versions below 21 carry an extra byte after each material. It is read only to
            // keep the stream aligned and then discarded.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 21u)
            {
                reader.ReadByte();
            }
            if (GnomanEmpire.Instance.LoadingSaveVersion < 40u)
            {
                this.floorMaterial = gameDefs.IndexOfMaterial(((Material)reader.ReadInt32()).ToString());
            }
            else
            {
                this.floorMaterial = gameDefs.IndexOfMaterial(reader.ReadString());
            }
            if (GnomanEmpire.Instance.LoadingSaveVersion < 21u)
            {
                reader.ReadByte();
            }
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            // Entity references are stored as IDs, and Serialize writes 0 for "none". Every entity
            // must therefore already be registered with the entity manager before cells are
            // loaded.
            this.embeddedWall = entityManager.Entity(reader.ReadUInt32());
            this.embeddedFloor = entityManager.Entity(reader.ReadUInt32());
            // A plain "as" cast means an ID that resolves to something other than an Axle loads as
            // no axle. The same applies to the ramp and liquid reads below.
            this.axle = (entityManager.Entity(reader.ReadUInt32()) as Axle);
            int count = reader.ReadInt32();
            this.objects = new List<GameEntity>(count);
            // Every object ID must be consumed even when the lookup fails, or the stream would go
            // out of step. Unresolved objects are simply left out of the list.
            for (int i = 0; i < count; i++)
            {
                GameEntity gameEntity = entityManager.Entity(reader.ReadUInt32());
                if (gameEntity != null)
                {
                    this.objects.Add(gameEntity);
                }
            }
            count = reader.ReadInt32();
            this.characters = new List<Character>(count);
            for (int j = 0; j < count; j++)
            {
                // Unlike the objects loop, there is no null filter here, so an unresolved
                // character ID adds a null entry to the list.
                this.characters.Add(entityManager.Entity(reader.ReadUInt32()) as Character);
            }
            this.ramp = (entityManager.Entity(reader.ReadUInt32()) as Ramp);
            this.liquid = (entityManager.Entity(reader.ReadUInt32()) as Liquid);
            // The nav graph node and the designation are not stored with the cell. They are
            // attached again after loading.
            this.navGraphNode = null;
            this.isVisible = reader.ReadBoolean();
            this.Outside = reader.ReadBoolean();
            this.designation = null;
        }

        /// <summary>
        /// Wall ID property
        /// </summary>
        public int Wall
        {
            get
            {
                return this.wallMaterial;
            }
            set
            {
                this.wallMaterial = value;
            }
        }

        /// <summary>
        /// Floor ID property
        /// </summary>
        public int Floor
        {
            get
            {
                return this.floorMaterial;
            }
            set
            {
                this.floorMaterial = value;
            }
        }

        /// <summary>
        /// An embedded wall is usually a construction
        /// </summary>
        public GameEntity EmbeddedWall
        {
            get
            {
                return this.embeddedWall;
            }
            set
            {
                this.embeddedWall = value;
            }
        }

        /// <summary>
        /// An embedded floor is usually a rug
        /// </summary>
        public GameEntity EmbeddedFloor
        {
            get
            {
                return this.embeddedFloor;
            }
            set
            {
                this.embeddedFloor = value;
            }
        }

        /// <summary>
        ///Cell level that the axle segment connects to
        /// </summary>
        public Axle Axle
        {
            get
            {
                return this.axle;
            }
            set
            {
                this.axle = value;
            }
        }

        /// <summary>
        /// All entities in the cell that are not part of the terrain
        /// </summary>
        public List<GameEntity> Objects
        {
            get
            {
                return this.objects;
            }
        }

        /// <summary>
        /// All characters currently in the cell
        /// </summary>
        public List<Character> Characters
        {
            get
            {
                return this.characters;
            }
        }

        /// <summary>
        /// Ramp attached to the cell
        /// </summary>
        public Ramp Ramp
        {
            get
            {
                return this.ramp;
            }
        }

        /// <summary>
        /// Constant reference to the cell's liquid
        /// </summary>
        public Liquid Liquid
        {
            get
            {
                return this.liquid;
            }
        }

        /// <summary>
        /// Reference to the designation attached to this cell
        /// </summary>
        public Designation Designation
        {
            get
            {
                return this.designation;
            }
            set
            {
                this.designation = value;
            }
        }

        /// <summary>
        /// Reference to the Nav Graph Node attached to this cell
        /// </summary>
        public NavGraphNode NavGraphNode
        {
            get
            {
                return this.navGraphNode;
            }
            set
            {
                this.navGraphNode = value;
            }
        }

        /// <summary>
        /// The job proposed for this cell
        /// </summary>
        public Job ProposedJob
        {
            get
            {
                return this.proposedJob;
            }
            set
            {
                this.proposedJob = value;
            }
        }

        /// <summary>
        /// Whether the cell has been seen by the player already
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }
            set
            {
                this.isVisible = value;
            }
        }

        /// <summary>
        /// Whether the cell has been drawn
        /// </summary>
        public bool HasBeenDrawn
        {
            get
            {
                return this.hasBeenDrawn;
            }
            set
            {
                this.hasBeenDrawn = value;
            }
        }

        /// <summary>
        /// Saves the MapCell to a binary stream
        /// </summary>
        /// <param name="writer">BinaryWriter stream to save to</param>
        public void Serialize(BinaryWriter writer)
        {
            // Materials are written by name rather than by index, so saves do not depend on the
            // order of the material definitions.
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            writer.Write(gameDefs.MaterialFromIndex(this.wallMaterial));
            writer.Write(gameDefs.MaterialFromIndex(this.floorMaterial));
            if (this.embeddedWall != null)
            {
                writer.Write(this.embeddedWall.ID);
            }
            else
            {
                // An ID of 0 stands for "no entity", which is why the loader's lookups for 0 are
                // expected to come back as nothing.
                writer.Write(0u);
            }
            if (this.embeddedFloor != null)
            {
                writer.Write(this.embeddedFloor.ID);
            }
            else
            {
                writer.Write(0u);
            }
            if (this.axle != null)
            {
                writer.Write(this.axle.ID);
            }
            else
            {
                writer.Write(0u);
            }
            writer.Write(this.objects.Count);
            foreach (GameEntity entity in this.objects)
            {
                writer.Write(entity.ID);
            }
            writer.Write(this.characters.Count);
            foreach (Character character in this.characters)
            {
                writer.Write(character.ID);
            }
            if (this.ramp != null)
            {
                writer.Write(this.ramp.ID);
            }
            else
            {
                writer.Write(0u);
            }
            if (this.liquid != null)
            {
                writer.Write(this.liquid.ID);
            }
            else
            {
                writer.Write(0u);
            }
            // No node data is written to the cell stream here. The node is only given an ID at
            // this point in the save.
            if (this.navGraphNode != null)
            {
                this.navGraphNode.AssignID();
            }
            writer.Write(this.isVisible);
            writer.Write(this.Outside);
        }

        /// <summary>
        /// Get MapCell wall material ID
        /// </summary>
        /// <returns>wall material ID</returns>
        public string GetWallMaterialID()
        {
            return GnomanEmpire.Instance.GameDefs.MaterialFromIndex(this.wallMaterial);
        }

        /// <summary>
        /// Get MapCell Floor material ID
        /// </summary>
        /// <returns>Floor material ID</returns>
        public string GetFloorMaterialID()
        {
            return GnomanEmpire.Instance.GameDefs.MaterialFromIndex(this.floorMaterial);
        }

        /// <summary>
        /// Sets the MapCell wall values from the material ID
        /// </summary>
        /// <param name="id">Material ID</param>
        public void SetWallFromMaterialID(string id)
        {
            this.wallMaterial = GnomanEmpire.Instance.GameDefs.IndexOfMaterial(id);
        }

        /// <summary>
        /// Set MapCell Floor from material ID
        /// </summary>
        /// <param name="id">Material ID</param>
        public void SetFloorFromMaterialID(string id)
        {
            this.floorMaterial = GnomanEmpire.Instance.GameDefs.IndexOfMaterial(id);
        }

        /// <summary>
        /// Set both MapCell wall and floor to same type
        /// </summary>
        /// <param name="type">Index into materials array</param>
        public void SetWallFloor(int type)
        {
            this.wallMaterial = type;
            this.floorMaterial = type;
        }

        /// <summary>
        /// Returns the ID of the most significant material, floor or wall.
        /// </summary>
        public string TerrainPropertyIndex()
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            // A wall that is not air takes precedence. The floor material is reported only when
            // the wall slot is air.
            if (this.wallMaterial != gameDefs.IndexOfMaterial(gameDefs.TerrainSettings.AirMaterialID))
            {
                return gameDefs.MaterialFromIndex(this.wallMaterial);
            }
            return gameDefs.MaterialFromIndex(this.floorMaterial);
        }

        /// <summary>
        /// Checks whether the cell is empty inside and outside
        /// </summary>
        public bool IsAir()
        {
            return !this.HasWall() && !this.HasFloor();
        }

        /// <summary>
        /// Checks whether there is a wall either embedded or terrain
        /// </summary>
        public bool HasWall()
        {
            return this.HasNaturalWall() || this.HasEmbeddedWall();
        }

        /// <summary>
        /// Checks whether there is a floor either embedded or terrain
        /// </summary>
        public bool HasFloor()
        {
            // Grass on top of a ramp is an embedded floor, but it does not count as a floor.
            return this.HasNaturalFloor() || (this.HasEmbeddedFloor() && !this.HasGrassRampTop());
        }

        /// <summary>
        /// Checks whether there is a terrain wall
        /// </summary>
        public bool HasNaturalWall()
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            return this.wallMaterial != gameDefs.IndexOfMaterial(gameDefs.TerrainSettings.AirMaterialID);
        }

        /// <summary>
        /// Checks whether there is a terrain floor
        /// </summary>
        public bool HasNaturalFloor()
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            return this.floorMaterial != gameDefs.IndexOfMaterial(gameDefs.TerrainSettings.AirMaterialID);
        }

        /// <summary>
        /// Checks whether there is an embedded Construction in the wall position
        /// </summary>
        public bool HasEmbeddedWall()
        {
            return this.embeddedWall != null;
        }

        /// <summary>
        /// Checks whether there is an embedded Construction in the floor position
        /// </summary>
        public bool HasEmbeddedFloor()
        {
            return this.embeddedFloor != null;
        }

        /// <summary>
        /// Returns true if there is an axle segment connecting this level to another
        /// </summary>
        public bool HasAxle()
        {
            return this.axle != null;
        }

        /// <summary>
        /// Checks whether the cell holds grass on the top of a ramp
        /// </summary>
        public bool HasGrassRampTop()
        {
            // A ramp's Cell() is the cell the ramp stands in. When this cell references a ramp
            // that stands elsewhere, this cell is that ramp's top.
            return this.embeddedFloor is Grass && this.ramp != null && this.ramp.Cell() != this;
        }

        /// <summary>
        /// Checks if the cell has a designation (room/stockpile/etc.)
        /// </summary>
        public bool HasDesignation()
        {
            return this.designation != null;
        }

        /// <summary>
        /// Returns whether it is the part of the cell that the ramp occupies, not its top
        /// </summary>
        public bool HasRamp()
        {
            return this.ramp != null && this.ramp.Cell() == this;
        }

        /// <summary>
        /// Returns whether it is the top part of the cell that the ramp occupies
        /// </summary>
        public bool HasRampTop()
        {
            return this.ramp != null && this.ramp.Cell() != this;
        }

        /// <summary>
        /// Returns whether stairs are embedded in the cells wall
        /// </summary>
        public bool HasStairs()
        {
            // The stairs count only in the cell the stairs entity reports as its own. GetStairs
            // below has no such check.
            return this.embeddedWall is Stairs && this.embeddedWall.Cell() == this;
        }

        /// <summary>
        /// Returns the stairs object if one has been embedded
        /// </summary>
        /// <returns>stairs in this cell</returns>
        public Stairs GetStairs()
        {
            return this.embeddedWall as Stairs;
        }

        /// <summary>
        /// Checks whether the cell blocks walking
        /// </summary>
        public bool BlocksMovement()
        {
            if (this.HasNaturalWall())
            {
                return true;
            }
            if (this.HasEmbeddedWall())
            {
                Construction construction = this.embeddedWall as Construction;
                // An embedded wall blocks walking unless it is a Construction flagged Passable.
                // Embedded entities that are not Constructions always block.
                if (construction != null && construction.Properties.HasFlag(ConstructionProperty.Walkable))
                {
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks whether the cell blocks line of sight horizontally
        /// </summary>
        public bool BlocksLOS()
        {
            if (this.HasNaturalWall())
            {
                return true;
            }
            if (this.HasEmbeddedWall())
            {
                Construction construction = this.embeddedWall as Construction;
                // Hatches never block horizontal sight, even when flagged BlockLOS.
                if (construction != null && construction.Properties.HasFlag(ConstructionProperty.BlocksLOS) && !(construction is Hatch))
                {
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks whether the cell blocks line of sight vertically
        /// </summary>
        public bool BlocksVerticalLOS()
        {
            if (this.BlocksLOS())
            {
                return true;
            }
            // Axles block vertical sight only while they are being shown on the map.
            if (this.HasAxle() && GnomanEmpire.Instance.Map.ShowAxles)
            {
                return true;
            }
            if (this.HasNaturalFloor())
            {
                return true;
            }
            if (this.HasEmbeddedFloor())
            {
                if (this.HasGrassRampTop())
                {
                    return true;
                }
                Construction construction = this.embeddedFloor as Construction;
                // This returns true exactly when the embedded floor is a Construction flagged
                // Passable. Any other embedded floor lets sight through vertically.
                return construction != null && construction.Properties.HasFlag(ConstructionProperty.Walkable);
            }
            return false;
        }

        /// <summary>
        /// Checks whether the cell can hold a horizontal construction
        /// </summary>
        public bool HasSupport()
        {
            if (this.HasNaturalWall())
            {
                return true;
            }
            if (!this.HasEmbeddedWall())
            {
                return false;
            }
            // Beyond natural walls, only a ConstructedTerrain embedded in the wall slot gives
            // support. Other embedded walls do not.
            ConstructedTerrain constructedTerrain = this.embeddedWall as ConstructedTerrain;
            return constructedTerrain != null;
        }

        /// <summary>
        /// Sets the embedded wall of the cell
        /// </summary>
        /// <param name="ent">entity to set embedded wall to</param>
        public void SetInWall(GameEntity ent)
        {
            this.embeddedWall = ent;
        }

        /// <summary>
        /// Sets the embedded floor of the cell
        /// </summary>
        /// <param name="ent">entity to set embedded floor to</param>
        public void SetInFloor(GameEntity ent)
        {
            this.embeddedFloor = ent;
        }

        /// <summary>
        /// Adds an entity to the cell
        /// </summary>
        /// <param name="ent">Entity to add</param>
        public void AddObject(GameEntity ent)
        {
            this.objects.Add(ent);
        }

        /// <summary>
        /// Adds blood to the cell, which has top draw priority
        /// </summary>
        /// <param name="ent">Blood to add</param>
        public void AddBlood(GameEntity ent)
        {
            // Blood always goes to index 0. HasBlood looks only at that index, and objects are
            // drawn in list order.
            this.objects.Insert(0, ent);
        }

        /// <summary>
        /// Returns whether the cell containers a pool of blood
        /// </summary>
        public bool HasBlood()
        {
            return this.objects.Count > 0 && this.objects[0] is Blood;
        }

        /// <summary>
        /// Removes an entitiy from the cell
        /// </summary>
        /// <param name="ent">entity to remove</param>
        public void RemoveObject(GameEntity ent)
        {
            // Removing an object that is not in the list does nothing.
            this.objects.Remove(ent);
        }

        /// <summary>
        /// Adds a character to the cell
        /// </summary>
        /// <param name="character">New character to add</param>
        public void AddCharacter(Character character)
        {
            this.characters.Add(character);
            if (this.embeddedWall != null)
            {
                ToggleSwitch toggleSwitch = this.EmbeddedWall as ToggleSwitch;
                // A switch reacts only to the first character entering, so a second character does
                // not engage it again. The early return means a switch cell never reaches the trap
                // check, whatever the character count.
                if (toggleSwitch != null && this.characters.Count == 1)
                {
                    MechanismDef mechanismDef = GnomanEmpire.Instance.GameDefs.MechanismDef(toggleSwitch.MechanismID);
                    if (mechanismDef.PressureSwitch)
                    {
                        toggleSwitch.Engage();
                        GnomanEmpire.Instance.AudioManager.FireSFXEvent3D("mechanism_trip", character.Position);
                    }
                    return;
                }
                Trap trap = this.EmbeddedWall as Trap;
                if (trap != null)
                {
                    trap.Trigger(character);
                }
            }
        }

        /// <summary>
        /// Removes a character from the cell
        /// </summary>
        /// <param name="character">Character to remove</param>
        public void RemoveCharacter(Character character)
        {
            this.characters.Remove(character);
            // A pressure switch disengages only once the last character has left. This matches the
            // first-arrival rule in AddCharacter.
            if (this.characters.Count == 0 && this.embeddedWall != null)
            {
                ToggleSwitch toggleSwitch = this.EmbeddedWall as ToggleSwitch;
                if (toggleSwitch != null)
                {
                    MechanismDef mechanismDef = GnomanEmpire.Instance.GameDefs.MechanismDef(toggleSwitch.MechanismID);
                    if (mechanismDef.PressureSwitch)
                    {
                        toggleSwitch.Disengage();
                    }
                }
            }
        }

        /// <summary>
        /// Adds a ramp to the cell
        /// </summary>
        /// <param name="ramp">Ramp to add</param>
        public void AddRamp(Ramp ramp)
        {
            this.ramp = ramp;
        }

        /// <summary>
        /// Removes a Ramp from the cell
        /// </summary>
        public void RemoveRamp()
        {
            this.ramp = null;
        }

        /// <summary>
        /// Adds a liquid to the cell
        /// </summary>
        /// <param name="liquid">Liquid to add</param>
        public void AddLiquid(Liquid liquid)
        {
            // An invalid or null liquid is only logged. It is still assigned to the cell.
            if (liquid == null || !liquid.IsValid())
            {
                Console.WriteLine("Null liquid being added!");
            }
            this.liquid = liquid;
        }

        /// <summary>
        /// Removes liquid from the cell
        /// </summary>
        public void RemoveLiquid()
        {
            this.liquid = null;
        }

        /// <summary>
        /// Checks whether the cell currently has too much liquid to support air
        /// </summary>
        public bool WillSuffocate()
        {
            // The liquid amount is compared as a float against the suffocation threshold, and the
            // comparison is strictly greater than.
            return this.liquid != null && this.liquid.Amount > GameDefs.SUFFOCATION_THRESHOLD;
        }

        /// <summary>
        /// Checks whether the cell has lava on it
        /// </summary>
        public bool HasLava()
        {
            return this.liquid != null && this.liquid.MaterialID == GnomanEmpire.Instance.GameDefs.TerrainSettings.LavaMaterialID;
        }

        /// <summary>
        /// Returns whether there are any non-terrain things to draw
        /// </summary>
        public bool HasStuffToDraw()
        {
            return this.ramp != null || this.objects.Count > 0 || this.characters.Count > 0 || this.liquid != null || this.proposedJob != null || this.HasEmbeddedWall() || this.HasEmbeddedFloor() || this.HasAxle();
        }

        /// <summary>
        /// Iterates through the cells's objects and draws them
        /// </summary>
        /// <param name="spriteBatch">spritebatch to draw with</param>
        /// <param name="position">Cell position to draw this cell at</param>
        /// <param name="pos">Screen position of upper midpoint of tile</param>
        public void DrawObjects(SpriteBatch spriteBatch, Vector3 position, Vector2 pos)
        {
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            bool showAll = false;
            // The parts of the cell that are not visible are skipped, but a proposed job is always
            // drawn below, even on cells the player has not seen.
            if (this.IsVisible || showAll)
            {
                GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
                Map map = GnomanEmpire.Instance.Map;
                // An embedded floor is hidden under a natural wall, and also when a shown axle
                // occupies the cell.
                if (!this.HasNaturalWall() && this.embeddedFloor != null && (!map.ShowAxles || !this.HasAxle()))
                {
                    this.embeddedFloor.Draw(spriteBatch, position);
                }
                if (this.HasNaturalWall() || this.HasNaturalFloor())
                {
                    map.DrawBorders(spriteBatch, (int)position.X, (int)position.Y, (int)position.Z, pos, this.HasNaturalWall());
                }
                if (this.ramp != null)
                {
                    this.ramp.Draw(spriteBatch, position);
                }
                if (this.HasDesignation())
                {
                    this.designation.Draw(spriteBatch, position, this.LightLevel);
                }
                // This darkness marker goes on open cells where the effective light is too low to
                // see enemies.
                if (map.ShowDarkness && !this.AreEnemiesVisible() && !this.BlocksLOS())
                {
                    TerrainSettings terrainSettings = gameDefs.TerrainSettings;
                    Vector2 screenPos = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(position);
                    entityManager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(terrainSettings.DarknessIndicatorSpriteID), screenPos, terrainSettings.DarknessIndicatorColor);
                }
                if (this.embeddedWall != null)
                {
                    this.embeddedWall.Draw(spriteBatch, position);
                }
                foreach (GameEntity entity in this.objects)
                {
                    if (entity != null)
                    {
                        entity.Draw(spriteBatch, position);
                    }
                    else
                    {
                        Console.WriteLine("TODO: This crashed, but the list should have been improved.");
                    }
                }
                // Only the first character in the cell is drawn. Hostile characters are drawn only
                // where enemies are visible in this cell.
                if (this.characters.Count > 0 && (this.AreEnemiesVisible() || !GnomanEmpire.Instance.World.AIDirector.PlayerFaction.IsHostile(this.characters[0].FactionID)))
                {
                    this.characters[0].Draw(spriteBatch, position);
                }
                if (this.liquid != null)
                {
                    if (this.liquid.IsValid())
                    {
                        this.liquid.Draw(spriteBatch, position);
                    }
                    else
                    {
                        Console.WriteLine("Null liquid being drawn!");
                    }
                }
            }
            if (this.proposedJob != null)
            {
                this.proposedJob.Draw(spriteBatch, position);
            }
        }

        /// <summary>
        /// Called when a wall is removed from the map, calls OnWallRemoved for all found entities in this cell
        /// and updates the privacy status of a room designation.
        /// </summary>
        public void OnWallRemoved(MapCell cell)
        {
            // The objects, embedded wall, embedded floor, ramp, liquid and designation are all
            // taken from this cell.
            foreach (GameEntity entity in this.Objects)
            {
                if (entity != null)
                {
                    entity.OnWallRemoved(cell);
                }
                else
                {
                    Console.WriteLine("TODO: This crashed, but the list should have been improved.");
                }
            }
            if (this.HasEmbeddedWall())
            {
                this.EmbeddedWall.OnWallRemoved(cell);
            }
            if (this.HasEmbeddedFloor())
            {
                this.EmbeddedFloor.OnWallRemoved(cell);
            }
            if (this.Ramp != null)
            {
                this.Ramp.OnWallRemoved(cell);
            }
            if (this.Liquid != null)
            {
                this.Liquid.OnWallRemoved(cell);
            }
            // Removing a wall can change whether a room is private, so a Room designation is
            // re-evaluated.
            if (this.Designation is Room)
            {
                (this.Designation as Room).UpdatePrivacyStatus();
            }
        }

        /// <summary>
        /// Called when a floor is removed from the map, calls OnFloorRemoved for all found entities in this cell.
        /// </summary>
        public void OnFloorRemoved(MapCell cell)
        {
            foreach (GameEntity entity in this.Objects)
            {
                if (entity != null)
                {
                    entity.OnFloorRemoved(cell);
                }
                else
                {
                    Console.WriteLine("TODO: This crashed, but the list should have been improved.");
                }
            }
            if (this.HasEmbeddedWall())
            {
                this.EmbeddedWall.OnFloorRemoved(cell);
            }
            if (this.HasEmbeddedFloor())
            {
                this.EmbeddedFloor.OnFloorRemoved(cell);
            }
            if (this.Ramp != null)
            {
                this.Ramp.OnFloorRemoved(cell);
            }
            if (this.Liquid != null)
            {
                this.Liquid.OnFloorRemoved(cell);
            }
        }

        /// <summary>
        /// Called when a floor is added to the map, calls OnFloorAdded for all found entities in this cell.
        /// </summary>
        public void OnFloorAdded(MapCell cell)
        {
            foreach (GameEntity entity in this.Objects)
            {
                if (entity != null)
                {
                    entity.OnFloorAdded(cell);
                }
                else
                {
                    Console.WriteLine("TODO: This crashed, but the list should have been improved.");
                }
            }
            if (this.HasEmbeddedWall())
            {
                this.EmbeddedWall.OnFloorAdded(cell);
            }
            if (this.HasEmbeddedFloor())
            {
                this.EmbeddedFloor.OnFloorAdded(cell);
            }
            if (this.Ramp != null)
            {
                this.Ramp.OnFloorAdded(cell);
            }
            if (this.Liquid != null)
            {
                this.Liquid.OnFloorAdded(cell);
            }
        }

        /// <summary>
        /// Calculates the light level at a cell
        /// </summary>
        private float CalcFinalLightLevel()
        {
            // Cells on the top layer use the region's outside light, and all other cells use its
            // inside light.
            float result = GnomanEmpire.Instance.Region.InsideLight;
            if (this.Outside)
            {
                result = GnomanEmpire.Instance.Region.OutsideLight;
            }
            return result;
        }

        /// <summary>
        /// Calculates the visible light level at a cell, ignoring blocking cells
        /// </summary>
        private float CalcEffectiveLightLevel()
        {
            float result = this.CalcFinalLightLevel();
            result += this.Visibility;
            return result;
        }

        /// <summary>
        /// Returns whether enemies can be seen in this cell
        /// </summary>
        public bool AreEnemiesVisible()
        {
            // Enemies count as visible only when the light plus the visibility offset is strictly
            // above 0. Unlike SetLightLevel, this check does not clamp Visibility.
            return this.CalcEffectiveLightLevel() > 0f;
        }

        /// <summary>
        /// Sets the light level of a single cell
        /// </summary>
        /// <param name="depth">Map level of the cell</param>
        public void SetLightLevel(int depth)
        {
            LightLevel = CalcFinalLightLevel();
            // The final value is never below -1 and, before the depth term, never above 1.
            // Visibility can only darken here, because it is clamped to [-1, 0], and each level
            // below the camera subtracts 0.05. For example, with light 0.8, Visibility -0.3 and
            // the cell 4 levels below the camera: min(0.8 - 0.3, 1) - 4/10*0.5 = 0.5 - 0.2 = 0.3.
            // Levels above the camera get a positive depth term instead, so the cell is
            // brightened.
            LightLevel = Math.Max(Math.Min(LightLevel + MathHelper.Clamp(Visibility, -1f, 0f), 1f) - (depth - (int)GnomanEmpire.Instance.Camera.Level) / 10f * 0.5f, -1f);
        }

    }
}
