/*
 * Loads game data assets from fixed folders under Unity's Resources and caches each kind in a
 * static list on first request, so later calls skip the load. Each GetXs method fills its cache,
 * and the matching GetX(id) calls it and returns the first entry with that ID, or null when the ID
 * is 0 or nothing matches. Combined views, such as all creatures or all actions, are built from
 * the per-folder caches. UnloadUnusedAssets clears every cache so the next getter loads again
 * through Resources, and GetUniqueAssetID scans all asset IDs for the lowest free one.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public static class GameResources
{
  /// <summary>
  /// Folder paths relative to a Resources folder, passed to Resources.LoadAll; nested ones are
  /// built by appending to a base, so WIZARDS_PATH resolves to Creatures/Wizards.
  /// </summary>
  private const string LEVELS_PATH = "Levels";
  private const string CAMPAIGNS_PATH = "Campaigns";
  private const string BASE_CREATURES_PATH = "Creatures";
  private const string WIZARDS_PATH = BASE_CREATURES_PATH + "/Wizards";
  private const string MONSTERS_PATH = BASE_CREATURES_PATH + "/Monsters";
  private const string BASE_ACTIONS_PATH = "Actions";
  private const string SUMMON_SPELLS_PATH = BASE_ACTIONS_PATH + "/Summoning";
  private const string SPELLS_PATH = BASE_ACTIONS_PATH + "/Spells";
  private const string CATACLYSM_PATH = BASE_ACTIONS_PATH + "/Grand Magic";
  private const string ABILITY_ACTION_PATH = BASE_ACTIONS_PATH + "/Abilities";
  private const string DEFAULT_ACTIONS_PATH = BASE_ACTIONS_PATH + "/Default";
  private const string ARCANE_FULCRUMS_PATH = "ArcaneFulcrum";
  private const string LEVEL_OBJECTS_PATH = "LevelObjects";
  private const string CREATURE_ABILITY_PATH = BASE_CREATURES_PATH + "/Abilities";
  private const string AURA_PATH = BASE_CREATURES_PATH + "/Auras";
  private const string ATTRIBUTE_TEXTURE_PATH = "Textures/GUI/Attributes";
  private const string DROP_ITEM_PATH = "DropItems";
  private const string MAGIC_ITEM_PATH = BASE_ACTIONS_PATH + "/Magic Items";
  private const string CONTAINER_ITEM_PATH = "Container Items";

  /// <summary>
  /// Lazy caches, each null until its getter first loads it and null again after
  /// UnloadUnusedAssets; _allActions is assembled from the other action caches rather than loaded
  /// from a folder.
  /// </summary>
  private static List<LevelData> _levels;
  private static List<CampaignData> _campaigns;
  private static List<CreatureData> _wizards;
  private static List<CreatureData> _monsters;
  private static List<ActionData> _summonSpells;
  private static List<ActionData> _spells;
  private static List<ActionData> _abilityActions;
  private static List<ActionData> _defaultActions;
  private static List<ActionData> _cataclysmSpells;
  private static List<ActionData> _allActions;
  private static List<CreatureAbility> _creatureAbilities;
  private static List<AuraData> _auras;
  private static List<Texture2D> _attributeTextures;
  private static List<ArcaneFulcrumData> _arcaneFulcrums;
  private static List<LevelObjectData> _levelObjects;
  private static List<DropItemData> _dropItems;
  private static List<ActionData> _magicItems;
  private static List<ContainerItemData> _containerItems;

  /// <summary>
  /// Returns a new list on each call, so callers may add, remove or reorder entries without
  /// touching the cache; the LevelData objects inside are the same shared assets.
  /// </summary>
  public static List<LevelData> GetLevels()
  {
    if (_levels != null)
      return new List<LevelData>(_levels);

    // Only reached while the cache is null: on the first call, or after UnloadUnusedAssets.
    var resources = Resources.LoadAll<LevelData>(LEVELS_PATH);
    _levels = new List<LevelData>(resources);
    return new List<LevelData>(_levels);
  }

  public static List<CampaignData> GetCampaigns()
  {
    if (_campaigns != null)
      return new List<CampaignData>(_campaigns);

    var resources = Resources.LoadAll<CampaignData>(CAMPAIGNS_PATH);
    _campaigns = new List<CampaignData>(resources);
    // Sorted once at load by Order ascending, so every copy handed out keeps that order; for
    // example, Orders 3, 1, 2 come back as 1, 2, 3.
    _campaigns.Sort((c1, c2) => c1.Order.CompareTo(c2.Order));
    return new List<CampaignData>(_campaigns);
  }

  public static CampaignData GetCampaign(int id)
  {
    // ID 0 counts as no campaign and returns null before anything is loaded; the other ID lookups
    // follow the same rule.
    if (id == 0)
      return null;

    var campaigns = GetCampaigns();
    // FirstOrDefault gives null when no campaign has the ID, and the first in sorted order when
    // several share it.
    return campaigns.FirstOrDefault(c => c.ID == id);
  }

  public static LevelData GetLevel(int id)
  {
    if (id == 0)
      return null;

    var levels = GetLevels();
    return levels.FirstOrDefault(l => l.ID == id);
  }

  public static List<CreatureData> GetWizards()
  {
    if (_wizards != null)
      return new List<CreatureData>(_wizards);

    var resources = Resources.LoadAll<CreatureData>(WIZARDS_PATH);
    _wizards = new List<CreatureData>(resources);

    // Runs once per load of the cache, not once per GetWizards call, because later calls copy the
    // list that was already processed.
    foreach (CreatureData wizard in _wizards)
      GameVars.ApplyAttributes(wizard);

    return new List<CreatureData>(_wizards);
  }

  public static CreatureData GetWizard(int id)
  {
    if (id == 0)
      return null;

    var wizards = GetWizards();
    return wizards.FirstOrDefault(w => w.ID == id);
  }

  public static List<CreatureData> GetMonsters()
  {
    if (_monsters != null)
      return new List<CreatureData>(_monsters);

    var resources = Resources.LoadAll<CreatureData>(MONSTERS_PATH);
    _monsters = new List<CreatureData>(resources);

    // Same once-per-load step as for wizards.
    foreach (CreatureData monster in _monsters)
      GameVars.ApplyAttributes(monster);

    return new List<CreatureData>(_monsters);
  }

  public static CreatureData GetMonster(int id)
  {
    if (id == 0)
      return null;

    var monsters = GetMonsters();
    return monsters.FirstOrDefault(m => m.ID == id);
  }

  public static List<ActionData> GetSummonSpells()
  {
    if (_summonSpells != null)
      return new List<ActionData>(_summonSpells);

    var spells = Resources.LoadAll<ActionData>(SUMMON_SPELLS_PATH);
    _summonSpells = new List<ActionData>(spells);
    return new List<ActionData>(_summonSpells);
  }

  public static ActionData GetSummonSpell(int id)
  {
    if (id == 0)
      return null;

    var spells = GetSummonSpells();
    return spells.FirstOrDefault(s => s.ID == id);
  }

  public static ActionData GetSummonSpell(CreatureData monster)
  {
    if (monster == null)
      return null;

    var range = GetSummonSpells();
    // Matches by the monster object held in each spell's SummonCreature, not by ID, so the
    // argument must be the same asset object; the result is the first spell in load order, or
    // null.
    var spell = range.Find(s => s.SummonCreature == monster);
    return spell;
  }

  public static List<ActionData> GetSpells()
  {
    if (_spells != null)
      return new List<ActionData>(_spells);

    var spells = Resources.LoadAll<ActionData>(SPELLS_PATH);
    _spells = new List<ActionData>(spells);
    return new List<ActionData>(_spells);
  }

  public static ActionData GetSpell(int id)
  {
    if (id == 0)
      return null;

    var spells = GetSpells();
    return spells.FirstOrDefault(s => s.ID == id);
  }

  public static List<ActionData> GetScrolls()
  {
    var spells = GetSpells();
    // Filtered again on every call and not cached; the result may be empty.
    var scrolls = spells.Where(s => s.IsAvailableAsScroll).ToList();
    return scrolls;
  }

  public static List<ActionData> GetSpecialScrolls()
  {
    var spells = GetSpells();
    var specials = spells.Where(s => s.IsAvailableAsSpecialScroll).ToList();
    return specials;
  }

  public static List<ActionData> GetAbilityActions()
  {
    if (_abilityActions != null)
      return new List<ActionData>(_abilityActions);

    var spells = Resources.LoadAll<ActionData>(ABILITY_ACTION_PATH);
    _abilityActions = new List<ActionData>(spells);
    return new List<ActionData>(_abilityActions);
  }

  public static List<ActionData> GetDefaultActions()
  {
    if (_defaultActions != null)
      return new List<ActionData>(_defaultActions);

    var spells = Resources.LoadAll<ActionData>(DEFAULT_ACTIONS_PATH);
    _defaultActions = new List<ActionData>(spells);
    return new List<ActionData>(_defaultActions);
  }

  public static List<ActionData> GetCataclysmSpells()
  {
    if (_cataclysmSpells != null)
      return new List<ActionData>(_cataclysmSpells);

    var spells = Resources.LoadAll<ActionData>(CATACLYSM_PATH);
    _cataclysmSpells = new List<ActionData>(spells);
    return new List<ActionData>(_cataclysmSpells);
  }

  public static List<CreatureData> GetCreatures()
  {
    // Wizards come before monsters, so GetCreature returns the wizard when both kinds use the same
    // ID; this combined list is rebuilt on every call.
    var creatures = new List<CreatureData>();
    creatures.AddRange(GetWizards());
    creatures.AddRange(GetMonsters());
    return creatures;
  }

  public static CreatureData GetCreature(int id)
  {
    if (id == 0)
      return null;

    var creatures = GetCreatures();
    return creatures.FirstOrDefault(c => c.ID == id);
  }

  public static List<ActionData> GetActions()
  {
    // Unlike the per-folder getters above, this returns the cached list itself, so a change a
    // caller makes to it is seen by every later GetActions and GetAction call.
    if (_allActions == null)
    {
      // Filled once from the six action caches in this order, which is also the order GetAction
      // searches; any of those caches not yet loaded is loaded here. The list keeps its own
      // references, so it stays filled until UnloadUnusedAssets clears it.
      _allActions = new List<ActionData>();
      _allActions.AddRange(GetAbilityActions());
      _allActions.AddRange(GetDefaultActions());
      _allActions.AddRange(GetCataclysmSpells());
      _allActions.AddRange(GetSpells());
      _allActions.AddRange(GetSummonSpells());
      _allActions.AddRange(GetMagicItems());
    }
    return _allActions;
  }

  public static ActionData GetAction(int id)
  {
    if (id == 0)
      return null;

    var actions = GetActions();
    return actions.FirstOrDefault(a => a.ID == id);
  }

  public static List<CreatureAbility> GetCreatureAbilities()
  {
    // Returns the cached list itself rather than a copy, as do all the getters below it.
    if (_creatureAbilities == null)
    {
      var abilities = Resources.LoadAll<CreatureAbility>(CREATURE_ABILITY_PATH);
      _creatureAbilities = new List<CreatureAbility>(abilities);
    }
    return _creatureAbilities;
  }

  public static CreatureAbility GetCreatureAbility(int id)
  {
    if (id == 0)
      return null;

    var abilities = GetCreatureAbilities();
    return abilities.FirstOrDefault(ca => ca.ID == id);
  }

  public static List<AuraData> GetAuras()
  {
    if (_auras == null)
    {
      var auras = Resources.LoadAll<AuraData>(AURA_PATH);
      _auras = new List<AuraData>(auras);
    }
    return _auras;
  }

  public static AuraData GetAura(int id)
  {
    if (id == 0)
      return null;

    var auras = GetAuras();
    return auras.FirstOrDefault(a => a.ID == id);
  }

  private static List<Texture2D> GetAttributeTextures()
  {
    if (_attributeTextures == null)
    {
      var textures = Resources.LoadAll<Texture2D>(ATTRIBUTE_TEXTURE_PATH);
      _attributeTextures = new List<Texture2D>(textures);
    }
    return _attributeTextures;
  }

  public static Texture2D GetAttributeTexture(CreatureAttribute attribute)
  {
    var textures = GetAttributeTextures();

    // The texture name is built from the attribute: Speed gives icon_movement, Hitpoints gives
    // icon_hp, and Dexterity gives icon_dexterity through its lowercased enum name.
    var textureName = "icon_";
    switch (attribute)
    {
      case CreatureAttribute.Speed:
        textureName += "movement";
        break;
      case CreatureAttribute.Dexterity:
      case CreatureAttribute.Toughness:
      case CreatureAttribute.Willpower:
      case CreatureAttribute.Shield:
      case CreatureAttribute.Skill:
        textureName += attribute.ToString().ToLower();
        break;
      case CreatureAttribute.Hitpoints:
        textureName += "hp";
        break;
    }

    // An attribute not listed in the switch leaves the name as icon_; a name with no matching
    // texture returns null.
    var texture = textures.FirstOrDefault(t => t.name == textureName);
    return texture;
  }

  public static List<ArcaneFulcrumData> GetArcaneFulcrums()
  {
    if (_arcaneFulcrums == null)
    {
      var fulcrums = Resources.LoadAll<ArcaneFulcrumData>(ARCANE_FULCRUMS_PATH);
      _arcaneFulcrums = new List<ArcaneFulcrumData>(fulcrums);
    }
    return _arcaneFulcrums;
  }

  public static ArcaneFulcrumData GetArcaneFulcrum(int id)
  {
    if (id == 0)
      return null;

    var fulcrums = GetArcaneFulcrums();
    return fulcrums.FirstOrDefault(a => a.ID == id);
  }

  public static List<LevelObjectData> GetLevelObjects()
  {
    if (_levelObjects == null)
    {
      var levelObjects = Resources.LoadAll<LevelObjectData>(LEVEL_OBJECTS_PATH);
      _levelObjects = new List<LevelObjectData>(levelObjects);
    }
    return _levelObjects;
  }

  public static LevelObjectData GetLevelObject(int id)
  {
    if (id == 0)
      return null;

    var levelObjects = GetLevelObjects();
    return levelObjects.FirstOrDefault(o => o.ID == id);
  }

  public static List<DropItemData> GetDropItems()
  {
    if (_dropItems == null)
    {
      var items = Resources.LoadAll<DropItemData>(DROP_ITEM_PATH);
      _dropItems = new List<DropItemData>(items);
    }
    return _dropItems;
  }

  public static DropItemData GetDropItem(int id)
  {
    if (id == 0)
      return null;

    var items = GetDropItems();
    return items.FirstOrDefault(d => d.ID == id);
  }

  public static List<ActionData> GetMagicItems()
  {
    if (_magicItems == null)
    {
      var items = Resources.LoadAll<ActionData>(MAGIC_ITEM_PATH);
      _magicItems = new List<ActionData>(items);
    }
    return _magicItems;
  }

  public static ActionData GetMagicItem(int id)
  {
    if (id == 0)
      return null;

    var items = GetMagicItems();
    return items.FirstOrDefault(mi => mi.ID == id);
  }

  public static List<ContainerItemData> GetContainerItems()
  {
    if (_containerItems == null)
    {
      var items = Resources.LoadAll<ContainerItemData>(CONTAINER_ITEM_PATH);
      _containerItems = new List<ContainerItemData>(items);
    }
    return _containerItems;
  }

  public static ContainerItemData GetContainerItem(int id)
  {
    if (id == 0)
      return null;

    var items = GetContainerItems();
    return items.FirstOrDefault(item => item.ID == id);
  }

  public static List<AssetData> LoadAllAssets()
  {
    // Loads from the root of Resources on every call and is not cached, so it covers every
    // AssetData in Resources, not only the folders above.
    var resources = Resources.LoadAll<AssetData>(string.Empty);
    return new List<AssetData>(resources);
  }

  public static void UnloadUnusedAssets()
  {
    // Null static of resources
    _levels = null;
    _campaigns = null;
    _wizards = null;
    _monsters = null;
    _summonSpells = null;
    _spells = null;
    _abilityActions = null;
    _defaultActions = null;
    _cataclysmSpells = null;
    _allActions = null;
    _creatureAbilities = null;
    _auras = null;
    _attributeTextures = null;
    _arcaneFulcrums = null;
    _levelObjects = null;
    _dropItems = null;
    _magicItems = null;
    _containerItems = null;

    Resources.UnloadUnusedAssets();
  }
  
  public static int GetUniqueAssetID()
  {
    var list = LoadAllAssets();

    // Tries IDs 1 to 65534 in turn and returns the first one no asset uses; for example, existing
    // IDs 1, 2 and 4 give 3. Each try scans the whole list.
    for (var assetID = 1; assetID < ushort.MaxValue; assetID++)
    {
      var asset = list.Find(a => a.ID == assetID);
      if (asset == null)
        return assetID;
    }
    
    // 0 means every ID in the range is taken, the same value the getters treat as no asset.
    return 0;
  }
}
