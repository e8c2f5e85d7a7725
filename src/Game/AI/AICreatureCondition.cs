/*
 * Counts the active creatures of a chosen kind for the AI player, the enemy, or both. It then
 * compares that count against the fixed Count, or compares the AI player's count against the
 * enemy's. The outcome is matched against Value, as in other conditions.
 */
using System.Linq;
using System.Xml.Serialization;

[System.Serializable]
public class AICreatureCondition : AICondition
{
    [XmlAttribute("creatures")]
    public AICreatureType Creatures;
    [XmlAttribute("count")]
    public int Count;
    [XmlAttribute("playerCompare")]
    public AIPlayerCompare PlayerCompare;
    [XmlAttribute("compare")]
    public AICompareType Compare;

    public AICreatureCondition()
        : base(AIConditionType.Creature)
    { }

    public override bool IsOpen()
    {
        // Player, Enemy and PlayerAndEnemy compare against Count. Any other PlayerCompare value
        // compares the two sides with each other.
        switch (PlayerCompare)
        {
            case AIPlayerCompare.Player:
            case AIPlayerCompare.Enemy:
            case AIPlayerCompare.PlayerAndEnemy:
                return CompareAmount();
            default:
                return CompareVs();
        }
    }

    private bool CompareAmount()
    {
        var count = 0;
        switch (PlayerCompare)
        {
            case AIPlayerCompare.Player:
                count = GetCreatureCount(Player);
                break;
            case AIPlayerCompare.Enemy:
                count = GetCreatureCount(Enemy);
                break;
            case AIPlayerCompare.PlayerAndEnemy:
                count = GetCreatureCount(Player);
                count += GetCreatureCount(Enemy);
                break;
        }

        var result = false;
        // For example, Compare Less with Count 2 is true when one creature is counted. An
        // unhandled Compare value leaves the result false.
        switch (Compare)
        {
            case AICompareType.Less:
                result = count < Count;
                break;
            case AICompareType.LessEqual:
                result = count <= Count;
                break;
            case AICompareType.Equal:
                result = count == Count;
                break;
            case AICompareType.GreaterEqual:
                result = count >= Count;
                break;
            case AICompareType.Greater:
                result = count > Count;
                break;
        }

        return result == Value;
    }

    private bool CompareVs()
    {
        // a is the AI player's count and b is the enemy's, so Less means the AI has fewer
        // creatures.
        var a = GetCreatureCount(Player);
        var b = GetCreatureCount(Enemy);
        var result = false;
        switch (Compare)
        {
            case AICompareType.Less:
                result = a < b;
                break;
            case AICompareType.LessEqual:
                result = a <= b;
                break;
            case AICompareType.Equal:
                result = a == b;
                break;
            case AICompareType.GreaterEqual:
                result = a >= b;
                break;
            case AICompareType.Greater:
                result = a > b;
                break;
        }
        return result == Value;
    }

    private int GetCreatureCount(PlayerInstance player)
    {
        // Any creature kind other than Wizard, Monster or SpellCaster counts all active creatures.
        switch (Creatures)
        {
            case AICreatureType.Wizard:
                return player.ActiveWizards.Count;
            case AICreatureType.Monster:
                return player.ActiveMonsters.Count;
            case AICreatureType.SpellCaster:
                return player.ActiveCreatures.Count(c => c.IsSpellcaster);
            default:// all
                return player.ActiveCreatures.Count;
        }
    }
}
