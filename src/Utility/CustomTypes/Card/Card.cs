/*
 * Base for every card kind in the inventory. It stores a rarity, reports itself as a Card
 * inventory item, and declares the display and validity members each kind supplies. Gold value is
 * delegated to GameVars. Three static Create overloads build the concrete card: from a loaded
 * asset, from an asset ID resolved through GameResources, or from a saved IO record chosen by its
 * stored type number.
 */
using UnityEngine;

/// <summary>
/// Abstract card item (monster, spell, scroll, etc.)
/// </summary>
public abstract class Card : InventoryItem
{
    private CardRarity _rarity;
    
    protected Card()
    {
        // Cards built straight from data start as Common; derived cards such as AbilityCard may
        // override Rarity entirely.
        _rarity = CardRarity.Common;
    }

    protected Card(IOCard io) : base(io)
    {
        // The stored number is cast to the enum without a range check.
        _rarity = (CardRarity)io.Rarity;
    }

    protected Card(Card other) : base(other)
    {
        _rarity = other._rarity;
    }
    
    public override InventoryItemType ItemType
    {
        get
        {
            return InventoryItemType.Card;
        }
    }

    public abstract string ItemID { get; }

    public abstract CardType Type { get; }

    public abstract string Name { get; }

    public abstract string Description { get; }

    public abstract Texture2D Image { get; }

    public virtual CardRarity Rarity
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

    public abstract bool IsValid { get; }

    public abstract LoresOfMagic Lore { get; }

    public virtual int GoldValue
    {
        get
        {
            return GameVars.GetCardValue(this);
        }
    }

    public bool CanSell
    {
        get
        {
            // Only these four kinds can be sold; Spell, Consumable and any other type fall to
            // false.
            switch (Type)
            {
                case CardType.Monster:
                case CardType.Scroll:
                case CardType.MagicItem:
                case CardType.Ability:
                    return true;

                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Factory method for creating cards from game data assets.
    /// </summary>
    public static Card Create(AssetData asset, CardType type)
    {
        if (asset == null)
        {
            return null;
        }

        switch (type)
        {
            case CardType.Monster:
                // A monster card accepts either a summon spell directly or a CreatureData, which
                // is turned into its summon spell.
                var spell = asset as ActionData;
                if (spell == null)
                {
                    var creature = asset as CreatureData;
                    if (creature != null)
                    {
                        spell = GameResources.GetSummonSpell(creature);
                    }
                }

                if (spell != null)
                {
                    return new MonsterCard(spell);
                }
                break;

            // Spell, Scroll and MagicItem all need an ActionData, so the card kind comes only from
            // the type argument.
            case CardType.Spell:
                var sp = asset as ActionData;
                if (sp != null)
                {
                    return new SpellCard(sp);
                }
                break;

            case CardType.Scroll:
                var scroll = asset as ActionData;
                if (scroll != null)
                {
                    return new ScrollCard(scroll);
                }
                break;

            case CardType.MagicItem:
                var magicItem = asset as ActionData;
                if (magicItem != null)
                {
                    return new MagicItemCard(magicItem);
                }
                break;

            case CardType.Ability:
                var ability = asset as CreatureAbility;
                if (ability != null)
                {
                    return new AbilityCard(ability);
                }
                break;
        }

        // Reached when the asset is not of the kind the type needs, or when the type has no asset
        // case, as with Consumable.
        return null;
    }

    /// <summary>
    /// Factory method for creating cards from game data assets.
    /// </summary>
    public static Card Create(int assetID, CardType type)
    {
        switch (type)
        {
            case CardType.Monster:
                ActionData spell;
                // The ID is first tried as a monster; only if none matches is it treated as a
                // summon spell ID.
                var creature = GameResources.GetMonster(assetID);
                if (creature != null)
                {
                    spell = GameResources.GetSummonSpell(creature);
                }
                else
                {
                    spell = GameResources.GetSummonSpell(assetID);
                }

                // A failed lookup passes null here, and the null check in the asset overload turns
                // it into a null card.
                return Create(spell, CardType.Monster);

            case CardType.Spell:
                // Spells, scrolls and magic items share one ID lookup, so the same ID can yield
                // any of the three kinds.
                var sp = GameResources.GetSpell(assetID);
                return Create(sp, type);

            case CardType.Scroll:
                var scroll = GameResources.GetSpell(assetID);
                return Create(scroll, type);

            case CardType.MagicItem:
                var magicItem = GameResources.GetSpell(assetID);
                return Create(magicItem, type);

            case CardType.Ability:
                var ability = GameResources.GetCreatureAbility(assetID);
                return Create(ability, type);
        }

        return null;
    }

    /// <summary>
    /// Factory method for creating cards from IO data.
    /// </summary>
    public static Card Create(IOCard io)
    {
        // Each cast to the IO subtype throws InvalidCastException if the record's object does not
        // match its stored type number.
        var type = (CardType)io.Type;
        switch (type)
        {
            case CardType.Monster:
                return new MonsterCard((IOMonsterCard)io);
            case CardType.Spell:
                return new SpellCard((IOSpellCard)io);
            case CardType.Scroll:
                return new ScrollCard((IOScrollCard)io);
            case CardType.MagicItem:
                return new MagicItemCard((IOMagicItemCard)io);
            case CardType.Ability:
                return new AbilityCard((IOAbilityCard)io);
            case CardType.Consumable:
                return new ConsumableCard((IOConsumableCard)io);
        }

        // A type number with no case here yields null rather than an exception.
        return null;
    }
}
