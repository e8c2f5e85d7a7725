/// <summary>
/// Scroll card: a one-use spell carried in an item slot, also used to craft magic items.
/// </summary>
public class ScrollCard : ActionCard
{
    public ScrollCard(ActionData action) : base(action)
    {
        if (action != null)
        {
            Rarity = action.SpellRarity;
        }
    }

    public ScrollCard(IOScrollCard io) : base(io)
    {
    }

    public ScrollCard(ScrollCard other) : base(other)
    {
    }

    public override string ItemID
    {
        get
        {
            return string.Format("SCROLL_{0}", Action != null ? Action.ID : 0);
        }
    }

    public override CardType Type
    {
        get
        {
            return CardType.Scroll;
        }
    }

    /// <summary>
    /// True if the scroll is a special scroll (not part of the regular scroll list).
    /// </summary>
    public bool IsSpecial
    {
        get
        {
            return Action != null && Action.IsAvailableAsSpecialScroll;
        }
    }
}
