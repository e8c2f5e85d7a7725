/// <summary>
/// Magic item card: crafted from a container item and scrolls, usable by wizards of the allowed wind.
/// </summary>
public class MagicItemCard : ActionCard
{
    public MagicItemCard(ActionData action) : base(action)
    {
        AllowedWind = WindsOfMagic.None;
    }

    public MagicItemCard(IOMagicItemCard io) : base(io)
    {
        CostMod = io.CostMod;
        AllowedWind = (WindsOfMagic)io.AllowedWindind;
    }

    public override string ItemID
    {
        get
        {
            return string.Format("MAGIC_ITEM_{0}", Action != null ? Action.ID : 0);
        }
    }

    public override CardType Type
    {
        get
        {
            return CardType.MagicItem;
        }
    }

    /// <summary>
    /// Power cost added to the action's cost.
    /// </summary>
    public int CostMod { get; set; }

    /// <summary>
    /// Wind whose lore may use the item (None: any lore).
    /// </summary>
    public WindsOfMagic AllowedWind { get; set; }

    public override int PowerCost
    {
        get
        {
            return base.PowerCost + CostMod;
        }
    }

    /// <summary>
    /// True if a wizard of the given lore may use the item.
    /// </summary>
    public bool IsValidLore(LoresOfMagic lore)
    {
        return AllowedWind == WindsOfMagic.None || lore.IsPartOfWind(AllowedWind);
    }
}
