using Microsoft.Xna.Framework;
using GameLibrary;

namespace Game
{
    /// <summary>
    /// Send an insult to the goblins
    /// </summary>
    public sealed class SendInsultJob : Job
    {
        /// <summary>
        /// Reference to the envoy.
        /// </summary>
        private Envoy mEnvoy;

        /// <summary>
        /// Location of the envoy.
        /// </summary>
        private Vector3 mEnvoyLocation;

        /// <summary>
        /// Nature of insult
        /// </summary>
        private float mInsult;

        /// <summary>
        /// Constructor
        /// </summary>
        public SendInsultJob(Vector3 position, SendInsultJobData data) :
            base(JobType.SendInsult, position, false, 1.0f, 0, data, false)
        {
            mSkillUsed = CharacterSkillType.Accounting.ToString();
            mEnvoy = null;
            mEnvoyLocation = Position;
            mInsult = 0.0f;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SendInsultJob(System.IO.BinaryReader reader) :
            base(reader)
        {
            // Job data follows the base job state; Serialize writes it in this same order, so both
            // sides must change together.
            mData = new SendInsultJobData(reader);
            // A flag byte records whether an envoy exists, so a job saved before the worker left
            // loads with no envoy and composes the insult again.
            if (reader.ReadBoolean())
            {
                mEnvoy = new Envoy(reader);
            }
            else
            {
                mEnvoy = null;
            }
            mEnvoyLocation = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            mInsult = reader.ReadSingle();

            // A loaded job is not left as the cell's proposed job; clearing the reference only
            // when it points at this instance leaves other jobs untouched.
            MapCell cell = GnomanEmpire.Instance.Map.GetCell(Position);

            if (cell.ProposedJob == this)
            {
                cell.ProposedJob = null;
            }
        }

        /// <summary>
        /// Serializes the job.
        /// </summary>
        public override void Serialize(System.IO.BinaryWriter writer)
        {
            base.Serialize(writer);
            mData.Serialize(writer);
            // Mirrors the reader: flag, optional envoy, envoy location, then insult value. Any
            // change in order breaks loading saved games.
            if (mEnvoy == null)
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                mEnvoy.Serialize(writer);
            }
            writer.Write(mEnvoyLocation.X);
            writer.Write(mEnvoyLocation.Y);
            writer.Write(mEnvoyLocation.Z);
            writer.Write(mInsult);
        }

        /// <summary>
        /// All components/furniture are gathered
        /// </summary>
        public override bool AreComponentsGathered()
        {
            // No components are fetched by walking; whatever was claimed when the job was set up
            // is spent on the first Progress call.
            return true;
        }

