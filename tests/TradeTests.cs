using Game;
using GameLibrary;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The two sides of a trade: the merchant's asking value (sell rate x value x quantity) and the
    /// player's offer (the merchant's buy rate x value x quantity). The stall trades once the offer
    /// is at least the asking value (MarketStall.CanTrade; a stall needs a merchant, a Character,
    /// whose Body reads a pool).
    /// </summary>
    [Collection("Game")]
    public class TradeTests
    {
        [Fact]
        public void OfferIsWeighedByTheMerchantsRatesAgainstItsAskingValue()
        {
            GnomanEmpire game = GameStart.Game;
            game.GameDefs.ReadDefs();
            TradeGood planks = new TradeGood { ItemID = "Plank", MaterialID = "Oak", FixedValue = 10, Min = 3, Max = 3, Chance = 1f };
            TradeModifier halfForLogs = new TradeModifier { ItemID = "Log", BuyModifier = 0.5f };
            MerchantGoods merchant = new MerchantGoods(new[] { planks }, new[] { halfForLogs });
            Assert.Equal(0, merchant.OfferGood(0, 2));
            Assert.Equal(20u, merchant.OfferAmount);

            MarketStallGoods player = new MarketStallGoods();
            Assert.False(player.CanTrade());
            AvailableGood log = new AvailableGood("Log", "Oak", ItemQuality.Average, 1, 10);
            player.OfferNewItem(log, merchant, 3);
            Assert.Equal(15u, player.YourOfferAmount);

            player.OfferNewItem(log, merchant);
            Assert.Equal(20u, player.YourOfferAmount);
            Assert.True(player.CanTrade());

            Assert.Equal(0, player.RemoveItem(0, merchant, 4));
            Assert.Equal(0u, player.YourOfferAmount);
            Assert.False(player.CanTrade());
        }
    }
}
