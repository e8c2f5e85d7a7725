using System.IO;

// An IO object that can be read back from a binary stream (see IOFile and Cloud).
public interface IReadable
{
	void Read(BinaryReader reader);
}
