/*
 * A fuel-burning power source. Each accepted fuel item adds SteamEngineFuelCost units. While
 * powered, Update spends burn time, and when the burn time runs out BurnFuel trades
 * SteamEngineFuelBurn units for SteamEngineBurnTime more seconds. When the units are exhausted the
 * engine switches itself off. Whenever fuel drops below one item's worth, CreateFuelMaintenance
 * posts a RefuelJob to the job board unless one is already active. The refuel job is saved as an
 * index into either the open or the in-progress job list and is resolved back to the job in
 * OnSerializationComplete. That requires the job board to be loaded first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Game
{
    public sealed class SteamEngine : Powersource
    {
        /// <summary>
        /// The pending refuel job; it is saved only as a list index, never written directly.
        /// </summary>
        RefuelJob m_mechanismRefuelJob = null;
        /// <summary>
        /// Hold the loaded index and which list it points into, until OnSerializationComplete
        /// resolves them.
        /// </summary>
        int m_mechanismRefuelJobIndex;     
        bool m_mechanismRefuelJobInProgress;
        int m_remainingFuel;
        /// <summary>
        /// Seconds left on the fuel currently burning; capped at MechanismFuelBurntime when loaded.
        /// </summary>
        float m_burnTimeRemaining;
        public SteamEngine(Vector3 position, string mechanismID, List<Item> components)
            : base(position, mechanismID, components)
        {
            m_mechanismRefuelJob = null;
            m_remainingFuel = 0;
            // A new engine starts with a full burn period even though it holds no fuel units.
            m_burnTimeRemaining = Constants.MechanismFuelBurntime;
            this.mSFX = new SFXEvent("steam_engine", this.Position);
        }
        public SteamEngine(System.IO.BinaryReader reader, GameEntityManager entMan)
            : base(reader, entMan)
        {
            m_mechanismRefuelJob = null;
            m_mechanismRefuelJobInProgress = reader.ReadBoolean();
            m_mechanismRefuelJobIndex = reader.ReadInt32();
            m_remainingFuel = reader.ReadInt32();
            m_burnTimeRemaining = reader.ReadSingle();
            if (m_burnTimeRemaining > Constants.MechanismFuelBurntime)
            {
                m_burnTimeRemaining = Constants.MechanismFuelBurntime;
            }
        }

        public int Fuel { get { return m_remainingFuel; } }
         
        public override void Serialize(System.IO.BinaryWriter writer)
        {
            base.Serialize(writer);
            // Writes a flag and an index. The flag is false with the open-list index when the job
            // is still open, or true with the in-progress index when it is not. With no job it
            // writes false and -1.
            if (this.m_mechanismRefuelJob != null)
            {
                int index = GnomanEmpire.Instance.Fortress.JobBoard.OpenIndex(this.m_mechanismRefuelJob);
                if (index == -1)
                {
                    writer.Write(true);
                    index = GnomanEmpire.Instance.Fortress.JobBoard.InProgressIndex(this.m_mechanismRefuelJob);
                }
                else
                {
                    writer.Write(false);
                }
                writer.Write(index);
            }
            else
            {
                writer.Write(false);
                writer.Write(-1);
            }
            writer.Write(this.m_remainingFuel);
            writer.Write(this.m_burnTimeRemaining);
        }

        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();
            // A non-negative index is looked up in the list named by the saved flag. The "as" cast
            // yields null if that entry is not a RefuelJob.
            if (m_mechanismRefuelJobInProgress)
            {
                if (m_mechanismRefuelJobIndex > -1)
                    m_mechanismRefuelJob = GnomanEmpire.Instance.Fortress.JobBoard.InProgressJobs[m_mechanismRefuelJobIndex] as RefuelJob;
            }
            else
            {
                if (m_mechanismRefuelJobIndex > -1)
                {
                    m_mechanismRefuelJob = GnomanEmpire.Instance.Fortress.JobBoard.Jobs[m_mechanismRefuelJobIndex] as RefuelJob;
                }
            }
            this.mSFX = new SFXEvent("steam_engine", this.Position);
        }
       
        public override int TypeID()
        {
            return (int)GameEntityType.SteamEngine;
        }
        public override void OnDelete()
        {
            base.OnDelete();
            this.mSFX.Stop();
            if (m_mechanismRefuelJob != null)
            {
                m_mechanismRefuelJob.RemoveJob();
            }
        }
        public override void Update(float dt)
        {
            // An unpowered engine pauses its sound and leaves the update list, so it does no
            // further work until ToggleEngine adds it back.
            if (!mPowered)
            {
                this.mSFX.Paused = true;
                GnomanEmpire.Instance.EntityManager.RemoveFromUpdateList(this);
                return;
            }

            if (this.mAnimation != null)
            {
                this.mAnimation.Update(dt);
            }
            m_burnTimeRemaining -= dt;


            this.mSFX.Update();
            if (GnomanEmpire.Instance.World.Paused.Value)
            {
                this.mSFX.Paused = true;
            }
            else if (this.mSFX.Paused)
            {
                this.mSFX.Paused = false;
            }

            // The overshoot carries over. For example, -0.01 plus SteamEngineBurnTime keeps the
            // lost 0.01. With no units left, the burn time is zeroed and the engine is switched
            // off through ToggleEngine's powered branch.
            if (m_burnTimeRemaining < 0.0f)
            {
                if (m_remainingFuel > 0)
                {
                    BurnFuel();
                }
                else
                {
                    m_burnTimeRemaining = 0.0f;
                    ToggleEngine();
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            GameEntityManager entMan = GnomanEmpire.Instance.EntityManager;
            Map map = GnomanEmpire.Instance.Map;
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;

            float lightLevel = this.Cell().LightLevel;
            Color renderColor = gameDefs.MaterialDef(this.MaterialID).ConvertColor(lightLevel);
            Color darkenedColor = GameLibrary.SpriteDef.NoTintColor;
            darkenedColor = GameEntity.Darken(darkenedColor, lightLevel);

            Vector2 drawingPosition = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(this.Position);

            // Sprites with material index 0 take the light-adjusted material colour. The others
            // use the untinted colour darkened by the same light level.
            foreach (var spriteDesc in mAnimation.TileDescs())
            {
                var spriteID = spriteDesc.SpriteID;
                if (this.mConstructionDef.Rotates)
                {
                    spriteID += GnomanEmpire.Instance.Camera.RotationSpriteSuffix(this.Orientation);
                }
                entMan.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteID), drawingPosition, ((spriteDesc.MaterialIndex == 0) ? renderColor : darkenedColor));
            }

        }

        /// <summary>
        /// Calling this again while the toggle job is pending cancels that job instead of posting a
        /// second one.
        /// </summary>
        public void CreateToggleEngineJob()
        {
            if (mMechanismJob == null)
            {               
                mMechanismJob = new ToggleEngineJob(Position, new PowersourceJobData(this));
                GnomanEmpire.Instance.Fortress.JobBoard.AddJob(mMechanismJob);
            }
            else
            {
                mMechanismJob.RemoveJob();
                mMechanismJob = null;
            }
        }

        /// <summary>
        /// Clearing mMechanismJob first matters because CreateFuelMaintenance does nothing while a
        /// toggle job is set. The engine only powers on with fuel units or burn time left, yet a
        /// refuel job is still requested when units are short.
        /// </summary>
        public void ToggleEngine()
        {
            if (!mPowered)
            {
                // Turn it on
                mMechanismJob = null;
                if (m_remainingFuel > 0 || m_burnTimeRemaining > 0.0f)
                {
                    SetPowered(true);
                    GnomanEmpire.Instance.EntityManager.AddToUpdateList(this);
                }

                if (m_remainingFuel < Constants.SteamEngineFuelCost)
                {
                    CreateFuelMaintenance();
                }
            }
            else
            {
                SetPowered(false);
                mMechanismJob = null;
                GnomanEmpire.Instance.EntityManager.RemoveFromUpdateList(this);
            }
        }

        public bool IsOn()
        {
            return mPowered;
        }

        /// <summary>
        /// The item is destroyed only after both checks pass, so a wrong item is left untouched.
        /// </summary>
        public void AddFuel(Item fuel)
        {
            // Validity check on the item incase something goes wrong in the caller
            if (fuel == null)
            {
                return;
            }
            GameLibrary.MechanismDef mechDef = GnomanEmpire.Instance.GameDefs.MechanismDef(this.mMechanismID);
            if (fuel.ItemID != mechDef.FuelItemID)
            {
                return;
            }
            fuel.Destroy();
            m_remainingFuel += Constants.SteamEngineFuelCost;

            // Starts the engine automatically only when this item brought the units up from zero
            // to exactly one item's worth.
            if (m_remainingFuel == Constants.SteamEngineFuelCost && !this.IsOn() )
            {
                ToggleEngine();
            }

            // The delivered refuel job is forgotten, so a new one can be posted if fuel is still
            // short.
            m_mechanismRefuelJob = null;
            if (m_remainingFuel < Constants.SteamEngineFuelCost)
            {
                CreateFuelMaintenance();
            }
        }

        /// <summary>
        /// Returns early while a toggle job is pending, or while the current refuel job is claimed
        /// or still on the open list. Otherwise any stale refuel job is removed and a new one
        /// needing one fuel item is posted.
        /// </summary>
        private void CreateFuelMaintenance()
        {
            if (mMechanismJob != null)
            {
                return;
            }

            if (m_mechanismRefuelJob != null)
            {
                if (m_mechanismRefuelJob.Claimed || GnomanEmpire.Instance.Fortress.JobBoard.Jobs.Contains(m_mechanismRefuelJob))
                {
                    // Fuel job already exists and is active.
                    return;
                }
                else
                {
                    m_mechanismRefuelJob.RemoveJob();
                    m_mechanismRefuelJob = null;
                }
            }

            GameLibrary.MechanismDef mechanism = GnomanEmpire.Instance.GameDefs.MechanismDef(this.mMechanismID);
            m_mechanismRefuelJob = new RefuelJob(Position, new PowersourceJobData(this));
            m_mechanismRefuelJob.RequiredComponents.Add(new JobComponent(mechanism.FuelItemID, "Fuel"));

            GnomanEmpire.Instance.Fortress.JobBoard.AddJob(m_mechanismRefuelJob);
        }

        private void BurnFuel()
        {
            if (m_remainingFuel > 0)
            {
                m_remainingFuel -= Constants.SteamEngineFuelBurn;
                // Added to the current, possibly negative, burn time, so overshoot from Update is
                // absorbed.
                m_burnTimeRemaining += Constants.SteamEngineBurnTime;

                if (m_remainingFuel < Constants.SteamEngineFuelCost)
                {
                    CreateFuelMaintenance();
                }
            }
        }

        /// <summary>
        /// Units plus a tenth of the burn time; for example, 20 units and 5 seconds give 20.5.
        /// </summary>
        public float FuelAmount()
        {
            return m_remainingFuel + (m_burnTimeRemaining / 10.0f);
        }

    }
}
