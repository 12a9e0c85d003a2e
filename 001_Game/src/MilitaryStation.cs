/*
 * Base for military stations that hold up to three squads, one per daily shift, and keep the squad
 * links two-way. AssignSquad and UnassignSquad update both the slot and the squad, and
 * CurrentShift maps the region clock to a slot index so that AssignedSquad returns whichever squad
 * is on duty now.
 */
namespace Game
{
    using Microsoft.Xna.Framework;
    using System;
    using System.IO;

    public abstract class MilitaryStation : Designation
    {
        // Fields
        private Squad[] mAssignedSquads;
        protected MilitaryStationType mType;

        // Methods
        public MilitaryStation(int level) : base(level)
        {
            this.mAssignedSquads = new Squad[3];
            for (int i = 0; i < this.mAssignedSquads.Length; i++)
            {
                this.mAssignedSquads[i] = null;
            }
        }

        public MilitaryStation(BinaryReader reader) : base(reader)
        {
            this.mAssignedSquads = new Squad[3];
            for (int j = 0; j < this.mAssignedSquads.Length; j++)
            {
                this.mAssignedSquads[j] = null;
            }
            // Saves older than version 0x1b carry no station type, so mType keeps its default and
            // subclasses set it themselves; this read must stay in step with Serialize.
            if (GnomanEmpire.Instance.LoadingSaveVersion >= 0x1b)
            {
                this.mType = (MilitaryStationType)reader.ReadInt32();
            }
        }

        /// <summary>
        /// Out-of-range shifts are ignored, and any previous squad is released through
        /// UnassignSquad before the new one is stored and told of its station; a null squad just
        /// clears the slot.
        /// </summary>
        public virtual void AssignSquad(Squad squad, int shift)
        {
            if ((shift < 0) || (shift >= this.mAssignedSquads.Length))
            {
                return;
            }
            this.UnassignSquad(shift);
            this.mAssignedSquads[shift] = squad;
            if (this.mAssignedSquads[shift] != null)
            {
                this.mAssignedSquads[shift].AssignStation(this, shift);
            }
        }

        /// <summary>
        /// Treats the time value as seconds into a 3600-second day; for example 1200 gives 1/3 of a
        /// day, hour 8, so shift 1. Hours 4 to 14 give shift 1, 14 to 20 give shift 2, and
        /// everything else gives 0, so the result is always a valid slot.
        /// </summary>
        public static int CurrentShift()
        {
            float secondVal = GnomanEmpire.Instance.Region.Time.Value;
            float dayFraction = secondVal / 3600f;
            float hour = dayFraction * 24f;
            if ((hour >= 4f) && (hour < 14f))
            {
                return 1;
            }
            if ((hour >= 14f) && (hour < 20f))
            {
                return 2;
            }
            return 0;
        }

        public virtual Squad GetAssignedSquad(int shift)
        {
            if ((shift >= 0) && (shift < this.mAssignedSquads.Length))
            {
                return this.mAssignedSquads[shift];
            }
            return null;
        }

        public override void Remove()
        {
            this.UnassignSquad(0);
            this.UnassignSquad(1);
            this.UnassignSquad(2);
            base.Remove();
        }

        /// <summary>
        /// Clears the slot without calling back into the squad, unlike UnassignSquad.
        /// </summary>
        public virtual void RemoveSquad(int shift)
        {
            if ((shift >= 0) && (shift < this.mAssignedSquads.Length))
            {
                this.mAssignedSquads[shift] = null;
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write((int)this.mType);
        }

        public virtual void UnassignSquad(int shift)
        {
            if ((shift < 0) || (shift >= this.mAssignedSquads.Length))
            {
                return;
            }
            if (this.mAssignedSquads[shift] != null)
            {
                this.mAssignedSquads[shift].UnassignStation(shift);
            }
            this.mAssignedSquads[shift] = null;
        }

        // Properties
        public Squad AssignedSquad
        {
            get
            {
                return this.mAssignedSquads[CurrentShift()];
            }
        }

        public MilitaryStationType Type
        {
            get
            {
                return this.mType;
            }
        }
    }
}
