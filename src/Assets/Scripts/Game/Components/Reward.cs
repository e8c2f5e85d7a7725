/*
 * Holds a list of reward entries and turns them into inventory items on request. Entries come from
 * a list, from an IO form or from Unity serialization; Items exposes them read-only.
 * GetInventoryItems maps each entry by type to a consumable, a card or plunder packs, and
 * GetInventoryItem returns only the first result.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class Reward
{
	[SerializeField]
	private List<RewardItem> _items;

	public Reward()
	{
		_items = new List<RewardItem>();
	}

	public Reward(IEnumerable<RewardItem> items)
		: this()
	{
		if (items != null)
		{
			// A null sequence leaves the empty list from the base constructor, so _items is never
			// null.
			_items = new List<RewardItem>(items);
		}
	}

	public Reward(IOReward io)
		: this()
	{
		foreach (IORewardItem ioItem in io.Items)
		{
			RewardItem item = new RewardItem(ioItem);
			_items.Add(item);
		}
	}

	public ReadOnlyCollection<RewardItem> Items
	{
		// A read-only wrapper over the live list, so later changes to _items show through it.
		get { return _items.AsReadOnly(); }
	}

	public List<InventoryItem> GetInventoryItems()
	{
		List<InventoryItem> inventoryItems = new List<InventoryItem>();

		foreach (RewardItem rewardItem in _items)
		{
			InventoryItem item = null;
			Card card = null;

			switch (rewardItem.Type)
			{
				case RewardItemType.Gold:
					// Gold and Warpstone entries with an Amount of zero or less produce no item.
					if (rewardItem.Amount > 0)
					{
						item = new ConsumableCard(ConsumableType.Gold, rewardItem.Amount);
					}
					break;

				case RewardItemType.Warpstone:
					if (rewardItem.Amount > 0)
					{
						item = new ConsumableCard(ConsumableType.Warpstone, rewardItem.Amount);
					}
					break;

				case RewardItemType.Creature:
					item = Card.Create(rewardItem.Asset, CardType.Monster);
					break;

				case RewardItemType.Spell:
					card = Card.Create(rewardItem.Asset, CardType.Spell);
					// Spell, Scroll and MagicItem cards take the entry's rarity; Creature and
					// Ability cards keep whatever Card.Create gave them.
					card.Rarity = rewardItem.Rarity;					
					item = card;
					break;

				case RewardItemType.Scroll:
					card = Card.Create(rewardItem.Asset, CardType.Scroll);
					card.Rarity = rewardItem.Rarity;					
					item = card;
					break;

				case RewardItemType.MagicItem:
					card = Card.Create(rewardItem.Asset, CardType.MagicItem);
					card.Rarity = rewardItem.Rarity;
					item = card;
					break;

				case RewardItemType.CreatureAbility:
					item = Card.Create(rewardItem.Asset, CardType.Ability);
					break;

				case RewardItemType.PlunderPack:
					if (rewardItem.Amount > 0)
					{
						// Each pack is added inside the loop, so Amount 3 yields up to three
						// packs; a null from PlunderPack.Get is skipped.
						for (int i = 0; i < rewardItem.Amount; i++)
						{
							item = PlunderPack.Get(PlunderPackType.Normal);
							if (item != null)
							{
								inventoryItems.Add(item);
							}
						}
						// Cleared so the last pack is not added a second time after the switch.
						item = null;
					}
					break;
			}

			if (item != null)
			{
				inventoryItems.Add(item);
			}
		}

		return inventoryItems;
	}

	public InventoryItem GetInventoryItem()
	{
		List<InventoryItem> inventoryItems = GetInventoryItems();
		// Builds every item and returns the first, or null when nothing was produced.
		return inventoryItems.FirstOrDefault();
	}
}
