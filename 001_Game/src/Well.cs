namespace Game
{
    using GameLibrary;
    using Microsoft.Xna.Framework;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public sealed class Well : Construction
    {
        private const float NextVictimTimeToHarvest = 0.01f;

        public Well(Vector3 position, string constructionID, List<Item> components)
            : base(position, constructionID, components)
        {
        }

        public Well(BinaryReader reader, GameEntityManager entMan)
            : base(reader, entMan)
        {
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
        }

        public override int TypeID()
        {
            return (int)GameEntityType.Well;
        }

        public override void OnSpawn()
        {
            base.OnSpawn();
        }

        public override void Deconstruct()
        {
            base.Deconstruct();
        }

        public override void ShowDetailsUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new Game.GUI.ViewWellUI(GnomanEmpire.Instance.GuiManager.Manager, this), true);
        }

        public override float EffectAmount(GameLibrary.ItemEffectType effectType)
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            // A well is a water source only while a qualifying water cell lies above it. Otherwise
            // it reports 0, so it is not offered for drinking. Other effect types pass through
            // unchanged.
            if (effectType == ItemEffectType.WaterSource)
            {
                MapCell firstWaterCell = GetFirstWaterCell();
                if (firstWaterCell != null &&
                    firstWaterCell.Liquid != null &&
                    firstWaterCell.Liquid.MaterialID == gameDefs.TerrainSettings.WaterMaterialID &&
                    firstWaterCell.Liquid.Amount > MapLiquid.MaxLiquidAmount)
                {
                    return base.EffectAmount(effectType);
                }
                return 0;
            }
            return base.EffectAmount(effectType);
        }

        public void GetDrink()
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            MapCell firstWaterCell = GetFirstWaterCell();
            // Repeats the source test because the water may have changed since EffectAmount was
            // checked. With no qualifying water, the drink takes nothing.
            if (firstWaterCell != null &&
                firstWaterCell.Liquid != null &&
                firstWaterCell.Liquid.MaterialID == gameDefs.TerrainSettings.WaterMaterialID &&
                firstWaterCell.Liquid.Amount > MapLiquid.MaxLiquidAmount)
            {
                // The cell holds more than MaxLiquidAmount, so removing exactly that much always
                // leaves some water behind.
                firstWaterCell.Liquid.RemoveAmount(MapLiquid.MaxLiquidAmount);
            }
        }

        /// <summary>
        /// Walks upward from the cell just above the well. It returns the first cell holding water
        /// above the threshold, or null at the first non-air cell without such water, or null once
        /// the map returns no more cells. A solid cell holding enough water is still returned,
        /// because the water test comes before the air test.
        /// </summary>
        private MapCell GetFirstWaterCell()
        {
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            Map map = GnomanEmpire.Instance.Map;
            Vector3 checkPosition = Position + Vector3.UnitZ;
            MapCell checkCell = map.GetCell(checkPosition);
            while (checkCell != null)
            {
                if (checkCell.Liquid != null &&
                    checkCell.Liquid.MaterialID == gameDefs.TerrainSettings.WaterMaterialID &&
                    checkCell.Liquid.Amount > MapLiquid.MaxLiquidAmount)
                {
                    return checkCell;
                }
                if (!checkCell.IsAir())
                {
                    return null;
                }

                checkPosition.Z += 1.0f;
                checkCell = map.GetCell(checkPosition);
            }
            return checkCell;
        }
    }
}
