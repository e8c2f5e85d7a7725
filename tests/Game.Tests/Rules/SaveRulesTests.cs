using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
	// The savegame (J2, J20 and every job that saves): Cloud over IOFile, IOSavegame, Game.Load's checks.
	public class SaveRulesTests : RulesFixture
	{
		[Fact]
		public void MissingSaveIsDocumentNotFoundAndLoadWritesTheDefaultSave()
		{
			var operation = Cloud.FileLoad<IOSavegame>(Game.SAVE_FILE);
			Engine.RunUntil(() => operation.Finished, 10);
			Assert.False(operation.Success);
			Assert.Equal(CloudDocumentError.DocumentNotFound, operation.Error);

			Load();
			var io = IOFile.Read<IOSavegame>(Game.SAVE_FILE);
			Assert.NotNull(io);
			Assert.Equal(BuildInfo.VersionID, io.GameVersionID);
			Assert.Equal(400, io.Inventory.Gold);
			Assert.Equal(2, io.Inventory.Warpstones);
			Assert.False(io.Inventory.HasCompletedTutorial);
			Assert.Equal(new[] { 191 }, io.Inventory.WizardIDs);
			Assert.Equal(new[] { 195, 196 }, io.Inventory.CampaignIDs.OrderBy(i => i));
			Assert.Equal(new[] { 195, 196 }, Game.Campaigns.Select(c => c.Data.ID).OrderBy(i => i));
		}

		[Fact]
		public void SavedInventoryAndCampaignsComeBackAsTheyWere()
		{
			var inventory = Load();
			inventory.Gold = 1234;
			inventory.Warpstones = 9;
			inventory.HasCompletedTutorial = true;
			inventory.DailyRewardDay = 3;
			inventory.AddScroll(GameResources.GetScrolls().First());
			inventory.AddWizard(133);
			var campaign = Game.Campaigns.Single(c => c.Data.ID == 195);
			var first = campaign.Scenarios[0];
			first.IsCompleted = true;
			first.SetCompletedScenario(GameResources.GetWizard(191));
			campaign.CurrentScenario = campaign.Scenarios[1];
			var cards = inventory.Cards.Select(c => (c.Type, c.ItemID, c.InventoryID)).OrderBy(c => c.InventoryID).ToList();
			var items = inventory.ContainerItems.Select(c => (c.Data.ID, c.InventoryID, c.MagicItem?.InventoryID)).ToList();
			Save();

			var loaded = Load();
			Assert.NotSame(inventory, loaded);
			Assert.Equal((1234, 9, true, 3), (loaded.Gold, loaded.Warpstones, loaded.HasCompletedTutorial, loaded.DailyRewardDay));
			Assert.Equal(new[] { 133, 191 }, loaded.Wizards.Select(w => w.ID).OrderBy(i => i));
			Assert.Equal(cards, loaded.Cards.Select(c => (c.Type, c.ItemID, c.InventoryID)).OrderBy(c => c.InventoryID));
			Assert.Equal(items, loaded.ContainerItems.Select(c => (c.Data.ID, c.InventoryID, c.MagicItem?.InventoryID)));
			var loadedCampaign = Game.Campaigns.Single(c => c.Data.ID == 195);
			Assert.True(loadedCampaign.Scenarios[0].IsCompleted);
			Assert.True(loadedCampaign.Scenarios[0].HasCompletedScenario(191));
			Assert.False(loadedCampaign.Scenarios[1].IsCompleted);
			Assert.Equal(campaign.Scenarios[1].Data.ID, loadedCampaign.CurrentScenario.Data.ID);
		}

		[Fact]
		public void SaveFromANewerVersionIsRefusedAndReplacedByANewSave()
		{
			Load().Gold = 777;
			Save();
			string path = IOFile.GetPath(Game.SAVE_FILE);
			byte[] bytes = File.ReadAllBytes(path);
			BitConverter.GetBytes(BuildInfo.VersionID + 1).CopyTo(bytes, sizeof(ushort)); // IOSavegame: VERSION, then GameVersionID
			File.WriteAllBytes(path, bytes);
			Assert.Equal(BuildInfo.VersionID + 1, IOFile.Read<IOSavegame>(Game.SAVE_FILE).GameVersionID);

			var inventory = Load();
			Assert.Equal(400, inventory.Gold);
			var io = IOFile.Read<IOSavegame>(Game.SAVE_FILE);
			Assert.Equal(BuildInfo.VersionID, io.GameVersionID);
			Assert.Equal(400, io.Inventory.Gold);
		}
	}
}
