using System.IO;

// Base of the IO versions of the objects in a game (ObjectInstance): the instance ID and the owning player.
public abstract class IOObjectInstance
{
	private const ushort VERSION = 1;

	protected IOObjectInstance(ObjectInstance obj)
	{
		InstanceID = obj.InstanceID;
		PlayerID = obj.PlayerID;
		Player = obj.Player;
	}

	protected IOObjectInstance(IOObjectInstance other)
	{
		InstanceID = other.InstanceID;
		PlayerID = other.PlayerID;
		Player = other.Player;
	}

	protected IOObjectInstance(BinaryReader reader)
	{
		ushort version = reader.ReadUInt16();
		InstanceID = reader.ReadInt32();
		PlayerID = reader.ReadInt32();
	}

	public int InstanceID { get; private set; }

	public int PlayerID { get; private set; }

	public PlayerInstance Player { get; private set; }

	public virtual void Write(BinaryWriter writer)
	{
		writer.Write(VERSION);
		writer.Write(InstanceID);
		writer.Write(PlayerID);
	}

	public virtual void Init(GameInstance game)
	{
		Player = game.GetPlayer(PlayerID);
	}
}
