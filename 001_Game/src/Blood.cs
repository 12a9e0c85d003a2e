/*
 * A blood stain entity linked to a character ID. On creation it makes a weighted random choice of
 * a big or little sprite set, a random horizontal and vertical flip, and a random lifetime.
 * OnSpawn attaches it to its cell and the update list. Each Update then counts the lifetime down
 * by dt until the entity deletes itself. Serialize writes the sprites, flips and remaining
 * lifetime, and the load constructor reads them back in the same order. Older saves held a single
 * tile ID that is mapped back to a sprite set. Draw renders every sprite at one screen position,
 * tinted with the configured blood colour and darkened by the cell's light level.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using GameLibrary;

namespace Game
{
    public sealed class Blood : GameEntity
    {
        /// <summary>
        /// Used only to look up the character's history for Name.
        /// </summary>
        uint mCharacterID;
        /// <summary>
        /// All sprites in this set are drawn stacked at the stain's position. The set is picked
        /// once and stored with the save.
        /// </summary>
        SpriteDesc[] mSprites;
        SpriteEffects mSpriteEffects;
        /// <summary>
        /// Remaining lifetime. It is lowered by dt each Update, and the entity is deleted once it
        /// falls below zero.
        /// </summary>
        float mDuration;        

        public Blood(Vector3 position, uint characterID, bool lotsOfBlood)
            : base(position)
        {
            mCharacterID = characterID;
            Random rand = GnomanEmpire.Instance.Rand;
            BloodSettings bloodSettings = GnomanEmpire.Instance.GameDefs.BloodSettings;
            if (lotsOfBlood)
            {
                mSprites = ChooseSpritesForBlood(bloodSettings.BigBloodSpriteIDs);
            }
            else
            {
                mSprites = ChooseSpritesForBlood(bloodSettings.LittleBloodSpriteIDs);
            }
            // Duration.X and Duration.Y are passed as the two bounds of the random lifetime range.
            mDuration = GnomanEmpire.Instance.RandomInRange(bloodSettings.Duration.X, bloodSettings.Duration.Y);            
            this.mSpriteEffects = SpriteEffects.None;            
            // Each flip is decided separately with about even odds, giving four possible
            // orientations.
            if (rand.NextDouble() > 0.5f)
            {
                this.mSpriteEffects |= SpriteEffects.FlipHorizontally;
            }
            if (rand.NextDouble() > 0.5f)
            {
                this.mSpriteEffects |= SpriteEffects.FlipVertically;
            }
        }
        /// <summary>
        /// Load constructor; the reads below must stay in the order Serialize writes them.
        /// </summary>
        public Blood(BinaryReader reader, GameEntityManager entMan)
            : base(reader, entMan)
        {
            mCharacterID = reader.ReadUInt32();
            // Saves from before version 3 stored a single tile ID. That ID is matched against the
            // big sprite sets first, then the little ones, to find the set containing it. If none
            // matches, the stain gets no sprites.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 3)
            {
                GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
                mSprites = null;
                // The stored integer is cast to TileID, and its enum name is compared with each
                // sprite's SpriteID.
                string stringID = ((TileID)reader.ReadInt32()).ToString();
                foreach(WeightedSprite child in gameDefs.BloodSettings.BigBloodSpriteIDs)
                {
                    foreach (var sprite in child.Sprites)
                    {
                        if (sprite.SpriteID == stringID)
                        { 
                            mSprites = child.Sprites;
                            break;
                        }
                    }
                    // The break above only leaves the inner loop. This check leaves the outer
                    // loop, so the first set containing a match wins.
                    if (mSprites != null)
                        break;
                }
                if (mSprites == null)
                {
                    foreach (WeightedSprite child in gameDefs.BloodSettings.LittleBloodSpriteIDs)
                    {
                        foreach (var sprite in child.Sprites)
                        {
                            if (sprite.SpriteID == stringID)
                            {
                                mSprites = child.Sprites;
                                break;
                            }
                        }
                        if (mSprites != null)
                            break;
                    }
                }
                if (mSprites == null)
                {
                    // An empty array rather than null, so the drawing and saving loops still work.
                    mSprites = new SpriteDesc[0];
                }
            }
            else
            {
                int count = reader.ReadInt32();
                mSprites = new SpriteDesc[count];
                for (int i = 0; i < count; i++)
                {
                    // Each SpriteDesc is given the save version so it can read its own format.
                    mSprites[i] = new SpriteDesc(reader, GnomanEmpire.Instance.LoadingSaveVersion);
                }
            }
            // Flips and lifetime come after the sprites in both formats.
            mSpriteEffects = (SpriteEffects)reader.ReadInt32();
            mDuration = reader.ReadSingle();
        }

        /// <summary>
        /// Always writes the newer count-plus-sprites layout, so a reloaded save takes the version
        /// 3 or later branch.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write(mCharacterID);
            writer.Write(this.mSprites.Length);
            foreach (var spr in this.mSprites)
            {
                spr.Serialize(writer);
            }
            writer.Write((int)mSpriteEffects);
            writer.Write(mDuration);
        }

        public override int TypeID()
        {
            return (int)GameEntityType.Blood;
        }

        /// <summary>
        /// For a character with a unique name this builds "&lt;name&gt; (unique)'s blood".
        /// </summary>
        public override string Name()
        {
            CharacterHistory history = GnomanEmpire.Instance.Region.Fortress.HistoryManager.History(mCharacterID);
            string name = history.Name();
            if (history.HasUniqueName())
            {
                name += " (unique)";
            }
            name += "'s blood";
            return name;
        }

        public override void OnSpawn()
        {
            // Without joining the update list, Update never runs and the stain never expires.
            Cell().AddBlood(this);
            GnomanEmpire.Instance.EntityManager.AddToUpdateList(this);
        }
        public override void OnDelete()
        {
            base.OnDelete();
        }
        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            GameEntityManager entMan = GnomanEmpire.Instance.EntityManager;
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            
            // The colour's X, Y, Z and W are cast to int and used as red, green, blue and alpha
            // before darkening.
            Color renderColor = Darken(new Color((int)gameDefs.BloodSettings.Color.X, (int)gameDefs.BloodSettings.Color.Y,
                        (int)gameDefs.BloodSettings.Color.Z, (int)gameDefs.BloodSettings.Color.W), Cell().LightLevel);
            Vector2 drawingPosition = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(this.Position);
            foreach (var spriteDesc in this.mSprites)
            {
                entMan.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteDesc.SpriteID),
                        drawingPosition, renderColor, this.mSpriteEffects);
            }
            
            base.Draw(spriteBatch, position);            
        }

        public override void Update(float dt)
        {
            // For example, 0.01 left with dt 0.02 gives -0.01 and the entity is deleted that
            // frame. A value of exactly 0.0 survives one more frame.
            mDuration -= dt;
            if (mDuration < 0.0f)
            {
                GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
            }
        }

        /// <summary>
        /// Weighted pick, for example with weights 1 and 3: the total is 4 and rand falls in [0,
        /// 4). A value below 1 picks the first set (25%), anything else the second. An empty list,
        /// or a list whose weights are all zero, returns null.
        /// </summary>
        private SpriteDesc[] ChooseSpritesForBlood(List<WeightedSprite> sprites)
        {
            if (sprites.Count == 0)
            {
                return null;   
            }
            float totalWeight = 0.0f;
            foreach (var elem in sprites)
            {
                totalWeight += elem.Weight;
            }
            float rand = (float)GnomanEmpire.Instance.Rand.NextDouble() * totalWeight;
            float runningTotal = 0.0f;
            foreach (var elem in sprites)
            {
                runningTotal += elem.Weight;
                if (rand < runningTotal)
                {
                    return elem.Sprites;
                }
            }
            return null;   
        }
    }
}
