/*
 * Runs a placed arcane fulcrum on a navigation node. It attaches itself and its model to the node,
 * flags the node, and reacts to units that step onto it. A wizard starts a timed sequence through
 * the game's command runner: the sequence raises its player's power, dispels a hex, grants a grand
 * magic action, fires WizardEntered and destroys the fulcrum. Any other unit is killed. Both Init
 * overloads end in OnInitialized, and OnDestroy clears the node flag and reports the leave to any
 * creature still standing there.
 */
using System;
using System.Collections;
using UnityEngine;

public class ArcaneFulcrumInstance : ObjectInstance
{
    #region Fields

    private GameObject _modelInstance;
    private ArcaneFulcrumEffect _activeEffect;
    private bool _isActive;

    #endregion
    #region Properties

    public override PlayerInstance Player
    {
        get { return null; }
        set { }
    }

    public override string ItemID
    {
        // For example, data with ID 3 gives ARCANE_FULCRUM_3.
        get { return string.Format("ARCANE_FULCRUM_{0}", Data.ID); }
    }

    public ArcaneFulcrumData Data { get; private set; }

    public NavNode Node { get; private set; }

    /// <summary>
    /// Setting the value also shows or hides the active effect once OnInitialized has found one.
    /// </summary>
    public bool IsActive
    {
        get { return _isActive; }
        private set
        {
            _isActive = value;

            if (_activeEffect != null)
                _activeEffect.SetActive(_isActive);
        }
    }

    #endregion
    #region Events

    public event Action<ArcaneFulcrumInstance, CreatureInstance> WizardEntered;

    #endregion
    #region Create

    /// <summary>
    /// Returns false without touching state when data, spawn or the spawn node is missing. A unit
    /// already on the node is handled at once, as if it had just entered.
    /// </summary>
    public bool Init(ArcaneFulcrumData data, SpawnInfo spawn)
    {
        if (data == null || spawn == null)
            return false;

        Node = spawn.GetSpawnNode();
        if (Node == null)
            return false;

        Data = data;
        IsActive = true;
        OnInitialized();

        if (Node.Unit != null)
            OnUnitEnter(Node.Unit);

        return true;
    }

    #endregion
    #region Network

    public override void Init(IOObjectInstance data)
    {
        base.Init(data);

        var io = (IOArcaneFulcrumInstance) data;

        Data = io.Data;
        Node = io.Node;
        IsActive = io.IsActive;

        // The elevator starts up when a wizard stands on the node, and down otherwise, including
        // when the node is empty.
        CreatureInstance creature = Node.Unit as CreatureInstance;

        Elevator elevator = GetComponentInChildren<Elevator>();
        if (elevator != null)
        {
            if (creature != null && creature.IsWizard)
            {
                elevator.StartState = Elevator.ElevatorState.Up;
                elevator.SetState(Elevator.ElevatorState.Up);
            }
            else
            {
                elevator.StartState = Elevator.ElevatorState.Down;
                elevator.SetState(Elevator.ElevatorState.Down);
            }
        }

        OnInitialized();
    }

    #endregion
    #region ArcaneFulcrumInstance

    /// <summary>
    /// Does nothing after the fulcrum is used, or for a null or killed unit. A wizard gets the
    /// entry sequence through RunCommand; any other creature or non-creature unit is killed.
    /// </summary>
    public void OnUnitEnter(UnitInstance unit)
    {
        if (!IsActive)
            return;

        if (unit == null || unit.State == UnitState.Killed)
            return;

        CreatureInstance creature = unit as CreatureInstance;
        if (creature != null)
        {
            if (creature.IsWizard)
            {
                GameInstance game = GameInstance.Current;
                if (game != null)
                    game.RunCommand(OnWizardEntered(creature), 0.0f, 0.0f);
            }
            else
            {
                creature.Kill();
            }
        }
        else
        {
            unit.Kill();
        }
    }

    /// <summary>
    /// Only creatures are told they left; other units are ignored.
    /// </summary>
    public void OnUnitLeft(UnitInstance unit)
    {
        CreatureInstance creature = unit as CreatureInstance;
        if (creature != null)
            creature.OnArcaneFulcrumLeft(this);
    }

    #endregion
    #region Private

    private void OnInitialized()
    {
        if (Data == null)
        {
            Debug.LogWarning("ArcaneFulcrumInstance::OnInitialized - data not set.");
            return;
        }

        if (Node == null)
        {
            Debug.LogWarning("ArcaneFulcrumInstance::OnInitialized - node not set.");
            return;
        }

        // The null check stops a second OnInitialized call from spawning another copy of the
        // model.
        if (_modelInstance == null && Data.ModelPrefab != null)
        {
            _modelInstance = Instantiate(Data.ModelPrefab, transform.position, Quaternion.identity) as GameObject;
            if (_modelInstance != null)
            {
                _modelInstance.transform.parent = transform;
            }
        }

        // Moving and parenting to the node makes the fulcrum follow it. The effect lookup runs
        // after the model is parented, so an effect inside the model prefab can be found.
        transform.position = Node.transform.position;
        transform.parent = Node.transform;
        _activeEffect = GetComponentInChildren<ArcaneFulcrumEffect>();
        Node.Type |= NavNodeType.ArcaneFulcrum;
        gameObject.name = "Arcane Fulcrum";
    }

    /// <summary>
    /// Timeline from the start of the command: effect at 0.5 s, model removed at 1.4 s, rewards at
    /// 1.65 s. For example, MaxPower 10 and a bonus of 3 give MaxPower 13 with power refilled to
    /// 13.
    /// </summary>
    private IEnumerator OnWizardEntered(CreatureInstance wizard)
    {
        yield return new WaitForSeconds(0.5f);

        // Show fancy effects
        if (Data.WizardEnterEffect != null)
            Instantiate(Data.WizardEnterEffect, _modelInstance.transform.position, Data.WizardEnterEffect.transform.rotation);

        yield return new WaitForSeconds(0.9f);

        // Hide avatar   
        Destroy(_modelInstance);

        yield return new WaitForSeconds(0.25f);

        // Apply power bonus
        PlayerInstance player = wizard.Player;
        player.MaxPower += wizard.Data.ArcaneFulcrumBonusPower;
        player.SetPower(player.MaxPower);

        // Remove hex if there is one
        wizard.Dispel(ActionType.Hex);

        wizard.AddGrandMagicAction();

        // Fulcrum has been used so destroy it
        IsActive = false;

        wizard.OnArcaneFulcrumEntered(this);

        if (WizardEntered != null)
            WizardEntered(this, wizard);

        Destroy(gameObject);
    }

    #endregion
    #region Destroy

    /// <summary>
    /// Clearing the ArcaneFulcrum bit with a mask leaves the node's other type flags untouched.
    /// </summary>
    public override void OnDestroy()
    {
        // Remove node flag
        if (Node != null)
            Node.Type &= ~(NavNodeType.ArcaneFulcrum);

        if (Node != null && Node.Unit != null)
            OnUnitLeft(Node.Unit);

        base.OnDestroy();
    }

    #endregion
}
