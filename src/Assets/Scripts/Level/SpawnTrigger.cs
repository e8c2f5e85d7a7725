/*
 * A component that fires when a human player's creature follows a path crossing one of its trigger
 * nodes. Each firing records the path's end node and the creature's speed as the target. The
 * trigger can fire at most _maxActivations times. From Trigger until SetApplied the trigger is
 * pending: the two counters differ and further Trigger calls are refused. Init restores the whole
 * state from an IOSpawnTrigger. CreatureGroup holds candidate creatures, one of which is picked at
 * random with equal odds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//! Trigger spawns
public class SpawnTrigger : MonoBehaviour
{
    [System.Serializable]
    public class CreatureGroup
    {
        [SerializeField]
        private List<CreatureData> _creatures;

        public CreatureGroup()
        {
            _creatures = new List<CreatureData>();
        }

        public List<CreatureData> Creatures { get { return _creatures; } }

        public void AddCreature(CreatureData creature)
        {
            _creatures.Add(creature);
        }

        public void RemoveCreature(int index)
        {
            _creatures.RemoveAt(index);
        }

        /// <summary>
        /// Splits 0 to 100 into equal shares and returns the creature whose share contains the
        /// roll. E.g. four creatures give shares of 25; a roll of 60 is first at or below 75, so
        /// index 2 is returned.
        /// </summary>
        public CreatureData GetCreature()
        {
            if (_creatures.Count == 0) {
                return null;
            }

            if (_creatures.Count == 1) {
                return _creatures[0];
            }

            var weightPerCreature = 100f / _creatures.Count;
            var r = Random.Range(0f, 100f);
            for (int i = 0; i < _creatures.Count; ++i) {
                if (r <= weightPerCreature * (i + 1)) {
                    return _creatures[i];
                }
            }

            return null;
        }
    }

    public const int FIRST_ID = 100;

    [SerializeField]
    private int _id;

    [SerializeField]
    private int _maxActivations = 1;

    [SerializeField]
    private List<CreatureGroup> _groups = new List<CreatureGroup>();

    [SerializeField]
    private List<NavNode> _nodes;

    /// <summary>
    /// _triggerCount counts firings and _applyCount the firings acknowledged by SetApplied;
    /// IsTriggered is true while they differ.
    /// </summary>
    private int _triggerCount;
    private int _applyCount;

    /// <summary>
    /// Set by Trigger and cleared by SetApplied.
    /// </summary>
    private NavNode _targetNode;
    private int _targetRange;

    public int ID { get { return _id; } }

    public List<NavNode> Nodes { get { return _nodes; } }

    public List<CreatureGroup> Groups { get { return _groups; } }

    public int MaxActivations { get { return _maxActivations; } }

    public int TriggerCount { get { return _triggerCount; } }
    public int ApplyCount { get { return _applyCount; } }

    public NavNode TargetNode { get { return _targetNode; } }
    public int TargetRange { get { return _targetRange; } }

    public bool IsTriggered { get { return _triggerCount != _applyCount; } }

    /// <summary>
    /// Overwrites every field, counters included, so a trigger saved while pending is still pending
    /// after loading. Each inner collection of data.Creatures becomes one CreatureGroup.
    /// </summary>
    public void Init(IOSpawnTrigger data)
    {
        _maxActivations = data.MaxActivations;
        _id = data.ID;
        _triggerCount = data.TriggerCount;
        _applyCount = data.ApplyCount;
        _targetNode = data.TargetNode;
        _targetRange = data.TargetRange;
        _nodes = new List<NavNode>(data.TriggerNodes);
        _groups = new List<CreatureGroup>();
        foreach (var creatures in data.Creatures) {
            var group = new CreatureGroup();
            foreach (var creature in creatures) {
                group.AddCreature(creature);
            }
            _groups.Add(group);
        }
    }

    /// <summary>
    /// Checks run in order: pending or used up, AI-owned creature, game mode other than Campaign or
    /// Skirmish. The last check refuses while player 2 still has an active creature tagged with
    /// this trigger's ID. E.g. with _maxActivations 1, the first crossing returns true, later calls
    /// fail while pending, and after SetApplied 1 &gt;= 1 blocks it for good.
    /// </summary>
    public bool Trigger(CreatureInstance creature, List<NavNode> path)
    {
        var game = GameInstance.Current;

        if (IsTriggered || _triggerCount >= _maxActivations) {
            return false;
        }

        if (creature.Player.IsAI) {
            return false;
        }

        if (game.GameMode != GameMode.Campaign && game.GameMode != GameMode.Skirmish) {
            return false;
        }

        if (game.Player2.ActiveCreatures.Any(c => c.TriggerID == this.ID)) {
            return false;
        }

        foreach (var n in path) {
            if (_nodes.Contains(n)) {
                // The target is the end of the path, not the trigger node that was crossed.
                _targetNode = path[path.Count - 1];
                _targetRange = creature.Speed;
                _triggerCount++;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Syncing the counters ends the pending state so Trigger can fire again if activations remain.
    /// </summary>
    public void SetApplied()
    {
        _applyCount = _triggerCount;
        _targetNode = null;
        _targetRange = 0;
    }

    public void OnDrawGizmosSelected()
    {
        if (_nodes == null || _nodes.Count == 0) {
            return;
        }

        // Seeding with the ID gives each trigger the same gizmo color on every redraw.
        Random.seed = this.ID;
        Gizmos.color = new Color32((byte)Random.Range(0, 256), (byte)Random.Range(0, 256), (byte)Random.Range(0, 256), 255);
        foreach (var n in _nodes) {
            var p = n.transform.position;
            // Each node gets two 1x1 squares, one at node height and one 0.5 above it, outlining a
            // box.
            var p1 = new Vector3(p.x - 0.5f, p.y, p.z - 0.5f);
            var p2 = new Vector3(p.x - 0.5f, p.y, p.z + 0.5f);
            var p3 = new Vector3(p.x + 0.5f, p.y, p.z + 0.5f);
            var p4 = new Vector3(p.x + 0.5f, p.y, p.z - 0.5f);

            Gizmos.DrawLine(p1, p2);
            Gizmos.DrawLine(p2, p3);
            Gizmos.DrawLine(p3, p4);
            Gizmos.DrawLine(p4, p1);

            p1 += Vector3.up * 0.5f;
            p2 += Vector3.up * 0.5f;
            p3 += Vector3.up * 0.5f;
            p4 += Vector3.up * 0.5f;

            Gizmos.DrawLine(p1, p2);
            Gizmos.DrawLine(p2, p3);
            Gizmos.DrawLine(p3, p4);
            Gizmos.DrawLine(p4, p1);
        }
    }
}
