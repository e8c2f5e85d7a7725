using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace GameTests
{
	/// <summary>
	/// The GUI rules the jobs rest on, through the screens the host builds: lists filled from data
	/// (TUIList, TUIGrid), the card list's selection (GUICardList), the message box's buttons (GUIInfoBox).
	/// A test fails when the game logged an exception on the way.
	/// </summary>
	public class GuiRulesTests : LoggedTests
	{
		public GuiRulesTests(ITestOutputHelper output) : base(output)
		{
		}

		static TUIList List(Component view, string field)
		{
			return view.GetComponentsInChildren<TUIList>(true).First(l => l.name == field);
		}

		/// <summary>Where the list's grid puts its items: one cell apart, left to right, in the items' order.</summary>
		static void AssertInCells(TUIList list)
		{
			// Item i sits at x = cellWidth * i, y and z 0; with a cell of 200 the items are at 0,
			// 200, 400.
			float cell = list.Table.GetComponent<TUIGrid>().cellWidth;
			Assert.Equal(list.Items.Select((item, i) => new Vector3(cell * i, 0, 0)), list.Items.Select(item => item.transform.localPosition));
		}

		/// <summary>A tap on a card: NGUI's press and release on it (GUICard.OnPress toggles its selection).</summary>
		static void Tap(GUICard card)
		{
			// One frame between press and release, as NGUI delivers them in separate frames.
			card.OnPress(true);
			Engine.RunFrames(1);
			card.OnPress(false);
			Engine.RunFrames(5);
		}

		static bool Shown(Component view, string field)
		{
			return view.GetComponentsInChildren<UIButton>(true).First(b => b.name == field).gameObject.activeSelf;
		}

		[Fact]
		public void PlayViewListsAreRefilledInPlaceAndLaidOutInCellsWhenACampaignIsClaimed()
		{
			Boot.MainMenu(inventory => inventory.RemoveCampaign(196));
			var view = Boot.View<GUIPlayView>();
			var acts = List(view, "_campaignsList");
			var chapters = List(view, "_scenariosList");
			var actItems = acts.Items.ToList();
			var chapterItems = chapters.Items.ToList();
			// With 196 removed, both 196 and 198 are acts for sale, in that order.
			Assert.Equal(new[] { 196, 198 }, actItems.Select(i => ((GUIActListItem)i).Campaign.ID));
			Assert.Equal(Game.GetCampaign(195).Scenarios, chapterItems.Select(i => ((GUIChapterListItem)i).Scenario));
			AssertInCells(acts);
			AssertInCells(chapters);

			// Claiming 196 (no product: free) moves it from the acts for sale to the chapters.
			var act = (GUIActListItem)actItems[0];
			Boot.Click(act);
			view.BTN_Buy();
			GUIConfirmPurhcasePopup.Current.BTN_Buy();
			Engine.RunFrames(10);

			// An entry keeps its item, a new one takes a spare or a new item, in the data's order; the item left
			// over is hidden and out of the layout (198's item moves to the first cell).
			Assert.Same(actItems[1], acts.Items.Single());
			// 198's item was second; it is now the only item and sits in the first cell.
			Assert.Equal(198, ((GUIActListItem)acts.Items[0]).Campaign.ID);
			Assert.False(actItems[0].gameObject.activeSelf);
			// The hidden item is kept as a template, so the count stays at 2.
			Assert.Equal(2, acts.ItemTemplates.Count);
			Assert.Equal(Game.Campaigns.SelectMany(c => c.Scenarios), chapters.Items.Select(i => ((GUIChapterListItem)i).Scenario));
			// The chapters already listed keep their items and places; the new chapters are
			// appended.
			Assert.Equal(chapterItems, chapters.Items.Take(chapterItems.Count));
			Assert.All(chapters.Items, i => Assert.True(i.gameObject.activeSelf));
			AssertInCells(chapters);
			AssertInCells(acts);
		}

		[Fact]
		public void HudCardsSelectOneAtATimeAsTheSelectedActionAndAnUnaffordableOneIsRefused()
		{
			var scroll = GameResources.GetScrolls()[0];
			Boot.Battle(inventory =>
			{
				inventory.AddSpell(49);
				inventory.AddScroll(scroll);
				var setup = WizardSetup.Load(GameResources.GetWizard(191));
				setup.ItemCards[0] = inventory.GetScroll(scroll.ID);
				setup.Save();
			});
			var hud = GameController.Current.GUI;
			var controller = GameController.Current;
			var player = GameInstance.Current.Player1;
			var selections = new System.Collections.Generic.List<GUICard>();
			hud.CardList.SelectedCardChanged += (list, card) => selections.Add(card);

			// The wizard's abilities: spells by tier, then the scroll of its item slot.
			var cards = hud.CardList.Items.Cast<GUICard>().ToList();
			// Spell 26 and Fireball (49), then the scroll in the wizard's item slot.
			Assert.Equal(new[] { 26, 49, scroll.ID }, cards.Select(c => c.ActionInstance.Data.ID));
			Assert.True(cards[2].ActionInstance.IsScroll);
			// The power bar: one orb a point, spread over its width by the orbs' grid.
			var orbs = hud.PowerList.Items.Cast<GUIBitListItem>().ToList();
			// MaxPower orbs span MaxPower - 1 gaps, so the first sits at 0 and the last at the
			// full width; a width of 300 and 4 orbs give a cell of 100 and orbs at 0, 100, 200,
			// 300.
			float cell = hud.PowerListWidth / (player.MaxPower - 1);
			Assert.Equal(player.MaxPower, orbs.Count);
			Assert.Equal(orbs.Select((o, i) => new Vector3(cell * i, 0, 0)), orbs.Select(o => o.transform.localPosition));
			Assert.All(orbs, o => Assert.True(o.OnObject.activeSelf));

			Tap(cards[1]);
			Assert.Same(cards[1], hud.SelectedCard);
			Assert.Same(cards[1].ActionInstance, controller.SelectedAction);
			Tap(cards[0]);
			Assert.Same(cards[0], hud.SelectedCard);
			Assert.False(cards[1].IsSelected);
			Assert.Same(cards[0].ActionInstance, controller.SelectedAction);
			// Index 1 of three: the middle.
			Assert.Same(cards[0], hud.CardList.GetCards()[1]); // moved to the middle of the hand
			hud.BTN_OnCancelButtonClicked();
			Assert.Null(hud.SelectedCard);
			// Switching cards fires one change, not a deselect in between; cancelling fires null.
			Assert.Equal(new[] { cards[1], cards[0], null }, selections);

			// One point left: the orbs are the same items, one lit; Fireball (2) can no longer be picked.
			player.SetPower(1);
			// Ninety frames for the power bar to show the new value.
			Engine.RunFrames(90);
			Assert.Equal(orbs, hud.PowerList.Items);
			Assert.Equal(new[] { true }.Concat(Enumerable.Repeat(false, player.MaxPower - 1)), orbs.Select(o => o.OnObject.activeSelf));
			Tap(cards[0]);
			Assert.Null(hud.SelectedCard);
			Assert.Null(controller.SelectedAction);
		}

		[Fact]
		public void TeamSetupCardListIsRefilledForTheNextSlotsWizardAndForgetsTheSelection()
		{
			Boot.MainMenu(inventory =>
			{
				inventory.AddWizard(72);
				GamePrefs.SetSelectedWizard(1, 1, GameResources.GetWizard(72));
			});
			var view = Boot.OpenTab<GUITeamSetupView>("Team Setup");
			var list = view.GetComponentsInChildren<GUICardList>(true).Single();
			Func<int?[]> shown = () => list.Items.Cast<GUICard>().Select(c => c.Card == null ? (int?)null : c.ActionData.ID).ToArray();
			Assert.Equal(new int?[] { 26, 30, 49, null, null }, shown()); // Ea's lore, then its two item slots
			var ea = list.Items.ToList();

			Tap((GUICard)ea[0]);
			Assert.Same(ea[0], list.SelectedCard);
			// Index 2 of five: the middle.
			Assert.Same(ea[0], list.GetCards()[2]); // moved to the middle of the hand

			Boot.Click(Boot.Button(view, "Slot 1"));
			// Changing slots drops the selection as well as refilling the cards.
			Assert.Null(list.SelectedCard);
			Assert.False(((GUICard)ea[0]).IsSelected);
			Assert.Equal(new int?[] { 34, 32, null, null }, shown()); // Celestine's
			Assert.Subset(ea.ToHashSet(), list.Items.ToHashSet()); // four of Ea's five items reused, one kept aside
			// The fifth item is kept hidden as a template.
			Assert.Equal(1, list.ItemTemplates.Count(t => !t.gameObject.activeSelf));

			Boot.Click(Boot.Button(view, "Slot 0"));
			Assert.Equal(new int?[] { 26, 30, 49, null, null }, shown());
			Assert.Equal(5, list.ItemTemplates.Count);
			Assert.Equal(0, list.ItemTemplates.Count(t => !t.gameObject.activeSelf));
			// Back to five cards: the hidden item is used again.
			Assert.Equal(5, list.GetCards().Count);
		}

		[Fact]
		public void InfoBoxRunsThePressedButtonsCallbackAndHides()
		{
			var scroll = GameResources.GetScrolls().First(s => s.ID != 189);
			Boot.MainMenu(inventory =>
			{
				var container = GameResources.GetContainerItems()[0].Create();
				inventory.AddContainerItem(container);
				inventory.AddCard(container.Craft(scroll, 3));
				inventory.AddScroll(scroll);
			});
			var box = GUIInfoBox.Instance;

			// The first-time artefacts message: Next shows its second page; Close hides it without Craft's callback.
			Assert.True(GUIInfoBox.IsVisible);
			Assert.Equal(Localization.Get("LABEL_NEXT"), Boot.Label(box, "_okLabel"));
			Assert.False(Shown(box, "_yesButton"));
			box.BTN_Ok();
			Assert.True(GUIInfoBox.IsVisible);
			Assert.Equal(Localization.Get("ARTEFACTS_INFO_BODY_2"), Boot.Label(box, "_messageLabel"));
			// Page 2 swaps OK for a yes and a no button, labelled Craft and Close.
			Assert.Equal((Localization.Get("LABEL_CRAFT"), Localization.Get("LABEL_CLOSE")), (Boot.Label(box, "_yesLabel"), Boot.Label(box, "_noLabel")));
			Assert.False(Shown(box, "_okButton"));
			box.BTN_No();
			Engine.RunFrames(5);
			Assert.False(GUIInfoBox.IsVisible);
			Assert.True(Boot.View<GUIPlayView>().isActiveAndEnabled);

			// Re-crafting a container asks first: No keeps the container list, Yes opens the crafting.
			var view = Boot.OpenTab<GUICraftingView>("Crafting");
			var crafting = view.GetComponentsInChildren<Transform>(true).First(t => t.name == "_craftingView").gameObject;
			var card = view.GetComponentsInChildren<GUIContainerCard>().Single();
			card.BTN_Select();
			// The title is LABEL_CLEAR, a space, and the crafted item's name.
			Assert.Equal(Localization.Get("LABEL_CLEAR") + " " + Game.Inventory.ContainerItems[0].MagicItem.Name, Boot.Label(box, "_titleLabel"));
			box.BTN_No();
			Assert.False(GUIInfoBox.IsVisible);
			Assert.False(crafting.activeSelf);
			card.BTN_Select();
			box.BTN_Yes();
			Assert.False(GUIInfoBox.IsVisible);
			Assert.True(crafting.activeSelf);
			Assert.Equal(Localization.Get("LABEL_CRAFTING_SCROLLS_INFO"), Boot.Label(view, "_message"));
		}
	}
}
