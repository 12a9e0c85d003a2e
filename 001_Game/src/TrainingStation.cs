/*
 * Runs a military training station tied to one set of training grounds. It lays out five
 * TrainOrder posts around the station's center, turned to match the grounds' orientation, and
 * pairs the soldiers on two of those posts into a sparring match. AssignResources builds the posts
 * for a fresh layout, and OnSerializationComplete builds them after loading, reusing orders the
 * squad already holds. FindTrainingPost, UpdateSpots and StartSparring then hand out posts, shift
 * soldiers between them and make the pair on posts 0 and 2 fight each other. The two-entry
 * combatant array is shared by IsSparringOver, StopSparring and ClearJobs, and it is saved and
 * loaded as entity IDs, with 0 for an empty slot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameLibrary;
using Microsoft.Xna.Framework;

namespace Game
{
    public sealed class TrainingStation : MilitaryStation
    {
        private TrainingGrounds mTrainingGrounds;
        /// <summary>
        /// Posts in the fixed offset order used when they are built, so the index sets each post's
        /// role: 0 and 2 are the sparring pair, and the odd ones are handed out while a match runs.
        /// The list is null until AssignResources or OnSerializationComplete runs.
        /// </summary>
        private List<TrainOrder> mJobPositions;
        /// <summary>
        /// The two soldiers currently sparring. The methods here set or clear both slots together,
        /// but loading can leave one slot null when its ID does not resolve to a Character.
        /// </summary>
        private Character[] mCombatants;
        /// <summary>
        /// Backs LogCombat; this class only stores and saves it.
        /// </summary>
        private bool mLogCombat;

        /// <summary>
        /// A new station starts with no combatants and with logging on; its posts come from
        /// AssignResources through FinishedDividingAreas.
        /// </summary>
        public TrainingStation(Int32 level, TrainingGrounds trainingGrounds)
            : base(level)
        {
            mType = MilitaryStationType.TrainingStation;

            mTrainingGrounds = trainingGrounds;

            mColor = new Color(0.4f, 0.4f, 1f, 1f);

            mCombatants = new Character[2];

            mLogCombat = true;
        }

        /// <summary>
        /// Reads fields in the order Serialize writes them after the base data: grounds ID, two
        /// combatant IDs, then the logging flag.
        /// </summary>
        public TrainingStation(BinaryReader reader)
            : base(reader)
        {
            GameEntityManager entities = GnomanEmpire.Instance.EntityManager;

            UInt32 trainingGroundsID = reader.ReadUInt32();
            mTrainingGrounds = entities.Entity(trainingGroundsID) as TrainingGrounds;
            // Links the grounds back to this station so the two refer to each other again after a
            // load.
            mTrainingGrounds.Station = this;

            Map map = GnomanEmpire.Instance.Map;

            // clear designated area
            foreach (Rectangle area in mAreas)
            {
                // Rectangle bounds are walked inclusively (<= Bottom and <= Right), so edge cells
                // lose their designation too, as AddingCell does for new cells.
                for (Int32 row = area.Top; row <= area.Bottom; ++row)
                {
                    for (Int32 col = area.Left; col <= area.Right; ++col)
                    {
                        MapCell cell = map.GetCell(mLevel, row, col);
                        cell.Designation = null;
                    }
                }
            }

            mCombatants = new Character[2];
            // The as cast leaves a slot null when the stored ID does not resolve to a Character.
            mCombatants[0] = entities.Entity(reader.ReadUInt32()) as Character;
            mCombatants[1] = entities.Entity(reader.ReadUInt32()) as Character;

            // A saved match resumes only when both fighters were found, and then each one targets
            // the other.
            if (mCombatants[0] != null && mCombatants[1] != null)
            {
                mCombatants[0].EnterCombat(mCombatants[1]);
                mCombatants[1].EnterCombat(mCombatants[0]);
            }

            // Saves older than version 40 store no flag, so logging defaults to on, as in the
            // other constructor.
            if (GnomanEmpire.Instance.LoadingSaveVersion >= 40)
            {
                mLogCombat = reader.ReadBoolean();
            }
            else
            {
                mLogCombat = true;
            }
        }

        public Boolean LogCombat
        {
            get
            {
                return mLogCombat;
            }
            set
            {
                mLogCombat = value;
            }
        }

        /// <summary>
        /// The write order must match the BinaryReader constructor exactly, or every later field is
        /// read from the wrong bytes.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            writer.Write(mTrainingGrounds.ID);

            if (mCombatants[0] != null)
            {
                writer.Write(mCombatants[0].ID);
            }
            else
            {
                // 0 marks an empty combatant slot.
                writer.Write(0u);
            }

            if (mCombatants[1] != null)
            {
                writer.Write(mCombatants[1].ID);
            }
            else
            {
                writer.Write(0u);
            }

            writer.Write(mLogCombat);
        }

        /// <summary>
        /// Rebuilds the post list once loading has finished, because the posts themselves are never
        /// written by Serialize.
        /// </summary>
        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();

            mJobPositions = new List<TrainOrder>();

            if (AssignedSquad != null)
            {
                // For saves older than version 8, each squad member's current TrainOrder is
                // cancelled before posts are matched below.
                if (GnomanEmpire.Instance.LoadingSaveVersion < 8)
                {
                    foreach (Character character in AssignedSquad.Members)
                    {
                        if (character != null)
                        {
                            if (character.Job is TrainOrder)
                            {
                                TrainOrder job = character.Job as TrainOrder;
                                job.Cancel();
                            }
                        }
                    }
                }

                Vector3 center = CenterPosition();
                // Same offsets and rotation as AssignResources, so slot indices mean the same
                // thing here as on a freshly built station.
                Vector2[] positions = new Vector2[] { new Vector2(-1, -1), new Vector2(0, -1), new Vector2(1, -1), new Vector2(1, 0), new Vector2(1, 1) };
                Camera camera = GnomanEmpire.Instance.Camera;
                // (4 - o) % 4 inverts the grounds' orientation: 1 gives 3, 3 gives 1, 2 stays 2,
                // and 0 stays 0 because 4 % 4 is 0.
                CameraOrientation orientation = (CameraOrientation)((4 - (Int32)mTrainingGrounds.Orientation) % 4);
                foreach (Vector2 raw in positions)
                {
                    Vector2 xz = camera.RotateMapVector(new Vector2(raw.X, raw.Y), orientation);
                    Vector3 position = new Vector3(xz, 0f) + center;
                    bool add = true;
                    // A held order is reused only if it sits on exactly this post and its
                    // TrainJobData points at these grounds; otherwise the slot gets a new
                    // TrainOrder.
                    foreach (Character character in AssignedSquad.Members)
                    {
                        if (character != null)
                        {
                            if (character.Job is TrainOrder)
                            {
                                TrainOrder job = character.Job as TrainOrder;
                                if (job.Position == position)
                                {
                                    TrainJobData data = job.Data as TrainJobData;
                                    if (data.TrainingGrounds == mTrainingGrounds)
                                    {
                                        mJobPositions.Add(job);
                                        add = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (add)
                    {
                        mJobPositions.Add(new TrainOrder(position, mTrainingGrounds));
                    }
                }
            }
            else
            {
                // Without a squad there are no held orders to reuse, so a fresh layout is built.
                AssignResources();
            }
        }
        /// <summary>
        /// No cell of this station can be designated; AddingCell also wipes any designation a cell
        /// already has.
        /// </summary>
        protected override Boolean CanDesignateCell(MapCell cell, Vector3 pos)
        {
            return false;
        }

        protected override void FinishedDividingAreas()
        {
            AssignResources();
        }

        protected override void AddingCell(MapCell cell)
        {
            cell.Designation = null;
        }

        public override void RemoveFromManager()
        {

        }

        protected override void RemovingCell(MapCell cell)
        {

        }

        public override void Remove()
        {
            base.Remove();

            mTrainingGrounds = null;

            GnomanEmpire.Instance.Region.Fortress.Military.TrainingStations.Remove(this);
        }

        /// <summary>
        /// ClearJobs reads AssignedSquad, so calling it before the base method lets it act on the
        /// squad that is assigned at that moment.
        /// </summary>
        public override void UnassignSquad(Int32 shift)
        {
            ClearJobs();

            base.UnassignSquad(shift);
        }

        /// <summary>
        /// Same ordering as UnassignSquad: jobs and combat are cleared before the base removal.
        /// </summary>
        public override void RemoveSquad(Int32 shift)
        {
            ClearJobs();

            base.RemoveSquad(shift);
        }

        /// <summary>
        /// Returns early when the posts were never built. Otherwise it ends any match: squad
        /// members targeting a squadmate leave combat, both combatant slots are cleared, and every
        /// soldier holding a post has its job cancelled. The post orders themselves stay in the
        /// list.
        /// </summary>
        public void ClearJobs()
        {
            if (mJobPositions == null)
            {
                return;
            }

            if (AssignedSquad != null)
            {
                foreach (Character character in AssignedSquad.Members)
                {
                    if (character != null)
                    {
                        if (AssignedSquad.Members.Contains(character.CurrentTarget))
                        {
                            character.LeaveCombat();
                        }
                    }
                }
            }

            mCombatants[0] = null;
            mCombatants[1] = null;

            foreach (TrainOrder job in mJobPositions)
            {
                if (job.ClaimedBy != null)
                {
                    job.ClaimedBy.CancelJob(null);
                }
            }
        }

        /// <summary>
        /// Replaces the post list with five new orders: each offset is rotated by the inverted
        /// grounds orientation and added to the station's center with a Z offset of 0.
        /// </summary>
        private void AssignResources()
        {
            Vector3 center = CenterPosition();
            Vector2[] positions = new Vector2[] { new Vector2(-1, -1), new Vector2(0, -1), new Vector2(1, -1), new Vector2(1, 0), new Vector2(1, 1) };
            Camera camera = GnomanEmpire.Instance.Camera;
            mJobPositions = new List<TrainOrder>();
            CameraOrientation orientation = (CameraOrientation)((4 - (Int32)mTrainingGrounds.Orientation) % 4);
            foreach (Vector2 raw in positions)
            {
                Vector2 xz = camera.RotateMapVector(new Vector2(raw.X, raw.Y), orientation);
                Vector3 position = new Vector3(xz, 0f) + center;
                mJobPositions.Add(new TrainOrder(position, mTrainingGrounds));
            }
        }

        /// <summary>
        /// The station itself is never drawn.
        /// </summary>
        protected override Boolean ShouldDraw()
        {
            return false;
        }

        protected override String GenerateName()
        {
            // Unrenamed, the station goes by its grounds' name.
            return mTrainingGrounds.Name();
        }

        /// <summary>
        /// Hands out the first unclaimed post of one parity. With no match running it scans 0, 2,
        /// 4, so the sparring posts 0 and 2 fill first; during a match it scans 1 and 3 only.
        /// Example: if 0 is claimed and 2 is free with no match, it returns post 2. It returns null
        /// when every post of that parity is claimed.
        /// </summary>
        public TrainOrder FindTrainingPost()
        {
            Int32 startAt = IsSparringOver() ? 0 : 1;
            for (Int32 i = startAt; i < mJobPositions.Count; i += 2)
            {
                if (!mJobPositions[i].Claimed)
                {
                    return mJobPositions[i];
                }
            }

            return null;
        }

        /// <summary>
        /// For each unclaimed post, the soldier on the first claimed post after it gives up that
        /// job and asks for a post again, so soldiers can be reshuffled toward the free slot. The
        /// break limits this to one soldier for each free post, while the outer loop keeps going.
        /// </summary>
        public void UpdateSpots()
        {
            for (Int32 i = 0; i < mJobPositions.Count; ++i)
            {
                if (!mJobPositions[i].Claimed)
                {
                    for (Int32 j = i + 1; j < mJobPositions.Count; ++j)
                    {
                        if (mJobPositions[j].Claimed)
                        {
                            Character character = mJobPositions[j].ClaimedBy;
                            character.CancelJob(null);
                            character.FindTrainingPost();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks only posts 0 and 2 (i takes the values 0 and 2), and a soldier counts only when
        /// standing exactly on the post's position. If both are ready and neither has a target,
        /// they drop their post jobs and target each other. Returns whether a match began.
        /// </summary>
        public Boolean StartSparring()
        {
            List<Character> readySoldiers = new List<Character>();
            for (Int32 i = 0; i <= 2; i += 2)
            {
                if (mJobPositions[i].Claimed)
                {
                    if (mJobPositions[i].ClaimedBy.Position == mJobPositions[i].Position)
                    {
                        readySoldiers.Add(mJobPositions[i].ClaimedBy);
                    }
                }
            }
            if (readySoldiers.Count > 1)
            {
                if (readySoldiers[0].CurrentTarget == null)
                {
                    if (readySoldiers[1].CurrentTarget == null)
                    {
                        mCombatants[0] = readySoldiers[0];
                        mCombatants[1] = readySoldiers[1];

                        mCombatants[0].CancelJob(null);
                        mCombatants[1].CancelJob(null);

                        mCombatants[0].EnterCombat(mCombatants[1]);
                        mCombatants[1].EnterCombat(mCombatants[0]);

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A match counts as over once either slot is empty or either fighter has no current
        /// target.
        /// </summary>
        public Boolean IsSparringOver()
        {
            if (mCombatants[0] == null || mCombatants[1] == null)
            {
                return true;
            }

            if (mCombatants[0].CurrentTarget == null || mCombatants[1].CurrentTarget == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both FindAttackTarget calls run even when the first one succeeds, because found is only
        /// set and never returned early.
        /// </summary>
        public Boolean HasRealAttackTargets()
        {
            Boolean found = false;

            if (mCombatants[0] != null)
            {
                if (mCombatants[0].FindAttackTarget())
                {
                    found = true;
                }
            }

            if (mCombatants[1] != null)
            {
                if (mCombatants[1].FindAttackTarget())
                {
                    found = true;
                }
            }

            return found;
        }

        /// <summary>
        /// Does nothing without a squad. The pair is cleared first, so IsSparringOver already
        /// reports true while the claimed posts are cancelled and re-sought. After that, squad
        /// members still targeting a squadmate leave combat.
        /// </summary>
        public void StopSparring()
        {
            if (AssignedSquad == null)
            {
                return;
            }

            mCombatants[0] = null;
            mCombatants[1] = null;

            for (Int32 i = 0; i < mJobPositions.Count; ++i)
            {
                if (mJobPositions[i].Claimed)
                {
                    Character character = mJobPositions[i].ClaimedBy;

                    character.CancelJob(null);
                    character.FindTrainingPost();
                }
            }

            foreach (Character each in AssignedSquad.Members)
            {
                if (each != null)
                {
                    if (AssignedSquad.Members.Contains(each.CurrentTarget))
                    {
                        each.LeaveCombat();
                    }
                }
            }
        }

        /// <summary>
        /// This station opens no UI.
        /// </summary>
        public override void ShowUI()
        {
        }
    }
}
