using System;
using System.IO;
using UnityEngine;

// Binary files of IO objects in Application.persistentDataPath.
public static class IOFile
{
	public static string GetPath(string filename)
	{
		return Path.Combine(Application.persistentDataPath, filename);
	}

	public static bool Exists(string filename)
	{
		return File.Exists(GetPath(filename));
	}

	// Returns the object read from the file, or null if the file is missing or can't be read.
	public static T Read<T>(string filename) where T : class, IReadable, new()
	{
		string path = GetPath(filename);
		if (!File.Exists(path))
		{
			return null;
		}

		try
		{
			using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
			{
				T io = new T();
				io.Read(reader);
				return io;
			}
		}
		catch (Exception e)
		{
			Debug.LogError("IOFile: failed reading " + path + ": " + e.Message);
			return null;
		}
	}

	// Writes the object to the file. Returns true on success.
	public static bool Write<T>(string filename, T io) where T : IWritable
	{
		string path = GetPath(filename);

		try
		{
			using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
			{
				io.Write(writer);
			}
			return true;
		}
		catch (Exception e)
		{
			Debug.LogError("IOFile: failed writing " + path + ": " + e.Message);
			return false;
		}
	}

	public static void Delete(string filename)
	{
		string path = GetPath(filename);
		if (File.Exists(path))
		{
			File.Delete(path);
		}
	}
}
