/// <summary>
/// Spell card: a spell a wizard can put in one of its spell slots.
/// </summary>
public class SpellCard : ActionCard
{
    public SpellCard(ActionData action) : base(action)
    {
        if (action != null)
        {
            Rarity = action.SpellRarity;
        }
    }

    public SpellCard(IOSpellCard io) : base(io)
    {
    }

    public override string ItemID
    {
        get
        {
            return string.Format("SPELL_{0}", Action != null ? Action.ID : 0);
        }
    }

    public override CardType Type
    {
        get
        {
            return CardType.Spell;
        }
    }
}
