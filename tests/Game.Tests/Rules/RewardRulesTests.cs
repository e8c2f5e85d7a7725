using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
	// Daily rewards (J3), reward items (J19), plunder packs (J17) and drop rates: GameVars' tables as the game reads them.
	public class RewardRulesTests : RulesFixture
	{
		[Fact]
		public void DailyRewardPaysTheDaysGoldAndKeepsTheLastDayPastTheWeek()
		{
			var inventory = new PlayerInventory();
			int[] expected = { 100, 100, 100, 100, 200, 200, 300, 300 };
			for (int day = 1; day <= 8; day++)
			{
				int before = inventory.Gold;
				inventory.AddReward(GameVars.GetDailyReward(day));
				Assert.Equal(expected[day - 1], inventory.Gold - before);
			}
			Assert.Null(GameVars.GetDailyReward(0));
		}

		[Fact]
		public void CreatureRewardOfAMonsterIsKeptAsItsMonsterCard()
		{
			var inventory = new PlayerInventory();
			inventory.AddReward(new RewardItem { Type = RewardItemType.Creature, Asset = GameResources.GetCreature(68) });
			Assert.Equal(68, Assert.Single(inventory.MonsterCards).Monster.ID);
		}

		[Fact]
		public void OpenedPlunderPacksPayTheirGoldIntoTheInventory()
		{
			var inventory = Load();
			Random.seed = 7;
			var gold = PlunderPack.Get(PlunderPackType.Gold);
			var card = Assert.IsType<ConsumableCard>(Assert.Single(gold.Items));
			Assert.Equal(ConsumableType.Gold, card.ConsumableType);

			var pack = PlunderPack.Get(PlunderPackType.Normal);
			Assert.Equal(PlunderPack.DEFAULT_SIZE + 1, pack.Items.Count);
			var packGold = pack.Items.OfType<ConsumableCard>().Last();
			Assert.InRange(packGold.Amount, 4, 10);

			int goldBefore = inventory.Gold, cardsBefore = inventory.Cards.Count;
			int expectedGold = pack.Items.OfType<ConsumableCard>().Where(c => c.ConsumableType == ConsumableType.Gold).Sum(c => c.Amount);
			Assert.True(inventory.AddPack(pack));
			Assert.Equal(goldBefore + expectedGold, inventory.Gold);
			Assert.Equal(cardsBefore + pack.Items.Count(i => !(i is ConsumableCard)), inventory.Cards.Count);
			Assert.All(inventory.Cards, c => Assert.False(c.IsLoot)); // outside a battle nothing is loot
		}

		[Fact]
		public void FulcrumDropIsGuaranteedWithinItsMaximumAndWarpstoneAmountIsUsedOnce()
		{
			DropItem.Init();
			int calls = 0;
			while (!DropItem.IncrementArcaneFulcrumDrop())
				calls++;
			Assert.InRange(calls, 0, DropItem.MaxArcaneFulcrum - 1);
			Assert.Equal(0, DropItem.ArcaneFulcrumIndex);

			DropItem.NextWarpstoneAmount = 5;
			Assert.Equal(5, DropItem.GetWarpstoneAmount());
			for (int i = 0; i < 20; i++)
				Assert.InRange(DropItem.GetWarpstoneAmount(), 1, 3);
		}

		[Fact]
		public void GoldPackDropsMoreOftenWhileThePlayerHasNoArtefact()
		{
			var inventory = Load();
			System.Func<float> goldPackShare = () =>
			{
				Random.seed = 11;
				return Enumerable.Range(0, 4000).Count(i => DropItem.GetDropItem().ID == 36) / 4000f;
			};
			Assert.InRange(goldPackShare(), 0.08f, 0.12f); // 4 % + 6 % boost
			inventory.AddContainerItem(GameResources.GetContainerItems()[0].Create());
			Assert.InRange(goldPackShare(), 0.025f, 0.055f); // 4 %
		}
	}
}
