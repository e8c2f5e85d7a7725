/*
 * Projects an aura around its owner creature as a trigger box sized to the aura's tile range, and
 * applies the aura's effect actions to other creatures inside it. Creatures in range at setup are
 * found directly from the owner's node neighbours; later ones come through trigger enter and exit.
 * All effects are removed on destroy. _appliedToCreatures records who holds the effects, so entry,
 * exit and single-use effects all depend on it staying in step with ApplyEffect and RemoveEffect.
 */
using UnityEngine;
using System.Collections.Generic;

public class AuraInstance : ObjectInstance
{
    #region Fields

    private List<CreatureInstance> _appliedToCreatures = new List<CreatureInstance>();

    #endregion
    #region Properties

    public override string ItemID
    {
        get { return string.Format("AURA_{0}", Data.ID); }
    }

    public AuraData Data { get; private set; }

    public CreatureInstance Owner { get; private set; }

    public NavNode Node
    {
        get { return Owner != null ? Owner.Node : null; }
    }

    public override PlayerInstance Player
    {
        get { return Owner != null ? Owner.Player : null; }
        set { }
    }

    public System.Collections.ObjectModel.ReadOnlyCollection<CreatureInstance> AppliedToCreatures
    {
        get { return _appliedToCreatures.AsReadOnly(); }
    }

    #endregion
    #region Create

    /// <summary>
    /// Returns false for missing data or owner. OnInitialized needs the owner already on a node,
    /// because it reads the level through that node.
    /// </summary>
    public bool Init(AuraData data, CreatureInstance owner)
    {
        if (data == null || owner == null)
            return false;

        Data = data;
        Owner = owner;
        OnInitialized();

        return true;
    }

    #endregion
    #region Network

    public override void Init(IOObjectInstance ioObject)
    {
        base.Init(ioObject);

        IOAuraInstance io = (IOAuraInstance) ioObject;

        Data = io.Data;
        Owner = io.Owner;
        // The list is copied so later changes don't alter the network data's collection.
        _appliedToCreatures = new List<CreatureInstance>(io.AppliedToCreatures);

        OnInitialized();
    }

    #endregion
    #region Private

    private void ApplyEffect(CreatureInstance creature)
    {
        if (creature == null)
            return;

        // Hex auras need strength above the target's willpower: strength 3 against willpower 3
        // does nothing, while against willpower 2 it applies.
        if (Data.Type == AuraType.Hex && (Data.Strength - creature.Willpower) <= 0)
            return;

        EffectActionArgs args = new EffectActionArgs()
        {
            Player = Player,
            ActionType = Data.Type.ToActionType(),
            DamageType = Data.DamageType,
            Creature = Owner,
            Target = creature.Node,
            FromNode = Node,
            Strength = Data.Strength,
            Source = this
        };

        creature.LastEffectFrom = this;
        // Single effects are skipped for a creature already in the applied list; every other
        // effect fires on each call.
        foreach (var effect in Data.Effects)
        {
            if (effect.ApplyType == EffectActionApplyType.Single && _appliedToCreatures.Contains(creature))
                continue;

            effect.Apply(args);
        }

        // Add to affected list
        if (!_appliedToCreatures.Contains(creature))
            _appliedToCreatures.Add(creature);
    }

    private void RemoveEffect(CreatureInstance creature)
    {
        if (creature == null)
            return;

        // If this aura didn't apply to creature don't remove the effect
        if (!_appliedToCreatures.Contains(creature))
            return;

        // The removal args carry no strength or damage type, only the parties and nodes.
        EffectActionArgs args = new EffectActionArgs()
        {
            Player = Player,
            ActionType = Data.Type.ToActionType(),
            Creature = Owner,
            Target = creature.Node,
            FromNode = Node
        };

        foreach (var effect in Data.Effects)
            effect.Remove(args);

        _appliedToCreatures.Remove(creature);
    }

    private void OnInitialized()
    {
        // Attach to owner
        gameObject.name = "Aura";
        gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
        transform.position = Owner.transform.position;
        transform.parent = Owner.transform;

        // 2 * range + middle tile
        int tilesInRange = (Data.Range << 1) + 1;
        LevelInstance level = Node.Grid.Level;

        // For range 2, tilesInRange is 5, so width and depth each span five tiles.
        float width = level.TileSize.x * tilesInRange;
        float depth = level.TileSize.y * tilesInRange;

        BoxCollider col = gameObject.GetOrAddComponent<BoxCollider>();
        col.isTrigger = true;
        // Centred 2 units up with a height of 4, the box covers from the aura's base to 4 units
        // above it.
        col.center = new Vector3(0, 2.0f, 0);
        col.size = new Vector3(width, 4.0f, depth);

        // Apply to units already in range
        List<NavNode> neighbours = Node.GetNeighboursInRange(Data.Range, NavNodeType.None);
        // Creatures already on nodes within range get the effects now; the contains check keeps a
        // later trigger enter from applying them twice.
        foreach (var node in neighbours)
        {
            CreatureInstance otherCreature = node.Unit as CreatureInstance;
            if (otherCreature != null && otherCreature != Owner && !_appliedToCreatures.Contains(otherCreature))
                ApplyEffect(otherCreature);
        }
    }

    #endregion
    #region MonoBehaviour

    public void OnTriggerEnter(Collider other)
    {
        // Don't check auras
        if (other.GetComponent<AuraInstance>() != null)
            return;

        // Looking up the creature in the parents lets a hit on any child collider count as that
        // creature.
        CreatureInstance creature = other.GetComponentInParent<CreatureInstance>();
        if (creature != null && creature != Owner && !AppliedToCreatures.Contains(creature))
            ApplyEffect(creature);
    }

    public void OnTriggerExit(Collider other)
    {
        // Don't check auras
        if (other.GetComponent<AuraInstance>() != null)
            return;

        CreatureInstance creature = other.GetComponentInParent<CreatureInstance>();
        if (creature != null && creature != Owner && AppliedToCreatures.Contains(creature))
            RemoveEffect(creature);
    }

    #endregion
    #region Destroy

    public override void OnDestroy()
    {
        // Iterates over a copy because RemoveEffect removes entries from the list, which would
        // break enumeration of the list itself.
        List<CreatureInstance> copy = new List<CreatureInstance>(_appliedToCreatures);
        foreach (var creature in copy)
            RemoveEffect(creature);

        _appliedToCreatures.Clear();

        base.OnDestroy();
    }

    #endregion
    #region Update

    /// <summary>
    /// Resetting the rotation each frame keeps the box aligned to the grid axes when the owner
    /// turns.
    /// </summary>
    public void LateUpdate()
    {
        transform.rotation = Quaternion.identity;
    }

    #endregion
}
