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
        }
    }
}
