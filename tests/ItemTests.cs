using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Game;
using Xunit;

namespace Tests
{
    /// <summary>
    /// An item's material for each sprite layer, as Item.Draw and the constructions built from it
    /// ask its history. Parts are made without their constructor (GameEntity's reads a pool),
    /// holding only their history.
    /// </summary>
    [Collection("Game")]
    public class ItemTests
    {
        static Item Part(string itemID, string materialID)
        {
            var part = (Item)RuntimeHelpers.GetUninitializedObject(typeof(Item));
            GnomeWorkTests.Set(part, "mHistory", new ItemHistory(itemID, materialID));
            return part;
        }

        /// <summary>
        /// Two planks and a nail are two runs of parts; a layer numbered past the last run takes
        /// the item's own material, which is its first part's.
        /// </summary>
        [Fact]
        public void ALayerPastTheLastRunOfPartsTakesTheItemsOwnMaterial()
        {
            _ = GameStart.Game;
            var chair = new ItemHistory("Chair", new List<Item> { Part("Plank", "Oak"), Part("Plank", "Oak"), Part("Nail", "Iron") });

            Assert.Equal("Iron", chair.MaterialAtIndex(1));
            Assert.Equal("Oak", chair.MaterialAtIndex(2));
        }
    }
}
