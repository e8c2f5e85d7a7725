/*
 * Describes one reward entry: its type, amount, rarity and, for card-like types, the asset it
 * refers to. The IO constructor casts stored numbers back to enums and resolves the asset through
 * GameResources by type. Before Unity serializes it, the asset is dropped for types that only use
 * an amount.
 */
using System;
using UnityEngine;

[Serializable]
public class RewardItem : ISerializationCallbackReceiver
{
	public RewardItem()
	{
	}

	public RewardItem(IORewardItem io)
		: this()
	{
		Type = (RewardItemType)io.Type;
		Amount = io.Amount;
		Rarity = (CardRarity)io.Rarity;
		// Creature entries resolve through GetCreature, Spell, Scroll and MagicItem through
		// GetSpell, and CreatureAbility through GetCreatureAbility; other types leave Asset null.
		switch (Type)
		{
			case RewardItemType.Creature:
				Asset = GameResources.GetCreature(io.AssetID);
				break;
			case RewardItemType.Spell:
			case RewardItemType.Scroll:
			case RewardItemType.MagicItem:
				Asset = GameResources.GetSpell(io.AssetID);
				break;
			case RewardItemType.CreatureAbility:
				Asset = GameResources.GetCreatureAbility(io.AssetID);
				break;
		}
	}

	[SerializeField]
	private RewardItemType _type;
	public RewardItemType Type
	{
		get
		{
			return _type;
		}
		set
		{
			_type = value;
		}
	}

	[SerializeField]
	private int _amount;
	public int Amount
	{
		get
		{
			return _amount;
		}
		set
		{
			_amount = value;
		}
	}

	[SerializeField]
	private AssetData _asset;
	public AssetData Asset
	{
		get
		{
			return _asset;
		}
		set
		{
			_asset = value;
		}
	}

	[SerializeField]
	private CardRarity _rarity;
	public CardRarity Rarity
	{
		get
		{
			return _rarity;
		}
		set
		{
			_rarity = value;
		}
	}

	public void OnBeforeSerialize()
	{
		// Gold, Warpstone and PlunderPack entries are counted by Amount alone, so their asset
		// reference is cleared before it is written.
		switch(_type)
		{
			case RewardItemType.Gold:
			case RewardItemType.Warpstone:
			case RewardItemType.PlunderPack:
				_asset = null;
				break;
		}
	}

	public void OnAfterDeserialize()
	{
	}
}
