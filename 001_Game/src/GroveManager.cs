namespace Game
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using GameLibrary;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Manages the <see cref="Grove"/>s the player has designated.
    /// </summary>
    public sealed class GroveManager
    {
        /// <summary>
        /// The <see cref="Grove"/>s the player has designated.
        /// </summary>
        private List<Grove> _Groves;

        #region Constructors

        /// <summary>
        /// Creates a new object with default property values.
        /// </summary>
        public GroveManager()
        {
            this._Groves = new List<Grove>();
        }

        /// <summary>
        /// Creates a GroveManager from a <see cref="BinaryReader"/>.
        /// </summary>
        /// <param name="reader">The reader from which to load.</param>
        public GroveManager(BinaryReader reader)
        {
            // The save format is a grove count followed by each grove in order; this must mirror
            // Serialize exactly.
            int groveCount = reader.ReadInt32();
            // The list is pre-sized from the saved count, which must not be negative.
            this._Groves = new List<Grove>(groveCount);
            for (int i = 0; i < groveCount; i++)
            {
                // Each grove reads its own fields from the shared reader, so grove order here
                // matches the write order.
                this._Groves.Add(new Grove(reader));
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="Grove"/>s the player has designated.
        /// </summary>
        public List<Grove> Groves
        {
            // The live list is returned, so callers that add or remove groves bypass RemoveGrove
            // and grove.Remove.
            get
            {
                return this._Groves;
            }
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Serializes the object to a <see cref="BinaryWriter"/>.
        /// </summary>
        /// <param name="writer">The writer to which to serialize.</param>
        public void Serialize(BinaryWriter writer)
        {
            // The count is written before the groves so the loading constructor knows how many to
            // read.
            writer.Write(this._Groves.Count);

            foreach (Grove grove in this._Groves)
            {
                grove.Serialize(writer);
            }
        }

        #endregion

        /// <summary>
        /// Creates a grove over the given area and divides it into allowed areas of overlapping groves.
        /// </summary>
        /// <param name="area">The area in which to create the grove.</param>
        /// <param name="level">The level of the grove.</param>
        public void CreateGrove(Rectangle area, int level)
        {
            // When the area touches exactly one existing grove on this level, that grove absorbs
            // it and no new grove is created.
            if (this.OverlapConnectedGroves(area, level))
            {
                return;
            }

            // With no connected grove, or with several, a new grove is made for the area.
            Grove grove = new Grove(level);

            // Divide it into one or more grove objects if it overlaps existing areas.
            grove.DivideIntoAllowedAreas(area);

            // Any areas remaining?
            if (grove.Areas.Count > 0)
            {
                // A grove whose area is fully taken by other designations is never added, so the
                // list holds only groves with at least one area.
                this._Groves.Add(grove);
                // The UI is shown only once the grove is kept, so discarded groves never appear.
                grove.ShowUI();
            }
        }

        /// <summary>
        /// Returns the groves the given area overlaps.
        /// </summary>
        /// <param name="area">The area to check for overlap.</param>
        /// <param name="level">The level check for overlap.</param>
        /// <returns>the groves the given area overlaps.</returns>
        public List<Grove> ConnectedGroves(Rectangle area, int level)
        {
            List<Grove> connectedGroves = new List<Grove>();
            Map map = GnomanEmpire.Instance.Map;
            // Both bounds are inclusive, so a rectangle of width 2 scans three columns; cells
            // outside the map return null and are skipped.
            for (int y = area.Top; y <= area.Bottom; y++)
            {
                for (int x = area.Left; x <= area.Right; x++)
                {
                    Vector3 location = new Vector3(x, y, level);
                    MapCell cell = map.GetCell(location);

                    if (cell != null)
                    {
                        if (cell.Designation is Grove)
                        {
                            Grove grove = cell.Designation as Grove;
                            // A grove covering many scanned cells is listed only once, keeping the
                            // count accurate for the single-grove check.
                            if (!connectedGroves.Contains(grove))
                            {
                                connectedGroves.Add(grove);
                            }
                        }
                    }
                }
            }
            return connectedGroves;
        }


        /// <summary>
        /// Overlaps all the connected groves with the given area.
        /// </summary>
        /// <param name="area">The area to add to a connected grove.</param>
        /// <param name="level">The level of the area.</param>
        /// <returns>true if the area was added to an existing grove.</returns>
        private bool OverlapConnectedGroves(Rectangle area, int level)
        {
            List<Grove> existingGroves = this.ConnectedGroves(area, level);

            // With two or more connected groves it is unclear which to extend, so false is
            // returned and the caller makes a new grove.
            if(existingGroves.Count == 1)
            {
                existingGroves[0].DivideIntoAllowedAreas(area);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the given grove from the GroveManager.
        /// </summary>
        /// <param name="grove">The grove to remove.</param>
        public void RemoveGrove(Grove grove)
        {
            // Remove is only called for a grove this manager held, so an unknown or already
            // removed grove is left untouched.
            if (this._Groves.Remove(grove))
            {
                grove.Remove();
            }
        }

        /// <summary>
        /// Gets the job the given character should perform in the groves, if any.
        /// </summary>
        /// <param name="character">The character for which to find a job.</param>
        /// <returns>The job to perform, or null if there is none.</returns>
        public Job FindGroveJob(Character character)
        {
            // An early exit skips sorting the groves when the character may do none of the four
            // jobs.
            if (!character.Mind.AllowedToPerformJobType(JobType.PlantTree) &&
                !character.Mind.AllowedToPerformJobType(JobType.CutClipping) &&
                !character.Mind.AllowedToPerformJobType(JobType.Forage) &&
                !character.Mind.AllowedToPerformJobType(JobType.FellTree))
            {
                // character not allowed to perform any grove related jobs
                return null;
            }

            Job job = null;

            // sort groves by priority then by distance
            IOrderedEnumerable<Grove> sortedGroves =
                this._Groves.OrderBy(grove => grove.Priority).ThenBy(
                    grove => Map.DistanceSquaredWithBias(grove.CenterPosition(), character.Position));

            // Within each grove the order is plant, clip, forage, fell, so a nearer grove's
            // felling beats a farther grove's planting.
            foreach (Grove grove in sortedGroves)
            {
                if (character.Mind.AllowedToPerformJobType(JobType.PlantTree))
                {
                    job = this.TryToGetPlantSpot(grove, character);

                    if (job != null)
                    {
                        return job;
                    }
                }

                if (character.Mind.AllowedToPerformJobType(JobType.CutClipping))
                {
                    job = this.TryToGetClipSpot(grove, character);

                    if (job != null)
                    {
                        return job;
                    }
                }

                if (character.Mind.AllowedToPerformJobType(JobType.Forage))
                {
                    job = this.TryToGetHarvestSpot(grove, character);

                    if (job != null)
                    {
                        return job;
                    }
                }

                if (character.Mind.AllowedToPerformJobType(JobType.FellTree))
                {
                    job = this.TryToGetFellSpot(grove, character);

                    if (job != null)
                    {
                        return job;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Tries to get a plant spot in any grove, returns null if one doesn't exist. Also performs pathfinds and component checks.
        /// </summary>
        /// <param name="character">The character that would plant.</param>
        /// <returns>The plant job, or null.</returns>
        private PlantTreeJob TryToGetPlantSpot(Character character)
        {
            // Same ordering as FindGroveJob, but this overload looks only for planting across all
            // groves.
            IOrderedEnumerable<Grove> sortedGroves =
                this._Groves.OrderBy(grove => grove.Priority).ThenBy(
                    grove => Map.DistanceSquaredWithBias(grove.CenterPosition(), character.Position));

            foreach (Grove grove in sortedGroves)
            {
                PlantTreeJob job = this.TryToGetPlantSpot(grove, character);

                if (job != null)
                {
                    return job;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries to get a clipping spot in any grove, returns null if one doesn't exist. Also performs pathfinds and component checks.
        /// </summary>
        /// <param name="character">The character that would take the clipping.</param>
        /// <returns>The clipping job, or null.</returns>
        private TakeClippingJob TryToGetClipSpot(Character character)
        {
            // Same ordering as FindGroveJob, but this overload looks only for clipping across all
            // groves.
            IOrderedEnumerable<Grove> sortedGroves =
                this._Groves.OrderBy(grove => grove.Priority).ThenBy(
                    grove => Map.DistanceSquaredWithBias(grove.CenterPosition(), character.Position));

            foreach (Grove grove in sortedGroves)
            {
                TakeClippingJob job = this.TryToGetClipSpot(grove, character);

                if (job != null)
                {
                    return job;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries to get a harvest spot in any grove, returns null if one doesn't exist. Also performs pathfinds and component checks.
        /// </summary>
        /// <param name="character">The character that would harvest.</param>
        /// <returns>The forage job, or null.</returns>
        private ForageJob TryToGetHarvestSpot(Character character)
        {
            // Same ordering as FindGroveJob, but this overload looks only for foraging across all
            // groves.
            IOrderedEnumerable<Grove> sortedGroves =
                this._Groves.OrderBy(grove => grove.Priority).ThenBy(
                    grove => Map.DistanceSquaredWithBias(grove.CenterPosition(), character.Position));

            foreach (Grove grove in sortedGroves)
            {
                ForageJob job = this.TryToGetHarvestSpot(grove, character);

                if (job != null)
                {
                    return job;
                }
            }

            return null;
        }

        /// <summary>
        /// Tries to get a fell spot in any grove, returns null if one doesn't exist. Also performs pathfinds and component checks.
        /// </summary>
        /// <param name="character">The character that would fell the tree.</param>
        /// <returns>The fell job, or null.</returns>
        private FellTreeJob TryToGetFellSpot(Character character)
        {
            // Same ordering as FindGroveJob, but this overload looks only for felling across all
            // groves.
            IOrderedEnumerable<Grove> sortedGroves =
                this._Groves.OrderBy(grove => grove.Priority).ThenBy(
                    grove => Map.DistanceSquaredWithBias(grove.CenterPosition(), character.Position));

            foreach (Grove grove in sortedGroves)
            {
                FellTreeJob job = this.TryToGetFellSpot(grove, character);

                if (job != null)
                {
                    return job;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries to get a plant spot in that grove, returns null if one doesn't exist. Also performs pathfinds and component checks.
        /// </summary>
        /// <param name="grove">The grove to search.</param>
        /// <param name="character">The character that would plant.</param>
        /// <returns>The plant job, or null.</returns>
        private PlantTreeJob TryToGetPlantSpot(Grove grove, Character character)
        {
            Vector3 spot = grove.PlantSpot();

            // The grove returns negative one on every axis when it has no spot of this kind.
            if (spot != -Vector3.One)
            {
                // A grove without a clipping material has nothing to plant, so it never gives a
                // planting job.
                if (grove.ClippingMaterialID != MaterialProperty.MATERIALID_NONE)
                {
                    PlantDef plant = GnomanEmpire.Instance.GameDefs.PlantDefFromMaterial(grove.ClippingMaterialID);
                    // The seed is checked for availability before pathing, so no path search is
                    // spent when no seed can be had.
                    if (GnomanEmpire.Instance.Fortress.StockManager.IsItemAvailable(character.Position,
                        plant.SeedItemID, grove.ClippingMaterialID, ItemQuality.Average, true))
                    {
                        PlantTreeJob plantSpotJob = new PlantTreeJob(spot);
                        if (plantSpotJob.PathTo(character))
                        {
                            // The seed component is added only after a path is found, so a
                            // discarded job never holds a requirement.
                            plantSpotJob.RequiredComponents.Add(new JobComponent(plant.SeedItemID, grove.ClippingMaterialID));
                            return plantSpotJob;
                        }
                        else
                        {
                            // A job that cannot be reached is cleared before being dropped, so its
                            // claim on the spot is released.
                            plantSpotJob.Clear();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Tries to get a clipping spot in that grove, returns null if one doesn't exist. Also performs pathfinds and component checks.
        /// </summary>
        /// <param name="grove">The grove to search.</param>
        /// <param name="character">The character that would take the clipping.</param>
        /// <returns>The clipping job, or null.</returns>
        private TakeClippingJob TryToGetClipSpot(Grove grove, Character character)
        {
            Vector3 spot = grove.ClipSpot();

            if (spot != -Vector3.One)
            {
                TakeClippingJob takeClippingJob = new TakeClippingJob(spot);
                if (takeClippingJob.PathTo(character))
                {
                    return takeClippingJob;
                }
                else
                {
                    // A job that cannot be reached is cleared before being dropped, so its claim
                    // on the spot is released.
                    takeClippingJob.Clear();
                }
            }

            return null;
        }

        /// <summary>
        /// Tries to get a harvest spot in that grove, returns null if one doesn't exist. Also performs pathfinds and component checks.
        /// </summary>
        /// <param name="grove">The grove to search.</param>
        /// <param name="character">The character that would harvest.</param>
        /// <returns>The forage job, or null.</returns>
        private ForageJob TryToGetHarvestSpot(Grove grove, Character character)
        {
            Vector3 spot = grove.HarvestSpot();

            if (spot != -Vector3.One)
            {
                ForageJob forageJob = new ForageJob(spot);
                if (forageJob.PathTo(character))
                {
                    return forageJob;
                }
                else
                {
                    // A job that cannot be reached is cleared before being dropped, so its claim
                    // on the spot is released.
                    forageJob.Clear();
                }
            }

            return null;
        }

        /// <summary>
        /// Tries to get a fell spot in that grove, returns null if one doesn't exist. Also performs pathfinds and component checks.
        /// </summary>
        /// <param name="grove">The grove to search.</param>
        /// <param name="character">The character that would fell the tree.</param>
        /// <returns>The fell job, or null.</returns>
        private FellTreeJob TryToGetFellSpot(Grove grove, Character character)
        {
            Vector3 spot = grove.FellSpot();

            if (spot != -Vector3.One)
            {
                FellTreeJob fellTreeJob = new FellTreeJob(spot);
                // The tool check comes before pathing so no path search is spent on a job the
                // character cannot equip for.
                if (fellTreeJob.ToolRequired())
                {
                    // A tool the character already carries is enough; otherwise one must be in
                    // stock at standard quality or better.
                    if (!character.Body.HasItem(fellTreeJob.ToolID))
                    {
                        if (!GnomanEmpire.Instance.Fortress.StockManager.IsItemAvailable(character.Position,
                            fellTreeJob.ToolID, Map.ANY, ItemQuality.Average, true))
                        {
                            // The job is cleared before being dropped so its claim on the spot is
                            // released.
                            fellTreeJob.Clear();
                            return null;
                        }
                    }
                }
                if (fellTreeJob.PathTo(character))
                {
                    return fellTreeJob;
                }
                else
                {
                    // A job that cannot be reached is cleared before being dropped, so its claim
                    // on the spot is released.
                    fellTreeJob.Clear();
                }
            }

            return null;
        }
    }
}
