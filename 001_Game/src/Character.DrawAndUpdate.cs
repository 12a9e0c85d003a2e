/*
 * Gives a Character its skill text, movement and facing, drawing and status icons, per-frame
 * update, and spawn and delete bookkeeping. MoveTo is the one place that changes Position, and it
 * keeps the map cell's character list in step with it; Update uses it both for falling and for
 * walking a path. Draw queues player-faction and sleeping characters into the static
 * mNeutralCombatList, and DrawStatusIcons later draws each queued character's overlay icon and
 * empties the list, so it must run after that frame's Draw calls. OnSpawn registers the character
 * with the update list, its cell, its faction and the history manager, and OnDelete undoes these.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;

namespace Game
{
    public partial class Character : GameEntity
    {
        /// <summary>
        /// Walks the labor skills in the order the game defs list them and keeps only those the
        /// profession allows. Each kept skill becomes one line of the form "[Spr=name]: level". The
        /// result is an empty string when the profession allows none of them.
        /// </summary>
        public string FormattedProfessionSkills( Profession profession )
        {
            StringBuilder sb = new StringBuilder();
            GameDefs gd = GnomanEmpire.Instance.GameDefs;
            List<string> skills = gd.CharacterSettings.LaborSkills;
            foreach ( String sk in skills )
            {
                if ( profession.AllowedSkills.IsSkillAllowed( sk ) )
                {
                    // The separator goes before every entry except the first, so the text has no
                    // leading or trailing newline.
                    if ( sb.Length > 0 ) sb.Append( "\n" );
                    sb.AppendFormat("[Spr={0}]: {1}",gd.SkillDef(sk).Name,mHistory.SkillLevel(sk));
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Sorts the combat skills by this character's level, highest first, and formats the first
        /// numSkills of them the same way as the profession list. For example, levels 5, 2, 9 and 7
        /// with numSkills 3 give the lines for 9, 7 and 5.
        /// </summary>
        public string FormattedTopSkills( int numSkills )
        {
            StringBuilder sb = new StringBuilder();
            int skillsAdded = 0;
            GameDefs gd = GnomanEmpire.Instance.GameDefs;
            // The query is deferred, so levels are read when the foreach runs. OrderByDescending
            // is stable, so skills with equal levels keep their def order.
            var skills = from skill in gd.CharacterSettings.CombatSkills orderby mHistory.SkillLevel( skill ) descending select skill;
            foreach ( String sk in skills )
            {
                if ( sb.Length > 0 ) sb.Append( "\n" );
                sb.AppendFormat("[Spr={0}]: {1}",gd.SkillDef(sk).Name,mHistory.SkillLevel(sk) );
                // The count is checked only after a line is appended, so a numSkills of zero or
                // less still yields one line when any combat skill exists.
                if ( ++skillsAdded >= numSkills ) break;
            }
            return sb.ToString();
        }

        //---------------------------------------------------------------------
        public override void MoveTo(Vector3 position,bool stopPathing=false)
        {
            // Facing is chosen from the move direction after the camera rotation, so it follows
            // screen space rather than map axes.
            Camera camera = GnomanEmpire.Instance.Camera;
            Vector2 direction = camera.RotateMapVector(
                new Vector2( position.X - Position.X, position.Y - Position.Y )
                );
            // FrontLeft and BackRight share one mapping, and the other orientations swap the two
            // flips.
            if ( ( GnomanEmpire.Instance.Camera.Orientation == CameraOrientation.FrontLeft )
                || ( GnomanEmpire.Instance.Camera.Orientation == CameraOrientation.BackRight ) )
            {
                // A zero or purely axis-aligned direction matches the first test. A direction with
                // both components positive or both negative matches neither test and leaves
                // mFacing unchanged.
                if ( ( direction.X >= 0 ) &&
                    ( direction.Y <= 0 ) )
                {
                    mFacing = SpriteEffects.FlipHorizontally;
                }
                else if ( ( direction.X <= 0 ) &&
                    ( direction.Y >= 0 ) )
                {
                    mFacing = SpriteEffects.FlipVertically;
                }
            }
            else
            {
                if ( ( direction.X >= 0 ) &&
                    ( direction.Y <= 0 ) )
                {
                    mFacing = SpriteEffects.FlipVertically;
                }
                else if ( ( direction.X <= 0 ) &&
                    ( direction.Y >= 0 ) )
                {
                    mFacing = SpriteEffects.FlipHorizontally;
                }
            }

            Map map = GnomanEmpire.Instance.Map;
            // An out-of-bounds target leaves Position alone, although the facing may already have
            // changed above.
            if ( !map.InBounds( position ) )
            {
                return;
            }
            // -Vector3.One marks "not falling", so this check only runs when no fall is already in
            // progress.
            if ( mFallTarget == -Vector3.One )
            {
                //we're in the air if there's nothing to walk on and there's no floor
                if ( !map.IsWalkable( position ) )
                {
                    // Cell() still resolves from the old Position here. The fall therefore starts
                    // from the cell the character is leaving, and the path and progress are
                    // dropped.
                    if ( !Cell().HasFloor() )
                    {
                        mFallTarget = Position;
                        mPathfinder.ClearPath();
                        mMoveProgress = 0f;
                    }
                }
            }
            // With stopPathing set, the move also ends any path and resets the step accumulator.
            // Update passes this flag for each fall step.
            if ( stopPathing )
            {
                mPathfinder.ClearPath();
                mMoveProgress = 0;
            }
            // Cell() is looked up from Position, so the character must leave the old cell before
            // Position changes and join the new one after.
            Cell().RemoveCharacter( this );
            Position = position;
            Cell().AddCharacter( this );
        }

        //------------------------------------------------------------------------
        //-- Rendering

        public override void Draw( SpriteBatch spriteBatch, Vector3 position )
        {
            Map map = GnomanEmpire.Instance.Map;
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            // The screen position comes from the entity's own Position. The position argument is
            // only passed on to held-item drawing and base.Draw.
            Vector2 pos = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords( Position );
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;

            var defaultSprite = mBody.BodyDef().BaseSprite;

            // A body def with a non-empty base sprite is drawn as layered section tiles. Otherwise
            // one race sprite is drawn, tinted by skin color darkened to the cell's light.
            if (defaultSprite != "")
            {
                float color = Cell().LightLevel;

                // Body tiles are drawn in ascending draw order, so higher orders land on top.
                foreach ( BodySectionTiles tiles in mBody.GetTiles().OrderBy( GetBodySectionDrawOrder ) )
                {
                    tiles.Draw( spriteBatch, pos, color, mFacing, 0 );
                }

            }
            else
            {
                entityManager.DrawObjectIsoTile( spriteBatch, gameDefs.SpriteDef( mBody.GetRaceVisual().SpriteID ), pos, Darken( mBody.SkinColor, Cell().LightLevel ), mFacing );
            }

            // Items with no held sprites draw themselves. Every other item is drawn as its held
            // sprite layers over the body.
            foreach (Item item in mBody.HeldItems)
            {
                ItemDef itemDef = gameDefs.ItemDef( item.ItemID );

                if ( itemDef.HeldSpriteIDs.Length == 0 )
                {
                    item.Draw( spriteBatch, position, mFacing );
                    continue;
                }
                
                Color materialColor = gameDefs.MaterialDef( item.MaterialID ).ConvertColor( Cell().LightLevel );
                // This untinted color, darkened to the cell's light, is used for any sprite layer
                // whose MaterialIndex is -1.
                Color invalidColor = Darken( SpriteDef.NoTintColor, Cell().LightLevel );

                List<Item> equippedItems = mBody.HeldItemsInSlot( EquipmentType.RightHand );

                string offsetPackage = "";

                // An item that is not in the right-hand slot uses the "_off" variant of each
                // sprite ID. A two-handed item always uses the plain ID.
                if ( !equippedItems.Contains(item ) )
                {
                    offsetPackage = "_off";
                }

                if ( item.ItemDef.TwoHanded )
                {
                    offsetPackage = "";
                }

                foreach ( SpriteDesc desc in itemDef.HeldSpriteIDs )
                {
                    // Layers with a material index take their tint from the material at that index
                    // in the item's history, lit by the cell.
                    Color laborColor = invalidColor;
                    if ( desc.MaterialIndex != -1 )
                    {
                        laborColor = gameDefs.MaterialDef( item.History.MaterialAtIndex( desc.MaterialIndex ) ).ConvertColor( Cell().LightLevel );
                    }

                    entityManager.DrawObjectIsoTile( spriteBatch, gameDefs.SpriteDef(desc.SpriteID+offsetPackage), pos, laborColor, mFacing);
                }
            }

            // Only player-faction or sleeping characters are queued for status icons.
            if ( FactionID == Faction.PlayerFactionID || mBody.IsSleeping )
            {
                mNeutralCombatList.Add( this );
            }

            base.Draw( spriteBatch, position );
        }

        /// <summary>
        /// Draws the overlay for every character queued by Draw and then clears the list, so each
        /// frame starts from an empty queue.
        /// </summary>
        public static void DrawStatusIcons( SpriteBatch spriteBatch )
        {
            Camera camera = GnomanEmpire.Instance.Camera;
            Map map = GnomanEmpire.Instance.Map;
            foreach ( Character ch in mNeutralCombatList )
            {
                ch.DrawOverlaySprite( spriteBatch, camera.MapIndexToScreenCoords(ch.Position) );
            }
            mNeutralCombatList.Clear();
        }
        private void DrawOverlaySprite( SpriteBatch drawBatch, Vector2 drawPos )
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            CharacterSettings csettings = GnomanEmpire.Instance.GameDefs.CharacterSettings;

            // An empty ID means no icon, unless a thought bubble was already drawn by a need
            // branch below.
            String drawSpriteID = "";
            //- Do work override if we have a target
            if ( mCurrentTarget != null && ( !ShouldRunFromTarget() || WithinTargetRange() ) )
            {
                // A character with a target shows the combat icon unless it should run and is out
                // of target range. This outranks sleep and every need.
                drawSpriteID = csettings.CombatSprite;
            }

            //-- Default to sleeping if we're sleeping
            else if ( mBody.IsSleeping )
            {
                drawSpriteID = csettings.SleepingSprite;
            }

            //-- Overrride sleeping sprite for these conditions
            else if ( mBody.IsDyingOfThirst )
            {
                // The thought bubble is drawn first so that the need icon drawn at the end lands
                // on top of it.
                entityManager.DrawObjectIsoTile( drawBatch, gameDefs.SpriteDef(csettings.ThoughtBubbleSprite), drawPos, Darken( SpriteDef.NoTintColor, Cell().LightLevel ), SpriteEffects.None );
                drawSpriteID = csettings.DyingOfThirstSprite;
            }
            else if ( mBody.IsStarving )
            {
                entityManager.DrawObjectIsoTile( drawBatch, gameDefs.SpriteDef(csettings.ThoughtBubbleSprite), drawPos, Darken( SpriteDef.NoTintColor, Cell().LightLevel ), SpriteEffects.None );
                drawSpriteID = csettings.StarvingSprite;
            }
            else //the order here is really, really important
            {
                //-- In order of highest priority to lowest
                if ( mBody.IsThirsty && mGoalEntity != null
                    && mGoalEntity.EffectAmount( ItemEffectType.Drink ) > 0 )
                {
                    // The thirsty, hungry and tired icons show only while the goal entity actually
                    // provides that effect. Hunger with a goal that gives no food shows nothing.
                    entityManager.DrawObjectIsoTile( drawBatch, gameDefs.SpriteDef(csettings.ThoughtBubbleSprite), drawPos, Darken( SpriteDef.NoTintColor, Cell().LightLevel ), SpriteEffects.None );
                    drawSpriteID = csettings.ThirstySprite;
                }
                else if ( mBody.IsHungry && mGoalEntity != null
                    && mGoalEntity.EffectAmount( ItemEffectType.Food ) > 0 )
                {
                    entityManager.DrawObjectIsoTile( drawBatch, gameDefs.SpriteDef(csettings.ThoughtBubbleSprite), drawPos, Darken( SpriteDef.NoTintColor, Cell().LightLevel ), SpriteEffects.None );
                    drawSpriteID = csettings.HungrySprite;
                }
                //-- Need to leave this one lowest because sleeping otherwise overrides effects
                else if ( mBody.IsTired && mGoalEntity != null
                    && mGoalEntity.EffectAmount( ItemEffectType.Sleep ) > 0 )
                {
                    entityManager.DrawObjectIsoTile( drawBatch, gameDefs.SpriteDef(csettings.ThoughtBubbleSprite), drawPos, Darken( SpriteDef.NoTintColor, Cell().LightLevel ), SpriteEffects.None );
                    drawSpriteID = csettings.TiredSprite;
                }
                else if ( this is Automaton )
                {
                    // An unpowered automaton with no other state shows the sleeping icon; a
                    // powered one shows none.
                    Automaton a = this as Automaton;
                    if ( !a.IsPowered() )
                    {
                        drawSpriteID = csettings.SleepingSprite;
                    }
                }
            }

            //-- if no sprite, don't draw anything else
            if ( drawSpriteID != "" )
            {
                entityManager.DrawObjectIsoTile( drawBatch, gameDefs.SpriteDef(drawSpriteID), drawPos, Darken( SpriteDef.NoTintColor, Cell().LightLevel ), SpriteEffects.None );
            }
            return;
        }


        //------------------------------------------------------------------------
        //-- Game Loop

        public override void Update( float dt )
        {
            // Dead characters skip everything, including base.Update.
            if ( mBody.IsDead )
            {
                return;
            }
            if ( IsOffMap )
            { 
                // Off the map only the job goes on (an envoy's trip), so it can bring the character back.
                UpdateJob( dt );
                return;
            }

            Map map = GnomanEmpire.Instance.Map;
            // A death from the body's own update or from lava skips the rest of this update.
            if ( UpdateBody( dt ) )
            {
                return;
            }
            UpdateLava( dt );
            if ( mBody.IsDead )
            {
                return;
            }

            // The mind, surroundings, summoner check, squad position and behavior all run before
            // any movement this frame.
            mMind.Update( dt );

            CheckSurroundings();
            checkForHostileSummoners();

            SquadPosition squadPosition = SquadPosition();
            if ( squadPosition != null )
            {
                // A squad position whose Update returns true plays a 3D call-to-arms sound at the
                // character, but only with the Highlander perk.
                if ( squadPosition.Update( dt ) &&
                    squadPosition.Perk == SquadPositionPerk.Highlander )
                {
                    GnomanEmpire.Instance.AudioManager.FireSFXEvent3D( "CallToArms", Position );
                }
            }
            if ( mBehavior != null )
            {
                mBehavior.Execute( this, dt );
            }
            // The behavior may have taken the character off the map, so movement is skipped for
            // this frame.
            if ( IsOffMap )
            {
                return;
            }


            // These timers run down every frame and are not clamped, so they can go below zero.
            // mActionDelay only decreases while positive, yet it can still end slightly negative.
            mNoTargetTime -= dt;
            mLastSeek -= dt;
            if ( mActionDelay > 0 )
            {
                mActionDelay -= dt;
            }

            //-- Pathing
            if ( mFallTarget != -Vector3.One )
            {
                mMoveProgress += GameConstants.FallStep * dt;
                // Each pass of this loop drops the character by GameConstants.FallStepLevels in Z and takes
                // GameConstants.FallStep back off the accumulator. Falling stops at the first cell
                // that is walkable or has a floor, so one frame can fall several cells.
                while ( mMoveProgress > 1.0f / GameConstants.PathingFPS )
                {
                    mMoveProgress -= GameConstants.FallStep;
                    MoveTo( new Vector3( Position.X, Position.Y, Position.Z - GameConstants.FallStepLevels ), true );

                    if ( map.IsWalkable( Position ) || Cell().HasFloor() )
                    {
                        LandFromFall();
                        return;
                    }
                }
                // A frame spent falling never reaches pathing or base.Update, even when the fall
                // has not yet landed.
                return;
            }
            // A character standing where nothing is walkable and no floor exists starts falling,
            // and the fall itself is handled from the next frame on.
            if ( !( map.IsWalkable( Position ) ) )
            {
                if ( !Cell().HasFloor() )
                {
                    mFallTarget = Position;
                    mPathfinder.ClearPath();
                    mMoveProgress = 0;
                }
            }

            if ( mPathfinder.Pathing )
            {
                // Move speed times dt builds up in mMoveProgress, and each whole unit pays for one
                // path step. For example, speed 2.5 and dt 0.5 add 1.25, which gives one step and
                // leaves 0.25.
                float moveSpeed = mBody.MoveSpeed() * MoveModifier();
                //If our mover is dependent on the movee, don't move faster than the target
                if ( mActiveJob != null && mActiveJob.RequiredCharacter != null &&
                    ( Position - mActiveJob.RequiredCharacter.Position ).LengthSquared() <= 2 )
                {
                    // When the job's required character is within a squared distance of 2, this
                    // character slows to its speed. If that character has no body or is dead, the
                    // job is cancelled.
                    if ( mActiveJob.RequiredCharacter.Body == null || mActiveJob.RequiredCharacter.Body.IsDead )
                    {
                        CancelJob();
                    }
                    else
                    {
                        moveSpeed = Math.Min( moveSpeed, mActiveJob.RequiredCharacter.Body.MoveSpeed() );
                    }
                }

                mMoveProgress += moveSpeed * dt;
                // TeleportCharacters forces steps until the path ends whatever the progress is.
                // mMoveProgress can then drop below zero.
                while ( mPathfinder.Pathing && ( mMoveProgress > 1.0f || TeleportCharacters ) )
                {
                    mMoveProgress -= 1;
                    Vector3 next = mPathfinder.NextPos();
                    MapCell nextCell = GnomanEmpire.Instance.Map.GetCell( next );
                    // A step is allowed into a walkable cell, or into a cell whose proposed job is
                    // this character's active job.
                    if ( map.IsWalkable( next ) || mActiveJob != null && nextCell.ProposedJob == mActiveJob )
                    {
                        Faction faction = GnomanEmpire.Instance.World.AIDirector.Faction( FactionID );
                        // A character of a faction hostile to the player stops at a door, loses
                        // its progress and hands the door to checkForPlayerAttack.
                        if ( faction != null && faction.IsHostile( Faction.PlayerFactionID ) && nextCell.EmbeddedWall is Door )
                        {
                            mMoveProgress = 0;
                            checkForPlayerAttack( nextCell.EmbeddedWall as Door );
                            break;
                        }
                        if ( ShouldStopRunning() )
                        {
                            mPathfinder.ClearPath();
                            mMoveProgress = 0;
                            break;
                        }
                        if ( mPathfinder.Pathing )
                        {
                            // A nearby required character is moved onto this character's current
                            // cell before it steps, so it trails one cell behind.
                            if ( mActiveJob != null && mActiveJob.RequiredCharacter != null && ( Position - mActiveJob.RequiredCharacter.Position ).LengthSquared() <= 2 )
                                mActiveJob.RequiredCharacter.MoveTo( Position, true );
                            MoveTo( next );
                            // When StepPath returns false the path is cleared, which ends the
                            // loop.
                            if ( !mPathfinder.StepPath() )
                            {
                                mMoveProgress = 0;
                                mPathfinder.ClearPath();
                            }
                        }
                    }
                    else
                    {
                        // At a blocked cell the active job may path again. If that fails the job
                        // is cancelled, and continue re-tests the loop condition without clearing
                        // the path here.
                        if ( mActiveJob != null )
                        {
                            if ( mActiveJob.PathTo( this ) == false )
                            {
                                CancelJob();
                                mMoveProgress = 0;
                                continue;
                            }
                        }
                        // With no job to repath, the path is dropped and the loop ends.
                        mPathfinder.ClearPath();
                    }
                }
            }
            // base.Update only runs for characters that are alive, on the map and not falling.
            base.Update( dt );
        }

        //------------------------------------------------------------------------
        //-- Spawn / Delete
        public override void OnSpawn()
        {
            // Registers the character for updates and in its current cell. It joins its faction
            // only if the AI director knows that faction, and its history is stored by ID.
            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;

            entityManager.AddToUpdateList( this );
            Cell().AddCharacter( this );

            Faction faction = GnomanEmpire.Instance.World.AIDirector.Faction( FactionID );
            if ( faction != null )
            {
                faction.AddMember( this );
            }

            HistoryManager historyManager = GnomanEmpire.Instance.Fortress.HistoryManager;
            historyManager.AddHistory( ID, mHistory );
        }

        public override void OnDelete()
        {
            // The need goal and target are released before squad, pasture, rooms and job, so
            // nothing keeps pointing at this character.
            ReleaseCurrentNeedGoal();
            mCurrentTarget = null;
            mCurrentTargetHistory = null;
            LeaveSquad();
            LeavePasture();
            // These loops end only because SetOwner(null) and SetWorker(null) remove the entry
            // from mBedrooms and mSelectedWorkshops.
            while ( mBedrooms.Count > 0 )
            {
                mBedrooms[0].SetOwner( null );
            }
            while ( mSelectedWorkshops.Count > 0 )
            {
                mSelectedWorkshops[0].SetWorker( null );
            }
            if ( mActiveJob != null )
            {
                CancelJob();
            }
            // Items are dropped and cleaned up before the body is deleted, since DropItems comes
            // from the body.
            foreach ( Item item in mBody.DropItems() )
            {
                DropCleanup( item );
            }
            // The body and mind are nulled after their own OnDelete. The cell removal below still
            // works because Cell() depends only on Position.
            mBody.OnDelete();
            mBody = null;
            mMind.OnDelete();
            mMind = null;

            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            entityManager.RemoveFromUpdateList( this );
            Cell().RemoveCharacter( this );
        }

    }
}
