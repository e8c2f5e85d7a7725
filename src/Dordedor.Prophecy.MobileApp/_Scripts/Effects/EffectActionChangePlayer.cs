using UnityEngine;

using System.Linq;

/// <summary>
/// Effect action; Change player affiliation for a unit
/// </summary>
public class EffectActionChangePlayer : EffectAction
{
    /// <summary>
    /// Not marked SerializeField. It is restored only through Init from IO data.
    /// </summary>
    private PlayerInstance _originalPlayer;

    /// <summary>
    /// Gets the effect action type.
    /// </summary>
    public override EffectActionType Type
    {
        get { return EffectActionType.ChangePlayer; }
    }

    /// <summary>
    /// Gets the original player.
    /// </summary>
    public PlayerInstance OriginalPlayer
    {
        get { return _originalPlayer; }
    }

    /// <summary>
    /// Gets the original player ID.
    /// </summary>
    public int OriginalPlayerID
    {
        // 0 stands for "no original player".
        get { return OriginalPlayer != null ? OriginalPlayer.ID : 0; }
    }

    /// <summary>
    /// Applies the action.
    /// </summary>
    /// <param name="args">Arguments.</param> 
    public override bool Apply(EffectActionArgs args)
    {
        var controller = GameController.Current;
        var target = args.TargetCreature;

        if (controller == null || target == null || !CanApply(args))
        {
            return false;
        }

        //Change player type.
        _originalPlayer = target.Player;
        // The previous owner was captured just above, before reassignment; Remove restores it and
        // clears BoundBy.
        var newplayer = args.Player;
        target.Player = newplayer;
        target.BoundBy = args.Creature;

        OnPlayerChanged(target);

        //Always deselect a hextorted tile unless there are other units left
        if (controller.SelectedCreature == target)
        {
            // Selection moves to another creature of the previous owner, or to null when none is
            // left.
            controller.SelectedCreature = _originalPlayer.ActiveCreatures
                .FirstOrDefault(c => c != target);
        }

        // The analytics design event is sent only when the new owner is the local human.
        if (newplayer.IsLocalHuman)
        {
            var designEvent = string.Format("Gameplay:BoundCreature:{0}", target.ItemID);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(designEvent);
        }

        return true;
    }

    /// <summary>
    /// Remove the action.
    /// </summary>
    /// <param name="args">Arguments.</param>
    public override void Remove(EffectActionArgs args)
    {
        var target = args.TargetCreature;
        // Remove does nothing if Apply never ran or Remove already ran, because _originalPlayer is
        // cleared after restoring.
        if (target == null || _originalPlayer == null)
        {
            return;
        }

        target.Player = _originalPlayer;
        target.BoundBy = null;
        _originalPlayer = null;
        OnPlayerChanged(target);
    }

    /// <summary>
    /// Inits the EffectAction from IO data.
    /// </summary>
    /// <param name="data">IO data.</param>
    public override void Init(IOEffectAction data)
    {
        base.Init(data);

        var io = (IOEffectActionChangePlayer)data;
        _originalPlayer = io.OriginalPlayer;
    }

    private void OnPlayerChanged(CreatureInstance creature)
    {
        // Runs after every change of owner in either direction. Ownership indicator shows only for
        // the local human.
        creature.OnPlayerTurnEnded();
        creature.RotateToNearestEnemy();
        creature.OwnershipIndicator.SetActive(creature.Player.IsLocalHuman);

        // During an arena, completion is rechecked instead of refreshing fog of war.
        if(Arena.Active != null)
        {
            Arena.Active.CheckIfComplete();
        }
        else
        {
            var fowManager = FoWManager.FindInstance();
            if (fowManager != null)
            {
                fowManager.OnParameterChanges(true);
            }
        }
    }
}
