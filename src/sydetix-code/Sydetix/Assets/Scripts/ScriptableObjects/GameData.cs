/*
 * Collects the per-game copies of creatures, actions, arcane fulcrums, level objects, creature
 * abilities, auras and drop items, together with the players and the chosen level or campaign
 * scenario. The IOGameData constructor works in two passes. It first clones each listed asset from
 * GameResources, then, after io.Init, calls Init on every clone with its IO record, so references
 * between assets can resolve against the full set; players come last. The Add methods follow
 * references from players to creatures, actions, summoned and transformed creatures and auras,
 * skipping any ID already held. ID lookups treat 0 as no asset.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

public class GameData
{
  private readonly List<PlayerData> _players;
  private readonly List<CreatureData> _creatures;
  private readonly List<ActionData> _actions;
  private readonly List<ArcaneFulcrumData> _arcaneFulcrums;
  private readonly List<LevelObjectData> _levelObjects;
  private readonly List<CreatureAbility> _creatureAbilities;
  private readonly List<AuraData> _auras;
  private readonly List<DropItemData> _dropItems;

  /// <summary>
  /// These two are kept in step by the Level and CampaignScenario setters: a scenario brings its
  /// own level, and choosing a different level drops the scenario.
  /// </summary>
  private LevelData _level;
  private CampaignScenarioData _campaignScenario;

  public GameData()
  {
    _players = new List<PlayerData>();
    _creatures = new List<CreatureData>();
    _actions = new List<ActionData>();
    _arcaneFulcrums = new List<ArcaneFulcrumData>();
    _levelObjects = new List<LevelObjectData>();
    _creatureAbilities = new List<CreatureAbility>();
    _auras = new List<AuraData>();
    _dropItems = new List<DropItemData>();
  }

  /// <summary>
  /// Any ID that GameResources does not know is logged and skipped, so each list can end up shorter
  /// than its IO list.
  /// </summary>
  public GameData(IOGameData io) : this()
  {
    GameMode = (GameMode)io.GameMode;
    // The CampaignScenario setter also sets the level from the scenario, so io.Level is read only
    // when no scenario is given.
    if (io.CampaignScenario != null)
    {
      CampaignScenario = io.CampaignScenario;
    }
    else
    {
      Level = io.Level;
    }

    foreach (var ioAction in io.Actions)
    {
      var actionData = GameResources.GetAction(ioAction.ID);
      if (actionData == null)
      {
        Debug.LogError("No action data with id: " + ioAction.ID);
        continue;
      }
      // Instantiate makes a per-game copy, so the Init calls below change this copy and not the
      // shared resource asset.
      actionData = (ActionData)Object.Instantiate(actionData);
      _actions.Add(actionData);
    }

    foreach (var ioCreature in io.Creatures)
    {
      var creatureData = GameResources.GetCreature(ioCreature.ID);
      if (creatureData == null)
      {
        Debug.LogError("No data with id: " + ioCreature.ID);
        continue;
      }
      creatureData = (CreatureData)Object.Instantiate(creatureData);
      _creatures.Add(creatureData);
    }

    foreach (var ioAf in io.ArcaneFulcrums)
    {
      var data = GameResources.GetArcaneFulcrum(ioAf.ID);
      if (data == null)
      {
        Debug.LogError(string.Format("Arcane Fulcrum data not found {0}", ioAf.ID));
        continue;
      }
      data = (ArcaneFulcrumData)Object.Instantiate(data);
      _arcaneFulcrums.Add(data);
    }

    foreach (var ioLo in io.LevelObjects)
    {
      var data = GameResources.GetLevelObject(ioLo.ID);
      if (data == null)
      {
        Debug.LogError(string.Format("Level Object data not found {0}", ioLo.ID));
        continue;
      }
      data = (LevelObjectData)Object.Instantiate(data);
      _levelObjects.Add(data);
    }

    foreach (var ioCa in io.CreatureAbilities)
    {
      var data = GameResources.GetCreatureAbility(ioCa.ID);
      if (data == null)
      {
        Debug.LogError(string.Format("Creature Ability not found {0}", ioCa.ID));
        continue;
      }
      data = (CreatureAbility)Object.Instantiate(data);
      _creatureAbilities.Add(data);
    }

    foreach (var ioA in io.Auras)
    {
      var data = GameResources.GetAura(ioA.ID);
      if (data == null)
      {
        Debug.LogError(string.Format("Aura not found {0}", ioA.ID));
        continue;
      }
      data = (AuraData)Object.Instantiate(data);
      _auras.Add(data);
    }

    foreach (var ioDrop in io.DropItems)
    {
      var data = GameResources.GetDropItem(ioDrop.ID);
      if (data == null)
      {
        Debug.LogError(string.Format("Drop Item not found {0}", ioDrop.ID));
        continue;
      }
      data = (DropItemData)Object.Instantiate(data);
      _dropItems.Add(data);
    }

    // Runs only after every list holds its clones, so any lookup it makes through this object can
    // find them.
    io.Init(this);

    // Second pass: each clone is found again by ID and given its IO record only now, when assets
    // of every kind are loaded. GetAction returns null for ID 0, so an entry with that ID gets no
    // Init call.
    foreach (var ioAction in io.Actions)
    {
      var actionData = GetAction(ioAction.ID);
      if (actionData != null)
      {
        actionData.Init(ioAction);
      }
    }

    foreach (var ioCreature in io.Creatures)
    {
      var creatureData = GetCreature(ioCreature.ID);
      if (creatureData != null)
      {
        creatureData.Init(ioCreature);
      }
    }

    foreach (var ioAf in io.ArcaneFulcrums)
    {
      var data = GetArcaneFulcrum(ioAf.ID);
      if (data != null)
      {
        data.Init(ioAf);
      }
    }

    foreach (var ioLo in io.LevelObjects)
    {
      var data = GetLevelObject(ioLo.ID);
      if (data != null)
      {
        data.Init(ioLo);
      }
    }

    foreach (var ioCa in io.CreatureAbilities)
    {
      var data = GetCreatureAbility(ioCa.ID);
      if (data != null)
      {
        data.Init(ioCa);
      }
    }

    foreach (var ioA in io.Auras)
    {
      var data = GetAura(ioA.ID);
      if (data != null)
      {
        data.Init(ioA);
      }
    }

    foreach (var ioDrop in io.DropItems)
    {
      var data = GetDropItem(ioDrop.ID);
      if (data != null)
      {
        data.Init(ioDrop);
      }
    }

    // Players are built after all assets are initialised.
    foreach (var ioPlayer in io.Players)
    {
      var pd = new PlayerData(ioPlayer);
      _players.Add(pd);
    }
  }

  public GameMode GameMode
  {
    get;
    set;
  }

  public LevelData Level
  {
    get
    {
      return _level;
    }
    set
    {
      // Reassigning the same level keeps the scenario, while a different level clears it. Example:
      // with scenario S whose level is L, Level = L leaves S in place, but Level = M sets the
      // scenario to null.
      if (_level != value)
      {
        _level = value;
        _campaignScenario = null;
      }
    }
  }
  public CampaignScenarioData CampaignScenario
  {
    get
    {
      return _campaignScenario;
    }
    set
    {
      _campaignScenario = value;
      // Setting null clears the level as well.
      _level = _campaignScenario != null ? _campaignScenario.Level : null;
    }
  }

  public int LevelID
  {
    // Returns 0 when no level is set, the same value the ID lookups treat as no asset.
    get { return Level != null ? Level.ID : 0; }
  }

  public int CampaignID
  {
    get { return CampaignScenario != null ? CampaignScenario.CampaignID : 0; }
  }

  public int CampaignScenarioID
  {
    get { return CampaignScenario != null ? CampaignScenario.ID : 0; }
  }

  public ReadOnlyCollection<PlayerData> Players
  {
    // AsReadOnly wraps the live list, so callers see later adds and removes but cannot change the
    // list through it.
    get { return _players.AsReadOnly(); }
  }

  public ReadOnlyCollection<CreatureData> Creatures
  {
    get { return _creatures.AsReadOnly(); }
  }

  public ReadOnlyCollection<ActionData> Actions
  {
    get { return _actions.AsReadOnly(); }
  }

  public ReadOnlyCollection<ArcaneFulcrumData> ArcaneFulcrums
  {
    get { return _arcaneFulcrums.AsReadOnly(); }
  }

  public ReadOnlyCollection<LevelObjectData> LevelObjects
  {
    get { return _levelObjects.AsReadOnly(); }
  }

  public ReadOnlyCollection<CreatureAbility> CreatureAbilities
  {
    get { return _creatureAbilities.AsReadOnly(); }
  }

  public ReadOnlyCollection<AuraData> Auras
  {
    get { return _auras.AsReadOnly(); }
  }

  public ReadOnlyCollection<DropItemData> DropItems
  {
    get { return _dropItems.AsReadOnly(); }
  }

  /// <summary>
  /// Adds the player if the list does not already contain it, then walks its wizard setups even
  /// when it was already present. This registers each wizard and the action of every spell and item
  /// card. Null setups and cards are skipped, and assets whose IDs are already held are not added
  /// twice.
  /// </summary>
  public void Add(PlayerData player)
  {
    if (player == null)
    {
      return;
    }

    if (!_players.Contains(player))
    {
      _players.Add(player);
    }

    if (player.WizardSetup != null)
    {
      foreach (var ws in player.WizardSetup)
      {
        if (ws == null)
        {
          continue;
        }
        Add(ws.Wizard);
        foreach (var spell in ws.SpellCards)
        {
          if (spell == null)
          {
            continue;
          }
          Add(spell.Action);
        }
        foreach (var item in ws.ItemCards)
        {
          if (item == null)
          {
            continue;
          }
          Add(item.Action);
        }
      }
    }
  }

  /// <summary>
  /// Picks the typed overload from the runtime type, and null or any other type does nothing. The
  /// checks run in the listed order and the first match wins.
  /// </summary>
  public void Add(AssetData data)
  {
    if (data is CreatureData)
    {
      Add((CreatureData)data);
    }
    else if (data is ActionData)
    {
      Add((ActionData)data);
    }
    else if (data is ArcaneFulcrumData)
    {
      Add((ArcaneFulcrumData)data);
    }
    else if (data is CreatureAbility)
    {
      Add((CreatureAbility)data);
    }
    else if (data is AuraData)
    {
      Add((AuraData)data);
    }
    else if (data is LevelObjectData)
    {
      Add((LevelObjectData)data);
    }
    else if (data is DropItemData)
    {
      Add((DropItemData)data);
    }
  }

  /// <summary>
  /// Removes only the player; the assets it brought in stay registered.
  /// </summary>
  public void Remove(PlayerData player)
  {
    _players.Remove(player);
  }

  /// <summary>
  /// Dispatches like Add. The typed removals do not follow references, so removing a creature
  /// leaves its actions and aura in place.
  /// </summary>
  public void Remove(AssetData data)
  {
    if (data is CreatureData)
    {
      Remove((CreatureData)data);
    }
    else if (data is ActionData)
    {
      Remove((ActionData)data);
    }
    else if (data is ArcaneFulcrumData)
    {
      Remove((ArcaneFulcrumData)data);
    }
    else if (data is CreatureAbility)
    {
      Remove((CreatureAbility)data);
    }
    else if (data is AuraData)
    {
      Remove((AuraData)data);
    }
    else if (data is LevelObjectData)
    {
      Remove((LevelObjectData)data);
    }
    else if (data is DropItemData)
    {
      Remove((DropItemData)data);
    }
  }

  public CreatureData GetCreature(int id)
  {
    // 0 means no creature and returns null without a search. If several creatures share an ID, the
    // first one added is returned.
    if (id == 0)
    {
      return null;
    }
    return _creatures.FirstOrDefault(c => c.ID == id);
  }

  public ActionData GetAction(int id)
  {
    if (id == 0)
    {
      return null;
    }
    return _actions.FirstOrDefault(a => a.ID == id);
  }

  /// <summary>
  /// Unlike the asset lookups, 0 is not treated specially here.
  /// </summary>
  public PlayerData GetPlayer(int playerID)
  {
    return _players.FirstOrDefault(p => p.PlayerID == playerID);
  }

  public ArcaneFulcrumData GetArcaneFulcrum(int id)
  {
    if (id == 0)
    {
      return null;
    }
    return _arcaneFulcrums.FirstOrDefault(af => af.ID == id);
  }

  public LevelObjectData GetLevelObject(int id)
  {
    if (id == 0)
    {
      return null;
    }
    return _levelObjects.FirstOrDefault(o => o.ID == id);
  }

  public CreatureAbility GetCreatureAbility(int id)
  {
    if (id == 0)
    {
      return null;
    }
    return _creatureAbilities.FirstOrDefault(ca => ca.ID == id);
  }

  public AuraData GetAura(int id)
  {
    if (id == 0)
    {
      return null;
    }
    return _auras.FirstOrDefault(a => a.ID == id);
  }

  public DropItemData GetDropItem(int id)
  {
    if (id == 0)
    {
      return null;
    }
    return _dropItems.FirstOrDefault(d => d.ID == id);
  }

  /// <summary>
  /// The creature is added only if its ID is new, but its actions, passive actions and aura are
  /// registered either way.
  /// </summary>
  private void Add(CreatureData creature)
  {
    if (creature == null)
    {
      return;
    }
    if (GetCreature(creature.ID) == null)
    {
      _creatures.Add(creature);
    }
    Add(creature.DefaultAction);
    Add(creature.GrandMagicAction);
    foreach (var a in creature.Actions)
    {
      Add(a);
    }
    foreach (var pa in creature.PassiveActions)
    {
      Add(pa.Action);
    }
    Add(creature.Aura);
  }

  private void Add(ActionData action)
  {
    if (action == null)
    {
      return;
    }
    // An action whose ID is already held returns at once, and its references are not walked again.
    if (GetAction(action.ID) != null)
    {
      return;
    }
    // The action is stored before its references are followed, so a chain that leads back to it
    // stops at the ID check above. For example, a summoned creature whose actions include this one
    // does not loop.
    _actions.Add(action);
    if (action.SummonCreature != null)
    {
      Add(action.SummonCreature);
    }
    // Gathers the direct and splash effect actions from the normal, fumble and irresistible
    // effects, keeps only transformations, and registers the creature each one transforms into.
    List<EffectAction> allEffects = new List<EffectAction>(action.Effect.DirectActions);
    allEffects.AddRange(action.Effect.SplashActions);
    allEffects.AddRange(action.FumbleEffect.DirectActions);
    allEffects.AddRange(action.FumbleEffect.SplashActions);
    allEffects.AddRange(action.IrresistableEffect.DirectActions);
    allEffects.AddRange(action.IrresistableEffect.SplashActions);
    allEffects = allEffects.FindAll(ea => ea.Type == EffectActionType.Transformation);
    foreach (EffectActionTransformation e in allEffects)
    {
      if (e != null)
      {
        Add(e.TransformTo);
      }
    }
  }

  /// <summary>
  /// As in the other typed adds here, GetArcaneFulcrum(0) returns null, so an item with ID 0 passes
  /// the check and is added each time.
  /// </summary>
  private void Add(ArcaneFulcrumData arcaneFulcrum)
  {
    if (arcaneFulcrum == null)
    {
      return;
    }
    if (GetArcaneFulcrum(arcaneFulcrum.ID) == null)
    {
      _arcaneFulcrums.Add(arcaneFulcrum);
    }
  }

  private void Add(LevelObjectData levelObject)
  {
    if (levelObject == null)
    {
      return;
    }
    if (GetLevelObject(levelObject.ID) == null)
    {
      _levelObjects.Add(levelObject);
    }
  }

  private void Add(CreatureAbility ability)
  {
    // ID 0 is rejected up front because GetCreatureAbility(0) returns null, which would otherwise
    // let an ID-0 ability past the duplicate check on every call.
    if (ability == null || ability.ID == 0)
    {
      return;
    }
    if (GetCreatureAbility(ability.ID) == null)
    {
      _creatureAbilities.Add(ability);
    }
  }

  private void Add(AuraData aura)
  {
    if (aura == null)
    {
      return;
    }
    if (GetAura(aura.ID) == null)
    {
      _auras.Add(aura);
    }
  }

  private void Add(DropItemData item)
  {
    if (item == null)
    {
      return;
    }
    if (GetDropItem(item.ID) == null)
    {
      _dropItems.Add(item);
    }
  }

  private void Remove(CreatureData creature)
  {
    // List.Remove drops only the first matching entry and has no effect when none matches.
    _creatures.Remove(creature);
  }

  private void Remove(ActionData action)
  {
    _actions.Remove(action);
  }

  private void Remove(ArcaneFulcrumData arcaneFulcrum)
  {
    _arcaneFulcrums.Remove(arcaneFulcrum);
  }

  private void Remove(LevelObjectData levelObjectData)
  {
    if (levelObjectData == null)
    {
      return;
    }
    // Removes by ID rather than by reference, so every level object sharing that ID goes,
    // including a different copy of the same asset.
    _levelObjects.RemoveAll(o => o.ID == levelObjectData.ID);
  }

  private void Remove(CreatureAbility ability)
  {
    _creatureAbilities.Remove(ability);
  }

  private void Remove(AuraData aura)
  {
    _auras.Remove(aura);
  }

  private void Remove(DropItemData item)
  {
    _dropItems.Remove(item);
  }
}
