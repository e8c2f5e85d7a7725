/*
 * A scene component that carries one active ActionEffectData on a creature or a board node. It
 * applies the effect's actions when created and again at each turn end, and undoes them when the
 * duration runs out. Awake creates the applied lists and subscribes to GameController turn ends;
 * one of the two Init overloads then sets the target, either from a live ActionInstance or from a
 * saved IOActionEffectInstance. AppliedToCreatures and AppliedToNodesID record where Single
 * actions succeeded so they are not repeated, and RemoveEffect walks them to undo the actions.
 * Remove ends the effect, and OnDestroy then destroys the effect's action objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActionEffectInstance : ObjectInstance
{
    private Component _target;

    private GameObject _vfxObject;

    public override PlayerInstance Player { get; set; }
    /// <summary>
    /// Uses the creating action's ItemID, else the action data's ID, else a fixed fallback; for
    /// example, an action whose ItemID is A gives A_EFFECT.
    /// </summary>
    public override string ItemID {
        get {

            string s;
            if (this.CreatedByAction != null)
            {
                s = string.Format("{0}_EFFECT", this.CreatedByAction.ItemID);
            }
            else if (this.ActionData != null)
            {
                s = string.Format("ACTION_{0}_EFFECT", this.ActionData.ID);
            }
            else
            {
                s = "ACTION_EFFECT";
            }

            return s;
        }
    }
    public ActionData ActionData { get; private set; }
    public ActionEffectData EffectData { get; private set; }
    public int Duration { get; private set; }
    public bool IsSplashAction { get; private set; }
    public ActionType Type
    {
        get
        {
            if (this.EffectData.OverrideType)
            {
                return this.EffectData.Type;
            }

            return this.ActionData.Type;
        }
    }
    public List<CreatureInstance> AppliedToCreatures { get; private set; }
    public List<int> AppliedToNodesID { get; private set; }
    public NavNode TargetNode { get { return this._target as NavNode; } }
    /// <summary>
    /// Returns int.MaxValue when the target is not a node; the creature id below returns 0 when the
    /// target is not a creature.
    /// </summary>
    public int TargetNodeID { get { return this.TargetNode != null ? this.TargetNode.Id : int.MaxValue; } }
    public CreatureInstance TargetCreature { get { return this._target as CreatureInstance; } }
    public int TargetCreatureInstanceID { get { return this.TargetCreature != null ? this.TargetCreature.InstanceID : 0; } }

    private int SplashRange
    {
        get
        {
            if (this.EffectData.OverrideSplashRange)
            {
                return this.EffectData.SplashRange;
            }
            return this.ActionData.SplashRange;
        }
    }

    public Vector3 EulerAngle { get; private set; }
    public int Strength { get; private set; }
    public ActionInstance CreatedByAction { get; private set; }
    public CreatureInstance CreatedByCreature { get; private set; }

    /// <summary>
    /// Sets up an effect created by a live action, and node must not be null. It returns false when
    /// action is null or no target was found, for example when the node's Unit is not a
    /// CreatureInstance or the TargetType is neither Unit nor Node. OnAdd, Single and Continuous
    /// run in that order before the target check; with no target they do nothing.
    /// </summary>
    public bool Init(ActionEffectData effect, ActionInstance action, NavNode node, int strength, int duration, Vector3 eulerRotation, bool isSplashAction)
    {
        if (action == null)
        {
            return false;
        }

        this.Player = action.Player;
        this.ActionData = action.Data;
        this.EffectData = effect;
        this.Strength = strength;
        this.Duration = duration;
        this.EulerAngle = eulerRotation;
        this.IsSplashAction = isSplashAction;
        this.CreatedByAction = action;
        this.CreatedByCreature = action.Owner;
        switch (this.ActionData.TargetType)
        {
            case ActionTargetType.Unit:
                this.SetTarget(node.Unit as CreatureInstance);
                break;
            case ActionTargetType.Node:
                this.SetTarget(node);
                break;
        }

        this.ApplyEffect(EffectActionApplyType.OnAdd);
        this.ApplyEffect(EffectActionApplyType.Single);
        this.ApplyEffect(EffectActionApplyType.Continuous);

        if (this._target != null)
        {
            this.OnInitialized();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Restores a saved effect without running any apply step; the applied lists are copied from
    /// the save instead, so recorded Single actions are not repeated. When the action data is
    /// missing, it logs an error and returns before the target, lists and duration are set.
    /// EffectData is only built from the record when it is still unset.
    /// </summary>
    public override void Init(IOObjectInstance data)
    {
        base.Init(data);
        var ioEffectIns = (IOActionEffectInstance)data;
        this.ActionData = ioEffectIns.ActionData;

        if (this.ActionData == null)
        {
            UnityEngine.Debug.LogError("Failed to load action data: " + ioEffectIns.ActionDataID);
            return;
        }

        if (this.EffectData == null)
        {
            this.EffectData = new ActionEffectData(ioEffectIns.ActionEffectData);
        }

        switch (this.ActionData.TargetType)
        {
            case ActionTargetType.Unit:
                this.SetTarget(ioEffectIns.TargetCreature);
                break;
            case ActionTargetType.Node:
                this.SetTarget(ioEffectIns.TargetNode);
                break;
        }

        this.Strength = ioEffectIns.Strength;
        // A stored 255 becomes -1. OnTurnEnded never counts down a negative duration, so turn ends
        // never remove such an effect.
        this.Duration = ioEffectIns.Duration == 255 ? -1 : ioEffectIns.Duration;
        this.EulerAngle = ioEffectIns.EulerAngle;
        this.IsSplashAction = ioEffectIns.IsSplashAction;
        this.AppliedToCreatures = new List<CreatureInstance>(ioEffectIns.AppliedToCreatures);
        this.AppliedToNodesID = new List<int>(ioEffectIns.AppliedToNodesID);
        this.CreatedByAction = ioEffectIns.CreatedByAction;
        this.CreatedByCreature = ioEffectIns.CreatedByCreature;

        this.OnInitialized();
    }

    /// <summary>
    /// Runs Single then Continuous for one creature. Single is tracked per creature when the target
    /// is a creature, and per node id of that creature's node when the target is a node.
    /// </summary>
    public void Apply(CreatureInstance creature)
    {
        this.ApplyEffect(creature, EffectActionApplyType.Single);
        this.ApplyEffect(creature, EffectActionApplyType.Continuous);
    }

    /// <summary>
    /// Undoes actions only for a creature in AppliedToCreatures, then drops it from the list. The
    /// args carry only the player, the action and the creature's current node, with no Source or
    /// Strength.
    /// </summary>
    public void Remove(CreatureInstance creature)
    {
        if (!this.AppliedToCreatures.Contains(creature))
        {
            return;
        }

        var args = new EffectActionArgs
        {
            Player = this.Player,
            ActionType = this.ActionData.Type,
            Target = creature.Node,
            ActionData = this.ActionData,
        };

        if (!this.IsSplashAction)
        {
            this.EffectData.RemoveDirectActions(args);
        }
        else
        {
            this.EffectData.RemoveSplashActions(args);
        }
        this.AppliedToCreatures.Remove(creature);
    }

    /// <summary>
    /// Unsubscribes first so no more turn ticks arrive. It plays EndVfx at the creature's effect
    /// point or else the node's, undoes all actions, and destroys the GameObject, which leads to
    /// OnDestroy.
    /// </summary>
    public void Remove()
    {
        if (GameController.Current != null)
        {
            GameController.Current.TurnEnded -= this.OnTurnEnded;
        }

        if (this.ActionData.EndVfx != null)
        {
            var vfxPos = this.TargetCreature != null ? this.TargetCreature.EffectTarget.position : this.TargetNode.EffectTarget.position;
            Object.Instantiate(this.ActionData.EndVfx, vfxPos, Quaternion.Euler(this.EulerAngle));
        }

        this.RemoveEffect();
        Object.Destroy(this.gameObject);
    }

    /// <summary>
    /// Parenting to the target makes the effect object move with it. A null target is stored, but
    /// the transform is left as it is.
    /// </summary>
    private void SetTarget(Component target)
    {
        this._target = target;
        if (this._target != null)
        {
            this.transform.position = this._target.transform.position;
            this.transform.parent = this._target.transform;
        }
    }

    /// <summary>
    /// A creature target takes precedence; when there is neither target, nothing runs.
    /// </summary>
    private void ApplyEffect(EffectActionApplyType applyType)
    {
        if (this.TargetCreature != null)
        {
            this.ApplyEffect(this.TargetCreature, applyType);
        }
        else if (this.TargetNode != null)
        {
            this.ApplyEffect(this.TargetNode, applyType);
        }
    }

    /// <summary>
    /// FromNode and Target are both the node itself, and Source is this effect. IgnoreDefense
    /// starts from the action's modifier, and ModifyAndCanApply can still override it.
    /// </summary>
    private void ApplyEffect(NavNode node, EffectActionApplyType applyType)
    {
        var args = new EffectActionArgs()
        {
            Player = this.Player,
            Creature = this.CreatedByCreature,
            ActionType = this.ActionData.Type,
            DamageType = this.ActionData.DamageType,
            IgnoreDefense = this.ActionData.HasModifier(ActionModifier.IgnoreDefense),
            FromNode = node,
            Target = node,
            Strength = this.Strength,
            ActionData = this.ActionData,
            Source = this,
        };

        this.ApplyEffect(args, applyType);
    }

    /// <summary>
    /// Same args for a creature, built from the node it stands on now.
    /// </summary>
    private void ApplyEffect(CreatureInstance creature, EffectActionApplyType applyType)
    {
        var args = new EffectActionArgs()
        {
            Player = this.Player,
            Creature = this.CreatedByCreature,
            ActionType = this.ActionData.Type,
            DamageType = this.ActionData.DamageType,
            IgnoreDefense = this.ActionData.HasModifier(ActionModifier.IgnoreDefense),
            FromNode = creature.Node,
            Target = creature.Node,
            Strength = this.Strength,
            ActionData = this.ActionData,
            Source = this,
        };

        this.ApplyEffect(args, applyType);
    }

    /// <summary>
    /// A Single entry is recorded only when at least one action succeeds, so a vetoed Single, such
    /// as a hex against equal willpower, is retried on the next call. Which list is checked follows
    /// this effect's own target type, not args. OnAdd, Continuous and OnRemove are not tracked and
    /// run on every call.
    /// </summary>
    private void ApplyEffect(EffectActionArgs args, EffectActionApplyType applyType)
    {
        switch (applyType)
        {
            case EffectActionApplyType.Single:

                //only one time
                if (this._target is CreatureInstance)
                {
                    if (args.TargetCreature != null && !this.AppliedToCreatures.Contains(args.TargetCreature))
                    {
                        if (!this.IsSplashAction)
                        {
                            if (this.EffectData.ApplyDirectActions(args, EffectActionApplyType.Single))
                            {
                                this.AppliedToCreatures.Add(args.TargetCreature);
                            }
                        }
                        else
                        {
                            if (this.EffectData.ApplySplashActions(args, EffectActionApplyType.Single))
                            {
                                this.AppliedToCreatures.Add(args.TargetCreature);
                            }
                        }
                    }
                }
                else if (this._target is NavNode)
                {
                    if (args.Target != null && !this.AppliedToNodesID.Contains(args.Target.Id))
                    {
                        if (!this.IsSplashAction)
                        {
                            if (this.EffectData.ApplyDirectActions(args, EffectActionApplyType.Single))
                            {
                                this.AppliedToNodesID.Add(args.Target.Id);
                            }
                        }
                        else
                        {
                            if (this.EffectData.ApplySplashActions(args, EffectActionApplyType.Single))
                            {
                                this.AppliedToNodesID.Add(args.Target.Id);
                            }
                        }
                    }
                }
                break;

            case EffectActionApplyType.OnAdd:
            case EffectActionApplyType.Continuous:
            case EffectActionApplyType.OnRemove:
                if (!this.IsSplashAction)
                {
                    this.EffectData.ApplyDirectActions(args, applyType);
                }
                else
                {
                    this.EffectData.ApplySplashActions(args, applyType);
                }
                break;
        }
    }

    /// <summary>
    /// Undoes the actions for each recorded creature at its current node, skipping destroyed ones.
    /// A node target is then undone once more only when no recorded creature stands on it, so that
    /// node is not undone twice. Both lists are cleared at the end.
    /// </summary>
    private void RemoveEffect()
    {
        var args = new EffectActionArgs
        {
            Player = this.Player,
            ActionType = this.ActionData.Type,
            ActionData = this.ActionData,
        };

        foreach (var creature in this.AppliedToCreatures)
        {
            if (creature == null)
            {
                continue;
            }

            args.Target = creature.Node;

            if (!this.IsSplashAction)
            {
                this.EffectData.RemoveDirectActions(args);
            }
            else
            {
                this.EffectData.RemoveSplashActions(args);
            }
        }

        var targetNode = this.TargetNode;
        if (targetNode != null)
        {
            var foundCreatureFromNode = this.AppliedToCreatures.Find(c => c.Node == targetNode);
            if (foundCreatureFromNode == null)
            {
                args.Target = targetNode;
                if (!this.IsSplashAction)
                {
                    this.EffectData.RemoveDirectActions(args);
                }
                else
                {
                    this.EffectData.RemoveSplashActions(args);
                }
            }
        }

        this.AppliedToCreatures.Clear();
        this.AppliedToNodesID.Clear();
    }

    /// <summary>
    /// Spawns InstanceVFX at most once, at the creature's effect point or else the node's, parents
    /// it to this object and turns it to EulerAngle. Both Init paths call this.
    /// </summary>
    private void OnInitialized()
    {
        if (this._vfxObject == null && this.ActionData.InstanceVFX != null)
        {
            var vfxPos = this.TargetCreature != null ? this.TargetCreature.EffectTarget.position : this.TargetNode.EffectTarget.position;
            this._vfxObject = Object.Instantiate(this.ActionData.InstanceVFX, vfxPos, Quaternion.identity) as GameObject;

            if (this._vfxObject != null)
            {
                this._vfxObject.transform.parent = this.transform;
                this._vfxObject.transform.eulerAngles = this.EulerAngle;
            }
        }

        this.gameObject.name = string.Format("Action Effect ({0})", this.ActionData.name);
    }

    /// <summary>
    /// Counts a positive duration down by one per turn. Reaching 0 removes the effect; otherwise
    /// Single and Continuous run again. Example: Duration 2 drops to 1 and reapplies, then drops to
    /// 0 and the effect is removed. A duration that starts at 0 is removed at the first turn end.
    /// </summary>
    private void OnTurnEnded(GameController gameController)
    {
        if (this.Duration > 0)
        {
            this.Duration--;
        }

        if (this.Duration == 0)
        {
            this.Remove();
        }
        else
        {
            this.ApplyEffect(EffectActionApplyType.Single);
            this.ApplyEffect(EffectActionApplyType.Continuous);
        }
    }

    /// <summary>
    /// The lists exist before either Init uses them. The turn subscription needs
    /// GameController.Current to exist when the component is added.
    /// </summary>
    public override void Awake()
    {
        this.AppliedToCreatures = new List<CreatureInstance>();
        this.AppliedToNodesID = new List<int>();

        GameController.Current.TurnEnded += this.OnTurnEnded;
        base.Awake();
    }

    /// <summary>
    /// Destroys the effect data's action objects and unsubscribes. Removing the handler again after
    /// Remove does nothing.
    /// </summary>
    public override void OnDestroy()
    {
        this.EffectData.Destroy();

        if (GameController.Current != null)
        {
            GameController.Current.TurnEnded -= this.OnTurnEnded;
        }
        base.OnDestroy();
    }
}
