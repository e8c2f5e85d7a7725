/*
 * Base for every candidate AI move: subclasses check validity, score themselves through
 * CalculateWeight and carry the move out in Apply. Each action keeps its own AIWeight, filled by
 * scaling the active graph's per-type weights by a factor, and the action counts as a bad move
 * when forced or when its total weight is negative.
 */
using UnityEngine;

public abstract class AIAction
{
    public const float DICE_CHANCE = 1 / 6f;

    private AIWeight _weights;
    private bool _forceBadMove;

    protected AIAction(AIActionType type)
    {
        _weights = new AIWeight();

        Type = type;
    }

    public int TotalWeight
    {
        get { return _weights.TotalWeight; }
    }

    public int Cost { get; protected set; }
    public AIActionType Type { get; private set; }

    public bool IsPerformed { get; protected set; }
    public bool IsSuccessful { get; protected set; }

    public bool IsBadMove
    {
        // Setting IsBadMove to false only clears the forced flag; a negative total weight still
        // makes the move bad.
        get { return _forceBadMove || _weights.TotalWeight < 0; }
        set { _forceBadMove = value; }
    }

    public bool IsForcedBadMove
    {
        get { return _forceBadMove; }
    }

    public AIGraph Graph
    {
        get { return AIGraph.Active; }
    }

    public GameController GameController
    {
        get { return global::GameController.Current; }
    }

    public AIWeight Weights
    {
        get { return _weights; }
    }

    public void SetWeight(AIWeightType weight, float factor)
    {
        // Replaces the stored value, e.g. factor 0.5 with a graph weight of 10 stores 5.
        _weights.SetWeight(weight, Mathf.RoundToInt(factor * Graph.Weights.GetWeight(weight)));
    }

    public void AddWeight(AIWeightType weight, float factor)
    {
        var current = Weights.GetWeight(weight);
        // Unlike SetWeight this adds to what is stored, so repeated calls for several targets
        // accumulate.
        Weights.SetWeight(weight, current + Mathf.RoundToInt(factor * Graph.Weights.GetWeight(weight)));
    }

    public int GetWeight(AIWeightType weight)
    {
        return _weights.GetWeight(weight);
    }

    public abstract bool IsValid();
    public abstract void CalculateWeight();
    public abstract bool Apply();
}
