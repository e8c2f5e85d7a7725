/*
 * Abstract base for serialized cards, adding a rarity byte to the inventory-item data and choosing
 * the subclass by card type. The record layout is the type byte, the inventory-item block, a
 * version, the rarity, and then the subclass's own block. Create(reader) consumes the type byte
 * before building the subclass, so every subclass reader constructor starts at the inventory-item
 * block.
 */
using System.IO;
using UnityEngine;

public abstract class IOCard : IOInventoryItem
{
    const ushort VERSION = 1;

    #region Type
    /// <summary>
    /// Each subclass returns the byte that Write emits first, and it must equal the CardType value
    /// that sends Create(reader) to that same subclass.
    /// </summary>
    public abstract byte Type { get; }
    #endregion

    protected IOCard(Card card) : base(card)
    {
        Rarity = (byte)card.Rarity;
    }

    protected IOCard(BinaryReader reader) : base(reader)
    {
        ushort version = reader.ReadUInt16();
        Rarity = reader.ReadByte();
    }

    public byte Rarity { get; private set; }

    public static IOCard Create(Card card)
    {
        // Invalid cards produce null instead of a record.
        if (!card.IsValid)
        {
            return null;
        }

        switch (card.Type)
        {
            case CardType.Monster:
                return new IOMonsterCard((MonsterCard)card);
            case CardType.Spell:
                return new IOSpellCard((SpellCard)card);
            case CardType.Scroll:
                return new IOScrollCard((ScrollCard)card);
            case CardType.MagicItem:
                return new IOMagicItemCard((MagicItemCard)card);
            case CardType.Ability:
                return new IOAbilityCard((AbilityCard)card);
            case CardType.Consumable:
                return new IOConsumableCard((ConsumableCard)card);
            default:
                return null;
        }
    }

    public static IOCard Create(BinaryReader reader)
    {
        // The type byte is consumed here. An unknown type returns null after only that byte has
        // been read, and the rest of its record remains in the stream.
        CardType cardType = (CardType)reader.ReadByte();

        switch (cardType)
        {
            case CardType.Monster:
                return new IOMonsterCard(reader);
            case CardType.Spell:
                return new IOSpellCard(reader);
            case CardType.Scroll:
                return new IOScrollCard(reader);
            case CardType.MagicItem:
                return new IOMagicItemCard(reader);
            case CardType.Ability:
                return new IOAbilityCard(reader);
            case CardType.Consumable:
                return new IOConsumableCard(reader);
            default:
                return null;
        }
    }

    public override void Write(BinaryWriter writer)
    {
        // The type goes first so that Create(reader) can dispatch on it before any other field.
        writer.Write(Type);
        base.Write(writer);

        writer.Write(VERSION);
        writer.Write(Rarity);
    }

}