        /// <summary>
        /// Returns true if the job has finished.
        /// </summary>
        public override bool Progress(Character character, float dt)
        {
            // First call only: the worker leaves the map and the claimed goods are turned into the
            // insult, so this block runs once per job.
            if (mEnvoy == null)
            {
                Fortress fortress = GnomanEmpire.Instance.Fortress;
                character.TravelOffMap();
                Faction faction = GnomanEmpire.Instance.World.AIDirector.Faction(SendInsultJobData.FactionID);
                foreach (Item item in mClaimedComponents)
                {
                    if (item.Parent != null)
                    {
                        // Items held in a container are taken out first so the container does not
                        // keep a reference to a destroyed item.
                        if (item.Parent is StorageContainer)
                        {
                            ((StorageContainer)item.Parent).RemoveItem(item);
                        }
                    }
                    // Each item adds its insult amount to the running total before it is removed
                    // from the fortress and destroyed.
                    mInsult += GoblinFaction.InsultAmount(item.ItemID);
                    fortress.RemoveItem(item);
                    item.Abandon();
                    item.InStockpile = false;
                    item.Destroy();
                }
                // Emptied so Cancel or Complete cannot act on items that are already destroyed.
                mClaimedComponents.Clear();
                // The envoy's arrival time is the current total time plus the faction's distance.
                mEnvoy = new Envoy(EnvoyType.TradeDepart, GnomanEmpire.Instance.Region.TotalTime() + faction.Distance,
                    mInsult, EnvoyState.Departing);
                mEnvoy.AddMember(character.ID);
            }
            // An Update that returns true marks a change of state; the switch handles the new
            // state. An envoy home but not yet back on the map is handled again on each update.
            if (mEnvoy.Update(dt) || mEnvoy.State == EnvoyState.Lost)
            {
                switch (mEnvoy.State)
                {
                    case EnvoyState.OnLocation:
                        // Time spent on location is 0.1 times a random value from 30 to 180,
                        // giving 3 to 18 units that OnLocation counts against.
                        mDifficulty = 0.1f * GnomanEmpire.Instance.RandomInRange(30.0f, 180.0f);
                        break;
                    case EnvoyState.Lost:
                        Map map = GnomanEmpire.Instance.Map;
                        MapCell cell = map.GetCell(mEnvoyLocation);
                        // The saved return point is re-checked because the map can change while
                        // the worker is away; an air-filled, blocked or missing cell triggers a
                        // search for a new entry point.
                        if (cell == null || cell.WillSuffocate() || !map.IsWalkable(mEnvoyLocation))
                        {
                            Faction faction = GnomanEmpire.Instance.World.AIDirector.Faction(SendInsultJobData.FactionID);
                            mEnvoyLocation = faction.FindRegionEntryPosition();
                            // -Vector3.One means no entry point was found. False leaves the job
                            // unfinished, so the search runs again on a later update.
                            if (mEnvoyLocation == -Vector3.One)
                            {
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                        // Return location is valid and the envoy is back, so true lets Complete
                        // run.
                        return true;
                }
            }
            else
            {
                if (mEnvoy.State == EnvoyState.OnLocation)
                {
                    // While on location, time builds up until it passes mDifficulty; then the
                    // envoy returns and the faction receives the full insult total.
                    mProgression += dt;
                    if (mProgression > mDifficulty)
                    {
                        mEnvoy.MemberReturning(character.ID);
                        Faction faction = GnomanEmpire.Instance.World.AIDirector.Faction(SendInsultJobData.FactionID);
                        mEnvoy.Return(faction.Distance);
                        faction.Threaten(mInsult);
                    }
                }
            }
            // False keeps the job running; only the Lost case above returns true.
            return false;
        }

        public override void Cancel()
        {
            base.Cancel();
            // The typed data may be null when Data is not SendInsultJobData; in that case the
            // faction is not told.
            SendInsultJobData data = SendInsultJobData;
            if (data != null)
            {
                Faction faction = GnomanEmpire.Instance.World.AIDirector.Faction(SendInsultJobData.FactionID);
                faction.CancelSendingMerchant();
            }
        }

        /// <summary>
        /// Called when the job is completed.
        /// </summary>
        public override void Complete(Character character)
        {
            base.Complete(character);
            GnomanEmpire.Instance.Map.GetCell(Position);
            SendInsultJobData data = SendInsultJobData;
            // Without job data the faction cannot be found, so the worker is not put back on the
            // map here.
            if (data == null)
            {
                System.Console.WriteLine("Error: Recieving null job data");
                return;
            }
            // Return point confirmed in Progress; the worker comes back alone, and the camera moves
            // there when pausing.
            character.ReturnToMap(mEnvoyLocation);
            Faction faction = GnomanEmpire.Instance.World.AIDirector.Faction(SendInsultJobData.FactionID);
            faction.GenerateGoods();
            // Clearing PlayerEnvoy lets the faction take another envoy.
            faction.PlayerEnvoy = null;
            GnomanEmpire.Instance.World.NotificationManager.AddNotification(string.Format(Localization.Get("InsultCarrierBack"), 
                character.Name(), faction.Name), mEnvoyLocation, false);
            if (GnomanEmpire.Instance.Settings.PauseOnMerchants)
            {
                GnomanEmpire.Instance.World.Paused.Value = true;
                GnomanEmpire.Instance.Camera.MoveTo(mEnvoyLocation, false);
            }
        }

        /// <summary>
        /// Shows the GUI for this job
        /// </summary>
        public override void ShowUI()
        {
            Faction faction = GnomanEmpire.Instance.World.AIDirector.Faction(SendInsultJobData.FactionID);
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new GUI.SendThreatUI(GnomanEmpire.Instance.GuiManager.Manager, faction), true);
        }

        /// <summary>
        /// Returns a string corresponding to the action name.
        /// </summary>
        public override string JobActionName()
        {
            if (mEnvoy == null)
            {
                return Localization.Get("ComposingInsult");
            }
            else
            {
                switch (mEnvoy.State)
                {
                    case EnvoyState.Departing:
                        return Localization.Get("PreparingToSendInsult");
                    case EnvoyState.OnLocation:
                        return Localization.Get("SendingInsult");
                    case EnvoyState.Returning:
                        return Localization.Get("ReturningFromSendingInsult");
                    default:
                        return base.JobActionName();
                }
            }
        }

        /// <summary>
        /// Data specific to sending insults
        /// </summary>
        private SendInsultJobData SendInsultJobData
        {
            get
            {
                return this.Data as SendInsultJobData;
            }
        }

        /// <summary>
        /// Whether the job should be put on hold or cancelled when sleeping
        /// </summary>
        public override bool CancelWhenSleeping
        {
            get
            {
                return true;
            }
        }
    }
}
