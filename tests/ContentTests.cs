using Game;
using GameLibrary;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The shipped definitions, read through GameDefs.ReadDefs as the game reads them at every start.
    /// </summary>
    [Collection("Game")]
    public class ContentTests
    {
        [Fact]
        public void ReadDefsLoadsTheShippedDefinitionsAndPacksTheSheet()
        {
            GnomanEmpire game = GameStart.Game;
            GameDefs defs = game.GameDefs;

            defs.ReadDefs();

            Assert.NotNull(defs.Tilesheet);
            Assert.Equal(0, defs.IndexOfMaterial(defs.TerrainSettings.AirMaterialID));
            Assert.NotNull(defs.LiquidDefFromMaterial(defs.TerrainSettings.WaterMaterialID));
            Assert.NotNull(defs.LiquidDefFromMaterial(defs.TerrainSettings.LavaMaterialID));
            Assert.True(defs.IndexOfMaterial(defs.TerrainSettings.StoneMaterialIDs[0]) > 0);
            Assert.NotEmpty(defs.UniformSettings.DefaultUniforms);
            foreach (NewGameSettings.Settler settler in defs.NewGameSettings.Settlers)
            {
                RaceDef race = defs.RaceDef(settler.RaceID);
                Assert.Equal(-1, race.RaceVisuals[0].SkinColorTemplateIndex);
                Assert.NotNull(defs.BodyPartDef(defs.BodyDef(race.BodyID).MainBody.BodyPartID));
            }
            Assert.NotEmpty(defs.GetPlayerFactions());

            // The lookups the jobs make on the shipped entries: item to storage and ammo, mechanism
            // to trap, blueprint by id; a leaf of the stock menu has an empty child list.
            Assert.Contains("Clipping", defs.StorageDef(defs.ItemSettings.ItemIDToStorageID("Barrel")).AllowedItems.AllowedItems);
            Assert.Equal(DamageType.Pierce, defs.AmmoDef(defs.ItemSettings.ItemIDToAmmoID("Arrow")).DamageTypes[0]);
            Assert.Equal(AttackType.Thrust, defs.TrapDefFromMechanismID("SpikeTrap").WeaponDef.AttackMoves[0].AttackType);
            Assert.Equal(1, defs.BlueprintDef("SpikeTrap").Difficulty);
            Assert.Empty(defs.StockMenuSettings.MenuItems[0].Children[0].Children);
            Assert.Equal(1u, defs.GoblinSettings.InsultAmounts["Clipping"]);
            Assert.Equal(HelpBodyItemType.Image, game.Content.Load<HelpTopic[]>("Help/Help_Topics_All")[0].Topics[0].BodyItems[1].Type);
        }
    }
}
