/*
 * Serializable per-player statistics: the player ID, the local-human flag, per-creature stats and
 * the drop counts. The stream holds the version, the scalar fields, an Int32 creature-stats count
 * with that many records, then the two drop counts, and the reader has to follow that order.
 */
using System.Collections.Generic;
using System.IO;

public class IOPlayerStats
{
  private const ushort VERSION = 1;
  public IOPlayerStats(PlayerStats stats)
  {
    PlayerID = stats.PlayerID;
    IsLocalHuman = stats.IsLocalHuman;
    CreatureStats = new List<IOCreatureStats>();
    foreach(CreatureStats creatureStats in stats.CreatureStats)
    {
      CreatureStats.Add(new IOCreatureStats(creatureStats));
    }
    NrOfDropsFound = stats.NrOfDropsFound;
    NrOfDropsCollected = stats.NrOfDropsCollected;
  }
  public IOPlayerStats(BinaryReader reader)
  {
    ushort version = reader.ReadUInt16();

    PlayerID = reader.ReadInt32();
    IsLocalHuman = reader.ReadBoolean();
    CreatureStats = new List<IOCreatureStats>();
    // Counts down from the stored count, so a count of zero reads no creature stats and the next
    // two Int32 values are the drop counts.
    for(int i = reader.ReadInt32(); i > 0; --i)
    {
      CreatureStats.Add(new IOCreatureStats(reader));
    }
    NrOfDropsFound = reader.ReadInt32();
    NrOfDropsCollected = reader.ReadInt32();
  }

  public int PlayerID { get; private set; }
  public bool IsLocalHuman { get; private set; }
  public List<IOCreatureStats> CreatureStats { get; private set; }
  public int NrOfDropsFound { get; private set; }
  public int NrOfDropsCollected { get; private set; }

  public void Write(BinaryWriter writer)
  {
    writer.Write(VERSION);

    writer.Write(PlayerID);
    writer.Write(IsLocalHuman);
    writer.Write(CreatureStats.Count);
    foreach(IOCreatureStats creatureStats in CreatureStats)
    {
      creatureStats.Write(writer);
    }
    writer.Write(NrOfDropsFound);
    writer.Write(NrOfDropsCollected);
  }
}
