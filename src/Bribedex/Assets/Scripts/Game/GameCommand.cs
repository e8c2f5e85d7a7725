using System.Collections;

// A step of the game that GameInstance queues and runs one after another (and keeps for playback).
public abstract class GameCommand
{
	// Returns the kind of the command.
	public abstract GameCommandType Type { get; }

	// Seconds to wait before the command runs.
	public float StartWait { get; set; }

	// Seconds to wait after the command has run.
	public float EndWait { get; set; }

	// Runs the command.
	public abstract IEnumerator Run();

	// Creates the command from its serializable (transient) version, null for a kind that is not played back.
	public static GameCommand Create(IOGameCommand io)
	{
		IOMoveCommand move = io as IOMoveCommand;
		if (move != null)
			return new MoveCommand(move);

		IOPerformActionCommand performAction = io as IOPerformActionCommand;
		if (performAction != null)
			return new PerformActionCommand(performAction);

		IOSpecificCommand specific = io as IOSpecificCommand;
		if (specific != null)
			return new SpecificCommand(specific);

		return null;
	}
}
