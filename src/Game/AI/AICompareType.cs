/// <summary>
/// How an AI condition compares a value with its reference.
/// </summary>
public enum AICompareType
{
    Less,
    LessEqual,
    Equal,
    GreaterEqual,
    Greater,
}
