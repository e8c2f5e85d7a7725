/// <summary>
/// Arguments for use when applying an action effect.
/// </summary>
public struct EffectActionArgs
{    
    /// <summary>
    /// Source of the action (monster instance, arcane fulcrum)
    /// </summary>
    public ObjectInstance Source;

    /// <summary>
    /// Player instance casting the action
    /// </summary>
    public PlayerInstance Player;

    /// <summary>
    /// Type of the action
    /// </summary>
    public ActionType ActionType;

    /// <summary>
    /// Type of the damage the action can cause
    /// </summary>
    public DamageType DamageType;

    /// <summary>
    /// Whether the action ignores defence
    /// </summary>
    public bool IgnoreDefense;

    /// <summary>
    /// Action data.
    /// </summary>
    public ActionData ActionData;

    /// <summary>
    /// Gets or sets the from node.
    /// </summary>
    public NavNode FromNode;

    /// <summary>
    /// Gets from creature instance.
    /// </summary>
    public CreatureInstance FromCreature
    {
        // Null when FromNode is null or when its unit is not a creature.
        get { return FromNode != null ? FromNode.Unit as CreatureInstance : null; }
    }

    /// <summary>
    /// Gets or sets the target.
    /// </summary>
    public NavNode Target;

    /// <summary>
    /// Gets target unit instance (null if no target).
    /// </summary>
    public UnitInstance TargetUnit
    {
        // Null for a null Target or a node without a unit.
        get { return Target != null ? Target.Unit : null; }
    }

    /// <summary>
    /// Gets target creature instance.
    /// </summary>
    public CreatureInstance TargetCreature
    {
        get { return Target != null ? Target.Creature : null; }
    }

    /// <summary>
    /// Gets target object instance.
    /// </summary>
    public ObjectInstance TargetObject
    {
        get
        {
            // A unit takes precedence over an arcane fulcrum on the same node. CanApply relies on
            // this to reach the creature checks first.
            if (Target != null)
            {
                if (Target.Unit != null)
                {
                    return Target.Unit;
                }

                if (Target.ArcaneFulcrum != null)
                {
                    return Target.ArcaneFulcrum;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Gets or sets strength value of the action.
    /// </summary>
    public int Strength;

    /// <summary>
    /// Creature performing the action.
    /// </summary>
    public CreatureInstance Creature;
}
