/*
 * Swaps a target creature for a newly spawned creature of another kind and later swaps it back.
 * Apply unlinks and hides the original, spawns _transformTo on the target node for the effect's
 * player, links the pair through the original's TransformedForm, listens for the new creature's
 * Killed event and moves the selection over. The private Remove reverses all of this. It runs when
 * Remove is called with the transformed creature as target, or when that creature is killed. Init
 * restores the pair from saved data and subscribes to Killed again.
 */
using System;
using System.Linq;
using UnityEngine;

public class EffectActionTransformation : EffectAction
{
    //--------------------------------------------------------------------------
    #region Members

    [SerializeField]
    private CreatureData _transformTo = null;

    [SerializeField]
    private bool _restoreFullHealth = false;

    private CreatureInstance _originalForm = null;

    private CreatureInstance _transformedForm = null;

    #endregion // Members



    //--------------------------------------------------------------------------
    #region Properties

    public override EffectActionType Type
    {
        get { return EffectActionType.Transformation; }
    }

    public CreatureData TransformTo
    {
        get { return _transformTo; }
    }

    public int TransformToDataID
    {
        // Falls back to 0 when no CreatureData is set.
        get { return TransformTo != null ? TransformTo.ID : 0; }
    }

    public CreatureInstance OriginalForm
    {
        get { return _originalForm; }
    }

    public int OriginalFormInstanceID
    {
        get { return OriginalForm != null ? OriginalForm.InstanceID : 0; }
    }

    public CreatureInstance TransformedForm
    {
        get { return _transformedForm; }
    }

    public int TransformedFormInstanceID
    {
        get { return TransformedForm != null ? TransformedForm.InstanceID : 0; }
    }

    public bool RestoreFullHealth
    {
        get { return _restoreFullHealth; }
    }

    #endregion // Properties



    //--------------------------------------------------------------------------
    #region Public

    public override bool Apply(EffectActionArgs args)
    {
        if (args.TargetCreature == null || CanApply(args) == false)
            return false;

        // Only one pair is held, so a second Apply replaces the references from an earlier one.
        _originalForm = args.TargetCreature;


        // Unlink and hide the original unit
        _originalForm.LinkWithNode(null);
        _originalForm.gameObject.SetActive(false);

        // Spawn new unit
        _transformedForm = GameController.Current.SpawnCreature(_transformTo, args.Target, args.Player);

        // Revert the transformation when the new unit is killed
        _transformedForm.Killed += OnTransformedFormKilled;

        _originalForm.TransformedForm = _transformedForm;

        if (GameController.Current.SelectedCreature == _originalForm)
            GameController.Current.SelectedCreature = _transformedForm;

        return true;
    }

    public override void Remove(EffectActionArgs args)
    {
        // The undo runs only when the target is the transformed creature; naming the original does
        // nothing.
        if (args.TargetCreature == null || _originalForm == null || _transformedForm == null ||
            args.TargetCreature != _transformedForm)
            return;

        Remove();
    }

    public override void Init(IOEffectAction data)
    {
        base.Init(data);

        var transformationActionData = data as IOEffectActionTransformation;

        _transformTo = transformationActionData.TransformTo;

        _originalForm = transformationActionData.OriginalForm;

        _transformedForm = transformationActionData.TransformedForm;

        _restoreFullHealth = transformationActionData.RestoreFullHealth;

        if (_transformedForm != null)
            _transformedForm.Killed += OnTransformedFormKilled;

        if (_originalForm != null)
            _originalForm.TransformedForm = _transformedForm;
    }

    #endregion // Public



    //--------------------------------------------------------------------------
    #region Protected

    private void Remove()
    {
        // The node is read before destruction, so the original returns to the node where the
        // transformed creature ended up. If it walked from A to B, the original reappears at B.
        var lastNode = _transformedForm.Node;

        UnityEngine.Object.Destroy(_transformedForm.gameObject);

        _originalForm.TransformedForm = null;

        _originalForm.transform.position = lastNode.transform.position;
        _originalForm.LinkWithNode(lastNode);

        if (_restoreFullHealth == true)
            _originalForm.ApplyHealing(_originalForm.MaxHitpoints - _originalForm.Hitpoints);

        _originalForm.gameObject.SetActive(true);

        GameInstance.Current.Add(_originalForm);

        if (GameController.Current.SelectedCreature == _transformedForm)
            GameController.Current.SelectedCreature = _originalForm;

        // Clearing both references makes later Remove calls and Killed events return early.
        _transformedForm = null;
        _originalForm = null;
    }

    #endregion // Protected



    //--------------------------------------------------------------------------
    #region Protected

    private void OnTransformedFormKilled(UnitInstance unit)
    {
        if (_originalForm == null || _transformedForm == null)
            return;

        // The transformed form will be removed completely from the game
        // after it was killed, so we remove the transformation when its killed
        Remove();
    }

    #endregion // Protected

}
