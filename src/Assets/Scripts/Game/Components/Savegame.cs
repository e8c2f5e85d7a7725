/*
 * Groups a player's inventory, campaigns and the current game into one save record, built from its
 * IO form or from live objects.
 */
using System.Collections.Generic;

public class Savegame
{
	public Savegame()
	{
		Campaigns = new List<CampaignInstance>();
	}

	public Savegame(IOSavegame io)
		: this()
	{
		Inventory = new PlayerInventory(io.Inventory);

		foreach (IOCampaignInstance ioCampaign in io.Campaigns)
		{
			CampaignInstance campaign = new CampaignInstance(ioCampaign);
			Campaigns.Add(campaign);
		}

		// Loading keeps the game in raw IO form; GameInstance stays null on this path.
		IOGameInstance = io.GameInstance;
	}

	public Savegame(PlayerInventory inventory, List<CampaignInstance> campaigns, GameInstance game)
		: this()
	{
		Inventory = inventory;
		// Stores the caller's list itself, replacing the empty one from the base constructor.
		Campaigns = campaigns;
		GameInstance = game;
	}

	public PlayerInventory Inventory { get; set; }

	public List<CampaignInstance> Campaigns { get; set; }

	public GameInstance GameInstance { get; set; }

	public IOGameInstance IOGameInstance { get; set; }
}
