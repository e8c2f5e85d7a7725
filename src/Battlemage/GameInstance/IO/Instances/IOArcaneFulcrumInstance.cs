/*
 * A serializable record of a placed arcane fulcrum, layered on IOObjectInstance: its definition
 * ID, the navigation node it sits on and whether it is active. The base block is written or read
 * before this class's version and fields. Init resolves the definition and the node from their
 * IDs.
 */
using System.IO;

public class IOArcaneFulcrumInstance: IOObjectInstance
{
	private const ushort VERSION = 1;

	public IOArcaneFulcrumInstance(ArcaneFulcrumInstance arcaneFulcrum): base(arcaneFulcrum)
	{
		Data = arcaneFulcrum.Data;
		DataID = arcaneFulcrum.Data.ID;
 		Node = arcaneFulcrum.Node;
		// The live fulcrum must have its Node set, because its Id is read directly.
		NodeID = arcaneFulcrum.Node.Id;
		IsActive = arcaneFulcrum.IsActive;
	}
	
	public IOArcaneFulcrumInstance(IOArcaneFulcrumInstance other): base(other)
	{
		Data = other.Data;
		DataID = other.DataID;
 		Node = other.Node;
		NodeID = other.NodeID;
		IsActive = other.IsActive;
	}
	
 	public IOArcaneFulcrumInstance(BinaryReader reader): base(reader)
	{
		ushort version = reader.ReadUInt16();
		DataID = reader.ReadInt32();
		NodeID = reader.ReadInt32();
		IsActive = reader.ReadBoolean();
	}
	
 	public int DataID { get; private set;}
 	public int NodeID { get; private set;}
 	public bool IsActive{ get; private set;}

 	public ArcaneFulcrumData Data { get; private set;}
	public NavNode Node { get; private set; }	

	public override void Write(BinaryWriter writer)
 	{
 		base.Write(writer);
 		writer.Write(VERSION);
		writer.Write(DataID);
		writer.Write(NodeID);
		writer.Write(IsActive);
 	}
 	
 	public override void Init(GameInstance game)
 	{
 		base.Init(game);

 		// Data and Node stay null after reading from a stream until this runs.
 		Data = game.Data.GetArcaneFulcrum(DataID);
 		Node = game.GetNavNode(NodeID);
 	}
}
