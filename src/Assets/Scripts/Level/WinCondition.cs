/*
 * A level win condition for one player, checked by Evaluate against a GameInstance and cached in
 * IsCompleted. The kill types look at the opposing player. KillCreature matches creatures by spawn
 * ID. OccupyTile asks whether this player's wizard stands on a target node. Survival compares the
 * round count and ArcaneFulcrum needs every fulcrum inactive. Serialization drops lists the type
 * does not use, OnEnable strips zero IDs and null nodes, and Init restores state from an
 * IOWinCondition.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//! Condition for the player to win the level
public class WinCondition : MonoBehaviour, ISerializationCallbackReceiver
{
    /// <summary>
    /// Init casts io.Type straight to this enum, so the numbers must match the saved values.
    /// </summary>
    public enum WinConditionType
    {
        KillWizard = 0,
        KillEverything = 1,
        KillCreature = 2,
        OccupyTile = 3,
        Survival = 4,
        ArcaneFulcrum = 5
    }

    [SerializeField]
    private int _playerID;

    [SerializeField]
    private WinConditionType _type;

    [SerializeField]
    private List<int> _spawnIDs = new List<int>();

    [SerializeField]
    private List<NavNode> _occupyNodes = new List<NavNode>();

    /// <summary>
    /// Read only by the Survival check, as the round to reach.
    /// </summary>
    [SerializeField]
    private int _value;

    public WinConditionGroup Group { get { return GetComponentInParent<WinConditionGroup>(); } }

    public int PlayerID { get { return _playerID; } }

    public WinConditionType Type { get { return _type; } }

    public List<int> SpawnIDs { get { return _spawnIDs; } }

    public List<NavNode> OccupyNodes { get { return _occupyNodes; } }

    public int Value { get { return _value; } }

    /// <summary>
    /// Written by Evaluate and Init; it keeps its last value until Evaluate runs again.
    /// </summary>
    public bool IsCompleted { get; private set; }

    public void Init(IOWinCondition io)
    {
        _playerID = io.PlayerID;
        _type = (WinConditionType)io.Type;
        _spawnIDs = new List<int>(io.SpawnIDs);
        _occupyNodes = new List<NavNode>(io.OccupyNodes);
        _value = io.Value;
        IsCompleted = io.IsCompleted;
    }

    /// <summary>
    /// A type with no case leaves IsCompleted as it was.
    /// </summary>
    public bool Evaluate(GameInstance game)
    {
        switch (Type) {
            case WinConditionType.KillWizard:
                IsCompleted = IsKillWizardComplete(game);
                break;
            case WinConditionType.KillEverything:
                IsCompleted = IsKillEverythingComplete(game);
                break;
            case WinConditionType.KillCreature:
                IsCompleted = IsKillCreatureComplete(game);
                break;
            case WinConditionType.OccupyTile:
                IsCompleted = IsOccupyTileComplete(game);
                break;
            case WinConditionType.Survival:
                IsCompleted = IsSurvivalComplete(game);
                break;
            case WinConditionType.ArcaneFulcrum:
                IsCompleted = IsDeactivateArcaneFulcrumsComplete(game);
                break;
        }
        return IsCompleted;
    }

    /// <summary>
    /// The opponent is player 2 when PlayerID is 1, and player 1 for any other ID. Transformed
    /// wizards are checked only once all regular wizards are dead or absent. E.g. a killed wizard
    /// with a living transformed form still returns false.
    /// </summary>
    private bool IsKillWizardComplete(GameInstance game)
    {
        var playerID = PlayerID == 1 ? 2 : 1;
        var player = game.GetPlayer(playerID);
        var wizards = game.GetWizards(player);
        if (wizards.Count == 0 || wizards.All(w => w.State == UnitState.Killed)) {
            wizards = game.GetTransformedWizards(player);
            return wizards.Count == 0 || wizards.All(w => w.State == UnitState.Killed);
        }
        return false;
    }

    /// <summary>
    /// Also true when the opponent has no creatures at all.
    /// </summary>
    private bool IsKillEverythingComplete(GameInstance game)
    {
        var playerID = PlayerID == 1 ? 2 : 1;
        var player = game.GetPlayer(playerID);
        var creatures = game.GetCreatures(player);
        return creatures.Count == 0 || creatures.All(w => w.State == UnitState.Killed);
    }

    /// <summary>
    /// Matches creatures of both players by SpawnID; if none match, e.g. an empty ID list, the
    /// condition counts as met.
    /// </summary>
    private bool IsKillCreatureComplete(GameInstance game)
    {
        var creatures = game.Creatures.Where(c => _spawnIDs.Contains(c.SpawnID)).ToList();
        return creatures.Count == 0 || creatures.All(c => c.State == UnitState.Killed);
    }

    /// <summary>
    /// All is true on an empty sequence, so a level with no fulcrums completes at once.
    /// </summary>
    private bool IsDeactivateArcaneFulcrumsComplete(GameInstance game)
    {
        return game.ArcaneFulcrums.All(af => !af.IsActive);
    }

    private bool IsOccupyTileComplete(GameInstance game)
    {
        //must make sure players aren't moving or will make the level look like it was just completed but the player just doesn't see it
        if (game.Player1.ActiveCreatures.Any(c => c.State == UnitState.Moving) || game.Player2.ActiveCreatures.Any(c => c.State == UnitState.Moving)) {
            return false;
        }

        // One occupied node is enough; the wizard must belong to this condition's player.
        foreach (var n in OccupyNodes) {
            var c = n.Creature;
            if (c != null && c.PlayerID == PlayerID && c.IsWizard) {
                return true;
            }
        }

        return false;
    }

    private bool IsSurvivalComplete(GameInstance game)
    {
        // E.g. with Value 10, this is true from round 10 onward.
        return game.CurrentRound >= Value;
    }

    /// <summary>
    /// KillCreature keeps only the spawn IDs and OccupyTile only the nodes. Survival and
    /// ArcaneFulcrum keep both lists, because they have no case here.
    /// </summary>
    public void OnBeforeSerialize()
    {
        switch (Type) {
            case WinConditionType.KillWizard:
            case WinConditionType.KillEverything:
                _spawnIDs = null;
                _occupyNodes = null;
                break;
            case WinConditionType.KillCreature:
                _occupyNodes = null;
                break;
            case WinConditionType.OccupyTile:
                _spawnIDs = null;
                break;
        }
    }

    public void OnAfterDeserialize()
    {
    }

    /// <summary>
    /// The null checks are needed because OnBeforeSerialize may have nulled either list; ID 0 and
    /// null nodes are removed as empty entries.
    /// </summary>
    public void OnEnable()
    {
        if (_spawnIDs != null) {
            _spawnIDs.RemoveAll(id => id == 0);
        }
        if (_occupyNodes != null) {
            _occupyNodes.RemoveAll(n => n == null);
        }
    }

    /// <summary>
    /// Only OccupyTile conditions draw anything: two nested yellow wire cubes, 0.75 and 0.7 wide,
    /// on each target node.
    /// </summary>
    public void OnDrawGizmos()
    {
        if (Type != WinConditionType.OccupyTile || OccupyNodes == null || OccupyNodes.Count == 0) {
            return;
        }

        Gizmos.color = Color.yellow;
        foreach (var n in OccupyNodes) {
            if (n == null) {
                continue;
            }

            Gizmos.DrawWireCube(n.transform.position, Vector3.one * 0.75f);
            Gizmos.DrawWireCube(n.transform.position, Vector3.one * 0.7f);
        }
    }

}
