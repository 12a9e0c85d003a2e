using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameLibrary;

namespace Game
{
    /// <summary>
    /// A mechanism that adds its defined power to its system while it is powered. Windmills power
    /// themselves only when their cell is outside, and they run animation and sound only while
    /// powered.
    /// </summary>
    public class Powersource : Mechanism
    {
        #region Data
        /// <summary>
        /// Is the power source contributing?
        /// </summary>
        protected bool mPowered;

        protected SFXEvent mSFX;
        #endregion
        #region Constructors
        /// <summary>
        /// Primary constructor
        /// </summary>
        /// <param name="position"></param>
        /// <param name="mechanismID"></param>
        public Powersource(Vector3 position, string mechanismID, List<Item> components)
            : base(position, mechanismID, components)
        {
            mPowered = false;
            //
            // If we choose to introduce wind as a power source, we need to switch
            // on our current information about whether or not a cell is exposed to
            // the sky or not.
            //
            if (GnomanEmpire.Instance.GameDefs.MechanismSettings.IsWindmill(MechanismID))
            {
                // The windmill sound is created here and again after loading, because mSFX is not
                // serialized.
                mSFX = new SFXEvent("windmill", Position);
            }
        }

        /// <summary>
        /// Serialization constructor
        /// </summary>
        /// <param name="reader">Reader stream to read state from</param>
        /// <param name="entMan">The entity manager that owns the instance being created</param>
        public Powersource(BinaryReader reader, GameEntityManager entMan)
            : base(reader, entMan)
        {
            // This is read after the base state, matching Serialize, which writes the base state
            // and then mPowered.
            mPowered = reader.ReadBoolean();
        }

        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();

