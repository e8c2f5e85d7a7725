/*
 * Snapshot of a player in a running game: its ID, match outcome as a byte, and power. The
 * PlayerData reference is not written; after reading it stays null until Init looks it up by ID in
 * the game's data.
 */
using System.IO;

public class IOPlayerInstance
{
  private const ushort VERSION = 1;
  public IOPlayerInstance(PlayerInstance player)
  {
    ID = player.ID;
    Data = player.Data;
    MatchOutcome = (byte)player.MatchOutcome;
    MaxPower = player.MaxPower;
    Power = player.Power;
  }
  public IOPlayerInstance(IOPlayerInstance other)
  {
    ID = other.ID;
    // The copy shares the same PlayerData object instead of cloning it.
    Data = other.Data;
    MatchOutcome = other.MatchOutcome;
    MaxPower = other.MaxPower;
    Power = other.Power;
  }
  public IOPlayerInstance(BinaryReader reader)
  {
    ushort version = reader.ReadUInt16();

    ID = reader.ReadInt32();
    MatchOutcome = reader.ReadByte();
    MaxPower = reader.ReadInt32();
    Power = reader.ReadInt32();
  }

  public int ID { get; private set; }
  public byte MatchOutcome { get; private set; }
  public int MaxPower { get; private set; }
  public int Power { get; private set; }

  public PlayerData Data { get; private set; }

  public void Write(BinaryWriter writer)
  {
    writer.Write(VERSION);

    writer.Write(ID);
    writer.Write(MatchOutcome);
    writer.Write(MaxPower);
    writer.Write(Power);
  }

  public void Init(GameInstance game)
  {
    Data = game.Data.GetPlayer(ID);
  }
}
