/*
 * Converts a running game's GameData into a serializable snapshot and back: one constructor copies
 * from GameData, one deep-copies another snapshot, one reads a binary stream, and Write emits the
 * same fields in the order the reader expects. Only the mode, IDs and eight lists of IO records
 * are stored; the level and campaign scenario are looked up again from GameResources on load.
 * After loading, Init has to be called with the GameData so the nested records can bind to it.
 */
using System.Collections.Generic;
using System.IO;

public class IOGameData
{
  /// <summary>
  /// Format version written at the head of every save; the reader takes it off the stream before
  /// the game mode.
  /// </summary>
  private const ushort VERSION = 1;
  /// <summary>
  /// Called by every public constructor so all eight lists exist, empty, before any of them is
  /// filled.
  /// </summary>
  private IOGameData()
  {
    Players = new List<IOPlayerData>();
    Creatures = new List<IOCreatureData>();
    Actions = new List<IOActionData>();
    ArcaneFulcrums = new List<IOArcaneFulcrumData>();
    LevelObjects = new List<IOLevelObjectData>();
    CreatureAbilities = new List<IOCreatureAbility>();
    Auras = new List<IOAuraData>();
    DropItems = new List<IODropItemData>();
  }
  public IOGameData(GameData data)
    : this()
  {
    // The mode is kept as a byte, matching the single byte that Write and the reader use for it.
    GameMode = (byte)data.GameMode;
    LevelID = data.LevelID;
    CampaignID = data.CampaignID;
    CampaignScenarioID = data.CampaignScenarioID;
    Level = data.Level;
    CampaignScenario = data.CampaignScenario;

    // Each list is rebuilt item by item, so the snapshot holds new IO records rather than the
    // game's own data objects.
    foreach(PlayerData player in data.Players)
    {
      Players.Add(new IOPlayerData(player));
    }
    foreach(CreatureData creature in data.Creatures)
    {
      Creatures.Add(new IOCreatureData(creature));
    }
    foreach(ActionData action in data.Actions)
    {
      Actions.Add(new IOActionData(action));
    }
    foreach(ArcaneFulcrumData arcaneFulcrum in data.ArcaneFulcrums)
    {
      ArcaneFulcrums.Add(new IOArcaneFulcrumData(arcaneFulcrum));
    }
    foreach(LevelObjectData levelObject in data.LevelObjects)
    {
      LevelObjects.Add(new IOLevelObjectData(levelObject));
    }
    foreach(CreatureAbility ability in data.CreatureAbilities)
    {
      CreatureAbilities.Add(new IOCreatureAbility(ability));
    }
    foreach(AuraData aura in data.Auras)
    {
      Auras.Add(new IOAuraData(aura));
    }
    foreach(DropItemData dropItem in data.DropItems)
    {
      DropItems.Add(new IODropItemData(dropItem));
    }
  }
  /// <summary>
  /// Deep copy: every list item is cloned through its own copy constructor, while Level and
  /// CampaignScenario are shared references to the same objects.
  /// </summary>
  public IOGameData(IOGameData other)
    : this()
  {
    GameMode = other.GameMode;
    LevelID = other.LevelID;
    CampaignID = other.CampaignID;
    CampaignScenarioID = other.CampaignScenarioID;
    Level = other.Level;
    CampaignScenario = other.CampaignScenario;

    other.Players.ForEach(p => Players.Add(new IOPlayerData(p)));
    other.Creatures.ForEach(c => Creatures.Add(new IOCreatureData(c)));
    other.Actions.ForEach(a => Actions.Add(new IOActionData(a)));
    other.ArcaneFulcrums.ForEach(af => ArcaneFulcrums.Add(new IOArcaneFulcrumData(af)));
    other.LevelObjects.ForEach(o => LevelObjects.Add(new IOLevelObjectData(o)));
    other.CreatureAbilities.ForEach(ca => CreatureAbilities.Add(new IOCreatureAbility(ca)));
    other.Auras.ForEach(a => Auras.Add(new IOAuraData(a)));
    other.DropItems.ForEach(d => DropItems.Add(new IODropItemData(d)));
  }
  public IOGameData(BinaryReader reader)
    : this()
  {
    // Read to move past the version header; none of the fields below depend on it.
    ushort version = reader.ReadUInt16();

    GameMode = reader.ReadByte();
    LevelID = reader.ReadInt32();
    CampaignID = reader.ReadInt32();
    CampaignScenarioID = reader.ReadInt32();

    // The level and scenario are game assets, not saved data
    Level = GameResources.GetLevel(LevelID);
    // A scenario ID of zero means no campaign scenario, so CampaignScenario stays null; if
    // GetCampaign returns null, the scenario stays null too.
    if(CampaignScenarioID != 0)
    {
      CampaignData campaign = GameResources.GetCampaign(CampaignID);
      CampaignScenario = campaign != null ? campaign.GetScenario(CampaignScenarioID) : null;
    }

    // Each list is preceded by an Int32 count, and the loop counts down from it, so a count of
    // zero or below reads no records. The list order here has to match Write exactly.
    for(int i = reader.ReadInt32(); i > 0; --i)
    {
      Players.Add(new IOPlayerData(reader));
    }
    for(int i = reader.ReadInt32(); i > 0; --i)
    {
      Creatures.Add(new IOCreatureData(reader));
    }
    for(int i = reader.ReadInt32(); i > 0; --i)
    {
      Actions.Add(new IOActionData(reader));
    }
    for(int i = reader.ReadInt32(); i > 0; --i)
    {
      ArcaneFulcrums.Add(new IOArcaneFulcrumData(reader));
    }
    for(int i = reader.ReadInt32(); i > 0; --i)
    {
      LevelObjects.Add(new IOLevelObjectData(reader));
    }
    for(int i = reader.ReadInt32(); i > 0; --i)
    {
      CreatureAbilities.Add(new IOCreatureAbility(reader));
    }
    for(int i = reader.ReadInt32(); i > 0; --i)
    {
      Auras.Add(new IOAuraData(reader));
    }
    for(int i = reader.ReadInt32(); i > 0; --i)
    {
      DropItems.Add(new IODropItemData(reader));
    }
  }

