/*
 * Converts a live game into a set of serializable records and writes those records to a binary
 * stream or reads them back. There are three ways to build a snapshot: from a running GameInstance
 * (which drops entries about to be removed), as a copy of another snapshot, or by reading a
 * stream. Write emits a version number, the scalar game fields and stats, then a count followed by
 * the records for each list. Read consumes the fields in the same order and uses the version to
 * skip or default sections older streams lack. After loading, Init passes the target GameInstance
 * to every record except nav nodes, Data and Stats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class IOGameInstance
{
  /// <summary>
  /// Written as the first value of every stream. Read compares it against thresholds 2, 3, 4 and 5,
  /// so raising it requires a matching branch in Read.
  /// </summary>
  private const ushort VERSION = 5;
  /// <summary>
  /// Every list starts empty and non-null, so the public constructors can Add to them and Read can
  /// Clear them without null checks.
  /// </summary>
  private IOGameInstance()
  {
    NavNodes = new List<IONavNode>();
    Players = new List<IOPlayerInstance>();
    Creatures = new List<IOCreatureInstance>();
    Vortexes = new List<IOVortexInstance>();
    Actions = new List<IOActionInstance>();
    PassiveActions = new List<IOPassiveActionInstance>();
    ActionEffects = new List<IOActionEffectInstance>();
    ArcaneFulcrums = new List<IOArcaneFulcrumInstance>();
    LevelObjects = new List<IOLevelObjectInstance>();
    Auras = new List<IOAuraInstance>();
    PlaybackCommands = new List<IOGameCommand>();
    WinConditions = new List<IOWinCondition>();
    SpawnTriggers = new List<IOSpawnTrigger>();
    Arenas = new List<IOArena>();
    DropItems = new List<IODropItemInstance>();
  }
  /// <summary>
  /// Builds the snapshot from the running game and skips entries that are dead or orphaned.
  /// Creatures are cached before actions, passive actions and auras because those filters look
  /// owners up with GetCreature in this snapshot's Creatures list, not in the game.
  /// </summary>
  public IOGameInstance(GameInstance game)
    : this()
  {
    Data = new IOGameData(game.Data);
    // State, CurrentPlayerID and CurrentWindDirection are stored as single bytes, so Write can
    // emit them one byte each.
    State = (byte)game.State;
    NextInstanceID = game.NextInstanceId;
    CurrentTurn = game.CurrentTurn;
    CurrentPlayerID = (byte)game.CurrentPlayerID;
    CurrentWindDirection = (byte)game.CurrentWindDirection;
    Stats = new IOGameStats(game.Stats);

    // Cache space
    foreach(NavNode navNode in game.NavNodes)
    {
      IONavNode IONavNode = new IONavNode(navNode);
      NavNodes.Add(IONavNode);
    }

    // Cache players
    foreach(PlayerInstance player in game.Players)
    {
      IOPlayerInstance IOPlayerInstance = new IOPlayerInstance(player);
      Players.Add(IOPlayerInstance);
    }

    // Cache creatures
    foreach(CreatureInstance creature in game.Creatures)
    {
      // Wizards are kept even when killed, and every other killed creature is left out. Example: a
      // killed goblin is skipped, and any action whose owner it was then fails the GetCreature
      // check below and is dropped too.
      if(creature.State == UnitState.Killed && !creature.IsWizard)
      {
        // Don't cache dead, non-wizard creatures
        continue;
      }
      else
      {
        IOCreatureInstance IOCreatureInstance = new IOCreatureInstance(creature);
        Creatures.Add(IOCreatureInstance);
      }
    }

    // Cache vortexes
    foreach(VortexInstance vortex in game.Vortexes)
    {
      // A killed vortex is left out entirely, not kept in a dead state.
      if(vortex.State == UnitState.Killed)
      {
        // Don't cache dead vortexes
        continue;
      }
      else
      {
        IOVortexInstance IOVortexInstance = new IOVortexInstance(vortex);
        Vortexes.Add(IOVortexInstance);
      }
    }

    // Cache actions
    foreach(ActionInstance action in game.Actions)
    {
      // Dead creatures remove their spells, so check if the owner still exists as well
      if(action.Owner == null || GetCreature(action.Owner.InstanceID) == null)
      {
        // Don't cache actions about to be removed
        continue;
      }
      else
      {
        // Reached only when the owner is non-null and its creature survived the creature filter
        // above. An action owned by a killed non-wizard creature is not cached.
        IOActionInstance IOActionInstance = new IOActionInstance(action);
        Actions.Add(IOActionInstance);
      }
    }

    // Cache passive actions
    foreach(PassiveActionInstance passiveAction in game.PassiveActions)
    {
      // Dead creatures remove their spells, so check if the owner still exists as well
      if(passiveAction.Owner == null || GetCreature(passiveAction.Owner.InstanceID) == null)
      {
        // Don't cache actions about to be removed
        continue;
      }
      else
      {
        // Same owner test as actions: the owner must be present in the cached Creatures list, not
        // just in the game.
        IOPassiveActionInstance IOPassiveActionInstance = new IOPassiveActionInstance(passiveAction);
        PassiveActions.Add(IOPassiveActionInstance);
      }
    }

    // Cache action effects
    foreach(ActionEffectInstance actionEffect in game.ActionEffects)
    {
      IOActionEffectInstance IOActionEffectInstance = new IOActionEffectInstance(actionEffect);
      ActionEffects.Add(IOActionEffectInstance);
    }

    // Cache arcane fulcrums
    foreach(ArcaneFulcrumInstance arcaneFulcrum in game.ArcaneFulcrums)
    {
      // Only active fulcrums are kept. A fulcrum that is inactive at save time does not appear in
      // the snapshot at all.
      if(!arcaneFulcrum.IsActive)
      {
        // Don't cache inactive fulcrums
        continue;
      }
      else
      {
        IOArcaneFulcrumInstance IOArcaneFulcrumInstance = new IOArcaneFulcrumInstance(arcaneFulcrum);
        ArcaneFulcrums.Add(IOArcaneFulcrumInstance);
      }
    }

    // Cache level objects
    foreach(LevelObjectInstance levelObject in game.LevelObjects)
    {
      IOLevelObjectInstance IOLevelObjectInstance = new IOLevelObjectInstance(levelObject);
      LevelObjects.Add(IOLevelObjectInstance);
    }

    // Cache auras
    foreach(AuraInstance aura in game.Auras)
    {
      // Dead creatures remove their spells, so check if the owner still exists as well
      if(aura.Owner == null || GetCreature(aura.Owner.InstanceID) == null)
      {
        // Don't cache actions about to be removed
        continue;
      }
      else
      {
        IOAuraInstance IOAuraInstance = new IOAuraInstance(aura);
        Auras.Add(IOAuraInstance);
      }
    }

    // Cache playback commands
    foreach(GameCommand command in game.PlaybackCommands)
    {
      // Create can return null, and those commands are left out of the list rather than stored as
      // null entries.
      IOGameCommand IOCommand = IOGameCommand.Create(command);
      if(IOCommand != null)
      {
        PlaybackCommands.Add(IOCommand);
      }
    }

    // Cache win conditions
    foreach(WinCondition winCondition in game.WinConditions)
    {
      IOWinCondition IOWinCondition = new IOWinCondition(winCondition);
      WinConditions.Add(IOWinCondition);
    }

    // Cache spawn triggers
    foreach(SpawnTrigger spawnTrigger in game.SpawnTriggers)
    {
      IOSpawnTrigger IOSpawnTrigger = new IOSpawnTrigger(spawnTrigger);
      SpawnTriggers.Add(IOSpawnTrigger);
    }

    // Cache arenas
    foreach(Arena arena in game.Arenas)
    {
      IOArena IOArena = new IOArena(arena);
      Arenas.Add(IOArena);
    }

    // Cache drop items
    foreach(DropItemInstance dropItem in game.DropItems)
    {
      IODropItemInstance IODropItem = new IODropItemInstance(dropItem);
      DropItems.Add(IODropItem);
    }

  }
  /// <summary>
  /// Copy constructor: builds a new Data, Stats and a new record per element through each type's
  /// copy constructor or IOGameCommand.Copy. It applies no filtering beyond dropping commands that
  /// Copy returns as null.
  /// </summary>
  public IOGameInstance(IOGameInstance other)
    : this()
  {
    Data = new IOGameData(other.Data);
    State = other.State;
    NextInstanceID = other.NextInstanceID;
    CurrentTurn = other.CurrentTurn;
    CurrentPlayerID = other.CurrentPlayerID;
    CurrentWindDirection = other.CurrentWindDirection;
    Stats = new IOGameStats(other.Stats);

    // Cache space
    foreach(IONavNode navNode in other.NavNodes)
    {
      IONavNode IONavNode = new IONavNode(navNode);
      NavNodes.Add(IONavNode);
    }

    // Cache players
    foreach(IOPlayerInstance player in other.Players)
    {
      IOPlayerInstance IOPlayerInstance = new IOPlayerInstance(player);
      Players.Add(IOPlayerInstance);
    }

    // Cache creatures
    foreach(IOCreatureInstance creature in other.Creatures)
    {
      // No killed-state filter here; the source snapshot was already filtered when it was built.
      IOCreatureInstance IOCreatureInstance = new IOCreatureInstance(creature);
      Creatures.Add(IOCreatureInstance);
    }

    // Cache vortexes
    foreach(IOVortexInstance vortex in other.Vortexes)
    {
      IOVortexInstance IOVortexInstance = new IOVortexInstance(vortex);
      Vortexes.Add(IOVortexInstance);
    }

    // Cache actions
    foreach(IOActionInstance action in other.Actions)
    {
      IOActionInstance IOActionInstance = new IOActionInstance(action);
      Actions.Add(IOActionInstance);
    }

    // Cache passive actions
    foreach(IOPassiveActionInstance passiveAction in other.PassiveActions)
    {
      IOPassiveActionInstance IOPassiveActionInstance = new IOPassiveActionInstance(passiveAction);
      PassiveActions.Add(IOPassiveActionInstance);
    }

    // Cache action effects
    foreach(IOActionEffectInstance actionEffect in other.ActionEffects)
    {
      IOActionEffectInstance IOActionEffectInstance = new IOActionEffectInstance(actionEffect);
      ActionEffects.Add(IOActionEffectInstance);
    }

    // Cache arcane fulcrums
    foreach(IOArcaneFulcrumInstance arcaneFulcrum in other.ArcaneFulcrums)
    {
      IOArcaneFulcrumInstance IOArcaneFulcrumInstance = new IOArcaneFulcrumInstance(arcaneFulcrum);
      ArcaneFulcrums.Add(IOArcaneFulcrumInstance);
    }

    // Cache level objects
    foreach(IOLevelObjectInstance levelObject in other.LevelObjects)
    {
      IOLevelObjectInstance IOLevelObjectInstance = new IOLevelObjectInstance(levelObject);
      LevelObjects.Add(IOLevelObjectInstance);
    }

    // Cache auras
    foreach(IOAuraInstance aura in other.Auras)
    {
      IOAuraInstance IOAuraInstance = new IOAuraInstance(aura);
      Auras.Add(IOAuraInstance);
    }

    // Cache playback commands
    foreach(IOGameCommand command in other.PlaybackCommands)
    {
      // As when building from a game, a null result from Copy is skipped.
      IOGameCommand IOGameCommand = IOGameCommand.Copy(command);
      if(IOGameCommand != null)
      {
        PlaybackCommands.Add(IOGameCommand);
      }
    }

    // Cache win conditions
    foreach(IOWinCondition winCondition in other.WinConditions)
    {
      IOWinCondition IOWinCondition = new IOWinCondition(winCondition);
      WinConditions.Add(IOWinCondition);
    }

    // Cache spawn triggers
    foreach(IOSpawnTrigger spawnTrigger in other.SpawnTriggers)
    {
      IOSpawnTrigger IOSpawnTrigger = new IOSpawnTrigger(spawnTrigger);
      SpawnTriggers.Add(IOSpawnTrigger);
    }

    // Cache arenas
    foreach(IOArena arena in other.Arenas)
    {
      IOArena IOArena = new IOArena(arena);
      Arenas.Add(IOArena);
    }

    // Cache drop items
    foreach(IODropItemInstance dropItem in other.DropItems)
    {
      IODropItemInstance IODropItem = new IODropItemInstance(dropItem);
      DropItems.Add(IODropItem);
    }
  }
  /// <summary>
  /// Fills the empty lists from the private constructor by reading a stream produced by Write. Init
  /// must still be called with a GameInstance before the records are linked to a game.
  /// </summary>
  public IOGameInstance(BinaryReader reader)
    : this()
  {
    Read(reader);
  }

  /// <summary>
  /// All properties have private setters and are set only by the constructors and Read. The list
  /// properties are never reassigned after construction, only cleared and refilled.
  /// </summary>
  public IOGameData Data { get; private set; }
  public byte State { get; private set; }
  public int NextInstanceID { get; private set; }
  public int CurrentTurn { get; private set; }
  public byte CurrentPlayerID { get; private set; }
  public byte CurrentWindDirection { get; private set; }
  public List<IONavNode> NavNodes { get; private set; }
  public List<IOPlayerInstance> Players { get; private set; }
  public List<IOCreatureInstance> Creatures { get; private set; }
  public List<IOVortexInstance> Vortexes { get; private set; }
  public List<IOActionInstance> Actions { get; private set; }
  public List<IOPassiveActionInstance> PassiveActions { get; private set; }
  public List<IOActionEffectInstance> ActionEffects { get; private set; }
  public List<IOArcaneFulcrumInstance> ArcaneFulcrums { get; private set; }
  public List<IOLevelObjectInstance> LevelObjects { get; private set; }
  public List<IOAuraInstance> Auras { get; private set; }
  public List<IOGameCommand> PlaybackCommands { get; private set; }
  public List<IOWinCondition> WinConditions { get; private set; }
  public List<IOSpawnTrigger> SpawnTriggers { get; private set; }
  public List<IOArena> Arenas { get; private set; }
  public IOGameStats Stats { get; private set; }
  public List<IODropItemInstance> DropItems { get; private set; }

  /// <summary>
  /// The field order here is the format and must stay in step with Read. Every section except nav
  /// nodes uses a one-byte count.
  /// </summary>
  public void Write(BinaryWriter writer)
  {
    // The version number comes first so Read can choose legacy branches before it parses anything
    // else.
    writer.Write(VERSION);
    Data.Write(writer);
    writer.Write(State);
    writer.Write(NextInstanceID);
    writer.Write(CurrentTurn);
    writer.Write(CurrentPlayerID);
    writer.Write(CurrentWindDirection);
    Stats.Write(writer);
    // Nav nodes use a four-byte count, unlike the byte counts of every other list. Read matches
    // this with ReadInt32.
    writer.Write(NavNodes.Count);
    foreach(IONavNode navNode in NavNodes)
    {
      navNode.Write(writer);
    }
    // Players through Arenas and DropItems each write a byte-sized count cast from the list count,
    // followed by that list's records in order.
    writer.Write((byte)Players.Count);
    foreach(IOPlayerInstance player in Players)
    {
      player.Write(writer);
    }

    writer.Write((byte)Creatures.Count);
    foreach(IOCreatureInstance creature in Creatures)
    {
      creature.Write(writer);
    }
    writer.Write((byte)Vortexes.Count);
    foreach(IOVortexInstance vortex in Vortexes)
    {
      vortex.Write(writer);
    }
    writer.Write((byte)Actions.Count);
    foreach(IOActionInstance action in Actions)
    {
      action.Write(writer);
    }
    writer.Write((byte)PassiveActions.Count);
    foreach(IOPassiveActionInstance passiveAction in PassiveActions)
    {
      passiveAction.Write(writer);
    }
    writer.Write((byte)ActionEffects.Count);
    foreach(IOActionEffectInstance actionEffect in ActionEffects)
    {
      actionEffect.Write(writer);
    }
    writer.Write((byte)ArcaneFulcrums.Count);
    foreach(IOArcaneFulcrumInstance arcaneFulcrum in ArcaneFulcrums)
    {
      arcaneFulcrum.Write(writer);
    }
    writer.Write((byte)LevelObjects.Count);
    foreach(IOLevelObjectInstance levelObject in LevelObjects)
    {
      levelObject.Write(writer);
    }
    writer.Write((byte)Auras.Count);
    foreach(IOAuraInstance aura in Auras)
    {
      aura.Write(writer);
    }
    // Playback commands are capped at 255. Example: with 300 commands, the count byte is 255 and
    // only the first 255 are written, so the count and the records written always agree.
    writer.Write((byte)Math.Min(PlaybackCommands.Count, byte.MaxValue));
    foreach(IOGameCommand command in PlaybackCommands.Take(byte.MaxValue))
    {
      command.Write(writer);
    }
    writer.Write((byte)WinConditions.Count);
    foreach(IOWinCondition winCondition in WinConditions)
    {
      winCondition.Write(writer);
    }
    writer.Write((byte)SpawnTriggers.Count);
    foreach(IOSpawnTrigger spawnTrigger in SpawnTriggers)
    {
      spawnTrigger.Write(writer);
    }
    writer.Write((byte)Arenas.Count);
    foreach(IOArena arena in Arenas)
    {
      arena.Write(writer);
    }
    writer.Write((byte)DropItems.Count);
    foreach(IODropItemInstance dropItem in DropItems)
    {
      dropItem.Write(writer);
    }
  }
  /// <summary>
  /// Passes the live game to each record so it can connect to that game. Nav nodes, Data and Stats
  /// are not passed the game.
  /// </summary>
  public void Init(GameInstance game)
  {
    foreach(IOCreatureInstance creature in Creatures)
    {
      creature.Init(game);
    }
    foreach(IOVortexInstance vortex in Vortexes)
    {
      vortex.Init(game);
    }
    foreach(IOActionInstance action in Actions)
    {
      action.Init(game);
    }
    foreach(IOPassiveActionInstance passiveAction in PassiveActions)
    {
      passiveAction.Init(game);
    }
    foreach(IOActionEffectInstance actionEffect in ActionEffects)
    {
      actionEffect.Init(game);
    }
    foreach(IOArcaneFulcrumInstance arcaneFulcrum in ArcaneFulcrums)
    {
      arcaneFulcrum.Init(game);
    }
    foreach(IOLevelObjectInstance levelObject in LevelObjects)
    {
      levelObject.Init(game);
    }
    foreach(IOAuraInstance aura in Auras)
    {
      aura.Init(game);
    }
    foreach(IOPlayerInstance player in Players)
    {
      player.Init(game);
    }
    foreach(IOGameCommand command in PlaybackCommands)
    {
      command.Init(game);
    }
    foreach(IOWinCondition winCondition in WinConditions)
    {
      winCondition.Init(game);
    }
    foreach(IOSpawnTrigger spawnTrigger in SpawnTriggers)
    {
      spawnTrigger.Init(game);
    }
    foreach(IOArena arena in Arenas)
    {
      arena.Init(game);
    }
    foreach(IODropItemInstance dropItem in DropItems)
    {
      dropItem.Init(game);
    }
  }

  /// <summary>
  /// Linear search that returns the first player whose ID matches, or null when none does.
  /// </summary>
  public IOPlayerInstance GetPlayer(int playerID)
  {
    return Players.FirstOrDefault(p => p.ID == playerID);
  }

  /// <summary>
  /// Linear search over the cached creatures. The constructors and Read use it as the owner test,
  /// so it returns null for a creature filtered out or not yet read.
  /// </summary>
  public IOCreatureInstance GetCreature(int instanceID)
  {
    return Creatures.FirstOrDefault(c => c.InstanceID == instanceID);
  }

  public IOVortexInstance GetVortex(int instanceID)
  {
    return Vortexes.FirstOrDefault(v => v.InstanceID == instanceID);
  }

  public IOActionInstance GetAction(int instanceID)
  {
    return Actions.FirstOrDefault(a => a.InstanceID == instanceID);
  }

  public IOPassiveActionInstance GetPassiveAction(int instanceID)
  {
    return PassiveActions.FirstOrDefault(pa => pa.InstanceID == instanceID);
  }

  public IOActionEffectInstance GetActionEffect(int instanceID)
  {
    return ActionEffects.FirstOrDefault(ae => ae.InstanceID == instanceID);
  }

  public IOArcaneFulcrumInstance GetArcaneFulcrum(int instanceID)
  {
    return ArcaneFulcrums.FirstOrDefault(af => af.InstanceID == instanceID);
  }

  public IOLevelObjectInstance GetLevelObject(int instanceID)
  {
    return LevelObjects.FirstOrDefault(o => o.InstanceID == instanceID);
  }

  public IOAuraInstance GetAura(int instanceID)
  {
    return Auras.FirstOrDefault(a => a.InstanceID == instanceID);
  }

  /// <summary>
  /// Resolves a nav node by its Id with a linear search and returns null when none matches.
  /// </summary>
  public IONavNode GetNavNode(int id)
  {
    // int.MaxValue is the Aer node's Id and has no entry in NavNodes, so it returns null without
    // searching.
    if(id == int.MaxValue)
    {
      // This is ok, this is the Aer node
      return null;
    }

    return NavNodes.FirstOrDefault(n => n.Id == id);
  }

  /// <summary>
  /// Replaces the contents of every list from the stream, in exactly the order Write uses.
  /// Creatures are read before actions and auras, and actions before passive actions, because the
  /// orphan checks below look up entries loaded earlier in this same call.
  /// </summary>
  public void Read(BinaryReader reader)
  {
    // The stored version decides which optional sections follow. Streams from version 5 contain
    // every section.
    ushort version = reader.ReadUInt16();

    Data = new IOGameData(reader);
    State = reader.ReadByte();
    NextInstanceID = reader.ReadInt32();
    CurrentTurn = reader.ReadInt32();
    CurrentPlayerID = reader.ReadByte();
    CurrentWindDirection = reader.ReadByte();

    // Version 0 and 1 streams carry an extra boolean at this point. It is read and discarded so
    // the following fields stay aligned.
    if(version < 2)
    {
      // Legacy, used to contain something
      reader.ReadBoolean();
    }

    // Streams older than version 3 carry no stats, so a snapshot of a fresh GameStats is used
    // instead.
    if(version >= 3)
    {
      Stats = new IOGameStats(reader);
    }
    else
    {
      Stats = new IOGameStats(new GameStats());
    }

    NavNodes.Clear();
    // Counts down from the four-byte count, so a count of zero or less reads no nodes.
    for(int i = reader.ReadInt32(); i > 0; --i)
    {
      IONavNode IONavNode = new IONavNode(reader);
      NavNodes.Add(IONavNode);
    }
    Players.Clear();
    byte count = reader.ReadByte();
    for(int i = 0; i < count; ++i)
    {
      IOPlayerInstance IOPlayerInstance = new IOPlayerInstance(reader);
      Players.Add(IOPlayerInstance);
    }
    Creatures.Clear();
    count = reader.ReadByte();
    for(int i = 0; i < count; ++i)
    {
      IOCreatureInstance IOCreatureInstance = new IOCreatureInstance(reader);
      Creatures.Add(IOCreatureInstance);
    }
    Vortexes.Clear();
    count = reader.ReadByte();
    for(int i = 0; i < count; ++i)
    {
      IOVortexInstance IOVortexInstance = new IOVortexInstance(reader);
      Vortexes.Add(IOVortexInstance);
    }
    Actions.Clear();
    count = reader.ReadByte();
    for(int i = 0; i < count; ++i)
    {
      IOActionInstance IOActionInstance = new IOActionInstance(reader);
      // The action is still read from the stream even when dropped, so the reader stays positioned
      // on the next record. An action is kept only if its owner is among the creatures already
      // loaded.
      if(GetCreature(IOActionInstance.OwnerInstanceID) == null)
      {
        // No reason to add actions with no owner
        continue;
      }
      Actions.Add(IOActionInstance);
    }
    PassiveActions.Clear();
    count = reader.ReadByte();
    for(int i = 0; i < count; ++i)
    {
      IOPassiveActionInstance IOPassiveActionInstance = new IOPassiveActionInstance(reader);
      // Unlike the constructor from a game, passive actions are matched to a loaded action by
      // ActionInstanceID, not to a creature. They are read after Actions so that filtered actions
      // also remove their passive actions.
      if(GetAction(IOPassiveActionInstance.ActionInstanceID) == null)
      {
        // No reason to add passive actions with no owner
        continue;
      }
      PassiveActions.Add(IOPassiveActionInstance);
    }
    ActionEffects.Clear();
    count = reader.ReadByte();
    for(int i = 0; i < count; ++i)
    {
      IOActionEffectInstance IOActionEffectInstance = new IOActionEffectInstance(reader);
      ActionEffects.Add(IOActionEffectInstance);
    }
    ArcaneFulcrums.Clear();
    count = reader.ReadByte();
    for(int i = 0; i < count; ++i)
    {
      IOArcaneFulcrumInstance IOArcaneFulcrumInstance = new IOArcaneFulcrumInstance(reader);
      ArcaneFulcrums.Add(IOArcaneFulcrumInstance);
    }

    LevelObjects.Clear();
    // Level objects exist only in version 4 and later streams. Earlier streams leave the list
    // empty and go straight to the aura count.
    if(version >= 4)
    {
      count = reader.ReadByte();
      for(int i = 0; i < count; ++i)
      {
        IOLevelObjectInstance IOLevelObjectInstance = new IOLevelObjectInstance(reader);
        LevelObjects.Add(IOLevelObjectInstance);
      }
    }

    Auras.Clear();
    count = reader.ReadByte();
    for(int i = 0; i < count; ++i)
    {
      IOAuraInstance IOAuraInstance = new IOAuraInstance(reader);
      // Auras follow the same rule as actions: an aura whose owner creature was not loaded is
      // consumed and discarded.
      if(GetCreature(IOAuraInstance.OwnerInstanceID) == null)
      {
        // No reason to add auras with no owner
        continue;
      }
      Auras.Add(IOAuraInstance);
    }
    PlaybackCommands.Clear();
    count = reader.ReadByte();
    for(int i = 0; i < count; ++i)
    {
      // IOGameCommand.Create consumes the command's data from the reader. A null result is not
      // added to the list, and the loop still advances to the next command.
      IOGameCommand command = IOGameCommand.Create(reader);
      if(command != null)
      {
        PlaybackCommands.Add(command);
      }
    }
    WinConditions.Clear();
    count = reader.ReadByte();
    for(int i = 0; i < count; ++i)
    {
      IOWinCondition winCondition = new IOWinCondition(reader);
      WinConditions.Add(winCondition);
    }
    SpawnTriggers.Clear();
    count = reader.ReadByte();
    for(int i = 0; i < count; ++i)
    {
      IOSpawnTrigger spawnTrigger = new IOSpawnTrigger(reader);
      SpawnTriggers.Add(spawnTrigger);
    }
    Arenas.Clear();
    count = reader.ReadByte();
    for(int i = 0; i < count; ++i)
    {
      IOArena arena = new IOArena(reader);
      Arenas.Add(arena);
    }

    // Drop items were added in version 5. For older streams the list is neither cleared nor read,
    // so a snapshot built by the reader constructor keeps the empty list from the private
    // constructor.
    if(version >= 5)
    {
      DropItems.Clear();
      count = reader.ReadByte();
      for(int i = 0; i < count; ++i)
      {
        IODropItemInstance dropItem = new IODropItemInstance(reader);
        DropItems.Add(dropItem);
      }
    }
  }
}
