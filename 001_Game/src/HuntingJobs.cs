/*
 * Animal-handling jobs: butchering a carcass part or a live animal at a butcher shop, moving an
 * animal into a pasture, collecting products from a farm animal, and filling a trough with items.
 * The butcher jobs keep the shop's entity id in a ButcherJobData. It is written right after the
 * base job fields and read back in the same order by the reader constructors. They look the shop
 * up by that id to report completion. The live-animal, pasture and farm jobs hold the target in
 * mRequiredCharacter and claim it together with the job, removing the job when no animal is set.
 * FillTroughJob keeps the trough on its cell informed of its current job across loading,
 * cancelling and completing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// Carries the id of the workshop a butcher job belongs to; it is the only field saved, as one
    /// 4-byte unsigned integer.
    /// </summary>
    public sealed class ButcherJobData : JobData
    {
        uint mWorkshopId = 0;

        public ButcherJobData( uint workshopID )
        {
            mWorkshopId = workshopID;
        }

        /// <summary>
        /// Reads exactly the uint written by Serialize, so the two must stay in step.
        /// </summary>
        public ButcherJobData(System.IO.BinaryReader reader)
        {
            mWorkshopId = reader.ReadUInt32();
        }

        public uint WorkshopID
        {
            get
            {
                return mWorkshopId;
            }
        }

        public override void Serialize( System.IO.BinaryWriter writer )
        {
            writer.Write( mWorkshopId );
        }
    }

    public sealed class ButcherJob : Job
    {
        /// <summary>
        /// Where the body part to butcher lies, which can differ from the job's own position; it is
        /// saved separately from the base job fields.
        /// </summary>
        protected Vector3 mComponentPosition;

        public ButcherJob( Vector3 position, Vector3 componentPosition, BodyPartItem bodyPartItem, float difficulty, int requiredSkill, ButcherJobData data )
            : base( JobType.Butcher, position, ( position == Vector3.Zero ), difficulty, requiredSkill, data, false )
        {
            mAttributeUsed = CharacterAttributeType.Fitness;
            mComponentPosition = componentPosition;
            // The body part becomes the single required component and is set as the next one to
            // fetch, so the worker knows which item to gather.
            this.RequiredComponents.Add( new JobComponent(bodyPartItem.ItemID, bodyPartItem.MaterialID) );
            this.SetNextComponent( bodyPartItem );
        }

        public ButcherJob(System.IO.BinaryReader reader)
            : base(reader)
        {
            // Read order must mirror Serialize: base fields, then the workshop id, then X, Y and Z
            // of the component position.
            this.mData = new ButcherJobData(reader);
            this.mComponentPosition = new Vector3(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
        }

        public override void Serialize(System.IO.BinaryWriter writer)
        {
            base.Serialize(writer);
            this.mData.Serialize(writer);
            // Coordinates are stored as truncated integers, so a position of (3.7, 2, 1) comes
            // back as (3, 2, 1) after loading.
            writer.Write((int)this.mComponentPosition.X);
            writer.Write((int)this.mComponentPosition.Y);
            writer.Write((int)this.mComponentPosition.Z);
        }

        public override Vector3 ComponentPosition
        {
            get
            {
                return mComponentPosition;
            }
        }

        /// <summary>
        /// Butcher jobs draw no marker on the map.
        /// </summary>
        public override void Draw( SpriteBatch spriteBatch, Vector3 position )
        {
        }

        public override void Claim( Character character )
        {
            base.Claim( character );

            // The job cannot go on with no claimed body part, or when that part is already claimed
            // by another character, so the claimant is released and the job removed. Otherwise the
            // part is claimed by the same worker.
            if( this.mClaimedComponents.Count == 0 || ( this.mClaimedComponents[ 0 ].Claimed == true && this.mClaimedComponents[ 0 ].ClaimedBy != character ) )
            {
                this.mClaimedBy = null;
                this.RemoveJob();
            }
            else
            {
                this.mClaimedComponents[ 0 ].Claim( character );
            }
        }

        public override void ClearClaimedComponents()
        {
            // Every claimed component is abandoned, freeing it for other jobs.
            foreach( Item item in this.mClaimedComponents )
            {
                item.Abandon();
            }
        }

        public override void Complete( Character character )
        {
            base.Complete( character );

            ButcherJobData data = this.Data as ButcherJobData;
            // Without butcher data there is no shop to deliver to, so completion only logs a
            // message and stops.
            if (data == null)
            {
                Console.WriteLine("Attempt to complete a butcher job with no data.");
                return;
            }

            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            GnomanEmpire.Instance.Map.GetCell(this.ComponentPosition);

            if (this.AreComponentsGathered() == true)
            {
                List<Item> tempList = new List<Item>(this.ClaimedComponents);
                // Only the first claimed component is butchered, and only if it is a body part.
                BodyPartItem bodyPart = tempList[0] as BodyPartItem;

                if (bodyPart == null)
                {
                    return;
                }
                else
                {
                    ButcherShop butcherShop = entityManager.Entity( data.WorkshopID ) as ButcherShop;
                    
                    List<Item> harvestedItems = bodyPart.HarvestedItems;
                    // Each harvested item is placed at a spot supplied by the shop, takes the body
                    // part's character history as its crafter history, and is registered with the
                    // fortress.
                    foreach (Item harvestedItem in harvestedItems)
                    {
                        harvestedItem.Position = butcherShop.NewItemPos();
                        harvestedItem.CrafterHistory = bodyPart.CharacterHistory;
                        GnomanEmpire.Instance.Fortress.CreateItem(harvestedItem);
                    }
                    // The body part drops any items it still holds, then leaves the fortress list
                    // and the entity manager, in that order.
                    bodyPart.DropAllItems();
                    GnomanEmpire.Instance.Fortress.RemoveItem(bodyPart);
                    GnomanEmpire.Instance.EntityManager.DeleteEntity(bodyPart);

                    character.IncreaseAttribute( CharacterAttributeType.Nimbleness, 0.50f * mDifficulty );
                    character.IncreaseAttribute( CharacterAttributeType.Fitness, 0.50f * mDifficulty );
                    this.IncreaseSkills( character );
                    // The shop is told last, after the products exist and the part is gone.
                    butcherShop.JobComplete(this);
                }
            }
        }
    }

    public sealed class ButcherLiveAnimalJob : Job
    {
        public ButcherLiveAnimalJob( Vector3 position, Character animal, float difficulty, int requiredSkill, ButcherJobData data )
            : base( JobType.ButcherLiveAnimal, position, ( position == Vector3.Zero ), difficulty, requiredSkill, data, false )
        {
            mAttributeUsed = CharacterAttributeType.Fitness;
            // The live animal is the required character, and claiming the job also claims it.
            this.mRequiredCharacter = animal;
        }

        public ButcherLiveAnimalJob(System.IO.BinaryReader reader)
            : base(reader)
        {
            this.mData = new ButcherJobData(reader);
        }

        public override void Serialize(System.IO.BinaryWriter writer)
        {
            base.Serialize(writer);
            this.mData.Serialize(writer);
        }

        public override void Draw( SpriteBatch spriteBatch, Vector3 position )
        {
        }

        public override void Claim( Character character )
        {
            base.Claim( character );

            // An animal that is still set is claimed for the same worker; if none is set, the job
            // is removed before its claimant is cleared.
            if( this.mRequiredCharacter != null )
            {
                this.mRequiredCharacter.Claim( character );
            }
            else
            {
                this.RemoveJob();
                this.mClaimedBy = null;
            }
        }

        public override void Cancel()
        {
            base.Cancel();

            ButcherJobData data = this.Data as ButcherJobData;
            if (data == null)
            {
                return;
            }

            // The shop is told that this live-animal job is being cancelled.
            ButcherShop butcherShop = GnomanEmpire.Instance.EntityManager.Entity(data.WorkshopID) as ButcherShop;
            butcherShop.CancelingButcherLiveAnimalJob(this);
        }

        public override void Complete( Character character )
        {
            base.Complete( character );

            ButcherJobData data = this.Data as ButcherJobData;
            if (data == null)
            {
                Console.WriteLine("Attempt to complete a butcher job with no data.");
                return;
            }

            // The animal leaves its pasture before it is killed; Killed returns the body part item
            // that is handed to the shop along with the job.
            this.mRequiredCharacter.LeavePasture();
            BodyPartItem killed = this.mRequiredCharacter.Killed();

            // This is the largest single attribute gain in these jobs: an mDifficulty of 1 gives
            // 1.25 Fitness.
            character.IncreaseAttribute( CharacterAttributeType.Fitness, 1.25f * mDifficulty );

            this.IncreaseSkills( character );

            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            ButcherShop butcherShop = entityManager.Entity( data.WorkshopID ) as ButcherShop;
            butcherShop.JobComplete( this, killed );
        }
    }

    public sealed class PastureAnimalJob : Job
    {
        public PastureAnimalJob( Vector3 position, Character animal, float difficulty, int requiredSkill )
            : base( JobType.PastureAnimal, position, ( position == Vector3.Zero ), difficulty, requiredSkill )
        {
            mAttributeUsed = CharacterAttributeType.Nimbleness;
            this.mRequiredCharacter = animal;
        }

        public PastureAnimalJob(System.IO.BinaryReader reader)
            : base(reader)
        {
        }

        public override void Serialize(System.IO.BinaryWriter writer)
        {
            // Only the base fields are saved, matching the reader constructor, which reads nothing
            // extra.
            base.Serialize(writer);
        }

        public override void Cancel()
        {
            base.Cancel();

            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell( this.Position );

            if( cell.HasDesignation() == true )
            {
                cell.ProposedJob = null;
            }
        }

        public override void Claim( Character character )
        {
            base.Claim( character );

            if( this.mRequiredCharacter != null )
            {
                this.mRequiredCharacter.Claim( character );
            }
            else
            {
                this.RemoveJob();
                this.mClaimedBy = null;
            }
        }

        public override void Complete( Character character )
        {
            base.Complete( character );

            MapCell cell = GnomanEmpire.Instance.Map.GetCell( this.Position );
            // The pasture comes from the designation on the job's cell; the animal is moved onto
            // that cell and then joined to it.
            Pasture pasture = cell.Designation as Pasture;

            // the claim function should have already moved the character to the animal
            this.mRequiredCharacter.MoveTo( this.Position );
            this.mRequiredCharacter.JoinPasture( pasture );

            character.IncreaseAttribute( CharacterAttributeType.Nimbleness, 0.3f * mDifficulty );
            this.IncreaseSkills( character );
        }
    }

    public sealed class FarmAnimalJob : Job
    {
        public FarmAnimalJob( Vector3 position, Character animal, float difficulty, int requiredSkill )
            : base( JobType.FarmAnimal, position, ( position == Vector3.Zero ), difficulty, requiredSkill )
        {
            mAttributeUsed = CharacterAttributeType.Nimbleness;
            this.mRequiredCharacter = animal;
        }

        public FarmAnimalJob(System.IO.BinaryReader reader)
            : base(reader)
        {
        }

        public override void Serialize(System.IO.BinaryWriter writer)
        {
            base.Serialize(writer);
        }

        public override void Cancel()
        {
            base.Cancel();

            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell( this.Position );

            if( cell.HasDesignation() == true )
            {
                cell.ProposedJob = null;
            }
        }

        public override void Claim( Character character )
        {
            base.Claim( character );

            if( this.mRequiredCharacter != null )
            {
                this.mRequiredCharacter.Claim( character );
            }
            else
            {
                this.RemoveJob();
                this.mClaimedBy = null;
            }
        }

        public override void Complete( Character character )
        {
            base.Complete( character );

            // An animal within 0.5 units of the worker is snapped to the worker's position. For
            // example, an offset of (0.3, 0.4, 0) has squared length 0.09 + 0.16 = 0.25 and
            // qualifies. An animal still elsewhere after this yields no products.
            if( ( character.Position - this.mRequiredCharacter.Position ).LengthSquared() <= 0.25f )
            {
                this.mRequiredCharacter.MoveTo( character.Position );
            }

            if( character.Position != this.mRequiredCharacter.Position )
            {
                return;
            }

            List<Item> products = new List<Item>();
            // The animal's body fills the list with its farmable products, which are placed at the
            // animal, tagged with its history and registered with the fortress.
            this.mRequiredCharacter.Body.FarmItems( ref products );

            foreach( Item product in products )
            {
                product.Position = this.mRequiredCharacter.Position;
                product.CrafterHistory = this.mRequiredCharacter.History;
                GnomanEmpire.Instance.Fortress.CreateItem( product );
            }

            // Nimbleness and Charm each rise by 0.15 times the difficulty.
            character.IncreaseAttribute( CharacterAttributeType.Nimbleness, 0.15f * mDifficulty );

            character.IncreaseAttribute(CharacterAttributeType.Charm, 0.15f * mDifficulty);

            this.IncreaseSkills( character );
        }
    }

    public sealed class FillTroughJob : Job
    {
        public FillTroughJob( Vector3 position )
            : base( JobType.FillTrough, position, false, 0.5f, 0, null, true)
        {
        }

        public FillTroughJob( System.IO.BinaryReader reader)
            : base(reader)
        {
            // After loading, a proposed-job reference to this job is cleared from the cell, and a
            // trough in the cell's wall slot is given this job back as its current one.
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(this.Position);

            if (cell.ProposedJob == this)
            {
                cell.ProposedJob = null;
            }

            if (cell.EmbeddedWall is Trough)
            {
                Trough trough = (cell.EmbeddedWall as Trough);
                trough.SetCurrentJob(this);
            }

        }

        public override void Serialize( System.IO.BinaryWriter writer )
        {
            base.Serialize( writer );
        }

        public override void Cancel()
        {
            base.Cancel();

            MapCell cell = GnomanEmpire.Instance.Map.GetCell(this.Position);

            // Cancelling reports the job to the trough as completed, so the trough is no longer
            // tied to it.
            if (cell.EmbeddedWall is Trough)
            {
                Trough trough = (cell.EmbeddedWall as Trough);
                trough.JobCompleted(this);
            }
        }

        public override void Complete( Character character )
        {
            base.Complete( character );

            MapCell cell = GnomanEmpire.Instance.Map.GetCell(this.Position);
            Trough trough = null;

            // The trough is released from this job before anything else; if no trough is there,
            // completion stops without using the items.
            if (cell.EmbeddedWall is Trough) 
            { 
                trough = (cell.EmbeddedWall as Trough);
                trough.JobCompleted(this);
            }

            if (trough == null)
            {
                return;
            }

            if( this.AreComponentsGathered() == true )
            {
                Fortress fortress = GnomanEmpire.Instance.Fortress;
                // Every claimed item leaves the cell and the fortress item list and is added to
                // the trough's contents.
                foreach( Item item in this.ClaimedComponents )
                {
                    cell.RemoveObject( item );
                    fortress.RemoveItem( item );
                    trough.AddItem( item );
                }

                character.IncreaseAttribute( CharacterAttributeType.Focus, 0.5f * mDifficulty );
                this.IncreaseSkills( character );
            }
        }
    }
}
