using UnityEngine;

/// <summary>
/// Base for cards backed by an ActionData, fixed at construction from data, from an IO record or
/// from another card. Every display and stats property reads through Action and falls back to an
/// empty string, null, Instant, None or 0 when no action is set. IsValid is true only when an
/// action is set.
/// </summary>
public abstract class ActionCard : Card
{
    private readonly ActionData _action;

    protected ActionCard(ActionData action)
    {
        _action = action;
    }

    protected ActionCard(IOActionCard io) : base(io)
    {
        _action = io.Action;
    }

    protected ActionCard(ActionCard other) : base(other)
    {
        _action = other._action;
    }

    public override string Name
    {
        get
        {
            if (Action != null)
            {
                return Action.Name;
            }
            return string.Empty;
        }
    }

    public override string Description
    {
        get
        {
            return Action != null ? Action.Description : string.Empty;
        }
    }

    public override Texture2D Image
    {
        get
        {
            if (Action != null)
            {
                return Action.PreviewImage;
            }

            return null;
        }
    }

    public override bool IsValid
    {
        get
        {
            return Action != null;
        }
    }

    public ActionData Action
    {
        get
        {
            return _action;
        }
    }

    public ActionType ActionType
    {
        get
        {
            return Action != null ? Action.Type : ActionType.Instant;
        }
    }

    public override LoresOfMagic Lore
    {
        get
        {
            return Action != null ? Action.Lore : LoresOfMagic.None;
        }
    }

    public int CooldownTime
    {
        get
        {
            return Action != null ? Action.CooldownTime : 0;
        }
    }

    /// <summary>
    /// Virtual, so a derived card can change the cost; the base reads Action.Cost.
    /// </summary>
    public virtual int PowerCost
    {
        get
        {
            return Action != null ? Action.Cost : 0;
        }
    }

    public int Strength
    {
        get
        {
            if (Action == null)
            {
                return 0;
            }

            return Action.Strength;
        }
    }

    public int Range
    {
        get
        {
            // Range is taken from the action's Speed value.
            return Action != null ? Action.Speed : 0;
        }
    }

    public virtual ActionInstance CreateInstance(CreatureInstance owner)
    {
        // Returns before any GameObject is created, so a card without an action leaves nothing in
        // the scene.
        if (Action == null)
        {
            return null;
        }

        // Each instance gets its own GameObject, named after the card.
        var instance = new GameObject(Name).AddComponent<ActionInstance>();
        if (!instance.Init(this, owner))
        {
            // A failed Init destroys the whole GameObject, not just the component, so the caller
            // gets null and no partly built object remains.
            Object.Destroy(instance.gameObject);
            return null;
        }

        return instance;
    }
}
