/*
 * Implements a trap mechanism that fires once on a qualifying character and stays sprung until
 * Reset. Trigger checks the character, plays the animation once, hits the character and posts a
 * ResetTrapJob to the fortress job board. Reset later clears the flag and restarts the animation.
 * The triggered flag is saved after the base data; on load the animation is stopped, and parked on
 * its last frame when the trap is triggered. AttackSpeed and AttackSkill scale trap definition
 * values by the trap's quality.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameLibrary;
using Game.GUI;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    public sealed class Trap : Mechanism
    {
        #region Fields
        /// <summary>
        /// Once set, Trigger returns immediately until Reset clears it.
        /// </summary>
        private bool mTriggered;
        #endregion

        #region Properties
        public bool Triggered { get { return mTriggered; } }
        #endregion

        #region Construction and Initialization
        public Trap(Vector3 position, string mechanismID, List<Item> components)
            : base(position, mechanismID, components)
        {
            mTriggered = false;
            mAnimation.Stop();
        }

        public Trap(BinaryReader reader, GameEntityManager entMan)
            : base(reader, entMan)
        {
            // Read right after the base data, matching the order Serialize writes.
            mTriggered = reader.ReadBoolean();
        }
        #endregion

        #region IBinarySerializable Implementation
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write(mTriggered);
        }

        #endregion

        #region GameEntity Implemetation
        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();

            // Without an animation the trap is not re-added to the update list.
            if (mAnimation != null)
            {
                GnomanEmpire.Instance.EntityManager.AddToUpdateList(this);
                mAnimation.Stop();
                if (mTriggered)
                {
                    mAnimation.LastFrame();
                }
            }
        }

        public override int TypeID()
        {
            return (int)GameEntityType.Trap;
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            var entMan = GnomanEmpire.Instance.EntityManager;
            var map = GnomanEmpire.Instance.Map;
            var gameDefs = GnomanEmpire.Instance.GameDefs;
            float light = Cell().LightLevel;
            Color material = gameDefs.MaterialDef(MaterialID).ConvertColor(light);
            // Sprite layers with MaterialIndex 0 take the material colour; every other layer uses
            // the untinted colour darkened by the cell's light.
            Color other = Darken(SpriteDef.NoTintColor, light);
            Vector2 tilePosition = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(Position);

            var trapSpriteDescs = mConstructionDef.SpriteIDs;
            if (mAnimation != null)
            {
                // When animated, the animation's tiles replace the static sprite list.
                trapSpriteDescs = mAnimation.TileDescs();
            }

            foreach (var sprite in trapSpriteDescs)
            {
                entMan.DrawObjectIsoTile(
                    spriteBatch, gameDefs.SpriteDef(sprite.SpriteID), tilePosition,
                    (sprite.MaterialIndex == 0) ? material : other
                    );
            }
        }

        public override void ShowDetailsUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new ViewTrapUI(GnomanEmpire.Instance.GuiManager.Manager, this), true);
        }
        #endregion

        #region Triggering & Resetting
        public void Trigger(Character character)
        {
            if (mTriggered)
            {
                return;
            }

            var ai = GnomanEmpire.Instance.World.AIDirector;

            // When ShouldTriggerTrap returns false nothing changes and the trap stays armed.
            if (character.ShouldTriggerTrap(this))
            {
                GnomanEmpire.Instance.AudioManager.FireSFXEvent3D("MechanismTrapTrigger", character.Position);

                mAnimation.PlayOnce();
                mTriggered = true;
                character.TrapHitCharacter(this);

                // A reset job is queued each time the trap fires; Reset is what rearms it.
                ResetTrapJob resetJob = new ResetTrapJob(Position, new TrapJobData(this));
                GnomanEmpire.Instance.Fortress.JobBoard.AddJob(resetJob);
            }
        }

        public void Reset()
        {
            mTriggered = false;
            mAnimation.Restart();
        }

        public float AttackSpeed()
        {
            var trapDef = GnomanEmpire.Instance.GameDefs.TrapDefFromMechanismID(MechanismID);
            // Higher quality shortens the value: a definition speed of 2.0 gives 2.1 for Crude,
            // 1.9 for Average and 1.6 for Legendary, while Poor and unlisted qualities return it
            // unchanged.
            switch (Quality)
            {
                case ItemQuality.Crude: return trapDef.AttackSpeed * 1.05f;
                case ItemQuality.Poor: return trapDef.AttackSpeed;
                case ItemQuality.Average: return trapDef.AttackSpeed * 0.95f;
                case ItemQuality.Fine: return trapDef.AttackSpeed * 0.90f;
                case ItemQuality.Superior: return trapDef.AttackSpeed * 0.85f;
                case ItemQuality.Legendary: return trapDef.AttackSpeed * 0.80f;
                default: return trapDef.AttackSpeed;
            }
        }

        public float AttackSkill()
        {
            var gameDefs = GnomanEmpire.Instance.GameDefs;
            var matDef = gameDefs.MaterialDef(MaterialID);
            TrapDef trapDef = gameDefs.TrapDefFromMechanismID(MechanismID);
            // Material strength times the weapon's velocity modifier, then scaled from 1.05 to
            // 1.30 by quality: strength 10 and modifier 1.5 give 15, or 19.5 at Legendary.
            float baseSkill = matDef.Strength * trapDef.WeaponDef.VelocityModifier;
            switch (Quality)
            {
                case ItemQuality.Crude: return 1.05f * baseSkill;
                case ItemQuality.Poor: return 1.10f * baseSkill;
                case ItemQuality.Average: return 1.15f * baseSkill;
                case ItemQuality.Fine: return 1.20f * baseSkill;
                case ItemQuality.Superior: return 1.25f * baseSkill;
                case ItemQuality.Legendary: return 1.30f * baseSkill;
                // Unlisted qualities return 1.10 times the base skill.
                default: return 1.10f * baseSkill;
            }
        }
        #endregion
    }
}
