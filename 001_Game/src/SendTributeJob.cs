using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Game.GUI;

namespace Game
{
    public sealed class SendTributeJobData : JobData
    {
        /// <summary>
        /// This identifies the faction that receives the tribute. It is the only serialized field.
        /// </summary>
        private uint mFactionID;
        public SendTributeJobData(uint factionID)
        {
            mFactionID = factionID;
        }

        /// <summary>
        /// This reads the single uint written by Serialize. Both must stay in step.
        /// </summary>
        public SendTributeJobData(System.IO.BinaryReader reader)
        {
            mFactionID = reader.ReadUInt32();
        }

        public uint FactionID
        {
            get
            {
                return mFactionID;
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(mFactionID);
        }
    }

    /// <summary>
    /// This job is created when sending tribute to another faction.
    /// </summary>
    public sealed class SendTributeJob : Job
    {
        private Envoy mEnvoy;
        private Vector3 mLocationPosition;
        private float mAmount;

        /// <summary>
        /// Construct a job to be used when sending tribute to a foreign faction
        /// </summary>
        /// <param name="position">The position near where the tribute is gathered</param>
        /// <param name="data">job startup data</param>
        public SendTributeJob(Vector3 position, SendTributeJobData data)
            : base(GameLibrary.JobType.SendTribute, position, false, 0.5f, 3, data, false)
        {
            mEnvoy = null;
            mLocationPosition = Position;
            mAmount = 0.0f;
        }

        /// <summary>
        /// Create the job from file
        /// </summary>
        /// <param name="reader"></param>
        public SendTributeJob(System.IO.BinaryReader reader)
            : base(reader)
        {
            // The read order mirrors Serialize exactly: base, data, envoy flag and envoy,
            // position, then the tribute amount last.
            mData = new SendTributeJobData(reader);
            if (reader.ReadBoolean())
            {
                mEnvoy = new Envoy(reader);
            }
            else
            {
                mEnvoy = null;
            }
            mLocationPosition = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            // The gathered amount is stored with the save, so tribute collected before a save is
            // still paid after loading.
            mAmount = reader.ReadSingle();
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(Position);
            // A loaded job is not left recorded as the proposed job of its own cell. Only an entry
            // pointing at this instance is cleared.
            if (cell.ProposedJob == this)
            {
                cell.ProposedJob = null;
            }
        }

        /// <summary>
        /// If this flag is true, the job is cancelled when fortress begins to sleep.
        /// </summary>
        public override bool CancelWhenSleeping
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Save the job state
        /// </summary>
        /// <param name="writer"></param>
        public override void Serialize(System.IO.BinaryWriter writer)
        {
            base.Serialize(writer);
            mData.Serialize(writer);
            if (mEnvoy == null)
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                mEnvoy.Serialize(writer);
            }
            writer.Write(mLocationPosition.X);
            writer.Write(mLocationPosition.Y);
            writer.Write(mLocationPosition.Z);
            // The amount must stay the final field, matching the loading constructor.
            writer.Write(mAmount);
        }

        /// <summary>
        /// Return true when the components are gathered, false otherwise
        /// </summary>
        public override bool AreComponentsGathered()
        {
            return true;
        }

