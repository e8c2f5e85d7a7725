using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Base behavior class for a player in the game.
public class PlayerInstance : MonoBehaviour
{
    // Internal variables
    private int _power = 0;
    /// <summary>
    /// The enemy is looked up lazily and cached. A null lookup is not cached, so it is retried on
    /// the next access.
    /// </summary>
    private PlayerInstance _enemyPlayer = null;

    // Called when the player's power changes
    public event Action<PlayerInstance, int> PowerChanged;

    // Returns the data bound to the player instance.
    public PlayerData Data { get; private set; }
    
    // Returns the unique ID of the player instance.
    public int ID { get { return Data.PlayerID; } }

    // Returns the maximum amount of power that the player can use.
    public int MaxPower { get; set; }

    // Returns or sets the amount of power the player can use.
    public int Power { get { return _power; } set { _power = Mathf.Clamp(value, 0, MaxPower); } }

    // Returns the amount of gold the player has.
    public int Gold { get { return IsLocalHuman ? Game.Inventory.Gold : 0; } }

    // Returns the amount of warpstones the player has.
    public int Warpstones { get { return IsLocalHuman ? Game.Inventory.Warpstones : 0; } }

    // Returns or sets the direction that is considered forward by the player. This is used in AI decisioning.
    public NavLocalDirection ForwardDirection { get; set; }

    // Returns the forward rotation for the player. This is used to properly orient content facing the player.
    public Quaternion ForwardRotation { get { return ForwardDirection.ToRotation(); } }

    // Returns true if the player is the local player.
    public bool IsLocal { get { return Network.CurrentMatch != null ? Network.CurrentMatch.LocalPlayerID == ID : true; } }

    // Returns true if the player is a human player
    public virtual bool IsHuman { get { return true; } }

    // Returns true if the player is AI, false otherwise.
    public bool IsAI { get { return !IsHuman; } }

    // Returns true if the player is a local human player.
    public bool IsLocalHuman { get { return IsLocal && IsHuman; } }

    // Returns true if the player is in control.
    public bool IsCurrentTurn { get { return GameInstance.Current.CurrentPlayer == this; } }

    // Returns the player's outcome at the end of the match.
    public GameMatchOutcome MatchOutcome { get; set; }

    // Returns the list of creatures that are controlled by the player.
    public List<CreatureInstance> Creatures { get { return GameInstance.Current.GetCreatures(this); } }

    // Returns the list of monsters that are controlled by the player.
    public List<CreatureInstance> Monsters { get { return GameInstance.Current.GetMonsters(this); } }

    // Returns the list of wizards that are controlled by the player.
    public List<CreatureInstance> Wizards { get { return GameInstance.Current.GetWizards(this); } }

    // Returns the list of active creatures that are controlled by the player.
    public List<CreatureInstance> ActiveCreatures { get { return Creatures.Where(c => c.Hitpoints > 0).ToList(); } }

    // Returns the list of active monsters that are controlled by the player.
    public List<CreatureInstance> ActiveMonsters { get { return Monsters.Where(c => c.Hitpoints > 0).ToList(); } }

    // Returns the list of active wizards that are controlled by the player.
    public List<CreatureInstance> ActiveWizards { get { return Wizards.Where(c => c.Hitpoints > 0).ToList(); } }

    // Returns true if the player can move with any living creature.
    public bool HasMovesLeft { get { return ActiveCreatures.Any(c => c.CanAct); } }

    // Returns the statistics associated with the player.
    public PlayerStats Stats { get { return GameInstance.Current.Stats.GetStats(this); } }

    // Returns true if the player has or is performing an action
    public bool HasPerformedAction { get { return Power != MaxPower || ActiveCreatures.Any(c => c.HasMoved); } }

    // Returns the enemy player.
    public PlayerInstance EnemyPlayer { get { if (_enemyPlayer == null && GameInstance.Current != null) _enemyPlayer = GameInstance.Current.GetEnemyPlayer(this); return _enemyPlayer; } }