            if (GnomanEmpire.Instance.GameDefs.MechanismSettings.IsWindmill(MechanismID))
            {
                mSFX = new SFXEvent("windmill", Position);
            }
        }
        #endregion
        /// <summary>
        /// Write state to the given stream
        /// </summary>
        /// <param name="writer">Stream to write state to</param>
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            writer.Write(mPowered);
        }

        /// <summary>
        /// All entities need a type id
        /// </summary>
        /// <returns>Type ID</returns>
        public override int TypeID()
        {
            return (int)GameEntityType.Powersource;
        }

        /// <summary>
        /// This fucntion triggers the windmill sounds and animations
        /// </summary>
        /// <param name="dt"></param>
        public override void Update(float dt)
        {
            //
            // If we are an outside windmill and detect we should change
            // from powered state, do so.
            //
            if (GnomanEmpire.Instance.GameDefs.MechanismSettings.IsWindmill(MechanismID))
            {
                // A windmill's powered state follows its cell's outdoor flag every frame.
                // SetPowered adds or removes power only when the state actually changes.
                if (Cell().Outside != mPowered)
                {
                    SetPowered(Cell().Outside);
                }
            }
            if (mPowered && mAnimation != null) 
               mAnimation.Update(dt);

            if(null != mSFX)
            {                
                // An unpowered source pauses its sound and skips the pause and resume handling
                // below.
                if (!mPowered)
                {
                    mSFX.Paused = true;
                    return;
                }
                mSFX.Update();
                // The sound pauses while the world is paused and resumes once it runs again.
                if (GnomanEmpire.Instance.World.Paused.Value)
                {
                    mSFX.Paused = true;
                }
                else
                {
                    if (mSFX.Paused)
                    {
                        mSFX.Paused = false;
                    }
                }
            }
        }

        #region Render
        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            GameEntityManager entMan = GnomanEmpire.Instance.EntityManager;
            Map map = GnomanEmpire.Instance.Map;
            GameDefs gamedefs = GnomanEmpire.Instance.GameDefs;

            float lightLevel = Cell().LightLevel;
            Color matColor = gamedefs.MaterialDef(MaterialID).ConvertColor(lightLevel);
            Color otherMatColor = GameEntity.Darken(SpriteDef.NoTintColor, lightLevel);

            Vector2 screenPos = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(Position);

            Camera camera = GnomanEmpire.Instance.Camera;

            if (GnomanEmpire.Instance.GameDefs.MechanismSettings.IsWindmill(MechanismID))
            {
                #region Windmill
                //
                // Draw the windmill bricks.
                //
                SpriteDesc[] sprites = mAnimation.TileDescs();

                SpriteDesc bottomSpriteDesc = sprites[0];
                // The bottom tile uses the first sprite with a "_0" suffix. It is drawn only when
                // the cell has no floor, so a built floor is not overdrawn.
                string bottomSpriteDescString = bottomSpriteDesc.SpriteID + "_0";
                // draw bottom layer
                //
                // Only draw the bottom if nothing is built there.
                //
                if (!Cell().HasFloor())
                {
                    //
                    // Bottom MaterialID is always FFFFFF, so we need to override
                    // with the tie for the windmill.
                    //
                    entMan.DrawObjectIsoTile(spriteBatch, gamedefs.SpriteDef(bottomSpriteDescString), screenPos, matColor);
                }
                //
                // Render any other layers accordingly.
                //
                foreach (SpriteDesc desc in sprites)
                {
                    string spriteName = desc.SpriteID;
                    // Rotating constructions add a camera-dependent suffix to the sprite name, so
                    // the sprite matches the current view orientation.
                    if (mConstructionDef.Rotates)
                    {
                        spriteName += GnomanEmpire.Instance.Camera.RotationSpriteSuffix(Orientation);
                    }
                    //
                    // MaterialIndex 0 means 1st material, 1 means 2nd material; this is often
                    // used for highlighting a set of pixels, etc.
                    //
                    entMan.DrawObjectIsoTile(spriteBatch, gamedefs.SpriteDef(spriteName), screenPos, desc.MaterialIndex == 0 ? matColor : otherMatColor);
                }
                #endregion
            }
            else
            {
                #region Standard powersource sprite
                //
                // Render sprite
                //
                SpriteDesc[] sprites = mConstructionDef.SpriteIDs;

                foreach (SpriteDesc desc in sprites)
                {
                    string spriteName = desc.SpriteID;
                    if (mConstructionDef.Rotates)
                    {
                        spriteName += GnomanEmpire.Instance.Camera.RotationSpriteSuffix(Orientation);
                    }
                    //
                    // MaterialIndex 0 means 1st material, 1 means 2nd material; this is often
                    // used for highlighting a set of pixels, etc.
                    //
                    entMan.DrawObjectIsoTile(spriteBatch, gamedefs.SpriteDef(spriteName), screenPos, desc.MaterialIndex == 0 ? matColor : otherMatColor);
                }
                #endregion
            }
        }
        #endregion

        #region Windmills
        /// <summary>
        /// Hookup mechanism behavior
        /// </summary>
        public override void OnSpawn()
        {
            base.OnSpawn();

            if (GnomanEmpire.Instance.GameDefs.MechanismSettings.IsWindmill(MechanismID))
            {
                if (Cell().Outside)
                {
                    // A windmill spawned outdoors starts powered at once, without waiting for
                    // Update.
                    SetPowered(true);
                }
            }
        }

        /// <summary>
        /// Unhook mechanism behavior
        /// </summary>
        public override void OnDelete()
        {
            base.OnDelete();
            if (null != mSFX)
            {
                mSFX.Stop();
            }
            // This is removed from the update list so Update stops touching the deleted entity and
            // its sound.
            GnomanEmpire.Instance.EntityManager.RemoveFromUpdateList(this);
        }

        /// <summary>
        /// Enable or disable the power source from propagating power to others
        /// </summary>
        /// <param name="powered">True to enable power propagation; False to disable power</param>
        public void SetPowered(bool powered)
        {
            //
            // Go here if we are toggling our propagation type
            //
            if (powered != mPowered)
            {
                MechanismDef mechanismDef = GnomanEmpire.Instance.GameDefs.MechanismDef(mMechanismID);

                // The system receives only the change in power: plus Power when switched on, minus
                // Power when switched off. This requires System to be non-null.
                if (powered)
                {
                    //
                    // Toggled on, so add the power
                    //
                    System.PowerChanged(mechanismDef.Power);
                }
                else
                {
                    //
                    // Toggled off, so remove the power
                    //
                    System.PowerChanged(-mechanismDef.Power);
                }
            }
            //
            // Assign our member at the end of logical scope
            //
            mPowered = powered;
        }
        #endregion
        #region Power


        /// <summary>
        /// Return the amount of power propagated by this power source. If not powered, returns 0.
        /// </summary>
        /// <returns></returns>
        public override float Power()
        {
            // An unpowered source contributes 0, so removing or adding its defined power stays
            // consistent with SetPowered.
            if (!mPowered)
            {
                return 0.0f;
            }
            else
            {
                MechanismDef mechanismDef = GnomanEmpire.Instance.GameDefs.MechanismDef(mMechanismID);
                return mechanismDef.Power;
            }
        }
        #endregion
    }
}
