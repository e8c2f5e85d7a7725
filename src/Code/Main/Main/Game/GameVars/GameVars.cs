/*
 * Holds tunable game values: gold reward ranges plus five lookup tables for card drops, card
 * values, creature attributes, daily rewards and kill bonuses, all behind static accessors. Init
 * must run first, because it builds the tables and fills everything with compiled defaults. Until
 * then the table accessors return null, zero or an empty list. Load and Save move the same values
 * through one binary file in the persistent data folder, in a fixed order that starts with a
 * version number. Each table reads or writes its own section from the shared reader or writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class GameVars
{
    #region Create Variables
    
    // OutputPath: game_vars
    private const string FILE_NAME = "game_vars";
    // Remember - different values should be loaded anyway with the new format/versions. Set for new values below in LoadDefault()!
    private const int DEFAULT_VERSION = 7;
    /// <summary>
    /// Each table is created in Init and then shared by the accessors, Load, Save and LoadDefault;
    /// the last three use the tables without a null check, so they depend on Init having run.
    /// </summary>
    private static CardDropRateTable _cardDropTable;
    private static CardValueTable _cardValueTable;
    private static CreatureAttributesTable _creatureAttributesTable;
    private static DailyRewardTable _dailyRewardTable;
    private static KillBonusTable _killBonusTable;

    #endregion

    #region Properties 

    /// [save]
    public static int LevelCompletedMinGold { get; private set; }
    /// [save]
    public static int LevelCompletedMaxGold { get; private set; }
    /// [save]
    public static int OpenedPlunderPackMinGold { get; private set; }
    /// [save]
    public static int OpenedPlunderPackMaxGold { get; private set; }

    private static string FilePath
    {
        get { return Application.persistentDataPath + "/" + FILE_NAME; }
    }

    #endregion

    #region Methods

    public static void Init()
    {
        // The tables must exist before LoadDefault runs, since LoadDefault calls LoadDefault on
        // each of them.
        _cardDropTable = new CardDropRateTable();
        _cardValueTable = new CardValueTable();
        _creatureAttributesTable = new CreatureAttributesTable();
        _dailyRewardTable = new DailyRewardTable();
        _killBonusTable = new KillBonusTable();

        LoadDefault();
    }

    public static Card GetCardDrop()
    {
        if (_cardDropTable != null)
        {
            return _cardDropTable.GetCard();
        }

        return null;
    }

    public static Card GetCardDrop(CardDropType dropType)
    {
        if (_cardDropTable != null)
        {
            return _cardDropTable.GetCard(dropType);
        }

        return null;
    }

    public static int GetCardValue(Card card)
    {
        if (_cardValueTable != null)
        {
            return _cardValueTable.GetValue(card);
        }

        return 0;
    }

    public static CreatureAttributes GetAttributes(CreatureData creature)
    {
        if (_creatureAttributesTable != null)
        {
            return _creatureAttributesTable.GetStats(creature);
        }

        return null;
    }

    public static void ApplyAttributes(CreatureData creature)
    {
        CreatureAttributes attributes = GetAttributes(creature);
        // When no attributes come back, the creature is left unchanged.
        if (attributes != null)
        {
            creature.Apply(attributes);
        }
    }

    public static Reward GetDailyReward(int day)
    {
        if (_dailyRewardTable != null)
        {
            return _dailyRewardTable.GetReward(day);
        }

        return null;
    }

    public static List<Reward> GetDailyRewards()
    {
        if (_dailyRewardTable != null)
        {
            return _dailyRewardTable.GetRewards();
        }

        // Returns a new empty list rather than null, so callers can iterate before Init without a
        // null check.
        return new List<Reward>();
    }

    public static int GetKillBonus(CreatureInstance creature, CurrencyType currency)
    {
        if (_killBonusTable != null)
        {
            return _killBonusTable.GetKillBonus(creature, currency);
        }

        return 0;
    }

    public static int GetFirstKillBonus(CreatureInstance creature, CurrencyType currency)
    {
        if (_killBonusTable != null)
        {
            return _killBonusTable.GetFirstKillBonus(creature, currency);
        }

        return 0;
    }

    public static int GetLevelCompletedGold()
    {
        // With int arguments UnityEngine.Random.Range excludes the maximum, so adding 1 makes both
        // bounds reachable; with the defaults 40 and 80 the result is any whole number from 40 to
        // 80.
        int gold = UnityEngine.Random.Range(LevelCompletedMinGold, LevelCompletedMaxGold + 1);
        return gold;
    }

    public static int GetOpenedPlunderPackGold()
    {
        // Uses the same inclusive bounds; the defaults give 4 to 10.
        int gold = UnityEngine.Random.Range(OpenedPlunderPackMinGold, OpenedPlunderPackMaxGold + 1);
        return gold;
    }

    private static void Load()
    {
        if (File.Exists(FilePath))
        {
            try
            {
                FileStream fileStream = File.Open(FilePath, FileMode.Open);
                BinaryReader reader = new BinaryReader(fileStream);
                // The version comes first; a file whose version is at least DEFAULT_VERSION is
                // read field by field in exactly the order Save writes them, so adding, removing
                // or reordering a field in one method needs the same change in the other. A file
                // with a higher version is still parsed with this layout.
                int version = reader.ReadInt32();

                if (version >= DEFAULT_VERSION)
                {
                    LevelCompletedMinGold = reader.ReadInt32();
                    LevelCompletedMaxGold = reader.ReadInt32();
                    OpenedPlunderPackMinGold = reader.ReadInt32();
                    OpenedPlunderPackMaxGold = reader.ReadInt32();
                    _cardDropTable.Load(reader);
                    _cardValueTable.Load(reader);
                    _creatureAttributesTable.Load(reader);
                    _dailyRewardTable.Load(reader);
                    _killBonusTable.Load(reader);
                }

                reader.Close();
                fileStream.Close();

                // Load defaults for older saved version files
                if (version < DEFAULT_VERSION)
                {
                    // Older files are closed without reading any values, so every value comes from
                    // LoadDefault.
                    LoadDefault();
                }
            }
            catch (Exception e)
            {
                // Any read failure, such as a truncated file, is logged, and then every value,
                // including any already read, is reset to defaults.
                Debug.LogException(e);
                LoadDefault();
            }
        }
        else
        {
            // With no file yet, the compiled defaults are used.
            LoadDefault();
        }
    }

    private static void Save()
    {
        try
        {
            // Exceptions while writing are only logged; nothing is retried and the in-memory
            // values stay as they are.
            FileStream fileStream = File.Open(FilePath, FileMode.OpenOrCreate);
            BinaryWriter writer = new BinaryWriter(fileStream);

            // Always save file as latest version with all current fields/values
            writer.Write(DEFAULT_VERSION); 
            // Fields follow in the same order Load reads them, and because the version written is
            // DEFAULT_VERSION, the next Load accepts this file.
            writer.Write(LevelCompletedMinGold);
            writer.Write(LevelCompletedMaxGold);
            writer.Write(OpenedPlunderPackMinGold);
            writer.Write(OpenedPlunderPackMaxGold);
            _cardDropTable.Save(writer);
            _cardValueTable.Save(writer);
            _creatureAttributesTable.Save(writer);
            _dailyRewardTable.Save(writer);
            _killBonusTable.Save(writer);

            writer.Close();
            fileStream.Close();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private static void LoadDefault()
    {
        // Update values here if new vars added (compile default)
        LevelCompletedMinGold = 40;
        // These are the values used whenever no usable file is read; each min/max pair feeds the
        // inclusive random ranges above.
        LevelCompletedMaxGold = 80;
        OpenedPlunderPackMinGold = 4;
        OpenedPlunderPackMaxGold = 10;
        _cardDropTable.LoadDefault();
        _cardValueTable.LoadDefault();
        _creatureAttributesTable.LoadDefault();
        _dailyRewardTable.LoadDefault();
        _killBonusTable.LoadDefault();
    }

    #endregion
}
