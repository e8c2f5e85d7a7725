using System.IO;

// Base of the IO versions of game commands. Write starts with the command type, which Create(BinaryReader) reads first.
public abstract class IOGameCommand
{
	private const ushort VERSION = 1;

	public enum eGameCommand : byte
	{
		Move = 1,
		PerformAction = 2,
		Specific = 3,
	}

	protected IOGameCommand(GameCommand command)
	{
	}

	protected IOGameCommand(IOGameCommand other)
	{
	}

	protected IOGameCommand(BinaryReader reader)
	{
		ushort version = reader.ReadUInt16();
	}

	public abstract byte Type { get; }

	public virtual void Write(BinaryWriter writer)
	{
		writer.Write(Type);
		writer.Write(VERSION);
	}

	public virtual void Init(GameInstance game)
	{
	}

	// Returns the IO version of the command, or null for commands that are not saved (group moves, generic commands).
	public static IOGameCommand Create(GameCommand command)
	{
		if (command == null)
		{
			return null;
		}

		switch (command.Type)
		{
			case GameCommandType.Move:
				return new IOMoveCommand((MoveCommand) command);
			case GameCommandType.PerformAction:
				return new IOPerformActionCommand((PerformActionCommand) command);
			case GameCommandType.Specific:
				return new IOSpecificCommand((SpecificCommand) command);
			default:
				return null;
		}
	}

	public static IOGameCommand Create(BinaryReader reader)
	{
		switch ((eGameCommand) reader.ReadByte())
		{
			case eGameCommand.Move:
				return new IOMoveCommand(reader);
			case eGameCommand.PerformAction:
				return new IOPerformActionCommand(reader);
			case eGameCommand.Specific:
				return new IOSpecificCommand(reader);
			default:
				return null;
		}
	}

	public static IOGameCommand Copy(IOGameCommand other)
	{
		switch ((eGameCommand) other.Type)
		{
			case eGameCommand.Move:
				return new IOMoveCommand((IOMoveCommand) other);
			case eGameCommand.PerformAction:
				return new IOPerformActionCommand((IOPerformActionCommand) other);
			case eGameCommand.Specific:
				return new IOSpecificCommand((IOSpecificCommand) other);
			default:
				return null;
		}
	}
}
