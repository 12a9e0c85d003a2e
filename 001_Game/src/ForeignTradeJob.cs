using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Game.GUI;

namespace Game
{
    /// <summary>
    /// This job is created when trading with another faction.
    /// </summary>
    public sealed class ForeignTradeJob : Job
    {
        private Envoy mEnvoy;
        private Vector3 mLocationPosition;

        /// <summary>
        /// Construct a job to be used when trading with a foreign faction
        /// </summary>
        /// <param name="position">The position near where trade takes place</param>
        /// <param name="data">job startup data</param>
        public ForeignTradeJob(Vector3 position, ForeignTradeJobData data)
            : base(GameLibrary.JobType.ForeignTrade, position, false, 0.5f, 3, data, false)
        {
            mEnvoy = null;
            mLocationPosition = Position;
        }

        /// <summary>
        /// Create the job from file
        /// </summary>
        /// <param name="reader"></param>
        public ForeignTradeJob(System.IO.BinaryReader reader)
            : base(reader)
        {
            // Fields are read back in the exact order Serialize writes them: base state, job data,
            // envoy flag and envoy, then the three position floats. Changing either side alone
            // corrupts every later read in the save.
            mData = new ForeignTradeJobData(reader);
            // The boolean flag marks whether an envoy was written. A job saved before the worker
            // left has no envoy, and Progress treats a null envoy as "not yet departed".
            if (reader.ReadBoolean())
            {
                mEnvoy = new Envoy(reader);
            }
            else
            {
                mEnvoy = null;
            }
            mLocationPosition = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(Position);
            // A loaded job is not left recorded as the proposed job of its own cell. Only an entry
            // pointing at this instance is cleared, so another job proposed there is kept.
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
            // A presence flag is written ahead of the envoy so the loading constructor knows
            // whether an envoy follows.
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
        }

        /// <summary>
        /// Return true when the components are gathered, false otherwise
        /// </summary>
        public override bool AreComponentsGathered()
        {
            // Items are claimed before Progress runs, so there is nothing further to gather.
            return true;
        }

        /// <summary>
        /// Update the job progress, and return true when completed.
        /// </summary>
        public override bool Progress(Character character, float dt)
        {
            Fortress fortress = GnomanEmpire.Instance.Fortress;
            // A null envoy means this is the first update since the worker started the job.
            // Claimed items are consumed and the envoy is created exactly once, after which this
            // branch is never entered again.
            if (mEnvoy == null)
            {
                //Make the character leave.
                character.TravelOffMap();
                //If we're here, we're claiming items from the fortress.
                Faction f = GnomanEmpire.Instance.World.AIDirector.Faction(Data.FactionID);
                foreach (Item item in mClaimedComponents)
                {
                    // An item held in a container is detached from that container before being
                    // removed from the fortress and destroyed.
                    if (item.Parent != null)
                    {
                        if (item.Parent is StorageContainer)
                        {
                            (item.Parent as StorageContainer).RemoveItem(item);
                        }
                    }

                    fortress.RemoveItem(item);
                    item.Abandon();
                    item.InStockpile = false;
                    item.Destroy();
                }
                //Go away!
                mClaimedComponents.Clear();
                // The envoy is due at the destination after the faction's travel distance has
                // passed, measured from the current region time. For example, a time of 1000 and a
                // distance of 300 gives 1300.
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
                        // Arriving sets the length of the stay. For example, a roll of 7 gives 7 *
                        // 6 = 42 units of progression.
                        mDifficulty = GnomanEmpire.Instance.RandomInRange(6, 10) * 6.0f;
                        break;
                    case EnvoyState.Lost:
                        //We get back.  We're out of here!
                        MapCell cell = GnomanEmpire.Instance.Map.GetCell(mLocationPosition);
                        // The worker re-enters only where the cell exists, is walkable and would
                        // not suffocate them.
                        if (cell != null && !cell.WillSuffocate() && GnomanEmpire.Instance.Map.IsWalkable(mLocationPosition))
                        {
                            return true;
                        }
                        //We wouldn't fit - or had another problem.
                        Faction f = GnomanEmpire.Instance.World.AIDirector.Faction(Data.FactionID);
                        mLocationPosition = f.FindRegionEntryPosition();
                        // (-1,-1,-1) is the value returned when no entry position exists. The job
                        // then stays unfinished, and the search runs again on the next update.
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
                    // Progression builds up only while the envoy is on location. The return trip
                    // starts once the stay exceeds the difficulty set on arrival.
                    if (mProgression > mDifficulty)
                    {
                        mEnvoy.MemberReturning(character.ID);
                        Faction f = GnomanEmpire.Instance.World.AIDirector.Faction(Data.FactionID);
                        mEnvoy.Return(f.Distance);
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
            ForeignTradeJobData data = Data;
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
            ForeignTradeJobData data = Data;
            // Data of the wrong type ends completion before the worker is placed back on the map
            // and before any goods are spawned.
            if (data == null)
            {
                Console.WriteLine("Warning: not a foreign trade job.");
                return;
            }

            // mLocationPosition is the start position or the replacement entry point picked in
            // Progress.
            character.ReturnToMap(mLocationPosition);

            Faction f = GnomanEmpire.Instance.World.AIDirector.Faction(Data.FactionID);
            // Goods are spawned at the return point, the faction's stock is regenerated, and its
            // envoy slot is cleared so another merchant can be sent.
            f.FactionGoods.SpawnGoods(mLocationPosition);
            f.GenerateGoods();
            f.PlayerEnvoy = null;
            GnomanEmpire.Instance.World.NotificationManager.AddNotification(
                    string.Format(Strings.Notification_Trade, character.Name(), f.Name), mLocationPosition, false);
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
                new SendMerchantUI(GnomanEmpire.Instance.GuiManager.Manager, f), false);
        }

        public override string JobActionName()
        {
            // With no envoy yet, the worker is still in the fortress.
            if (mEnvoy == null)
            {
                return Strings.JOB_FORTRESS;
            }
            switch(mEnvoy.State)
            {
                case EnvoyState.Departing:
                    return Strings.JOB_DEPART;
                case EnvoyState.OnLocation:
                    return Strings.JOB_TRADE;
                case EnvoyState.Returning:
                    return Strings.JOB_RETURN;
            }
            // Any other envoy state falls back to the base job's name.
            return base.JobActionName();
        }

        /// <summary>
        /// Get the job data
        /// </summary>
        private ForeignTradeJobData Data
        {
            get
            {
                // This is null when the job data is of a different type. Cancel and Complete check
                // for that case.
                return base.Data as ForeignTradeJobData;
            }
        }
    }
}
