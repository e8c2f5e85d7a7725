/*
 * Drives the front end's jobs end to end. Each test goes through Boot (a fresh start, the main
 * menu with a seeded inventory, or a tab opened on it), then acts through clicks or direct BTN_
 * calls. It pumps frames with Engine and checks Game.Inventory, the save returned by Boot.Saved,
 * PlayerPrefs and the visible popups. Game, GamePrefs, PlayerPrefs and the popups' Instance are
 * shared static state, so every test boots again before acting. Loading, crafting and purchase
 * replies take frames, so RunFrames or RunUntil comes before the checks.
 */
using System;
using System.Linq;
using System.Reflection;
using GameAnalyticsSDK;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace GameTests
{
	/// <summary>
	/// The jobs of the front end (J1, J3-J8, J22-J28), behind the licence check: the main menu the host builds,
	/// taps on its list items' own toggles and buttons (Boot.Click), its views' other BTN_ handlers called as their buttons do.
	/// A test fails when the game logged an exception on the way (the stand-in catches them in Update and coroutines).
	/// </summary>
	public class FrontendJobTests : LoggedTests
	{
		/// <summary>
		/// Only passes the output helper on; all setup happens inside each test through Boot.
		/// </summary>
		public FrontendJobTests(ITestOutputHelper output) : base(output)
		{
		}

		/// <summary>
		/// Reads the label named _titleLabel, inactive children included, so tests can compare it
		/// with localized headers; it is null while no box shows.
		/// </summary>
		static string InfoBoxTitle
		{
			get { return GUIInfoBox.IsVisible ? GUIInfoBox.Instance.GetComponentsInChildren<UILabel>(true).First(l => l.name == "_titleLabel").text : null; }
		}

		[Fact]
		public void J1_BootInitialisesTheServicesOnceAndASecondInitIsANoOp()
		{
			// After a fresh boot, every service must report ready: game, social login,
			// achievements, the store catalogue and the daily-reward table.
			Boot.Fresh();

			Assert.True(Game.IsInitialized);
			Assert.True(Social.localUser.authenticated);
			Assert.True(Achievements.IsInitialized);
			Assert.NotNull(Store.GetProduct("wizard_133"));
			Assert.NotNull(GameVars.GetDailyReward(1));

			// The timeout is set to the system value first. After a forced Init, a normal Init and
			// five frames it must still be unchanged, so a repeated Init does nothing.
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			Game.Init(true);
			Game.Init(false);
			Engine.RunFrames(5);
			Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
		}

		[Fact]
		public void J3_DailyRewardIsPaidOnTheNextDayAndResetAfterAGap()
		{
			// Seeds a save on reward day 1 with the tutorial and IAP bonus flags already set, so
			// only the daily reward is in play on load.
			Boot.Fresh();
			var inventory = new PlayerInventory();
			inventory.LoadDefault();
			inventory.HasCompletedTutorial = true;
			inventory.HasReceivedIAPBonus = true;
			inventory.DailyRewardDay = 1;
			Assert.True(Boot.WriteSave(inventory));
			var yesterday = DateTime.UtcNow.AddDays(-1);
			// A dailyDate of yesterday in day-month-year form and days at 1 make this load the
			// next consecutive day.
			PlayerPrefs.SetInt("bonusReward104", 1);
			PlayerPrefs.SetString("dailyDate", string.Format("{0}-{1}-{2}", yesterday.Day, yesterday.Month, yesterday.Year));
			PlayerPrefs.SetInt("days", 1);

			Game.Load(true, false);
			Engine.RunUntil(() => GUIDailyRewardPopup.IsVisible, 600);
			Assert.True(GUIDailyRewardPopup.IsVisible);
			// The asserted 400 + 100 shows that day 1's reward is credited while the popup is
			// still up, before Collect is pressed.
			Assert.Equal(400 + 100, Game.Inventory.Gold);
			GUIDailyRewardPopup.Instance.BTN_Collect();
			// Collect moves on to the frontend; waiting until GUIFrontend exists and loading has
			// ended comes before the saved values are read.
			Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<GUIFrontend>() != null && !Game.IsLoading, 600);

			// The day has moved to 2 in memory, in the save and in the days pref, while the saved
			// gold stays 500.
			Assert.Equal(2, Game.Inventory.DailyRewardDay);
			Assert.Equal(2, Boot.Saved.DailyRewardDay);
			Assert.Equal(500, Boot.Saved.Gold);
			Assert.Equal(2, PlayerPrefs.GetInt("days"));

			// A gap of more than a day starts the week again: no reward, day 0.
			var before = DateTime.UtcNow.AddDays(-3);
			// A date three days back is a gap of more than one day, so the load resets to day 0
			// with no popup and the 500 gold is kept.
			PlayerPrefs.SetString("dailyDate", string.Format("{0}-{1}-{2}", before.Day, before.Month, before.Year));
			Game.Load(true, false);
			// There is no popup to wait for, so a fixed 60 frames lets the load finish before the
			// negative checks.
			Engine.RunFrames(60);
			Assert.False(GUIDailyRewardPopup.IsVisible);
			Assert.Equal(0, Game.Inventory.DailyRewardDay);
			Assert.Equal(0, Boot.Saved.DailyRewardDay);
			Assert.Equal(500, Game.Inventory.Gold);
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<GUIFrontend>());

			// Past day 7 the popup pays day 7's reward and the day counts on.
			Game.Inventory.DailyRewardDay = 7;
			// The save is written at day 7 with yesterday's date and days at 7, so the next load
			// counts as consecutive past the week's end.
			Assert.True(Boot.WriteSave(Game.Inventory));
			PlayerPrefs.SetString("dailyDate", string.Format("{0}-{1}-{2}", yesterday.Day, yesterday.Month, yesterday.Year));
			PlayerPrefs.SetInt("days", 7);
			Game.Load(true, false);
			Engine.RunUntil(() => GUIDailyRewardPopup.IsVisible, 600);
			GUIDailyRewardPopup.Instance.BTN_Collect();
			Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<GUIFrontend>() != null && !Game.IsLoading, 600);
			Assert.Equal(8, Boot.Saved.DailyRewardDay);
			// The saved gold rises by 300 from 500, and DailyRewardDay 8 shows the counter is not
			// wrapped back.
			Assert.Equal(500 + 300, Boot.Saved.Gold);
		}

		[Fact]
		public void J4_MainMenuDropsTheLootOfAnUnfinishedBattle()
		{
			// The second scroll is flagged IsLoot; loading the main menu must keep the first
			// scroll and drop only the flagged one.
			var scrolls = GameResources.GetScrolls();
			Boot.MainMenu(inventory =>
			{
				inventory.AddScroll(scrolls[0]);
				inventory.AddScroll(scrolls[1]);
				inventory.GetScroll(scrolls[1].ID).IsLoot = true;
			});

			Assert.Equal("GUI-Frontend", Application.loadedLevelName);
			Assert.True(Boot.View<GUIPlayView>().IsStarted);
			Assert.True(Game.Inventory.HasScroll(scrolls[0]));
			Assert.False(Game.Inventory.HasScroll(scrolls[1]));
		}

		[Fact]
		public void J5_AChapterToggledInThePlayViewBecomesTheCurrentScenario()
		{
			Boot.MainMenu();
			var view = Boot.View<GUIPlayView>();
			var scenario = Game.GetCampaign(195).Scenarios[1];
			Assert.NotSame(scenario, CampaignScenarioInstance.Current);

			// Campaign 195's second scenario is checked not to be current already, so the click is
			// what makes it current.
			var chapter = UnityEngine.Object.FindObjectsOfType<GUIChapterListItem>().First(c => c.Scenario == scenario);
			Boot.Click(chapter);

			Assert.Same(scenario, CampaignScenarioInstance.Current);
			// Exactly one chapter toggle is on, the clicked one, so the chapter toggles act as one
			// group.
			Assert.Same(chapter.GetComponent<UIToggle>(), UIToggle.list.Single(t => t.value && t.GetComponent<GUIChapterListItem>() != null));
			Assert.True(view.GetComponentsInChildren<UIButton>(true).First(b => b.name == "_playButton").gameObject.activeSelf);

			// An act for sale: its toggle turns the chapter's off and shows the buy button instead of play.
			Boot.Click(UnityEngine.Object.FindObjectsOfType<GUIActListItem>().First(a => a.Campaign.ID == 198));
			Assert.False(chapter.GetComponent<UIToggle>().value);
			Assert.True(view.GetComponentsInChildren<UIButton>(true).First(b => b.name == "_buyButton").gameObject.activeSelf);
			// The act toggle swaps the buttons but leaves the current scenario at the chapter
			// chosen before.
			Assert.Same(scenario, CampaignScenarioInstance.Current);
		}

		[Fact]
		public void J6_ACampaignForSaleIsAnsweredUnpaidAndOneWithoutAProductIsClaimed()
		{
			// Removing 196 from the seeded inventory puts it back among the acts for sale, and
			// GetCampaign returns null for it.
			Boot.MainMenu(inventory => inventory.RemoveCampaign(196));
			var view = Boot.View<GUIPlayView>();
			Assert.Null(Game.GetCampaign(196));

			var act = UnityEngine.Object.FindObjectsOfType<GUIActListItem>().First(a => a.Campaign.ID == 198);
			Boot.Click(act);
			// BTN_Buy is called as its button would, after the act toggle picked 198; the confirm
			// popup is checked after two frames.
			view.BTN_Buy();
			Engine.RunFrames(2);
			Assert.True(GUIConfirmPurhcasePopup.IsVisible);
			Boot.Click(GUIConfirmPurhcasePopup.BuyButton);
			// 198 is answered unpaid, so it is not added and the failure header shows.
			Assert.False(Game.Inventory.HasCampaign(198));
			Assert.Equal(Localization.Get("SHOP_PURCHASE_FAILED_HEADER"), InfoBoxTitle);

			act = UnityEngine.Object.FindObjectsOfType<GUIActListItem>().First(a => a.Campaign.ID == 196);
			Boot.Click(act);
			view.BTN_Buy();
			Boot.Click(GUIConfirmPurhcasePopup.BuyButton);
			// 196 has no product, so confirming claims it; ten frames let the claim reach the
			// inventory, the campaign list and the save.
			Engine.RunFrames(10);
			Assert.True(Game.Inventory.HasCampaign(196));
			Assert.NotNull(Game.GetCampaign(196));
			Assert.True(Boot.Saved.HasCampaign(196));
		}

		[Fact]
		public void J7_TeamSetupPutsAWizardInASlotAndAScrollInItsItemSlotButKeepsTheLastWizard()
		{
			var scroll = GameResources.GetScrolls()[0];
			// Wizard 191 already holds slot 0 of selection 1, as the check after the first pick
			// confirms.
			Boot.MainMenu(inventory => { inventory.AddWizard(72); inventory.AddScroll(scroll); });
			var view = Boot.OpenTab<GUITeamSetupView>("Team Setup");
			Func<int, GUICharacterListItem> item = id => view.GetCharacterItem(id);

			// Choosing Slot 1 first makes the next wizard click fill that slot and leave slot 0 on
			// 191.
			Boot.Click(Boot.Button(view, "Slot 1"));
			Boot.Click(item(72));
			Assert.Equal(72, GamePrefs.GetSelectedWizard(1, 1).ID);
			Assert.Equal(191, GamePrefs.GetSelectedWizard(1, 0).ID);

			// An empty in-deck card is one of the wizard's item slots; clicking it opens the item
			// selection overlay.
			var emptySlot = view.GetComponentsInChildren<GUICard>().First(c => c.Data == null && c.IsInDeck);
			Boot.Click(emptySlot);
			var overlay = view.GetComponentsInChildren<Transform>(true).First(t => t.name == "_itemSelectionOverlay").gameObject;
			Assert.True(overlay.activeSelf);
			var scrollCard = overlay.GetComponentsInChildren<GUIScroll>().First(s => s.Scroll != null && s.Scroll.Action.ID == scroll.ID).Card;
			// Picking the scroll's card closes the overlay and stores the scroll in wizard 72's
			// setup, which is written to wizard_72.setup.
			Boot.Click(scrollCard);
			Assert.False(overlay.activeSelf);
			Assert.Equal(scroll.ID, WizardSetup.Load(GameResources.GetWizard(72)).ItemCards.First(c => c != null).Action.ID);
			Assert.True(IOFile.Exists("wizard_72.setup"));

			// Deselecting: 72 leaves slot 1; 191, then the last wizard, stays.
			Boot.Click(item(72));
			Assert.Null(GamePrefs.GetSelectedWizard(1, 1));
			// Clicking 191 when it is the last selected wizard leaves it selected, with its toggle
			// still on.
			Boot.Click(Boot.Button(view, "Slot 0"));
			Boot.Click(item(191));
			Assert.Equal(191, GamePrefs.GetSelectedWizard(1, 0).ID);
			Assert.True(item(191).GetComponent<UIToggle>().value);
		}

		[Fact]
		public void J8_WizardsBrowserClaimsAWizardWithoutAProductAndOneForRealMoneyIsAnsweredUnpaid()
		{
			Boot.MainMenu();
			var view = Boot.OpenTab<GUIWizardsAndSpellsView>("My Collection");
			var celestine = GameResources.GetWizard(72);

			// A wizard for sale picked with its toggle: its name and values show, and it alone is highlighted.
			Boot.Click(view.GetCharacterListItem(72));
			// Labels are read back by name to check that the details show 72's name and hitpoints,
			// and a claim label in place of a price.
			Assert.Equal(celestine.Name, Boot.Label(view, "_nameLabel"));
			Assert.Equal(celestine.StartHitpoints.ToString(), Boot.Label(view, "_hitpointsValueLabel"));
			Assert.Equal(Localization.Get("LABEL_CLAIM"), Boot.Label(view, "_buyLabel"));
			Assert.Same(view.GetCharacterListItem(72).GetComponent<UIToggle>(), UIToggle.list.Single(t => t.value && t.GetComponent<GUICharacterListItem>() != null));

			// Its buy button: no product, so it is claimed.
			Boot.Click(Boot.Button(view.GetCharacterListItem(72), "Button - Buy"));
			Boot.Click(GUIConfirmPurhcasePopup.BuyButton);
			Assert.True(Game.Inventory.HasWizard(72));
			Assert.True(Boot.Saved.HasWizard(72));
			// Once the wizard is owned, its list item hides the buy button.
			Assert.False(view.GetCharacterListItem(72).BuyButton.activeSelf);

			// Tarien is sold for real money: the billing service answers unpaid.
			Boot.Click(view.GetCharacterListItem(133));
			Boot.Click(Boot.Button(view.GetCharacterListItem(133), "Button - Buy"));
			Boot.Click(GUIConfirmPurhcasePopup.BuyButton);
			Assert.False(Game.Inventory.HasWizard(133));
			Assert.Equal(Localization.Get("SHOP_PURCHASE_FAILED_HEADER"), InfoBoxTitle);
		}

		[Fact]
		public void J22_CraftingTurnsScrollsIntoAMagicItemAndRefusesWithoutScrolls()
		{
			// Any scroll except ID 189 is used. The player owns no scrolls yet, so the first
			// select answers with the no-scrolls message.
			var scroll = GameResources.GetScrolls().First(s => s.ID != 189);
			var container = GameResources.GetContainerItems()[0];
			Boot.MainMenu(inventory => inventory.AddContainerItem(container.Create()));
			var view = Boot.OpenTab<GUICraftingView>("Crafting");
			var card = view.GetComponentsInChildren<GUIContainerCard>().Single();

			card.BTN_Select();
			Assert.Equal(Localization.Get("LABEL_NO_SCROLLS"), InfoBoxTitle);
			// Ok dismisses the message before scrolls are added, so the second select reaches the
			// crafting screen.
			GUIInfoBox.Instance.BTN_Ok();

			Game.Inventory.AddScroll(scroll);
			Game.Inventory.AddScroll(scroll);
			card.BTN_Select();
			Assert.Equal("1/2", Boot.Label(view, "_numberOfScrollsLabel"));
			view.BTN_AddScroll();
			view.BTN_AddScroll();
			// The count starts at 1/2 after select and ends at 2/2 after two adds, so it never
			// goes above two.
			Assert.Equal("2/2", Boot.Label(view, "_numberOfScrollsLabel"));
			view.BTN_Craft();
			// Crafting finishes over frames; 150 of them pass before the inventory checks.
			Engine.RunFrames(150);

			// The crafted item is the only one, carries the scroll's action and is the container's
			// MagicItem; both scrolls are used up and the item is saved.
			var item = Game.Inventory.MagicItemCards.Single();
			Assert.Equal(scroll.ID, item.Action.ID);
			Assert.Same(item, Game.Inventory.ContainerItems.Single().MagicItem);
			Assert.False(Game.Inventory.HasScroll(scroll));
			Assert.Single(Boot.Saved.MagicItemCards);
		}

		[Fact]
		public void J23_ScrollsViewListsEveryScrollWithTheOwnedCount()
		{
			// With two copies of the third scroll, the owned one is listed first with count 2, and
			// every other scroll follows with 0.
			var scroll = GameResources.GetScrolls()[2];
			Boot.MainMenu(inventory => { inventory.AddScroll(scroll); inventory.AddScroll(scroll); });
			var view = Boot.OpenTab<GUIScrollsView>("Scrolls");

			var items = view.GetComponentsInChildren<GUIScroll>();
			Assert.Equal(GameResources.GetScrolls().Count, items.Length);
			Assert.Equal(scroll.ID, items[0].Scroll.Action.ID);
			Assert.Equal(2, items[0].AvailableCount);
			Assert.All(items.Skip(1), s => Assert.Equal(0, s.AvailableCount));
		}

		[Fact]
		public void J24_MagicItemsViewListsTheCraftedItemsOfTheSelectedWizardsLore()
		{
			Boot.MainMenu(inventory =>
			{
				foreach (var id in new[] { 221, 229 }) // Aqshy (Fire, Ea's lore), Azur
				{
					var container = GameResources.GetContainerItem(id).Create();
					inventory.AddContainerItem(container);
					inventory.AddCard(container.Craft(GameResources.GetScrolls()[0], 3));
				}
			});
			var collection = Boot.OpenTab<GUIWizardsAndSpellsView>("My Collection");
			// Selecting wizard 191 in the collection sets the lore that the Magic Items tab
			// filters by, so only container 221's item shows although both were crafted.
			Boot.Click(collection.GetCharacterListItem(191));
			var view = Boot.OpenTab<GUIMagicItemsView>("Magic Items");

			var card = view.GetComponentsInChildren<GUICard>().Single();
			Assert.Same(Game.Inventory.ContainerItems.Single(c => c.Data.ID == 221).MagicItem, card.Card);
		}

		[Fact]
		public void J25_CharacterSlotsShowTheSelectedWizards()
		{
			Boot.MainMenu(inventory =>
			{
				inventory.AddWizard(72);
				// Wizard 72 takes slot 2 of selection 1, and slot 1 stays empty.
				GamePrefs.SetSelectedWizard(1, 2, GameResources.GetWizard(72));
			});
			var icons = Boot.View<GUIPlayView>().GetComponentsInChildren<GUICharacterSlot>().Select(s => s.GetComponentsInChildren<UI2DSprite>(true).First(i => i.name == "_characterImage")).ToList();
			// Icons are enabled for slots 0 and 2 and off for the empty slot 1; slot 2 shows 72's
			// status icon.
			Assert.Equal(new[] { true, false, true }, icons.Select(i => i.enabled));
			Assert.Equal(GameResources.GetWizard(72).StatusIcon.name, icons[2].sprite2D.name);

			var view = Boot.OpenTab<GUITeamSetupView>("Team Setup");
			// Each 3D slot has one cloned model as a direct child: Frontend for a filled slot,
			// Ghost for the empty one.
			var models = view.GetComponentsInChildren<GUICharacter3DSlot>().Select(s => s.GetComponentsInChildren<Transform>().Single(t => t.parent == s.transform && t.name.EndsWith("(Clone)")).name);
			Assert.Equal(new[] { "Frontend(Clone)", "Ghost(Clone)", "Frontend(Clone)" }, models);
		}

		[Fact]
		public void J26_LaunchRemovesUnpaidProductsAndRestoreReportsSuccess()
		{
			// Wizard 133 and campaign 198 are seeded unpaid. Ten frames after launch both are gone
			// from the inventory, and 133 is gone from the save, while the default wizard 191
			// stays.
			Boot.MainMenu(inventory => { inventory.AddWizard(133); inventory.AddCampaign(198); });
			Engine.RunFrames(10);

			Assert.False(Game.Inventory.HasWizard(133));
			Assert.False(Game.Inventory.HasCampaign(198));
			Assert.Null(Game.GetCampaign(198));
			Assert.False(Boot.Saved.HasWizard(133));
			Assert.True(Game.Inventory.HasWizard(191));

			var options = Boot.OpenTab<GUIOptionsView>("Options");
			// Restore reports success but gives nothing back for 133.
			options.BTN_RestorePurchases();
			Engine.RunFrames(5);
			Assert.Equal(Localization.Get("SHOP_RESTORE_TRANSACTIONS_SUCCESS_HEADER"), InfoBoxTitle);
			Assert.False(Game.Inventory.HasWizard(133));
		}

		[Fact]
		public void J27_FirstRunOptionsSetTheAudioAndTheOptionsViewShowsTheVersionAndExits()
		{
			// The new save only sets the tutorial as done, so this launch goes through the
			// first-run options.
			Boot.Fresh();
			var inventory = new PlayerInventory();
			inventory.LoadDefault();
			inventory.HasCompletedTutorial = true;
			Assert.True(Boot.WriteSave(inventory));
			// Behind the licence check and the fade: SplashScreen's OnFadeOutComplete.
			var splash = new GameObject("Splash");
			// The object is inactive when SplashScreen is added, so its Unity callbacks do not run
			// and only the invoked private OnFadeOutComplete does.
			splash.SetActive(false);
			typeof(SplashScreen).GetMethod("OnFadeOutComplete", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(splash.AddComponent<SplashScreen>(), null);
			Assert.True(GUIOptions.Instance.gameObject.activeInHierarchy);

			// Music is switched off before Close; the later Audio checks and the OPTIONS_SET_CLOUD
			// pref show the choice was applied and stored.
			GUIOptions.Instance.GetComponentsInChildren<UIToggle>(true).First(t => t.name == "_musicToggle").value = false;
			GUIOptions.Instance.BTN_Close();
			Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<GUIFrontend>() != null && !Game.IsLoading, 600);

			Assert.False(Audio.MusicEnabled);
			Assert.True(Audio.SoundFXEnabled);
			Assert.Equal(1, PlayerPrefs.GetInt("OPTIONS_SET_CLOUD"));
			var view = Boot.OpenTab<GUIOptionsView>("Options");
			Assert.Equal(BuildInfo.Version, Boot.Label(view, "_versionLabel"));
			view.BTN_Credits();
			var credits = UnityEngine.Object.FindObjectOfType<GUICredits>();
			Assert.Equal(2, credits.GetComponentsInChildren<Transform>().Length); // itself and its first slide
			credits.BTN_Next();
			Assert.True(credits.isActiveAndEnabled); // the next slide, not the end

			// Exit asks first, and Yes asks Engine to quit, which the test reads from
			// QuitRequested.
			view.BTN_Exit();
			Assert.Equal(Localization.Get("LABEL_EXIT_DESKTOP_HEADER"), InfoBoxTitle);
			GUIInfoBox.Instance.BTN_Yes();
			Assert.True(Engine.QuitRequested);
		}

		[Fact]
		public void J28_WatchingTheCreditsToTheEndReportsItsAchievement()
		{
			Boot.MainMenu();
			// Events are cleared first so that the check finds only those from this run.
			GameAnalytics.Events.Clear();
			var view = Boot.OpenTab<GUIOptionsView>("Options");

			view.BTN_Credits();
			var credits = UnityEngine.Object.FindObjectOfType<GUICredits>();
			// BTN_Next is called until the credits deactivate, which walks every slide; reaching
			// the end is what reports the achievement.
			while (credits.isActiveAndEnabled)
				credits.BTN_Next();

			Assert.Contains("Design:Achievement:Unlocked:WatchCredits", GameAnalytics.Events);
		}
	}
}
