using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

/// <summary>
/// Monster card: the summon spell of a monster, with the ability cards given to the summoned creature.
/// </summary>
public class MonsterCard : ActionCard
{
    private readonly List<AbilityCard> _abilityCards = new List<AbilityCard>();

    public MonsterCard(ActionData action) : base(action)
    {
    }

    public MonsterCard(IOMonsterCard io) : base(io)
    {
        if (io.AbilityCards != null)
        {
            _abilityCards.AddRange(io.AbilityCards.Where(c => c != null));
        }
    }

    public override string ItemID
    {
        get
        {
            return Monster != null ? Monster.ItemID : string.Format("MONSTER_{0}", Action != null ? Action.ID : 0);
        }
    }

    public override CardType Type
    {
        get
        {
            return CardType.Monster;
        }
    }

    public override bool IsValid
    {
        get
        {
            return base.IsValid && Monster != null;
        }
    }

    /// <summary>
    /// The monster summoned by the card's action.
    /// </summary>
    public CreatureData Monster
    {
        get
        {
            return Action != null ? Action.SummonCreature : null;
        }
    }

    /// <summary>
    /// Ability cards applied to the monster.
    /// </summary>
    public ReadOnlyCollection<AbilityCard> AbilityCards
    {
        get
        {
            return _abilityCards.AsReadOnly();
        }
    }

    /// <summary>
    /// Returns the monster's attribute with the ability cards applied; bonus is what the ability cards add.
    /// </summary>
    public int GetAttributeModifierValue(CreatureAttribute attribute, out int bonus)
    {
        bonus = 0;
        foreach (var card in _abilityCards)
        {
            int value;
            if (card != null && card.Ability != null && card.Ability.CreatureAttributes.TryGetValue(attribute, out value))
            {
                bonus += value;
            }
        }

        return GetBaseAttribute(attribute) + bonus;
    }

    private int GetBaseAttribute(CreatureAttribute attribute)
    {
        if (Monster == null)
        {
            return 0;
        }

        switch (attribute)
        {
            case CreatureAttribute.Hitpoints:
                return Monster.StartHitpoints;
            case CreatureAttribute.Skill:
                return Monster.Skill;
            case CreatureAttribute.Speed:
                return Monster.Speed;
            case CreatureAttribute.Dexterity:
                return Monster.Dexterity;
            case CreatureAttribute.Toughness:
                return Monster.Toughness;
            case CreatureAttribute.Willpower:
                return Monster.Willpower;
            default:
                return 0;
        }
    }
}
