// Kind of card a drop (plunder pack card) can be.
public enum CardDropType
{
    Scroll,
    Gold,
    Warpstone
}
