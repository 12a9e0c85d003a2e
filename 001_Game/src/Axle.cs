/*
 * Models an axle mechanism with two placement modes chosen from its definition's build slot.
 * Ordinary placements fall through to the Mechanism base for spawning and deletion. Wall-slot
 * axles store themselves in their map cell's Axle field, link to neighbours through
 * MakeConnections and ConnectToSystemAtPosition, and are tracked as fortress construction. Each
 * connection joins a shared MechanicalSystem, and that system's active flag drives the animation
 * in Update. ConnectionCells reports which neighbouring cells are still open, based on how many
 * connections the axle already has.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    public sealed class Axle : Mechanism
    {
        public Axle(Vector3 position, string mechanismID, List<Item> components) : base(position, mechanismID, components)
        {
        }

        public Axle(BinaryReader reader, GameEntityManager entMan) : base(reader, entMan)
        {
        }

        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();

            // Saves older than FIXED_AXLE_ORIENTATION get their orientation rebuilt. A plain axle
            // whose Y differs by exactly 1 from its first connection's Y is set to FrontLeft, and
            // other axles keep their loaded orientation. For example, an axle at (4,6,2) connected
            // to (4,5,2) has a Y difference of 1 and becomes FrontLeft.
            if (GnomanEmpire.Instance.LoadingSaveVersion < (uint)GnomanEmpire.SaveVersion.FIXED_AXLE_ORIENTATION)
            {
                if (mMechanismID == GameLibrary.MechanismID.Axle.ToString())
                {
                    if (mConnections.Count > 0)
                    {
                        if (Math.Abs((Position - mConnections[0].Position).Y) == 1)
                        {
                            Orientation = CameraOrientation.FrontLeft;
                        }
                    }
                }
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
        }

        public override int TypeID()
        {
            return (int)GameEntityType.Axle;
        }

        public override void OnSpawn()
        {
            // Only axles whose definition builds into a wall slot take the custom path below;
            // every other build slot uses the base Mechanism spawn.
            if (GnomanEmpire.Instance.GameDefs.MechanismDef(mMechanismID).BuildsIn != MechanismDef.BuildSlot.Wall)
            {
                base.OnSpawn();
            }
            else
            {
                // Only animated axles are registered for per-frame Update calls.
                if (mAnimation != null)
                {
                    GnomanEmpire.Instance.EntityManager.AddToUpdateList(this);
                }

                Map map = GnomanEmpire.Instance.Map;

                MapCell cell = map.GetCell(Position);
                // Occupies the cell's dedicated Axle field, which ConnectToSystemAtPosition checks
                // after the floor and wall slots and PrepareForDeletion clears.
                cell.Axle = this;

                // An engaged or new axle joins neighbouring systems, and every axle refreshes its
                // system state and is tracked as construction.
                if (mEngaged || mAcceptingNewConnections)
                {
                    MakeConnections();
                }

                OnSystemUpdate();
                GnomanEmpire.Instance.Fortress.TrackConstruction(this);
            }
        }

        public override void PrepareForDeletion(bool cleanUp = false)
        {
            // Mirrors OnSpawn: a wall-slot axle clears the cell's Axle field and stops fortress
            // construction tracking, while other slots defer to the base.
            if (GnomanEmpire.Instance.GameDefs.MechanismDef(mMechanismID).BuildsIn != MechanismDef.BuildSlot.Wall)
            {
                base.PrepareForDeletion(cleanUp);
            }
            else
            {
                MapCell cell = Cell();
                cell.Axle = null;

                GnomanEmpire.Instance.Fortress.StopTrackingConstruction(this);
            }
        }

        public override void OnDelete()
        {
            // Runs before the slot check so both branches leave the update list; a wall-slot axle
            // then breaks its system links and removes any pending mechanism job.
            GnomanEmpire.Instance.EntityManager.RemoveFromUpdateList(this);

            if (GnomanEmpire.Instance.GameDefs.MechanismDef(mMechanismID).BuildsIn != MechanismDef.BuildSlot.Wall)
            {
                base.OnDelete();
            }
            else
            {
                BreakConnections();

                if (mMechanismJob != null)
                {
                    mMechanismJob.RemoveJob();
                }
            }
        }

        public override void Update(float dt)
        {
            if (mAnimation != null)
            {
                // The animation advances only while the axle belongs to a system that is active,
                // so an axle with no system or an inactive one stays on its current frame.
                if (System != null && System.IsActive)
                {
                    mAnimation.Update(dt);
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            GameEntityManager entMan = GnomanEmpire.Instance.EntityManager;
            Map map = GnomanEmpire.Instance.Map;
            GameDefs defs = GnomanEmpire.Instance.GameDefs;

            float lightLevel = Cell().LightLevel;

            Color baseColor = defs.MaterialDef(MaterialID).ConvertColor(lightLevel);
            Color foundationColor = GameEntity.Darken(SpriteDef.NoTintColor, lightLevel);

            Vector2 screenPos = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(Position);

            SpriteDesc[] sprites = mAnimation.TileDescs();

            // When the axle fills the cell's embedded-wall slot and the cell has no floor, an
            // extra root sprite is drawn before the regular tiles. Its name is the first tile's
            // sprite ID with Root appended.
            if (Cell().EmbeddedWall == this)
            {
                if (!Cell().HasFloor())
                {
                    entMan.DrawObjectIsoTile(spriteBatch, defs.SpriteDef(sprites[0].SpriteID + "Root"), screenPos, baseColor);
                }
            }

            foreach (SpriteDesc sprite in sprites)
            {
                string spriteID = sprite.SpriteID;

                // Rotating constructions use a per-orientation sprite variant, made by adding the
                // camera's suffix for this axle's orientation.
                if (mConstructionDef.Rotates)
                {
                    spriteID += GnomanEmpire.Instance.Camera.RotationSpriteSuffix(Orientation);
                }

                // Tiles with material index 0 take the axle's material colour at the cell's light
                // level; all others use the untinted colour darkened by the same light.
                entMan.DrawObjectIsoTile(spriteBatch, defs.SpriteDef(spriteID), screenPos, (sprite.MaterialIndex == 0 ? baseColor : foundationColor));
            }
        }

        protected override void MakeConnections()
        {
            Map map = GnomanEmpire.Instance.Map;
            Camera camera = GnomanEmpire.Instance.Camera;
            MechanismDef mechanismDef = GnomanEmpire.Instance.GameDefs.MechanismDef(mMechanismID);

            List<MechanicalSystem> systems = new List<MechanicalSystem>();
            // Each definition connection vector is rotated into map space by the axle's
            // orientation. The first neighbour that accepts a connection ends the search, after
            // one more attempt on the opposite side, or on the cell below when the vector was
            // zero.
            foreach (Vector3 connectionVector in mechanismDef.ConnectionCells)
            {
                Vector3 vectorToCheck = camera.InverseRotateMapVector(connectionVector, Orientation);
                Vector3 checkPos = Position + vectorToCheck;

                if (ConnectToSystemAtPosition(checkPos, ref systems))
                {
                    if (connectionVector == Vector3.Zero)
                    {
                        ConnectToSystemAtPosition(Position - Vector3.UnitZ, ref systems);
                    }
                    else
                    {
                        ConnectToSystemAtPosition(Position - vectorToCheck, ref systems);
                    }
                    break;
                }
            }

            // No neighbouring system was found, so the axle starts a new system, refreshes its
            // state and registers that system with the fortress.
            if (systems.Count == 0)
            {
                SetSystem(new MechanicalSystem());
                OnSystemUpdate();

                GnomanEmpire.Instance.Fortress.AddMechanicalSystem(System);
            }
            else
            {
                // Otherwise the axle adopts the first system found. If several were found, each
                // connected mechanism still on a different system is merged into this one.
                SetSystem(systems[0]);

                if (systems.Count > 1)
                {
                    foreach (Mechanism connection in mConnections)
                    {
                        if (connection.System != System)
                        {
                            MergeSystem(connection, System);
                        }
                    }
                }
            }
        }

        private bool ConnectToSystemAtPosition(Vector3 connectionPosition, ref List<MechanicalSystem> connectingSystems)
        {
            MapCell connectionCell = GnomanEmpire.Instance.Map.GetCell(connectionPosition);
            if (connectionCell == null)
            {
                return false;
            }

            // Probing upward reports success without connecting when this axle's own cell already
            // has a mechanism embedded in its floor.
            if (connectionPosition.Z > Position.Z)
            {
                if (Cell().EmbeddedFloor is Mechanism)
                {
                    return true;
                }
            }

            // Candidates are tried in this order: floor mechanism, wall mechanism, then axle,
            // skipping this axle itself. The first accepted attempt wins.
            Mechanism mech = connectionCell.EmbeddedFloor as Mechanism;
            if (mech != null && mech != this)
            {
                if (AttemptConnection(mech, ref connectingSystems))
                {
                    return true;
                }
            }

            mech = connectionCell.EmbeddedWall as Mechanism;
            if (mech != null && mech != this)
            {
                if (AttemptConnection(mech, ref connectingSystems))
                {
                    return true;
                }
            }

            mech = connectionCell.Axle;
            if (mech != null && mech != this)
            {
                if (AttemptConnection(mech, ref connectingSystems))
                {
                    return true;
                }
            }

            return false;
        }

        public override Vector3[] ConnectionCells()
        {
            // An unconnected axle offers every definition connection cell, rotated by its
            // orientation.
            if (mConnections.Count == 0)
            {
                MechanismDef mechDef = GnomanEmpire.Instance.GameDefs.MechanismDef(mMechanismID);
                Camera cam = GnomanEmpire.Instance.Camera;

                Vector3[] connectionCells = new Vector3[mechDef.ConnectionCells.Length];

                for (int i = 0; i < mechDef.ConnectionCells.Length; ++i)
                {
                    connectionCells[i] = cam.InverseRotateMapVector(mechDef.ConnectionCells[i], Orientation);
                }

                return connectionCells;
            }
            else if (mConnections.Count > 1)
            {
                return new Vector3[0];
            }
            else
            {
                // With exactly one connection, the open side is the vector from that neighbour to
                // this axle. For a neighbour at (4,3,2) and this axle at (5,3,2), that vector is
                // (1,0,0). A neighbour sharing this cell gives a zero vector, which is replaced by
                // straight down (0,0,-1).
                Vector3 connectionVector = Position - mConnections[0].Position;

                if (connectionVector == Vector3.Zero)
                {
                    connectionVector.Z = -1;
                }

                Vector3[] connectionCells = new Vector3[1];
                connectionCells[0] = connectionVector;
                return connectionCells;
            }
        }
    }
}