  public byte GameMode { get; private set; }
  public int LevelID { get; private set; }
  public int CampaignID { get; private set; }
  public int CampaignScenarioID { get; private set; }
  public List<IOPlayerData> Players { get; private set; }
  public List<IOCreatureData> Creatures { get; private set; }
  public List<IOActionData> Actions { get; private set; }
  public List<IOArcaneFulcrumData> ArcaneFulcrums { get; private set; }
  public List<IOLevelObjectData> LevelObjects { get; private set; }
  public List<IOCreatureAbility> CreatureAbilities { get; private set; }
  public List<IOAuraData> Auras { get; private set; }
  public List<IODropItemData> DropItems { get; private set; }

  public LevelData Level { get; private set; }
  public CampaignScenarioData CampaignScenario { get; private set; }

  /// <summary>
  /// Writes the version, the mode and the three IDs, then each list as its Int32 count followed by
  /// its records. Level and CampaignScenario are not written, because the reader reloads them from
  /// LevelID and the campaign IDs.
  /// </summary>
  public void Write(BinaryWriter writer)
  {
    writer.Write(VERSION);

    writer.Write(GameMode);
    writer.Write(LevelID);
    writer.Write(CampaignID);
    writer.Write(CampaignScenarioID);

    writer.Write(Players.Count);
    Players.ForEach(p => p.Write(writer));
    writer.Write(Creatures.Count);
    Creatures.ForEach(c => c.Write(writer));
    writer.Write(Actions.Count);
    Actions.ForEach(a => a.Write(writer));
    writer.Write(ArcaneFulcrums.Count);
    ArcaneFulcrums.ForEach(af => af.Write(writer));
    writer.Write(LevelObjects.Count);
    LevelObjects.ForEach(o => o.Write(writer));
    writer.Write(CreatureAbilities.Count);
    CreatureAbilities.ForEach(ca => ca.Write(writer));
    writer.Write(Auras.Count);
    Auras.ForEach(a => a.Write(writer));
    writer.Write(DropItems.Count);
    DropItems.ForEach(d => d.Write(writer));
  }

  // Binds the IO data to the game data's assets (GameData calls this once it holds them)
  public void Init(GameData data)
  {
    Players.ForEach(p => p.Init(data));
    Creatures.ForEach(c => c.Init(data));
    Actions.ForEach(a => a.Init(data));
    ArcaneFulcrums.ForEach(af => af.Init(data));
    LevelObjects.ForEach(o => o.Init(data));
    CreatureAbilities.ForEach(ca => ca.Init(data));
    Auras.ForEach(a => a.Init(data));
  }
}
