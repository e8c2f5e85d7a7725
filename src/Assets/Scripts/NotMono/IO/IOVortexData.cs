/*
 * Binary form of vortex data. The action is stored as an ID and turned back into an ActionData by
 * Init, while the effect is serialized through its own IOActionEffectData.
 */
using System.IO;

public class IOVortexData
{
	private const ushort VERSION = 1;

	public IOVortexData(VortexData data)
	{
		Action = data.Action;
		// The ID is taken from the resolved action, so data.Action must be set here.
		ActionDataID = Action.ID;
		StartDirection = (byte) data.StartDirection;
		Strength = (byte) data.Strength;
		Effect = new IOActionEffectData(data.Effect);
	}

	public IOVortexData(IOVortexData other)
	{
		Action = other.Action;
		ActionDataID = other.ActionDataID;
		StartDirection = other.StartDirection;
		Strength = other.Strength;
		// The effect is copied, while Action keeps the same reference as other.
		Effect = new IOActionEffectData(other.Effect);
	}

	public IOVortexData(BinaryReader reader)
	{
		ushort version = reader.ReadUInt16();
		ActionDataID = reader.ReadInt32();
		StartDirection = reader.ReadByte();
		Strength = reader.ReadByte();
		// An object read this way has no Action until Init runs with the GameData.
		Effect = new IOActionEffectData(reader);
	}

	public int ActionDataID { get; private set; }

	public byte StartDirection { get; private set; }

	public byte Strength { get; private set; }

	public IOActionEffectData Effect { get; private set; }

	public ActionData Action { get; private set; }

	public void Write(BinaryWriter writer)
	{
		writer.Write(VERSION);
		writer.Write(ActionDataID);
		writer.Write(StartDirection);
		writer.Write(Strength);
		Effect.Write(writer);
	}

	public void Init(GameData data)
	{
		Action = data.GetAction(ActionDataID);
		Effect.Init(data);
	}
}
