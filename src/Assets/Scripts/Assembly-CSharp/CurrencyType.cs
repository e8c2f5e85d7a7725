/// <summary>
/// The currencies of the game (Power is spent in battle, RealMoney in the store).
/// </summary>
public enum CurrencyType
{
    None,
    Gold,
    Warpstone,
    Power,
    RealMoney,
}
