using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
	/// <summary>
	/// J29, the tutorial, played as a new player plays it: its texts (GUINotifier) are read, "tap to continue" is a key
	/// press (Input.Press), and what its finger (GUIFingerAnimation) points at is tapped on the object itself: cards
	/// (NGUI's OnPress), buttons and toggles (their own onClick/onChange, Boot.Click), nodes (a TapGesture to OnTap).
	/// </summary>
	public class TutorialJobTests
	{
		static GameController Controller { get { return GameController.Current; } }
		static GUIGameRoot Gui { get { return GameController.Current.GUI; } }
		static NavNode Node(int x, int y) { return LevelInstance.Current.NavGrid.GetNode(x, y); }
		static CreatureInstance Spawned(int spawnID) { return GameInstance.Current.Creatures.First(c => c.SpawnID == spawnID); }
		/// <summary>
		/// OfType skips items that are not cards, and the null check skips cards with no action.
		/// First throws if no card has the ID.
		/// </summary>
		static GUICard Card(int actionID) { return Gui.CardList.Items.OfType<GUICard>().First(c => c.ActionData != null && c.ActionData.ID == actionID); }

		static string Notice
		{
			get { return GUINotifier.IsVisible ? GUINotifier.Instance.GetComponentInChildren<UILabel>(true).text : null; }
		}

		/// <summary>Runs until the tutorial shows its text number n (Tutorial.GetTextPart1, or GetTextPart2 with "TUTORIAL_TEXT_").</summary>
		static void Says(int n, string key = "TUTORIAL_")
		{
			var text = Localization.Get(key + n);
			Engine.RunUntil(() => Notice == text, 3000);
			Assert.Equal(text, Notice);
		}

		/// <summary>Taps the screen while the text stays (its "press any key") until the tutorial shows text n.</summary>
		static void Continue(int n)
		{
			var text = Localization.Get("TUTORIAL_" + n);
			// At most 100 presses, so a tutorial that never reaches text n still ends; Says then
			// fails on the text it shows.
			for (int i = 0; i < 100 && Notice != text; i++)
			{
				// Keep the text from before the wait, so the check sees any change during it,
				// including one to a second "press any key" text.
				var shown = Notice;
				// Press only when the text held for the whole 15-frame wait; a text that changes
				// by itself is then never skipped by an extra press.
				if (Engine.RunUntil(() => Notice != shown, 15) == 15)
					Input.Press();
			}
			Says(n);
		}

		/// <summary>Runs until the tutorial's finger points at the object (what it asks the player to tap next).</summary>
		static void Finger(Component target)
		{
			Engine.RunUntil(() => GUIFingerAnimation.IsVisible && GUIFingerAnimation.Instance.Target == target, 600);
			Assert.Same(target, GUIFingerAnimation.Instance.Target);
		}

		/// <summary>Until the battle's commands are done (cards, buttons and taps are ignored while they run).</summary>
		static void Settle() { Engine.RunUntil(() => GameInstance.Current == null || !GameInstance.Current.IsCommandsRunning, 3000); }

		static void Tap(GUICard card, bool hold = false)
		{
			// Checked before Settle, so a card that is hidden or has its collider off fails here
			// instead of being pressed anyway.
			Assert.True(card.gameObject.activeInHierarchy && card.collider.enabled, card.name + " is not tappable");
			Settle();
			card.OnPress(true);
			// Without hold the condition holds at once, so press and release come together. With
			// hold the press stays down up to 100 frames, until the card is inspected.
			Engine.RunUntil(() => !hold || card.IsInspected, 100);
			card.OnPress(false);
			Engine.RunFrames(2);
		}

		/// <summary>A tap on a shown, enabled button or toggle once the battle's commands are done.</summary>
		static void Click(Component button)
		{
			Settle();
			Boot.Click(button);
		}

		/// <summary>Clicks the button until the condition holds (a scrub through creatures or targets).</summary>
		static void ClickUntil(UIButton button, Func<bool> done)
		{
			// The condition is checked before each click, so nothing is clicked when it already
			// holds. It allows at most 10 clicks through the list.
			for (int i = 0; i < 10 && !done(); i++)
				Click(button);
			Assert.True(done());
		}

		/// <summary>A tap on the node, as the recogniser hands it to GameController.OnTap (it hits only nodes whose collider is on).</summary>
		static void Tap(NavNode node)
		{
			Finger(node);
			// The finger is awaited first, so this fails only if the node it points at still can't
			// be hit.
			Assert.True(node.collider.enabled, node.name + " is not tappable");
			Settle();
			// The gesture goes to OnTap with the node's GameObject as its selection, as the
			// recogniser would send it.
			Controller.OnTap(new TapGesture { Selection = node.gameObject });
			Engine.RunFrames(2);
		}

		static void Ok(UIButton ok) { Finger(ok); Click(ok); }

		/// <summary>Picks the card the finger shows, then confirms; a spell with one target picks it itself (the finger skips its node).</summary>
		static void Cast(int actionID, NavNode target = null)
		{
			// Read before the card is tapped, so the wait below compares against this same button.
			var actionOK = Gui.ActionOKButton;
			Finger(Card(actionID));
			Tap(Card(actionID));
			// The finger goes either to the target's node or straight to the OK button. A spell
			// with one target selects it itself, so the node is tapped only when the finger shows
			// it.
			Engine.RunUntil(() => GUIFingerAnimation.Instance.Target == actionOK || (target != null && GUIFingerAnimation.Instance.Target == target), 600);
			if (target != null && GUIFingerAnimation.Instance.Target == target)
				Tap(target);
			Ok(actionOK);
		}

		[Fact]
		public void J29_TutorialPart1_FromANewSave_RunsToItsEndAndOpensPart2()
		{
			Boot.NewGame();
			Says(0);
			Assert.Equal(197, LevelInstance.Current.Data.ID);
			Assert.Equal(GameMode.Tutorial, GameInstance.Current.GameMode);
			Assert.Equal(Arena.ArenaState.Active, GameInstance.Current.Arenas.First(a => a.ID == 1).State);
			CreatureInstance teclis = Spawned(43), bright = Spawned(44), cygor0 = Spawned(47), ghorgon = Spawned(48), keeper = Spawned(50);
			Assert.Equal(new[] { 133, 191 }, Controller.Player1.Creatures.Select(c => c.Data.ID));
			Assert.Equal(6, Controller.Player2.Creatures.Count);
			var player = GameInstance.Current.Player1;

			// Step 1: Tarien's Arcane Unforging on the Cygor (3 of the 7 power the tutorial gives).
			Continue(1);
			Cast(177, cygor0.Node);
			Says(2);
			// The tutorial gives 7 power and Arcane Unforging costs 3, so 7 - 3 = 4 is left.
			Assert.Equal(4, player.Power);
			// Step 2: Ea, picked with the wizard widget's next button, moves to the arcane fulcrum.
			Continue(200);
			ClickUntil(Gui.WizardWidget.NextButton, () => Controller.SelectedCreature == bright);
			var fulcrum = GameInstance.Current.ArcaneFulcrums[0].Node;
			Tap(fulcrum);
			Ok(Gui.OKButton);
			Says(4);
			Says(201);
			Assert.Same(fulcrum, bright.Node);
			// Step 4: the fireball card held (inspected), its parts explained, then cast on the Cygor picked with the target button (a 6: it falls).
			Continue(5);
			Finger(Card(26));
			Tap(Card(26), hold: true);
			// Each of these texts waits for a tap; 202 and 203 come between the numbered ones in
			// this order.
			foreach (var n in new[] { 6, 7, 8, 9, 10, 11, 202, 12, 203, 14 })
				Continue(n);
			Tap(Card(26));
			Says(15);
			Tap(Card(26));
			Says(16);
			ClickUntil(Gui.InspectedCreatureWidget.NextButton, () => Controller.SelectedActionNode == cygor0.Node);
			Says(17);
			Ok(Gui.ActionOKButton);
			Says(18);
			Assert.Equal(UnitState.Killed, cygor0.State);
			Says(204);
			// Step 5: Tarien moves and casts Apotheosis on Ea; step 6: Searing Doom on the Keeper; step 7: the Ghorgon bound.
			Continue(19);
			ClickUntil(Gui.WizardWidget.NextButton, () => Controller.SelectedCreature == teclis);
			Says(20);
			Tap(Node(12, 22));
			Says(21);
			Cast(155, bright.Node);
			Says(22);
			Continue(23);
			Finger(Card(49));
			Tap(Card(49));
			ClickUntil(Gui.InspectedCreatureWidget.PreviousButton, () => Controller.SelectedActionNode == keeper.Node);
			Ok(Gui.ActionOKButton);
			Says(24);
			Continue(25);
			Cast(189);
			// Step 8: end of turn; the tutorial moves a Cygor and hurls it at Ea. Step 9-10: the bound Ghorgon moves and devours the other Cygor (Bloodgreed).
			Says(26);
			Assert.Same(Node(12, 22), teclis.Node);
			Assert.Same(player, ghorgon.Player);
			Finger(Gui.EndTurnButton);
			Click(Gui.EndTurnButton);
			Says(27);
			Continue(28);
			ClickUntil(Gui.WizardWidget.PreviousButton, () => Controller.SelectedCreature == ghorgon);
			Says(29);
			Tap(Node(9, 16));
			Ok(Gui.OKButton);
			Cast(4);
			Assert.Same(Node(9, 16), ghorgon.Node);
			// Step 11: Ea's fireball on a Bloodthirster, its splash on the other; step 12: she picks up the warpstone; step 13: Urannon's Thunderbolt on the Keeper.
			Says(30);
			Assert.Equal(UnitState.Killed, Spawned(49).State);
			Continue(31);
			ClickUntil(Gui.WizardWidget.PreviousButton, () => Controller.SelectedCreature == bright);
			Cast(26);
			Says(33);
			Continue(205);
			Assert.All(new[] { 45, 46 }, id => Assert.Equal(UnitState.Killed, Spawned(id).State));
			var warpstones = global::Game.Inventory.Warpstones;
			Tap(Node(6, 20));
			Ok(Gui.OKButton);
			Says(206);
			Assert.Same(Node(6, 20), bright.Node);
			// The warpstone tile gives 2; the count is taken before the move, so any earlier
			// warpstones do not matter.
			Assert.Equal(warpstones + 2, global::Game.Inventory.Warpstones);
			Continue(35);
			Cast(34, keeper.Node);
			Says(36);
			// Step 14-15: the Keeper selected, its card held for its info box, closed with its X.
			Continue(37);
			Tap(keeper.Node);
			Assert.Same(keeper, Controller.SelectedCreature);
			Continue(39);
			Continue(40);
			Finger(Gui.InspectedCreatureWidget.ImageTexture);
			Gui.InspectedCreatureWidget.OnTooltip(true);
			Says(41);
			Assert.True(GUIInfoBox.IsVisible);
			Finger(GUIInfoBox.Instance.CloseXButton);
			Click(GUIInfoBox.Instance.CloseXButton);
			// Step 17: Tarien walks onto the plunder pack and swaps its Gaze of Mork into his first scroll slot.
			Says(207);
			ClickUntil(Gui.WizardWidget.NextButton, () => Controller.SelectedCreature == teclis);
			Tap(Node(12, 24));
			Ok(Gui.OKButton);
			Says(208);
			Continue(209);
			Finger(GUIPlunderPopup.Scrolls[0]);
			Tap(GUIPlunderPopup.Scrolls[0]);
			Finger(GUIPlunderPopup.Cards[1]);
			Tap(GUIPlunderPopup.Cards[1]);
			Finger(GUIPlunderPopup.AcceptButtonIngame);
			Click(GUIPlunderPopup.AcceptButtonIngame);
			Assert.Contains(teclis.Actions, a => a.IsScroll && a.Data.ID == 87);
			// Step 18-20: end of turn; the Keeper lashes, closes in and strikes Ea (Tutorial.cs: "so that ward will trigger").
			Says(43);
			Finger(Gui.EndTurnButton);
			Click(Gui.EndTurnButton);
			Says(44);
			Continue(46);
			// Step 22: the strike has wounded Ea; a warpstone heals her 2 hitpoints.
			Continue(47);
			var wounded = bright.Hitpoints;
			// At least 1 and at most MaxHitpoints - 2, so the heal below is never cut off by the
			// maximum: with a maximum of 10, wounded is 1 to 8 and ends at 3 to 10.
			Assert.InRange(wounded, 1, bright.MaxHitpoints - 2);
			Finger(Gui.HealCreatureButton);
			Click(Gui.HealCreatureButton);
			Assert.Equal(wounded + 2, bright.Hitpoints);
			// Step 23: Ea steps forward and casts Magma Storm on the Keeper, the arena's last enemy: the arena is won.
			Says(48);
			Tap(Node(6, 21));
			Cast(12);
			Says(49);
			Assert.Equal(UnitState.Killed, keeper.State);
			Assert.Equal(Arena.ArenaState.Completed, GameInstance.Current.Arenas.First(a => a.ID == 1).State);
			// Out of the arena a tap walks the wizards (no OK): to the warpstone, then to the tile that wins the level.
			Continue(210);
			Tap(Node(4, 20));
			Says(51);
			Tap(Node(2, 20));
			Engine.RunUntil(() => GUIInfoBox.IsVisible, 3000);
			Assert.Same(player, GameInstance.Current.Winner);
			Assert.Equal(Localization.Get("TUTORIAL_OUTRO_HEADER"), GUIInfoBox.Instance.GetComponentsInChildren<UILabel>(true).First().text);
			// The outro closed: Tarien and his cards leave, step 2 is saved and part 2 opens the frontend.
			InfoOk();
			// Part 1's end loads the frontend scene; the play view and an initialised tutorial
			// mean part 2 is ready.
			Engine.RunUntil(() => Tutorial.IsInitialized && UnityEngine.Object.FindObjectOfType<GUIPlayView>() != null, 3000);
			Assert.Equal("GUI-Frontend", Application.loadedLevelName);
			Assert.False(global::Game.Inventory.HasWizard(133));
			Assert.False(global::Game.Inventory.HasSpell(177));
			// Read from the file, so this checks what a restart would load, not the inventory in
			// memory.
			var saved = IOFile.Read<IOSavegame>(global::Game.SAVE_FILE).Inventory;
			Assert.Equal(2, saved.TutorialStep);
			Assert.Equal(new[] { 191 }, saved.WizardIDs);
			Assert.False(saved.HasCompletedTutorial);
			Assert.True(Tutorial.IsActive);
			// Part 2 goes on in the same run: the plunder pack's popup is accepted on a tap.
			Part2ToThePlunderPack();
			Engine.RunFrames(2);
			Assert.False(GUIPlunderPopup.IsVisible);
			InfoOk();
		}

		/// <summary>Closes the info box with its OK button once it shows (a tutorial page of part 2).</summary>
		static void InfoOk()
		{
			Engine.RunUntil(() => GUIInfoBox.IsVisible, 600);
			Assert.True(GUIInfoBox.IsVisible);
			Click(GUIInfoBox.Instance.OkButton);
		}

		static void Says2(int n) { Says(n, "TUTORIAL_TEXT_"); }

		/// <summary>A tap on the main menu's toggle with the name, where the tutorial's finger points.</summary>
		static void Toggle(string name)
		{
			// FindObjectsOfType returns only active objects, so the toggle must be on screen.
			// First throws if none has the name.
			var toggle = UnityEngine.Object.FindObjectsOfType<UIToggle>().First(t => t.name == name);
			Finger(toggle);
			Click(toggle);
		}

		/// <summary>Taps what the finger points at.</summary>
		static void TapFinger(Component target)
		{
			Finger(target);
			Click(target);
		}

		/// <summary>Part 2's steps 1-3, from its first page to the bought plunder pack's Accept; gives My Collection's view.</summary>
		static GUIWizardsAndSpellsView Part2ToThePlunderPack()
		{
			// Step 1: the currencies, then My Collection.
			InfoOk();
			Says2(52);
			Toggle("Toggle - My Collection");
			var view = UnityEngine.Object.FindObjectOfType<GUIWizardsAndSpellsView>();
			// Step 2: an unowned spell of Ea bought with gold.
			Says2(53);
			var gold = global::Game.Inventory.Gold;
			TapFinger(view.GetCard(30));
			TapFinger(GUIConfirmPurhcasePopup.BuyButton);
			Assert.True(global::Game.Inventory.HasSpell(30));
			Assert.True(global::Game.Inventory.Gold < gold);
			// Step 3: a plunder pack bought with gold.
			InfoOk();
			InfoOk();
			Says2(57);
			TapFinger(UnityEngine.Object.FindObjectsOfType<GUIButtonShopPurchase>().First(b => b.Type == ShopPurchaseType.PlunderPack));
			Engine.RunUntil(() => GUIConsumablePurchasePopup.IsVisible, 100);
			// Only the single pack is bought; other amounts would change what the plunder popup
			// shows.
			TapFinger(GUIConsumablePurchasePopup.Instance.GetPurcahseItems().First(i => i.PurchaseOption.Amount == 1).BuyButton);
			Engine.RunUntil(() => GUIPlunderPopup.IsVisible, 300);
			Assert.True(GUIPlunderPopup.IsVisible);
			// Part 2's popup is accepted with its frontend button, not AcceptButtonIngame as in
			// the battle.
			Click(Boot.Button(GUIPlunderPopup.Instance, "_acceptButton"));
			return view;
		}

		[Fact]
		public void J29_TutorialPart2_AfterPart1_RunsToItsEndAndOpensTheMainMenu()
		{
			// Part 1 ends saving TutorialStep 2; a player who leaves then comes back starts at part 2.
			Boot.Fresh();
			var inventory = new PlayerInventory();
			inventory.LoadTutorialPart1();
			// Wizard 133 and step 2 copy what part 1's end saves: wizard IDs { 191 } and
			// TutorialStep 2.
			inventory.RemoveWizard(133);
			inventory.TutorialStep = 2;
			IOFile.Write("game.save", new IOSavegame(new Savegame(inventory, inventory.Campaigns.Select(c => new CampaignInstance(c)).ToList(), null)));
			global::Game.Load(true, false);
			Engine.RunUntil(() => Tutorial.IsInitialized && UnityEngine.Object.FindObjectOfType<GUIPlayView>() != null, 3000);
			Assert.Equal("GUI-Frontend", Application.loadedLevelName);
			Assert.Equal(195, CampaignInstance.Current.Data.ID);

			var view = Part2ToThePlunderPack();
			// Step 4-8: mail, then the scrolls: Ea's scroll slots filled from the scrolls overlay.
			InfoOk();
			InfoOk();
			var scrollsView = view.GetComponentsInChildren<GUIScrollsView>(true).First(v => v.name == "Tab - Scrolls");
			Says2(60);
			var slots = view.GetScrolls();
			// Text n shows before the slot is tapped and n + 1 once the overlay is open. Slot 0
			// takes scroll 189 and slot 1 takes scroll 21.
			foreach (var (slot, text, scrollID) in new[] { (0, 60, 189), (1, 62, 21) })
			{
				Says2(text);
				TapFinger(slots[slot]);
				// The overlay must be active before its text and scrolls are looked for.
				Engine.RunUntil(() => scrollsView.gameObject.activeInHierarchy, 100);
				Says2(text + 1);
				var scroll = scrollsView.GetScroll(scrollID);
				Finger(scroll);
				// The finger points at the scroll, but the tap goes to its card.
				Click(scroll.Card);
				Assert.Equal(scrollID, view.SelectedWizardSetup.ItemCards[slot].Action.ID);
			}
			// Step 9-10: Celestine (wizard 72) picked in My Collection.
			InfoOk();
			InfoOk();
			Says2(66);
			var celestine = view.GetCharacterListItem(72);
			TapFinger(celestine);
			Assert.Equal(72, view.SelectedWizardSetup.Wizard.ID);
			// Step 11-12: her buy button, then the popup's: she has no product, so she is claimed.
			Says2(67);
			TapFinger(Boot.Button(celestine, "Button - Buy"));
			Finger(GUIConfirmPurhcasePopup.BuyButton);
			Click(GUIConfirmPurhcasePopup.BuyButton);
			Engine.RunFrames(10);
			Assert.True(global::Game.Inventory.HasWizard(72));
			// Step 13-17: two pages, then team setup, its second slot and Celestine put in it.
			InfoOk();
			InfoOk();
			Says2(70);
			Toggle("Toggle - Team Setup");
			var teamSetup = UnityEngine.Object.FindObjectOfType<GUITeamSetupView>();
			Says2(71);
			TapFinger(Boot.Button(teamSetup, "Slot 1"));
			Says2(72);
			TapFinger(teamSetup.GetCharacterItem(72));
			// Slot index 1 is the second slot, the one named "Slot 1".
			Assert.Equal(72, GamePrefs.GetSelectedWizard(1, 1).ID);
			// Step 18: a tap anywhere; step 19: back to the play view, the outro, and the tutorial is complete and saved.
			Says2(73);
			Input.Press();
			Toggle("Toggle - Play");
			InfoOk();
			// Tutorial.Current is null once the tutorial has ended, and only then is completion in
			// the save.
			Engine.RunUntil(() => Tutorial.Current == null, 300);
			Assert.True(Boot.Saved.HasCompletedTutorial);
			Assert.True(Boot.Saved.HasWizard(72));
			Assert.True(UnityEngine.Object.FindObjectOfType<GUIPlayView>().gameObject.activeInHierarchy);
			Assert.Equal("GUI-Frontend", Application.loadedLevelName);
		}
	}
}
