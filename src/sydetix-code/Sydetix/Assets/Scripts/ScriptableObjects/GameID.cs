/// <summary>
/// Holds named integer IDs as constants, grouped by the comments into campaigns, wizards, monsters,
/// actions, an ability, a level, drop items and containers. Every value here differs from the
/// others and none is 0, the value GameData's lookups treat as no asset, so any of them can reach a
/// real search there. Nothing here checks that a value matches a loaded asset, and a number with no
/// match just makes those lookups return null.
/// </summary>
public class GameID
{
  // Campaigns
  public const int CAMPAIGN_ELVEN_RUINS = 195;
  public const int CAMPAIGN_CHAOS_WASTES = 196;

  // Wizards
  public const int WIZARD_BRIGHT_WIZARD = 191;
  public const int WIZARD_CELESTIAL_WIZARD = 72;
  public const int WIZARD_DARK_ELF = 192;
  public const int WIZARD_CHAOS_LORD = 71;
  public const int WIZARD_BALTHASAR_GELT = 190;
  public const int WIZARD_TECLIS = 133;
  public const int WIZARD_WURRZAG = 73;
  public const int WIZARD_TETTO_EKO = 18;

  // Monsters
  public const int MONSTER_BLOODTHIRSTER = 64;
  public const int MONSTER_CYGOR = 65;
  public const int MONSTER_GHORGON = 66;
  public const int MONSTER_GIANT = 67;
  public const int MONSTER_HARPY = 68;
  public const int MONSTER_KEEPER_OF_SECRETS = 167;
  public const int MONSTER_LORD_OF_CHANGE = 69;
  public const int MONSTER_STONE_TROLL = 70;

  // Actions
  public const int ACTION_SOULBLIGHT = 21;
  public const int ACTION_FIREBALL = 26;
  public const int ACTION_CASCADING_FIRE_CLOAK = 30;
  public const int ACTION_CHAIN_LIGHTNING = 32;
  public const int ACTION_URANNONS_THUNDERBOLT = 34;
  public const int ACTION_SEARING_DOOM = 49;
  public const int ACTION_KADONS_SCROLL_OF_BINDING = 189;
  public const int ACTION_APOTHEOSIS = 155;
  public const int ACTION_ARCANE_UNFORGING = 177;
  public const int ACTION_HAND_OF_GLORY = 174;
  public const int ACTION_SOUL_QUENCH = 142;
  public const int ACTION_WALK_BETWEEN_WORLDS = 175;
  public const int ACTION_HURL = 122;
  public const int ACTION_BLOODGREED = 4;
  public const int ACTION_DEFAULT_MELEE_KEEPER_OF_SECRETS = 168;
  public const int ACTION_LASH_OF_SLAANESH = 169;
  public const int ACTION_MAGMA_STORM = 12;
  public const int ACTION_DOOM_AND_DARKNESS = 22;
  public const int ACTION_DOOMBOLT = 180;
  public const int ACTION_WIND_BLAST = 35;
  public const int ACTION_GAZE_OF_MORK = 87;

  // Abilities
  public const int ABILITY_FALL_OVER = 5;

  // Levels
  public const int LEVEL_LUSTRIA_PART8 = 197;

  // Drop Items
  public const int DROP_ITEM_PLUNDERPACK = 20;
  public const int DROP_ITEM_GOLDPACK = 36;
  public const int DROP_ITEM_WARPSTONE = 37;

  // Containers
  public const int CONTAINER_CHAMON_LEGENDARY = 225;
  public const int CONTAINER_GHUR_LEGENDARY = 235;
  public const int CONTAINER_AGSHY_LEGENDARY = 221;
  public const int CONTAINER_AZUR_LEGENDARY = 229;
}
