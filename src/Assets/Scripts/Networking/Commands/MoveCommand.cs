using System;
using System.Collections;

// Game command that triggers a creature to move.
public class MoveCommand : GameCommand
{
    // Creates a move command.
    public MoveCommand(CreatureInstance creature, NavNode node)
    {
        // The low 32 bits of the clock ticks seed the move. The seed is carried into the IO form,
        // so every run of this command reseeds Unity's generator with the same value.
        Seed = (int)DateTime.Now.Ticks;
        // creature must be non-null here, since its InstanceID is read.
        CreatureInstanceID = creature.InstanceID;
        Creature = creature;
        Node = node;
    }

    // Creates the move command from the serializable (transient) object version.
    public MoveCommand(IOMoveCommand io)
    {
        Seed = io.Seed;
        CreatureInstanceID = io.CreatureInstanceID;
        Creature = io.Creature;
        Node = io.Node;
    }

    // Returns the unique ID of the command.
    public override GameCommandType Type { get { return GameCommandType.Move; } }

    // Returns the ID of the random number generator seed.
    public int Seed { get; private set; }

    // Returns the ID of the creature instance.
    public int CreatureInstanceID { get; private set; }

    // Returns the creature instance.
    public CreatureInstance Creature { get; private set; }

    // Returns the node that the creature is trying to move to.
    public NavNode Node { get; private set; }

    // Runs the command
    public override IEnumerator Run()
    {
        // Check for null
        if (Creature == null || Node == null)
            yield break;

        // Initialize random number generator seed
        UnityEngine.Random.seed = Seed;

        // Perform move
        IEnumerator e = Creature.Move(Node);
        // Each step of Move is yielded through, so Run finishes only when the move does.
        while (e.MoveNext())
            yield return e.Current;
    }
}
