using UnityEngine;

/// <summary>
/// Helpers shared by the battle GUI (cards, unit HUD, dice).
/// </summary>
public static class GUIUtil
{
    /// <summary>
    /// Euler rotation of the GUI die that shows the given face (1-6) to the camera.
    /// </summary>
    public static Vector3 GetDiceRotation(int die)
    {
        switch (die)
        {
            case 2:
                return new Vector3(-90, 0, 0);
            case 3:
                return new Vector3(0, 90, 0);
            case 4:
                return new Vector3(0, -90, 0);
            case 5:
                return new Vector3(90, 0, 0);
            case 6:
                return new Vector3(180, 0, 0);
            default:
                return Vector3.zero;
        }
    }

    /// <summary>
    /// The lowest die roll with which the action hits the target (a 1 always fumbles, so 2-6; 0 when no roll hits),
    /// and the damage range of the hitting rolls. Actions that do not harm need their minimum die (2 when none).
    /// </summary>
    public static int GetHitDice(ActionInstance action, CreatureInstance target, out int minDamage, out int maxDamage)
    {
        minDamage = 0;
        maxDamage = 0;

        if (action == null)
            return 0;

        if (action.Data.Type != ActionType.Harm || target == null)
            return Mathf.Clamp(action.Data.MinDice, 2, 6);

        int defence = action.HasModifier(ActionModifier.IgnoreDefense) ? 0 : target.GetDefence(action);
        int strength = action.Strength + action.Owner.Skill;

        int hitDice = 0;
        for (int die = 6; die >= 2; die--)
        {
            if (die + strength > defence)
                hitDice = die;
        }

        if (hitDice == 0)
            return 0;

        minDamage = hitDice + strength - defence;
        maxDamage = 6 + strength - defence;
        return hitDice;
    }

    /// <summary>
    /// Available when the action can be performed now (ready and paid for by its player), Ready when it is ready but
    /// its player cannot pay for it, Cooldown while it is cooling down.
    /// </summary>
    public static ActionStatus GetStatus(ActionInstance action)
    {
        if (action == null || !action.IsReady)
            return ActionStatus.Cooldown;

        return action.PlayerCanAfford ? ActionStatus.Available : ActionStatus.Ready;
    }
}
