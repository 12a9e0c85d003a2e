/*
 * A workshop that owns a training station and runs a timed sparring cycle for it. The building
 * constructor registers the station with the fortress military and divides the workshop's
 * footprint into the station's allowed areas. Spawning adds the workshop to the entity update list
 * and deletion removes it, so Update runs only while it exists. The loading constructor restores
 * only the sparring flag and timer; mStation stays null there until the Station setter assigns it.
 */
using System.IO;
using GameLibrary;
using Game.GUI;
using Microsoft.Xna.Framework;

namespace Game
{
    public sealed class TrainingGrounds : Workshop
    {
        /// <summary>The drills of the grounds, one squad slot of the station each.</summary>
        public enum Weapons { Melee, Shields, Archery }

        /// <summary>A squad box's index when nothing is selected.</summary>
        public const int kInvalidSquad = -1;

        private TrainingStation mStation;

        private bool mIsSparring;
        private float mSparringTimer;

        public TrainingGrounds(Vector3 pos, string workshopID, CameraOrientation orientation, System.Collections.Generic.List<Item> components)
            : base(pos, workshopID, components)
        {
            var workshopDef = GnomanEmpire.Instance.GameDefs.WorkshopDef(WorkshopID);

            Orientation = orientation;

            // The station is tied to the workshop's Z level and to this workshop.
            mStation = new TrainingStation((int)pos.Z, this);

            // The definition's bounds are shifted by the workshop's X and Y while keeping their
            // size; for example, bounds left 2 and pos.X 10 give a left edge of 12.
            mStation.DivideIntoAllowedAreas(new Rectangle(
                workshopDef.Bounds.Left + (int)pos.X,
                workshopDef.Bounds.Top + (int)pos.Y,
                workshopDef.Bounds.Width,
                workshopDef.Bounds.Height));

            GnomanEmpire.Instance.Region.Fortress.Military.TrainingStations.Add(mStation);

            mIsSparring = false;

            mSparringTimer = 0.0f;
        }

        public TrainingGrounds(BinaryReader reader, GameEntityManager entMan)
            : base(reader, entMan)
        {
            // Reads must follow Serialize's order: base state, then the bool, then the float.
            mIsSparring = reader.ReadBoolean();
            mSparringTimer = reader.ReadSingle();
        }

        public TrainingStation Station
        {
            get
            {
                return mStation;
            }
            set
            {
                mStation = value;
            }
        }

        public override void OnSerializationComplete() { base.OnSerializationComplete(); }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write(mIsSparring);
            writer.Write(mSparringTimer);
        }

        public override int TypeID() { return (int)GameEntityType.TrainingGrounds; }

        public override void OnSpawn()
        {
            base.OnSpawn();

            GnomanEmpire.Instance.EntityManager.AddToUpdateList(this);
        }

        public override void OnDelete()
        {
            base.OnDelete();

            GnomanEmpire.Instance.EntityManager.RemoveFromUpdateList(this);
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            if (mSparringTimer > 0.0)
            {
                mSparringTimer -= dt;
            }

            // When the countdown runs out, an active sparring ends with a rest of 15. Otherwise a
            // new sparring is tried, lasting up to 10. If it can't start, spots are refreshed and
            // the timer stays at or below zero, so the attempt repeats on the next update.
            if (mSparringTimer <= 0.0)
            {
                if (mIsSparring)
                {
                    mStation.StopSparring();

                    mSparringTimer = 15;

                    mIsSparring = false;
                }
                else if (mStation.StartSparring())
                {
                    mIsSparring = true;

                    mSparringTimer = 10;
                }
                else
                {
                    mStation.UpdateSpots();
                }
            }
            else if (mIsSparring)
            {
                // Sparring ends early when the station reports it is over or real attack targets
                // exist. The timer is set to 0, so the next update may try to start again at once.
                if (mStation.IsSparringOver() || mStation.HasRealAttackTargets())
                {
                    mStation.StopSparring();

                    mSparringTimer = 0;
                    mStation.UpdateSpots();

                    mIsSparring = false;
                }
            }
        }

        public override void Deconstruct()
        {
            base.Deconstruct();

            mStation.Remove();
        }

        public override void ShowBuildMenu() { GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new TrainingGroundsUI(GnomanEmpire.Instance.GuiManager.Manager, this), false); }

        /// <summary>
        /// The shift index is passed unchanged to the station, which holds the assignments.
        /// </summary>
        public void AssignSquad(Squad squad, int shift) { mStation.AssignSquad(squad, shift); }

        public void UnassignSquad(int shift) { mStation.UnassignSquad(shift); }

        public Squad GetAssignedSquad(int shift) { return mStation.GetAssignedSquad(shift); }
    }
}