        /// <summary>
        /// Update the job progress, and return true when completed.
        /// </summary>
        public override bool Progress(Character character, float dt)
        {
            Fortress fortress = GnomanEmpire.Instance.Fortress;
            // A null envoy means the worker has not left yet. Items are converted to tribute and
            // destroyed once, then the envoy is created.
            if (mEnvoy == null)
            {
                //Make the character leave.
                character.TravelOffMap();
                //If we're here, we're claiming items from the fortress.
                Faction f = GnomanEmpire.Instance.World.AIDirector.Faction(Data.FactionID);
                foreach (Item item in mClaimedComponents)
                {
                    if (item.Parent != null)
                    {
                        if (item.Parent is StorageContainer)
                        {
                            (item.Parent as StorageContainer).RemoveItem(item);
                        }
                    }
                    // Each item's value is added before the item is destroyed. For example, items
                    // worth 20 and 35 give a tribute of 55. With no claimed items the amount stays
                    // 0.
                    mAmount += item.Value();
                    fortress.RemoveItem(item);
                    item.Abandon();
                    item.InStockpile = false;
                    item.Destroy();
                }
                //Go away!
                mClaimedComponents.Clear();
                // The envoy is due after the faction's travel distance has passed, measured from
                // the current region time.
                mEnvoy = new Envoy(EnvoyType.TradeDepart,
                    GnomanEmpire.Instance.Region.TotalTime() + f.Distance, 0.0f, EnvoyState.Departing);
                mEnvoy.AddMember(character.ID);
            }
            if (mEnvoy.Update(dt) || mEnvoy.State == EnvoyState.Lost)
            {
                //We've either arrived at our destination, or we've made it back home.  In the latter case we're done with the job.
                EnvoyState state = mEnvoy.State;
                switch (state)
                {
                    case EnvoyState.OnLocation:
                        // The length of the stay is set on arrival. For example, a roll of 8 gives
                        // 48 units of progression.
                        mDifficulty = GnomanEmpire.Instance.RandomInRange(6, 10) * 6.0f;
                        break;
                    case EnvoyState.Lost:
                        //We get back.  We're out of here!
                        MapCell cell = GnomanEmpire.Instance.Map.GetCell(mLocationPosition);
                        // The worker re-enters only where the cell exists, is walkable and is not
                        // suffocating.
                        if (cell != null && !cell.WillSuffocate() && GnomanEmpire.Instance.Map.IsWalkable(mLocationPosition))
                        {
                            return true;
                        }
                        //We wouldn't fit - or had another problem.
                        Faction f = GnomanEmpire.Instance.World.AIDirector.Faction(Data.FactionID);
                        mLocationPosition = f.FindRegionEntryPosition();
                        // (-1,-1,-1) means no entry position was found. The job then stays
                        // unfinished, and the search runs again on the next update.
                        if (mLocationPosition == -Vector3.One)
                        {
                            return false;
                        }
                        //The character may have left the map, but he can get back on ok
                        return false;
                }
            }
            else
            {
                if (mEnvoy.State == EnvoyState.OnLocation)
                {
                    //Go away?
                    mProgression += dt;
                    // The tribute is paid at the moment the stay ends and the return trip starts,
                    // not when the worker gets home.
                    if (mProgression > mDifficulty)
                    {
                        mEnvoy.MemberReturning(character.ID);
                        Faction f = GnomanEmpire.Instance.World.AIDirector.Faction(Data.FactionID);
                        mEnvoy.Return(f.Distance);
                        f.GiveTribute(mAmount);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Cancel the job and stop sending the merchant.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
            SendTributeJobData data = Data;
            // The faction is notified only when the job data is of this job's type.
            if (data != null)
            {
                Faction f = GnomanEmpire.Instance.World.AIDirector.Faction(Data.FactionID);
                f.CancelSendingMerchant();
            }
        }

        /// <summary>
        /// Called when the job is completed
        /// </summary>
        /// <param name="character">the character doing the job</param>
        public override void Complete(Character character)
        {
            base.Complete(character);
            GnomanEmpire.Instance.Map.GetCell(Position);
            SendTributeJobData data = Data;
            // Data of the wrong type stops completion before the worker returns to the map.
            if (data == null)
            {
                Console.WriteLine("Warning: not a send tribute job.");
                return;
            }

            character.ReturnToMap(mLocationPosition);

            Faction f = GnomanEmpire.Instance.World.AIDirector.Faction(Data.FactionID);
            // The worker comes back alone, the faction's stock is regenerated, and its envoy slot
            // is cleared.
            f.GenerateGoods();
            f.PlayerEnvoy = null;
            GnomanEmpire.Instance.World.NotificationManager.AddNotification(
                    string.Format(Strings.Notification_Trade, character.Name(), f.Name), mLocationPosition, true);
            if (GnomanEmpire.Instance.Settings.PauseOnMerchants)
            {
                GnomanEmpire.Instance.World.Paused.Value = true;
                GnomanEmpire.Instance.Camera.MoveTo(mLocationPosition, false);
            }
        }

        public override void ShowUI()
        {
            Faction f = GnomanEmpire.Instance.World.AIDirector.Faction(Data.FactionID);
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(
                new SendTributeUI(GnomanEmpire.Instance.GuiManager.Manager, f), false);
        }

        public override string JobActionName()
        {
            // With no envoy yet, the worker is still in the fortress.
            if (mEnvoy == null)
            {
                return Strings.JOB_FORTRESS;
            }
            switch (mEnvoy.State)
            {
                case EnvoyState.Departing:
                    return Strings.JOB_DEPART;
                case EnvoyState.OnLocation:
                    return Strings.JOB_TRADE;
                case EnvoyState.Returning:
                    return Strings.JOB_RETURN;
            }
            return base.JobActionName();
        }

        /// <summary>
        /// Get the job data
        /// </summary>
        private SendTributeJobData Data
        {
            get
            {
                // This is null when the job data is of another type. Cancel and Complete check for
                // that case.
                return base.Data as SendTributeJobData;
            }
        }
    }
}
