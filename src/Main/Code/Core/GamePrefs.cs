/*
 * Stores player selections in PlayerPrefs: the game mode, the level, a grid flag and up to three
 * wizard slots per player. Each write calls PlayerPrefs.Save so it is flushed at once. Wizard
 * slots are keyed by player ID and slot index, and the helper methods all read them back through
 * GetSelectedWizard.
 */
using System.Collections.Generic;
using UnityEngine;

public static class GamePrefs
{
    public static GameMode SelectedGameMode
    {
        get { return (GameMode)PlayerPrefs.GetInt("SelectedGameMode", 0); }
        set
        {
            PlayerPrefs.SetInt("SelectedGameMode", (int)value);
            PlayerPrefs.Save();
        }
    }

    public static int SelectedLevelID
    {
        get { return PlayerPrefs.GetInt("SelectedLevelID", 0); }
        set
        {
            PlayerPrefs.SetInt("SelectedLevelID", value);
            PlayerPrefs.Save();
        }
    }

    public static LevelData SelectedLevel
    {
        get { return GameResources.GetLevel(SelectedLevelID); }
        // A null level stores ID 0, which is also the value the getter falls back to when nothing
        // is stored.
        set { SelectedLevelID = value != null ? value.ID : 0; }
    }

    public static bool ShowGrid
    {
        get { return true; }
        set
        {
            PlayerPrefs.SetInt("ShowGrid", value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    public static CreatureData GetSelectedWizard(int playerID, int slot)
    {
        CreatureData wizard = null;
        string key = string.Format("SelectedWizard_{0}_{1}", playerID, slot);
        // Only slot 0 is seeded: if it has never been set, it gets a fixed wizard ID, so a player
        // always has a first wizard key, while unset slots 1 and 2 return null.
        if (!PlayerPrefs.HasKey(key) && slot == 0)
        {
            PlayerPrefs.SetInt(key, 191);
            PlayerPrefs.Save();
        }

        if (PlayerPrefs.HasKey(key))
        {
            int wizardID = PlayerPrefs.GetInt(key);
            wizard = Game.Inventory.GetWizard(wizardID);
        }

        return wizard;
    }

    public static List<CreatureData> GetSelectedWizards(int playerID)
    {
        List<CreatureData> result = new List<CreatureData>();
        for (int i = 0; i < 3; ++i)
        {
            CreatureData wizard = GetSelectedWizard(playerID, i);
            if (wizard != null)
            {
                result.Add(wizard);
            }
        }

        return result;
    }

    public static WizardSetup GetWizardSetup(int playerID, int slot)
    {
        CreatureData wizard = GetSelectedWizard(playerID, slot);
        if (wizard == null) return null;

        return GetWizardSetup(wizard, playerID);
    }

    public static WizardSetup GetWizardSetup(CreatureData wizard, int playerID = 1)
    {
        // For player 1, a wizard not in the inventory gets a fresh setup instead of one loaded
        // from saved data; every other case loads the stored setup for that player.
        if (playerID == 1 && !Game.Inventory.HasWizard(wizard))
        {
            return new WizardSetup(wizard);
        }

        return WizardSetup.Load(wizard, playerID);
    }

    public static void SetSelectedWizard(int playerID, int slot, CreatureData wizard)
    {
        string key = string.Format("SelectedWizard_{0}_{1}", playerID, slot);
        // Clearing a slot stores -1 rather than deleting the key, so the key still exists and
        // GetSelectedWizard passes -1 to the inventory lookup.
        PlayerPrefs.SetInt(key, wizard != null ? wizard.ID : -1);
        PlayerPrefs.Save();
    }

    public static void SetSelectedWizard(int playerID, int slot, WizardSetup wizardSetup)
    {
        SetSelectedWizard(playerID, slot, wizardSetup != null ? wizardSetup.Wizard : null);
    }

    public static int GetSelectedSlot(int playerID, CreatureData wizard)
    {
        for (int i = 0; i < 3; ++i)
        {
            CreatureData w = GetSelectedWizard(playerID, i);
            // Matches by reference or by equal ID, so two separate objects for the same wizard
            // count as one; -1 means the wizard is in none of the three slots.
            if (w == wizard || (w != null && wizard != null && w.ID == wizard.ID))
            {
                return i;
            }
        }

        return -1;
    }
}
