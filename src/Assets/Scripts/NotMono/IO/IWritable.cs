using System.IO;

// An IO object that can be written to a binary stream (see IOFile and Cloud).
public interface IWritable
{
	void Write(BinaryWriter writer);
}
