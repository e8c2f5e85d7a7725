/*
 * Decides whether a victory condition in the AI graph is open by comparing a percentage against
 * the configured Chance threshold. With IsSelf, the percentage is the best kill chance among the
 * graph's attack actions that target a wizard. Otherwise it is the estimated death chance of the
 * player's first active wizard.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;

[System.Serializable]
public class AIVictoryCondition : AICondition
{
    [XmlAttribute("self")]
    public bool IsSelf;
    [XmlAttribute("chance")]
    public int Chance;
    [XmlAttribute("compare")]
    public AICompareType Compare;

    public AIVictoryCondition()
        : base(AIConditionType.Victory)
    {
        IsSelf = true;
    }

    public override bool IsOpen()
    {
        int chance = GetChance();
        bool result = false;

        switch (Compare)
        {
            case AICompareType.Less:
                result = chance < Chance;
                break;
            case AICompareType.LessEqual:
                result = chance <= Chance;
                break;
            case AICompareType.Equal:
                result = chance == Chance;
                break;
            case AICompareType.GreaterEqual:
                result = chance >= Chance;
                break;
            case AICompareType.Greater:
                result = chance > Chance;
                break;
        }

        // Comparing with Value lets a false Value invert the test. A Compare value with no
        // matching case leaves result false.
        return result == Value;
    }

    private int GetChance()
    {
        // Example: wizard attacks with kill chances 30 and 70 give 70. No such attacks give 0, and
        // a player with no active wizard gives 100.
        if (IsSelf)
        {
            List<AIAttackAction> cAttacks = Graph.AttackActions.Where(a => a.Target.IsWizard).ToList();
            if (cAttacks.Count == 0)
                return 0;

            cAttacks = cAttacks.OrderByDescending(a => a.Killchance).ToList();
            return cAttacks[0].Killchance;
        }

        CreatureInstance wizard = Graph.Player.ActiveWizards.FirstOrDefault();
        if (wizard == null)
            return 100;

        return AIUtil.CalculateDeathChance(wizard);
    }
}
