using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The in-game HUD: holds one GUIUnitHUD (made from UnitHUDPrefab) per spawned unit, and the colours, times, sprites
/// and dice textures the unit HUDs show (each GUIUnitHUD reads them from the HUD above it).
/// </summary>
public class HUD : MonoBehaviour
{
    public GUIUnitHUD UnitHUDPrefab;

    // Dice textures, one per side: index 0 shows 1.
    public Texture[] DiceTextures;

    public Sprite HitpointsSprite;
    public Sprite ShieldSprite;

    public Color CanMoveColor = Color.green;
    public Color CannotMoveColor = Color.gray;
    public Color EnemyColor = Color.red;
    public Color TerrorColor = new Color(0.6f, 0.2f, 0.8f);
    public Color DamageColor = Color.red;
    public Color HealColor = Color.green;
    public Color ShieldColor = new Color(0f, 1f, 1f);
    public Color FailureColor = Color.white;
    public Color GoldColor = Color.yellow;
    public Color WarpstoneColor = Color.green;
    public Color PowerColor = new Color(0f, 1f, 1f);

    public float SelectedAlpha = 1f;
    public float UnselectedAlpha = 0.5f;
    public float FadeInTime = 0.25f;
    public float FadeOutTime = 0.5f;
    public float HUDStayTime = 2f;
    public float HudtextStayTime = 1.5f;

    private readonly Dictionary<UnitInstance, GUIUnitHUD> _huds = new Dictionary<UnitInstance, GUIUnitHUD>();

    public static HUD Instance { get; private set; }

    /// <summary>
    /// Creates the HUD of a spawned unit (once), following the unit.
    /// </summary>
    public static void AddUnit(UnitInstance unit)
    {
        if (Instance == null || unit == null || Instance._huds.ContainsKey(unit))
            return;

        if (Instance.UnitHUDPrefab == null)
        {
            Debug.LogError("HUD has no unit HUD prefab.", Instance.gameObject);
            return;
        }

        GUIUnitHUD hud = (GUIUnitHUD)Instantiate(Instance.UnitHUDPrefab);
        hud.transform.parent = Instance.transform;
        hud.transform.localScale = Vector3.one;
        hud.name = string.Format("HUD - {0}", unit.name);
        hud.Unit = unit;

        if (hud.CreatureHUD != null)
            hud.CreatureHUD.target = unit.transform;

        if (hud.TargetHud != null)
            hud.TargetHud.target = unit.transform;

        hud.SetGameObjectActive(true);
        Instance._huds.Add(unit, hud);
    }

    /// <summary>
    /// The HUD of the creature, null when it has none (or it was destroyed).
    /// </summary>
    public static GUIUnitHUD GetHUD(CreatureInstance creature)
    {
        GUIUnitHUD hud;
        if (Instance == null || creature == null || !Instance._huds.TryGetValue(creature, out hud))
            return null;

        return hud;
    }

    /// <summary>
    /// The texture of the die side (1..6; clamped to the textures there are).
    /// </summary>
    public Texture GetDiceTexture(int side)
    {
        if (DiceTextures == null || DiceTextures.Length == 0)
            return null;

        return DiceTextures[Mathf.Clamp(side, 1, DiceTextures.Length) - 1];
    }

    public void Awake()
    {
        Instance = this;
    }

    public void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }
}
