/*
 * Binary save models for game stats, inventory items and level objects. Each class can be built
 * from its live game object, read from a BinaryReader, and in some cases copied from another
 * model. Write emits a ushort version and then the fields in the exact order the reader
 * constructor consumes them. Level object instances store only IDs on disk and turn them back into
 * data and navigation node references in Init, so Init must run after reading and before those
 * references are used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

#region GameInstance

public class IOGameStats
{
  private const ushort VERSION = 1;
  public IOGameStats(GameStats stats)
  {
    PlayersStats = new List<IOPlayerStats>();
    foreach(PlayerStats playerStats in stats.PlayersStats)
    {
      IOPlayerStats IOStats = new IOPlayerStats(playerStats);
      PlayersStats.Add(IOStats);
    }
  }
  public IOGameStats(IOGameStats other)
  {
    // Shallow copy: the new list holds the same IOPlayerStats objects as other, so a change to one
    // entry shows up in both models.
    PlayersStats = new List<IOPlayerStats>(other.PlayersStats);
  }
  public IOGameStats(BinaryReader reader)
  {
    ushort version = reader.ReadUInt16();

    PlayersStats = new List<IOPlayerStats>();
    // The int count that Write puts first drives the loop, and a count of zero yields an empty
    // list.
    for(int i = reader.ReadInt32(); i > 0; --i)
    {
      IOPlayerStats playerStats = new IOPlayerStats(reader);
      PlayersStats.Add(playerStats);
    }
  }

  public List<IOPlayerStats> PlayersStats { get; private set; }

  public void Write(BinaryWriter writer)
  {
    writer.Write(VERSION);

    // The count is written as a full int, matching the ReadInt32 in the reader constructor.
    writer.Write(PlayersStats.Count);
    foreach(IOPlayerStats playerStats in PlayersStats)
    {
      playerStats.Write(writer);
    }
  }
}

#endregion

#region Inventory

public abstract class IOInventoryItem
{
  private const ushort VERSION = 2;
  protected IOInventoryItem(InventoryItem item)
  {
    InventoryID = item.InventoryID;
    IsLoot = item.IsLoot;
  }
  protected IOInventoryItem(BinaryReader reader)
  {
    ushort version = reader.ReadUInt16();

    InventoryID = reader.ReadInt32();
    // Version 1 streams lack the loot flag, so IsLoot stays false for them.
    if(version >= 2)
    {
      IsLoot = reader.ReadBoolean();
    }
  }

  public int InventoryID { get; private set; }
  public bool IsLoot { get; private set; }

  /// <summary>
  /// This always writes version 2 including the loot flag, so a record written here always carries
  /// both fields.
  /// </summary>
  public virtual void Write(BinaryWriter writer)
  {
    writer.Write(VERSION);

    writer.Write(InventoryID);
    writer.Write(IsLoot);
  }

  /// <summary>
  /// Empty by default; overrides can resolve stored references once game data is available.
  /// </summary>
  public virtual void Init(GameData data)
  {

  }
  public virtual void Init()
  {

  }
}

#endregion

#region Level Object

public class IOLevelObjectData
{
  private const ushort VERSION = 1;
  public IOLevelObjectData(LevelObjectData data)
  {
    ID = data.ID;
  }
  public IOLevelObjectData(IOLevelObjectData other)
  {
    ID = other.ID;
  }
  public IOLevelObjectData(BinaryReader reader)
  {
    ushort version = reader.ReadUInt16();

    ID = reader.ReadInt32();
  }

  public int ID { get; private set; }

  public void Write(BinaryWriter writer)
  {
    writer.Write(VERSION);

    writer.Write(ID);
  }

  // Nothing to do here really, kinda useless IO Models
  public void Init(GameData data)
  {

  }
}

public class IOLevelObjectInstance : IOObjectInstance
{
  private const ushort VERSION = 2;
  public IOLevelObjectInstance(LevelObjectInstance levelObject)
    : base(levelObject)
  {
    // Keeps both the live references and their IDs; only the IDs are written, and Init restores
    // the references after reading.
    Data = levelObject.Data;
    DataID = levelObject.Data.ID;

    Node = levelObject.Node;
    NodeID = levelObject.Node.Id;

    SpawnID = levelObject.SpawnID;
    // Only the Euler angles of the transform's rotation are kept, stored later as three floats.
    Rotation = levelObject.transform.rotation.eulerAngles;
  }
  public IOLevelObjectInstance(IOLevelObjectInstance other)
    : base(other)
  {
    Data = other.Data;
    DataID = other.DataID;

    Node = other.Node;
    NodeID = other.NodeID;

    SpawnID = other.SpawnID;
    Rotation = other.Rotation;
  }
  /// <summary>
  /// After this constructor Data and Node stay null until Init resolves them from the stored IDs.
  /// </summary>
  public IOLevelObjectInstance(BinaryReader reader)
    : base(reader)
  {
    ushort version = reader.ReadUInt16();

    DataID = reader.ReadInt32();
    NodeID = reader.ReadInt32();
    SpawnID = reader.ReadInt32();

    // Rotation arrived in version 2, and older streams leave it at Vector3.zero.
    if(version >= 2)
    {
      float x = reader.ReadSingle();
      float y = reader.ReadSingle();
      float z = reader.ReadSingle();
      Rotation = new Vector3(x, y, z);
    }
  }

  public int DataID { get; private set; }
  public int NodeID { get; private set; }
  public int SpawnID { get; private set; }
  public Vector3 Rotation { get; private set; }

  public LevelObjectData Data { get; private set; }
  public NavNode Node { get; private set; }

  public override void Write(BinaryWriter writer)
  {
    // The base record comes first, then this class's version and fields, which is the order the
    // reader constructor expects.
    base.Write(writer);
    writer.Write(VERSION);

    writer.Write(DataID);
    writer.Write(NodeID);
    writer.Write(SpawnID);
    writer.Write(Rotation.x);
    writer.Write(Rotation.y);
    writer.Write(Rotation.z);
  }

  /// <summary>
  /// Base initialization runs first, then DataID and NodeID are looked up in the running game to
  /// restore Data and Node.
  /// </summary>
  public override void Init(GameInstance game)
  {
    base.Init(game);

    Data = game.Data.GetLevelObject(DataID);
    Node = game.GetNavNode(NodeID);
  }
}

#endregion
