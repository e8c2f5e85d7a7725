/*
 * Stores an arcane fulcrum definition as just its ID, with copy and binary read and write. Version
 * 1 streams carried one more byte after the ID, which the reader skips.
 */
using System.IO;

public class IOArcaneFulcrumData
{
	private const ushort VERSION = 2;
	
	public IOArcaneFulcrumData(ArcaneFulcrumData data)
 	{
 		ID = data.ID;
 	}
 	
 	public IOArcaneFulcrumData(IOArcaneFulcrumData other)
 	{
 		ID = other.ID;
 	}

 	public IOArcaneFulcrumData(BinaryReader reader)
 	{
 		ushort version = reader.ReadUInt16();
 		ID = reader.ReadInt32();
 		if (version == 1) // Removed in v2
 		{
			reader.ReadByte();
  		}
 	}

	public int ID { get; private set;}

	public void Write(BinaryWriter writer)
 	{
 		writer.Write(VERSION);
 		writer.Write(ID);
 	}
 	
 	public void Init(GameData data)
 	{
 	}
}
