/*
 * Serializable form of a player: its ID, AI flag and an array of wizard setups whose null slots
 * survive the round trip. Init has to run after loading so that each setup can bind to the game
 * data.
 */
using System.IO;

public class IOPlayerData
{
  private const ushort VERSION = 1;
  public IOPlayerData(PlayerData data)
  {
    PlayerID = data.PlayerID;
    IsAI = data.IsAI;

    // A missing setup array becomes an empty one, so Write and Init can loop over it without a
    // null check.
    int count = data.WizardSetup != null ? data.WizardSetup.Length : 0;
    WizardSetup = new IOWizardSetup[count];
    for(int i = 0; i < count; ++i)
    {
      WizardSetup setup = data.WizardSetup[i];
      WizardSetup[i] = setup != null ? new IOWizardSetup(setup) : null;
    }
  }
  public IOPlayerData(IOPlayerData other)
  {
    PlayerID = other.PlayerID;
    IsAI = other.IsAI;

    WizardSetup = new IOWizardSetup[other.WizardSetup.Length];
    for(int i = 0; i < WizardSetup.Length; ++i)
    {
      IOWizardSetup setup = other.WizardSetup[i];
      WizardSetup[i] = setup != null ? new IOWizardSetup(setup) : null;
    }
  }
  public IOPlayerData(BinaryReader reader)
  {
    ushort version = reader.ReadUInt16();

    PlayerID = reader.ReadInt32();
    IsAI = reader.ReadBoolean();

    // The slot count is one byte, and each slot then has a bool presence flag; absent slots stay
    // null. Example: setups [A, null] are written as 2, true, A's bytes, false.
    WizardSetup = new IOWizardSetup[reader.ReadByte()];
    for(int i = 0; i < WizardSetup.Length; ++i)
    {
      if(reader.ReadBoolean())
      {
        WizardSetup[i] = new IOWizardSetup(reader);
      }
    }
  }

  public int PlayerID { get; private set; }
  public bool IsAI { get; private set; }
  public IOWizardSetup[] WizardSetup { get; private set; }

  public void Write(BinaryWriter writer)
  {
    writer.Write(VERSION);

    writer.Write(PlayerID);
    writer.Write(IsAI);

    writer.Write((byte)WizardSetup.Length);
    foreach(IOWizardSetup setup in WizardSetup)
    {
      writer.Write(setup != null);
      if(setup != null)
      {
        setup.Write(writer);
      }
    }
  }

  // Binds the wizards and cards of the setups to the game's data
  public void Init(GameData data)
  {
    foreach(IOWizardSetup setup in WizardSetup)
    {
      if(setup != null)
      {
        setup.Init(data);
      }
    }
  }
}
