/*
 * Serializes a passive action instance, storing its action as an instance ID and its triggers and
 * target as an int and a byte. After reading, Init(GameInstance) turns the ID back into the
 * ActionInstance.
 */
using System.IO;

public class IOPassiveActionInstance : IOObjectInstance
{
	private const ushort VERSION = 1;

	public IOPassiveActionInstance(PassiveActionInstance passiveAction) : base(passiveAction)
	{
		Action = passiveAction.Action;
		// A passive action with no action is saved with ID 0.
		ActionInstanceID = passiveAction.Action != null ? passiveAction.Action.InstanceID : 0;
		Triggers = (int)passiveAction.Triggers;
		Target = (byte)passiveAction.Target;
	}

	public IOPassiveActionInstance(IOPassiveActionInstance other) : base(other)
	{
		Action = other.Action;
		ActionInstanceID = other.ActionInstanceID;
		Triggers = other.Triggers;
		Target = other.Target;
	}

	public IOPassiveActionInstance(BinaryReader reader) : base(reader)
	{
		ushort version = reader.ReadUInt16();
		ActionInstanceID = reader.ReadInt32();
		Triggers = reader.ReadInt32();
		// Triggers and Target hold the raw numbers of the instance's triggers and target, read in
		// the same order Write emits them.
		Target = reader.ReadByte();
	}

	// Instance ID of the action performed when triggered (owned by the creature with the passive action)
	public int ActionInstanceID { get; private set; }
	public int Triggers { get; private set; }
	public byte Target { get; private set; }

	public ActionInstance Action { get; private set; }

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(VERSION);
		writer.Write(ActionInstanceID);
		writer.Write(Triggers);
		writer.Write(Target);
	}

	public override void Init(GameInstance game)
	{
		base.Init(game);
		Action = game.GetAction(ActionInstanceID);
	}
}
