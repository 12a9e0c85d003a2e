using Game;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A stockpile takes only the items, and of those only the materials, the player allowed.
    /// </summary>
    public class StockpileTests
    {
        [Fact]
        public void PileAcceptsOnlyAllowedItemsInAllowedMaterials()
        {
            Stockpile pile = new Stockpile(0);
            pile.AddAllowedMaterial("Log", "Oak");

            Assert.True(pile.IsMaterialAllowed("Log", "Oak"));
            Assert.False(pile.IsMaterialAllowed("Log", "Pine"));
            Assert.False(pile.IsMaterialAllowed("Plank", "Oak"));

            pile.AddAllowedItem("Plank");
            Assert.True(pile.IsMaterialAllowed("Plank", "Pine"));

            pile.RemoveAllowedItem("Log");
            Assert.False(pile.IsMaterialAllowed("Log", "Oak"));
        }
    }
}
