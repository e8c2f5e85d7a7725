/// <summary>
/// The card type bytes of the IO cards; the same values as CardType.
/// </summary>
public enum eCardTypes
{
  Monster = (int)CardType.Monster,
  MagicItem = (int)CardType.MagicItem,
}
