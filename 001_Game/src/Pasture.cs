/*
 * Manages a grass-only map designation that holds animals of one race, tracking their space use,
 * per-gender limits, troughs and feed material. Capacity is the designation's tile count divided
 * by the race's PastureSpace. Changing the race, the gender limits or the suspended flag evicts
 * animals or cancels proposed jobs on the pasture's cells. The Find methods pick animals, troughs
 * and mates one at a time, returning the first match or null. Both constructors subscribe
 * OnNightStart to the region's event, and Remove unsubscribes it. The trough list is not saved;
 * OnSerializationComplete rebuilds it from the map after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;
using Game.GUI;

namespace Game
{
    public sealed class Pasture : Designation
    {
        /// <summary>
        /// Race tag of the animals allowed here; the R_Leoterry tag is special-cased throughout,
        /// giving zero animal size, unlimited capacity and the generic pasture name.
        /// </summary>
        private string mAnimalID;
        /// <summary>
        /// Animals currently assigned; added and removed only through PastureAnimal and
        /// UnpastureAnimal, which also keep mCurrentSpace in step.
        /// </summary>
        private List<Character> mPasturedAnimals;
        /// <summary>
        /// Number of tiles in all areas, recomputed in FinishedDividingAreas; capacity and the fit
        /// check both compare against it.
        /// </summary>
        private int mTotalSpace;
        /// <summary>
        /// Sum of PastureSpace over the pastured animals; it is not saved and starts at zero on
        /// load.
        /// </summary>
        private int mCurrentSpace;
        private int mMaxMales;
        private int mMaxFemales;
        private int mPriority;
        private bool mIsSuspended;
        /// <summary>
        /// Food material ID pushed to every trough together with the item ID from GetFoodItemID.
        /// </summary>
        private string mFoodID;
        /// <summary>
        /// Troughs embedded in this pasture's cells; not saved, rebuilt after load in
        /// OnSerializationComplete.
        /// </summary>
        private List<Trough> mTroughs;

        public Pasture(int level)
            : base(level)
        {
            mColor = new Color(0.944f, 0.942f, 0.752f, 1f);
            mAnimalID = Tags.R_Leoterry;
            mPasturedAnimals = new List<Character>();
            mPriority = 0;
            mIsSuspended = false;
            mFoodID = Tags.O_BlackGrubs;
            mTroughs = new List<Trough>();
            Region region = GnomanEmpire.Instance.Region;
            region.OnNightStart += OnNightStart;
        }

        /// <summary>
        /// Reads fields in the same order Serialize writes them, with branches for older save
        /// versions.
        /// </summary>
        public Pasture(System.IO.BinaryReader reader)
            : base(reader)
        {
            if (GnomanEmpire.Instance.LoadingSaveVersion < 76 /* ItemMaterialOverhaul */)
            {
                // Saves older than version 76 stored the race as an integer, so it is converted to
                // the string tag form.
                mAnimalID = AIDirector.ConvertRaceID(reader.ReadInt32());
            }
            else
            {
                mAnimalID = reader.ReadString();
            }

            GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
            // Occupied space is not in the stream; it starts at zero here.
            mCurrentSpace = 0;

            int animalCount = reader.ReadInt32();
            mPasturedAnimals = new List<Character>(animalCount);

            // Each stored entity ID is resolved to a live Character, which then joins this
            // pasture.
            for (int i = 0; i < animalCount; i++)
            {
                Character animal = entityManager.Entity(reader.ReadUInt32()) as Character;
                animal.JoinPasture(this);
            }

            mTotalSpace = reader.ReadInt32();
            mMaxMales = reader.ReadInt32();
            mMaxFemales = reader.ReadInt32();
            mPriority = reader.ReadInt32();
            mIsSuspended = reader.ReadBoolean();

            // Saves below version 99 hold no food value, so nothing is read and black grubs become
            // the food; newer saves read the material string directly.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 99 /* Drink_Feed */)
            {
                mFoodID = Tags.O_BlackGrubs;
            }
            else if (GnomanEmpire.Instance.LoadingSaveVersion < 76 /* ItemMaterialOverhaul */)
            {
                mFoodID = Map.ConvertMaterialID(reader.ReadInt32());
            }
            else if (GnomanEmpire.Instance.LoadingSaveVersion < 78 /* GenericizedStockPiles */)
            {
                mFoodID = Map.ConvertMaterialID_Pre76(reader.ReadString());
            }
            else if (GnomanEmpire.Instance.LoadingSaveVersion < 93 /* PastureFoodChange */)
            {
                mFoodID = Map.ConvertMaterialID_Pre78(reader.ReadString());
            }
            else
            {
                mFoodID = reader.ReadString();
            }

            // The new instance must subscribe just as the other constructor does, so males are
            // readied for mating each night.
            Region region = GnomanEmpire.Instance.Region;
            region.OnNightStart += OnNightStart;
        }

        public string AnimalID { 
            get { return mAnimalID; } 
            set { SetAnimalID(value); } 
        }
        public List<Character> PasturedAnimals { get { return mPasturedAnimals; } }
        public int TotalSpace { get { return mTotalSpace; } }
        public int MaxMales { 
            get { return mMaxMales; } 
            set { SetMaxGender(value, GenderType.Male); } 
        }
        public int MaxFemales { 
            get { return mMaxFemales; } 
            set { SetMaxGender(value, GenderType.Female); }
        }
        public int Priority { get { return mPriority; } set { mPriority = value; } }
        public bool Suspended { get { return mIsSuspended; } set { SetSuspended(value); } }
        public string FoodItemID { get { return GetFoodItemID(); } }
        public string FoodMaterial { get { return mFoodID; } }

        /// <summary>
        /// Writes base data, race tag, the animal count followed by each animal's ID, the limits
        /// and flags, then the food material; the load constructor must read in exactly this order.
        /// </summary>
        public override void Serialize(System.IO.BinaryWriter writer)
        {
            base.Serialize(writer);

            writer.Write(mAnimalID);

            writer.Write(mPasturedAnimals.Count);
            foreach (Character animal in mPasturedAnimals)
            {
                writer.Write(animal.ID);
            }

            writer.Write(mTotalSpace);
            writer.Write(mMaxMales);
            writer.Write(mMaxFemales);
            writer.Write(mPriority);
            writer.Write(mIsSuspended);

            writer.Write(mFoodID);
        }

        /// <summary>
        /// Runs after all entities are loaded, so map cells and their embedded troughs can be
        /// inspected.
        /// </summary>
        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();
            mTroughs = new List<Trough>();

            Map map = GnomanEmpire.Instance.Map;
            foreach (Rectangle area in mAreas)
            {
                // Rectangle bounds are inclusive here, so both Bottom and Right are visited.
                for (int y = area.Top; y <= area.Bottom; y++)
                {
                    for (int x = area.Left; x <= area.Right; x++)
                    {
                        Vector3 pos = new Vector3(x, y, mLevel);
                        MapCell cell = map.GetCell(pos);
                        if (cell.EmbeddedWall is Trough)
                        {
                            mTroughs.Add(cell.EmbeddedWall as Trough);
                        }
                    }
                }
            }

            // Saves older than version 104 may exceed the capacity rule, so the gender limits are
            // clamped to MaxCapacity and surplus animals are sent away.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 104 /* PastureRefit */)
            {
                int size = MaxCapacity();
                if (mMaxMales > size)
                {
                    SetMaxGender(size, GenderType.Male);
                }
                if (mMaxFemales > size)
                {
                    SetMaxGender(size, GenderType.Female);
                }
                // Relies on LeavePasture removing the animal from mPasturedAnimals, as
                // DetermineFateOfGender's comment notes; otherwise the loop would not end.
                while (mPasturedAnimals.Count > size && mPasturedAnimals.Count > 0)
                {
                    Character c = mPasturedAnimals[0];
                    mPasturedAnimals[0].LeavePasture();
                    MapCell cell = map.GetCell(c.Position);
                    if (cell.ProposedJob != null)
                    {
                        PastureAnimalJob job = cell.ProposedJob as PastureAnimalJob;
                        if (job != null)
                        {
                            if (job.RequiredCharacter != c)
                            {
                                job.RemoveJob();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Outlines appear only on hover, while the create-pasture tool is the next job, or when
        /// the ShowPastures setting is on.
        /// </summary>
        protected override bool ShouldDraw()
        {
            return mMouseHovered || GnomanEmpire.Instance.Region.TileSelectionManager.NextJob == JobType.CreatePasture || GnomanEmpire.Instance.Settings.ShowPastures;
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 pos, float visibility)
        {
            base.Draw(spriteBatch, pos, visibility);
        }

        /// <summary>
        /// Resetting to R_Leoterry evicts every animal and retargets the troughs before the night
        /// handler is detached; without the unsubscribe the region would keep calling into a
        /// removed pasture.
        /// </summary>
        public override void Remove()
        {
            SetAnimalID(Tags.R_Leoterry);
            Region region = GnomanEmpire.Instance.Region;
            region.OnNightStart -= OnNightStart;
            base.Remove();
        }

        public override void RemoveFromManager()
        {
            GnomanEmpire.Instance.Fortress.PastureManager.RemovePasture(this);
        }

        /// <summary>
        /// Recomputes tile count after the areas change, and lets gender limits that were at full
        /// capacity follow the new capacity.
        /// </summary>
        protected override void FinishedDividingAreas()
        {
            bool updateMaleMax = false;
            bool updateFemaleMax = false;

            // For the R_Leoterry race the counts restart and both limits become 3.
            if (mAnimalID == Tags.R_Leoterry)
            {
                mTotalSpace = 0;
                mCurrentSpace = 0;
                mMaxMales = 3;
                mMaxFemales = 3;
            }
            else
            {
                int size = MaxCapacity();
                mTotalSpace = 0;
                // A limit equal to the old capacity is treated as "maximum" and will be raised or
                // lowered to the new capacity; any other value is kept.
                if (mMaxMales == size)
                {
                    updateMaleMax = true;
                }
                if (mMaxFemales == size)
                {
                    updateFemaleMax = true;
                }
            }

            foreach (Rectangle area in mAreas)
            {
                // Width and Height are inclusive spans, so a rectangle with Width 3 and Height 2
                // covers 4 × 3 = 12 tiles.
                mTotalSpace += (area.Width + 1) * (area.Height + 1);
            }

            int max = MaxCapacity();
            if (updateMaleMax)
            {
                mMaxMales = max;
            }
            if (updateFemaleMax)
            {
                mMaxFemales = max;
            }
        }

        protected override void AddingCell(MapCell cell)
        {
        }

        /// <summary>
        /// A cell leaving the pasture loses its proposed job, and any trough built into it is
        /// deconstructed.
        /// </summary>
        protected override void RemovingCell(MapCell cell)
        {
            if(cell.ProposedJob != null)
            {
                cell.ProposedJob.RemoveJob();
            }

            if (cell.EmbeddedWall is Trough)
            {
                Trough trough = cell.EmbeddedWall as Trough;
                trough.Deconstruct();
            }
        }

        /// <summary>
        /// Uses the plain pasture label for R_Leoterry, otherwise formats the label with the race's
        /// display name.
        /// </summary>
        protected override string GenerateName()
        {
            if (mAnimalID == Tags.R_Leoterry)
            {
                return Strings.DLabel_Pasture;
            }
            RaceDef animalDef = GnomanEmpire.Instance.GameDefs.RaceDef(mAnimalID);
            return string.Format(Strings.DLabelF_Pasture, animalDef.Name);
        }

        /// <summary>
        /// A cell qualifies only if it is walkable, has grass flooring, and has no wall, ramp,
        /// existing designation or proposed job.
        /// </summary>
        protected override bool CanDesignateCell(MapCell cell, Vector3 pos)
        {
            return GnomanEmpire.Instance.Map.IsWalkable(pos) && !cell.HasWall() &&
                   !cell.HasRamp() && !cell.HasDesignation() && cell.ProposedJob == null &&
                   cell.EmbeddedFloor is Grass;
        }

        public override void ShowUI()
        {
            GuiManager guiManager = GnomanEmpire.Instance.GuiManager;
            guiManager.HUD.ShowWindow(new PastureUI(guiManager.Manager, this));
        }

        /// <summary>
        /// The animal must match the race, be unclaimed and in no pasture, the pasture must be
        /// active, and its PastureSpace must fit in the remaining space; then its gender count is
        /// checked.
        /// </summary>
        public bool CanFitAnimal(Character animal)
        {
            if (!mIsSuspended && animal.RaceID == mAnimalID && animal.Pasture == null && 
                !animal.Claimed && animal.RaceDef.PastureSpace + mCurrentSpace <= mTotalSpace)
            {
                // Limit for the candidate's gender; animals of the other gender are not counted.
                int nums = animal.History.Gender == GenderType.Male ? mMaxMales : mMaxFemales;
                int males = 0;
                foreach (Character pastured in mPasturedAnimals)
                {
                    // Returns as soon as the same-gender count reaches the limit; with MaxMales 2
                    // and two males present, the second increment makes 2 ≥ 2 and the male is
                    // refused.
                    if (pastured.History.Gender == animal.History.Gender && ++males >= nums)
                    {
                        return false;
                    }
                }
                // Covers the case where the loop never hit the limit; a limit of 0 still yields
                // false here.
                return males < nums;
            }

            return false;
        }

        public int AnimalSize()
        {
            if(mAnimalID == Tags.R_Leoterry)
            {
                return 0;
            }
            RaceDef animalDef = GnomanEmpire.Instance.GameDefs.RaceDef(mAnimalID);
            return animalDef.PastureSpace;
        }

        /// <summary>
        /// Whole animals that fit by space, for example 20 tiles with PastureSpace 4 gives 5;
        /// R_Leoterry gives int.MaxValue so limits are never clamped.
        /// </summary>
        public int MaxCapacity()
        {
            if (mAnimalID == Tags.R_Leoterry)
            {
                return int.MaxValue;
            }
            RaceDef animalDef = GnomanEmpire.Instance.GameDefs.RaceDef(mAnimalID);
            return mTotalSpace / animalDef.PastureSpace;
        }

        /// <summary>
        /// Counts the items held across all troughs, each contained resource counting as one unit.
        /// </summary>
        public int TotalFood()
        {
            int units = 0;
            foreach (Trough trough in mTroughs)
            {
                units += trough.ContainedResources.Count;
            }
            return units;
        }

        public void PastureAnimal(Character animal)
        {
            // Ignores a duplicate so the same animal's space is not counted twice.
            if (!mPasturedAnimals.Contains(animal))
            {
                mCurrentSpace += animal.RaceDef.PastureSpace;
                mPasturedAnimals.Add(animal);
            }
        }

        public void UnpastureAnimal(Character animal)
        {
            // Space is given back only if the animal really was in the list.
            if (mPasturedAnimals.Remove(animal))
            {
                mCurrentSpace -= animal.RaceDef.PastureSpace;
            }
        }

        /// <summary>
        /// Searches the neutral faction for the first animal that passes CanFitAnimal and that the
        /// given character can reach.
        /// </summary>
        public Character FindUnpasturedAnimal(Character character)
        {
            Faction neutralFaction = GnomanEmpire.Instance.World.AIDirector.NeutralFaction;
            foreach (KeyValuePair<uint, Character> animal in neutralFaction.Members)
            {
                if (CanFitAnimal(animal.Value) && character.CanReach(animal.Value.Position, true))
                {
                    return animal.Value;
                }
            }
            return null;
        }

        public Character FindFarmableAnimal()
        {
            foreach (Character animal in mPasturedAnimals)
            {
                // Also requires the animal to be standing on a cell designated by this pasture,
                // not merely assigned to it.
                if (animal.Body.CanBeFarmed() && !animal.Claimed && animal.Cell().Designation == this)
                {
                    return animal;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first trough that is not set to dirt slab, not full, has no job, and whose
        /// food item and material are in stock at average quality.
        /// </summary>
        public Trough FindTroughToFill()
        {
            StockManager stockMan = GnomanEmpire.Instance.Fortress.StockManager;
            foreach (Trough trough in mTroughs)
            {
                if (trough.FoodItemID != Tags.O_DirtSlab && !trough.IsFull() && !trough.HasJob &&
                    stockMan.IsItemAvailable(trough.Position, trough.FoodItemID, trough.FoodMaterial, 
                                             ItemQuality.Average, false))
                {
                    return trough;
                }
            }
            return null;
        }

        public Trough FindAvailableTrough(Character character)
        {
            // Nearest troughs first by biased squared distance, so the closest non-empty reachable
            // trough is returned.
            var queuedTroughs = from t in mTroughs orderby Map.DistanceSquaredWithBias(t.Position, character.Position) ascending select t;
            foreach (Trough trough in queuedTroughs)
            {
                if (trough.ContainedResources.Count > 0 && character.CanReach(trough.Position, true))
                {
                    return trough;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first pastured male that is not pregnant and not claimed.
        /// </summary>
        public Character FindMate()
        {
            foreach (Character animal in mPasturedAnimals)
            {
                if (animal.History.Gender == GenderType.Male && !animal.Body.IsPregnant && !animal.Claimed)
                {
                    return animal;
                }
            }
            return null;
        }

        /// <summary>
        /// At each nightfall every pastured male is flagged as ready to mate.
        /// </summary>
        private void OnNightStart(object sender, EventArgs e)
        {
            foreach (Character animal in mPasturedAnimals)
            {
                if (animal.History.Gender == GenderType.Male)
                {
                    animal.Body.ReadyToMate = true;
                }
            }
        }

        /// <summary>
        /// Switching to a different race evicts all animals, then resets both gender limits to the
        /// new race's capacity and the food to black grubs, pushing it to every trough.
        /// </summary>
        private void SetAnimalID(string id)
        {
            bool updateMax = false;

            if (mAnimalID != id)
            {
                updateMax = true;
                // Relies on LeavePasture removing index 0 each pass so the list drains.
                while (mPasturedAnimals.Count > 0)
                {
                    mPasturedAnimals[0].LeavePasture();
                }
            }

            // Assigned before MaxCapacity and FoodItemID are used below so both read the new race.
            mAnimalID = id;

            if (updateMax)
            {
                mMaxMales = MaxCapacity();
                mMaxFemales = MaxCapacity();
                mFoodID = Tags.O_BlackGrubs;
                foreach (Trough trough in mTroughs)
                {
                    SetTroughFoodSource(trough);
                }
            }
        }

        /// <summary>
        /// Acts only when the limit actually changes, then evicts the animals now beyond it.
        /// </summary>
        private void SetMaxGender(int max, GenderType gender)
        {
            if (gender == GenderType.Male)
            {
                if (max != mMaxMales)
                {
                    mMaxMales = max;
                    DetermineFateOfGender(gender);
                }
            }
            else if (gender == GenderType.Female)
            {
                if (max != mMaxFemales)
                {
                    mMaxFemales = max;
                    DetermineFateOfGender(gender);
                }
            }
        }

        private void DetermineFateOfGender(GenderType gender)
        {
            // Animals of this gender are removed from the point where the running count passes
            // the limit.
            int nums = gender == GenderType.Male ? mMaxMales : mMaxFemales;
            bool clear = false;
            int count = 0;
            int i = 0;
            // Trace with limit 1 and list [male, female, male]: the first male counts 1, the
            // female is skipped, the second male counts 2 > 1 and leaves, so index i is stepped
            // back to stay on the next entry.
            while (i < mPasturedAnimals.Count)
            {
                Character animal = mPasturedAnimals[i++];
                if (animal.History.Gender == gender && ++count > nums)
                {
                    clear = true;
                    --i;    // since leaving pasture removes character from list
                    animal.LeavePasture();
                }
            }

            // After an eviction, or when this gender is now barred entirely, pasture-animal jobs
            // on this pasture's cells whose required character has this gender are removed so no
            // more are brought in.
            if (clear || nums == 0)
            {
                Map map = GnomanEmpire.Instance.Map;
                foreach (Rectangle area in mAreas)
                {

                    for (int y = area.Top; y <= area.Bottom; y += 1)
                    {
                        for (int x = area.Left; x <= area.Right; x += 1)
                        {
                            Vector3 pos = new Vector3(x, y, mLevel);
                            MapCell cell = map.GetCell(pos);
                            if (cell.ProposedJob != null)
                            {
                                PastureAnimalJob animalJob = cell.ProposedJob as PastureAnimalJob;
                                if (animalJob != null)
                                {
                                    if (animalJob.RequiredCharacter != null)
                                    {
                                        if (animalJob.RequiredCharacter.History.Gender == gender)
                                        {
                                            animalJob.RemoveJob();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every proposed job on the pasture's cells and cancels each trough's job.
        /// </summary>
        private void CancelPastureJobs()
        {
            Map map = GnomanEmpire.Instance.Map;
            foreach (Rectangle area in mAreas)
            {
                for (int y = area.Top; y <= area.Bottom; y += 1)
                {
                    for (int x = area.Left; x <= area.Right; x += 1)
                    {
                        Vector3 pos = new Vector3(x, y, mLevel);
                        MapCell cell = map.GetCell(pos);
                        if (cell.ProposedJob != null)
                        {
                            cell.ProposedJob.RemoveJob();
                        }
                    }
                }
            }
            foreach (Trough trough in mTroughs)
            {
                trough.CancelJob();
            }
        }

        /// <summary>
        /// Jobs are cancelled only on the change from active to suspended; resuming just clears the
        /// flag, and CanFitAnimal then accepts animals again.
        /// </summary>
        private void SetSuspended(bool suspended)
        {
            if (suspended)
            {
                if (!mIsSuspended)
                {
                    CancelPastureJobs();
                }
            }
            mIsSuspended = suspended;
        }

        /// <summary>
        /// A null or already listed trough is ignored; a new one is set at once to the pasture's
        /// current food.
        /// </summary>
        public void AddTrough(Trough trough)
        {
            if (trough != null)
            {
                if (!mTroughs.Contains(trough))
                {
                    mTroughs.Add(trough);
                    SetTroughFoodSource(trough);
                }
            }
        }

        public void RemoveTrough(Trough trough)
        {
            mTroughs.Remove(trough);
        }

        /// <summary>
        /// Stores the new material and pushes it to all troughs immediately.
        /// </summary>
        public void SetFoodMaterial(string materialID)
        {
            mFoodID = materialID;
            foreach (Trough trough in mTroughs)
            {
                SetTroughFoodSource(trough);
            }
        }

        private void SetTroughFoodSource(Trough trough)
        {
            trough.SetFoodSource(FoodItemID, mFoodID);
        }

        /// <summary>
        /// Takes the first key enumerated from the race's AdditionalDiet; an empty diet, or the
        /// R_Leoterry race, falls back to black grubs.
        /// </summary>
        private string GetFoodItemID()
        {
            if (mAnimalID == Tags.R_Leoterry)
            {
                return Tags.O_BlackGrubs;
            }
            else
            {
                RaceDef animalDef = GnomanEmpire.Instance.GameDefs.RaceDef(mAnimalID);
                foreach (string itemID in animalDef.AdditionalDiet.Keys)
                {
                    return itemID;
                }
            }
            return Tags.O_BlackGrubs;
        }
    }
}