    // Initializes the player.
    public bool Init(PlayerData data, int power)
    {
        // Validate
        if (data == null)
            return false;

        // Set initial values
        Data = data;
        // MaxPower must be set before Power, because the Power setter clamps to 0..MaxPower.
        // Reversed, Power would clamp to the old MaxPower.
        MaxPower = power;
        // Assigning Power directly raises no PowerChanged event during init.
        Power = MaxPower;

        // Valid
        return true;
    }

    // Initializes the player from the transient object
    public void Init(IOPlayerInstance ioPlayer)
    {
        // Set initial values
        Data = ioPlayer.Data;
        // The IO form holds the outcome as an int.
        MatchOutcome = (GameMatchOutcome)ioPlayer.MatchOutcome;
        // The same order rule applies: if io.Power exceeds MaxPower it is clamped. For example,
        // MaxPower 5 and Power 7 give 5, and Validate then reports a mismatch.
        MaxPower = ioPlayer.MaxPower;
        Power = ioPlayer.Power;
    }

    // Returns true if the player instance is not out of sync.
    public bool Validate(IOPlayerInstance ioPlayer)
    {
        // Validate IDs
        if (ID != ioPlayer.ID)
            return false;
        // The outcome is compared as an int, matching the IO form.
        if ((int)MatchOutcome != ioPlayer.MatchOutcome)
            return false;

        // Validate match values
        if (MaxPower != ioPlayer.MaxPower)
            return false;
        // The Power compared here is the already clamped value.
        if (Power != ioPlayer.Power)
            return false;

        // Valid
        return true;
    }

    // Sets the player's current power.
    public void SetPower(int value)
    {
        // Store previous value
        int prev = Power;

        // Set power
        Power = value;

        // Trigger event
        if (prev != Power)
            OnPowerChanged();
    }

    // Uses power and returns true if the player has enough power, false otherwise.
    public bool UsePower(int amount)
    {
        // Check if we have enough power
        if(Power >= amount)
        {
            // For example, Power 3 with amount 3 leaves 0 and returns true, while amount 4 returns
            // false and leaves Power unchanged.
            SetPower(Power - amount);
            return true;
        }

        // On failure, power is untouched and no event fires.
        return false;
    }

    // Adds power to the player. The amount is capped at the player's max power.
    public void AddPower(int amount)
    {
        // The result is clamped to 0..MaxPower, and the event fires only on a real change. For
        // example, Power 4, MaxPower 5, adding 3 gives 5.
        SetPower(Power + amount);
    }

    // Uses the currency and returns true if there was enough currency, false otherwise.
    public bool UseCurrency(int amount, CurrencyType currency)
    {
        // Handle currency type
        switch (currency)
        {
            // Gold and warpstones are tracked only for the local human, so spending always
            // succeeds for other players. Their Gold reads 0.
            case CurrencyType.Gold:        return !IsLocalHuman || Game.Inventory.UseGold(amount);
            case CurrencyType.Warpstone:   return !IsLocalHuman || Game.Inventory.UseWarpstones(amount);
            // Spending power goes through SetPower, so PowerChanged fires when the value changes.
            case CurrencyType.Power:       return UsePower(amount);
        }
        
        // Not handled
        return false;
    }

    // Called when the player's turn starts
    public virtual void OnTurnStarted()
    {
        // Reset power
        SetPower(MaxPower);

        // Reset moves for all creatures
        foreach (CreatureInstance creature in Creatures)
            creature.OnPlayerTurnStarted();
    }

    // Called when the player's turn ends
    public virtual void OnTurnEnded()
    {
        // Reset moves for all creatures
        foreach (CreatureInstance creature in Creatures)
            creature.OnPlayerTurnEnded();

        // Reset power
        SetPower(MaxPower);
    }

    // Called when the arena is completed
    public void OnArenaCompleted()
    {
        // Notify all wizards
        foreach (CreatureInstance wizard in Wizards)
            wizard.OnArenaCompleted();
    }

    // Called when the player's power changes
    private void OnPowerChanged() { if (PowerChanged != null) PowerChanged(this, Power); }

    // Add player instance to game
    public virtual void Start() { GameInstance.Current.Add(this); }

    // Called when the player is about to be destroyed
    public void OnDestroy() { if (GameInstance.Current != null) GameInstance.Current.Remove(this); }
}
