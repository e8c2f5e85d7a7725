using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
	// The shop and the store (J6, J8, J18, J26), crafted magic items (J22, J24): what a purchase or a craft gives.
	public class StoreRulesTests : RulesFixture
	{
		static string InfoBoxTitle
		{
			get { return GUIInfoBox.IsVisible ? GUIInfoBox.Instance.GetComponentsInChildren<UILabel>(true).First(l => l.name == "_titleLabel").text : null; }
		}


		static GameObject OptionBuyButton { get { return GUIConfirmPurhcasePopup.Current.GetComponentInChildren<GUIPurchaseOption>(true).BuyButton; } }

		[Fact]
		public void CardIsBoughtForItsGoldValueAndRefusedWithoutEnoughGold()
		{
			var inventory = Load();
			var spell = Card.Create(GameResources.GetSpell(49), CardType.Spell);
			int price = spell.GoldValue;
			Assert.True(price > 0);

			inventory.Gold = price - 1;
			Shop.OpenPurchaseCardOption(spell);
			Assert.False(OptionBuyButton.activeSelf);
			GUIConfirmPurhcasePopup.Current.BTN_Buy();
			Assert.Equal(Localization.Get("SHOP_NOT_ENOUGH_CURRENCY_HEADER"), InfoBoxTitle);
			Assert.Equal(price - 1, inventory.Gold);
			Assert.False(inventory.HasSpell(49));

			inventory.Gold = price + 5;
			Shop.OpenPurchaseCardOption(spell);
			Assert.True(OptionBuyButton.activeSelf);
			GUIConfirmPurhcasePopup.Current.BTN_Buy();
			Engine.RunFrames(3);
			Assert.Equal(5, inventory.Gold);
			Assert.True(inventory.HasSpell(49));
			Assert.True(Boot.Saved.HasSpell(49));
			Assert.Equal(5, Boot.Saved.Gold);
		}

		[Fact]
		public void WarpstonesForRealMoneyComeOnlyWhenTheBillingServicePays()
		{
			var inventory = Load();
			int warpstones = inventory.Warpstones;
			System.Func<int> buyFirstPack = () =>
			{
				Shop.OpenCurrencyOption();
				var offer = GUIConsumablePurchasePopup.Instance.GetPurcahseItems().First(i => i.PurchaseOption.Product.ID == "warpstones_10");
				offer.BuyButton.OnClick();
				Engine.RunFrames(3);
				return offer.PurchaseOption.Amount;
			};

			buyFirstPack();
			Assert.Equal(Localization.Get("SHOP_PURCHASE_FAILED_HEADER"), InfoBoxTitle);
			Assert.Equal(warpstones, inventory.Warpstones);

			GUIInfoBox.Instance.BTN_Ok();
			Prime31.IAP.SetNextPurchasePaidForTests();
			int amount = buyFirstPack();
			Assert.Equal(10, amount);
			Assert.Equal(warpstones + amount, inventory.Warpstones);
			Assert.Equal(warpstones + amount, Boot.Saved.Warpstones);
			Assert.DoesNotContain(Prime31.IAP.androidPurchasedItems, p => p.productId == "warpstones_10"); // consumed, not owned
		}

		[Fact]
		public void CraftedMagicItemTakesItsContainersWindAndACostModFromRarityAndDie()
		{
			var inventory = Load();
			inventory.AddWizard(133); // Tarien comes with his item: Doombolt crafted in its container with a 6
			var container = inventory.ContainerItems.Single();
			var item = container.MagicItem;
			Assert.Same(item, inventory.MagicItemCards.Single());
			Assert.Equal(ItemRarity.Legendary, container.Data.Rarity);
			Assert.Equal(CardRarity.Rare, item.Rarity);
			Assert.True(item.IsValidLore((LoresOfMagic)container.Data.Wind));
			Assert.False(item.IsValidLore(LoresOfMagic.Light));

			var recrafted = container.Craft(item.Action, 1);
			Assert.Equal(5, recrafted.CostMod);
			Assert.Same(recrafted, container.MagicItem);
		}
	}
}
