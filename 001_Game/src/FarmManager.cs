/*
 * Keeps the fortress's farms and hands out farm jobs to characters. Farms are saved as a count
 * followed by each farm's own data, and loaded back in that order. A new selection is merged into
 * the one farm it touches when that farm is of the same kind; otherwise a new farm is made and
 * kept only if it ends up with any allowed area. FindJob walks the farms by priority and then by
 * distance, and offers the first tilling, planting or foraging job the character may take and can
 * reach.
 */
namespace Game
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using GameLibrary;
    using Microsoft.Xna.Framework;

    public sealed class FarmManager
    {
        private List<Farm> mList;

        public FarmManager()
        {
            mList = new List<Farm>();
        }

        /// <summary>
        /// Reads the count written by Serialize, then exactly that many farms, so both methods must
        /// stay in the same order.
        /// </summary>
        public FarmManager(BinaryReader reader)
        {
            int count = reader.ReadInt32();

            mList = new List<Farm>(count);

            for (int i = 0; i < count; i += 1)
                mList.Add(new Farm(reader));
        }

        public List<Farm> Farms { get { return mList; } }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(mList.Count);

            foreach (var farm in mList)
                farm.Serialize(writer);
        }

        /// <summary>
        /// A selection that touches one surface farm only enlarges that farm. A new farm whose
        /// allowed areas come out empty is dropped without being listed or shown.
        /// </summary>
        public void CreateFarm(Rectangle area, int level)
        {
            if (OnFarmCreation(area, level))
                return;

            Farm farm = new Farm(level, false);

            farm.DivideIntoAllowedAreas(area);

            if (farm.Areas.Count > 0)
            {
                mList.Add(farm);

                farm.ShowUI();
            }
        }

        /// <summary>
        /// Same as CreateFarm, but merges only into an underground farm and creates an underground
        /// one.
        /// </summary>
        public void CreateUndergroundFarm(Rectangle area, int level)
        {
            if (OnFarmCreation(area, level, true))
                return;

            Farm farm = new Farm(level, true);

            farm.DivideIntoAllowedAreas(area);

            if (farm.Areas.Count > 0)
            {
                mList.Add(farm);

                farm.ShowUI();
            }
        }

        /// <summary>
        /// Scans the rectangle inclusively: XNA's Right and Bottom are X+Width and Y+Height, so a
        /// 3x2 rectangle at (0,0) checks columns 0 to 3 and rows 0 to 2, which is 12 cells. Cells
        /// off the map come back null and are skipped, and the Contains check lists each farm only
        /// once.
        /// </summary>
        public List<Farm> ConnectedFarms(Rectangle area, int level)
        {
            List<Farm> connectedFarms = new List<Farm>();

            Map map = GnomanEmpire.Instance.Map;

            for (int row = area.Top; row <= area.Bottom; ++row)
            {
                for (int col = area.Left; col <= area.Right; ++col)
                {
                    Vector3 position = new Vector3(col, row, level);

                    MapCell cell = map.GetCell(position);

                    if (cell != null)
                    {
                        if (cell.Designation is Farm)
                        {
                            Farm farm = cell.Designation as Farm;

                            if (!connectedFarms.Contains(farm))
                                connectedFarms.Add(farm);
                        }
                    }
                }
            }

            return connectedFarms;
        }

        /// <summary>
        /// Merges only when exactly one farm is touched and its Underground flag matches. Touching
        /// none, two or more, or a farm of the other kind returns false, so the caller builds a new
        /// farm.
        /// </summary>
        private bool OnFarmCreation(Rectangle area, int level, bool underground = false)
        {
            List<Farm> connectedFarms = ConnectedFarms(area, level);

            if (connectedFarms.Count == 1)
            {
                if (connectedFarms[0].Underground == underground)
                {
                    connectedFarms[0].DivideIntoAllowedAreas(area);

                    return true;
                }
            }

            return false;
        }
        
        public void RemoveFarm(Farm farm)
        {
            // Remove is called on the farm only if it was actually in the list; removing it a
            // second time does nothing.
            if (mList.Remove(farm))
            {
                farm.Remove();
            }
        }

        public Job FindJob(Character character)
        {
            // A character allowed none of the three farm job types gets null without any farm
            // being searched.
            if (!character.Mind.AllowedToPerformJobType(JobType.TillSoil) &&
                !character.Mind.AllowedToPerformJobType(JobType.Forage) &&
                !character.Mind.AllowedToPerformJobType(JobType.PlantSeed))
            {
                return null;
            }

            // A lower Priority value comes first; farms with equal priority are ordered by biased
            // squared distance from the character.
            var orderedFarms = from f in mList
                               orderby f.Priority ascending, Map.DistanceSquaredWithBias(f.CenterPosition(), character.Position) ascending
                               select f;

            foreach (Farm farm in orderedFarms)
            {
                Job job;

                // Underground farms never offer tilling, so they go straight to planting and
                // foraging.
                if (!farm.Underground)
                {
                    job = TillSoilJob(farm, character);

                    if (job != null)
                        return job;
                }

                job = PlantSeedJob(farm, character);

                if (job != null)
                    return job;

                job = ForageJob(farm, character);

                if (job != null)
                    return job;
            }

            return null;
        }

        public TillSoilJob TillSoilJob(Farm farm, Character character)
        {
            Vector3 position = farm.UntilledSpot();

            // A spot of -Vector3.One means the farm has nothing left to till.
            if (position != -Vector3.One && character.Mind.AllowedToPerformJobType(JobType.TillSoil))
            {
                TillSoilJob job = new TillSoilJob(position);

                if (job.PathTo(character))
                {
                    return job;
                }
                else
                    job.Clear();
            }

            return null;
        }

        private PlantSeedJob PlantSeedJob(Farm farm, Character character)
        {
            Vector3 position = farm.UnplantedSpot();

            // Planting needs an unplanted spot and a chosen seed material, and then a matching
            // seed item in stock.
            if (position != -Vector3.One && farm.SeedMaterialID != GameConstants.MaterialNone)
            {
                if (character.Mind.AllowedToPerformJobType(JobType.PlantSeed))
                {
                    StockManager stockMgr = GnomanEmpire.Instance.Fortress.StockManager;

                    PlantDef plantDef = GnomanEmpire.Instance.GameDefs.PlantDefFromMaterial(farm.SeedMaterialID);

                    Item item = stockMgr.FindClosestItem(character.Position, plantDef.SeedItemID,
                        farm.SeedMaterialID, ItemQuality.Legendary, true, true, false);

                    if (item != null)
                    {
                        PlantSeedJob job = new PlantSeedJob(position);

                        // The seed is added as a required component only after the path succeeds;
                        // an unreachable job is cleared and the found item is not used.
                        if (job.PathTo(character))
                        {
                            job.RequiredComponents.Add(new JobComponent(item.ItemID, item.MaterialID));
                            return job;
                        }
                        else
                            job.Clear();
                    }
                }
            }

            return null;
        }

        private ForageJob ForageJob(Farm farm, Character character)
        {
            // Uses the same -Vector3.One "no spot" rule as tilling and planting.
            Vector3 position = farm.HarvestSpot();

            if (position != -Vector3.One)
            {
                if (character.Mind.AllowedToPerformJobType(JobType.Forage))
                {
                    ForageJob job = new ForageJob(position);

                    if (job.PathTo(character))
                    {
                        return job;
                    }
                    else
                        job.Clear();
                }
            }

            return null;
        }
    }
}
