/*
 * Serialises per-creature statistics: a reference to the creature, a list of kills (each with its
 * own creature reference and two gold amounts) and a level-completion gold amount. Each creature
 * reference is nested as a full IOCreatureInstanceRef record, including its own version.
 */
using System.Collections.Generic;
using System.IO;

public class IOCreatureStats
{
    private const ushort VERSION = 1;

    #region Properties

    public IOCreatureInstanceRef Creature { get; private set; }
    public List<KillEntry> Kills { get; private set; }
    /// <summary>
    /// This is the only property with a public setter.
    /// </summary>
    public int LevelCompletedBonusGold { get; set; }

    #endregion

    #region Constructors

    public IOCreatureStats(CreatureStats stats)
    {
        Creature = new IOCreatureInstanceRef(stats.Creature);

        Kills = new List<KillEntry>();
        foreach (var kill in stats.Kills)
        {
            var killEntry = new KillEntry()
            {
                Creature = new IOCreatureInstanceRef(kill.Creature),
                KillBonusGold = kill.KillBonusGold,
                FirstKillBonusGold = kill.FirstKillBonusGold,
            };
            Kills.Add(killEntry);
        }

        LevelCompletedBonusGold = stats.LevelCompletedBonusGold;
    }

    public IOCreatureStats(IOCreatureStats other)
    {
        Creature = new IOCreatureInstanceRef(other.Creature);
        // Copies the Creature reference but not the kill entries, so both records share the same
        // KillEntry objects, whose fields are public and mutable.
        Kills = new List<KillEntry>(other.Kills);
        LevelCompletedBonusGold = other.LevelCompletedBonusGold;
    }

    public IOCreatureStats(BinaryReader reader)
    {
        // Only one layout exists, so the version is read to move past it without branching.
        var version = reader.ReadUInt16();

        Creature = new IOCreatureInstanceRef(reader);

        Kills = new List<KillEntry>();
        // The kill count is a four-byte Int32, not the single-byte count used for lists elsewhere.
        var count = reader.ReadInt32();
        for (var i = 0; i < count; i++)
        {
            var killEntry = new KillEntry()
            {
                Creature = new IOCreatureInstanceRef(reader),
                KillBonusGold = reader.ReadInt32(),
                FirstKillBonusGold = reader.ReadInt32(),
            };
            Kills.Add(killEntry);
        }

        LevelCompletedBonusGold = reader.ReadInt32();
    }

    #endregion

    #region Methods

    public void Write(BinaryWriter writer)
    {
        writer.Write(VERSION);

        Creature.Write(writer);

        writer.Write(Kills.Count);
        foreach (var kill in Kills)
        {
            kill.Creature.Write(writer);
            writer.Write(kill.KillBonusGold);
            writer.Write(kill.FirstKillBonusGold);
        }

        writer.Write(LevelCompletedBonusGold);
    }

    #endregion

    /// <summary>
    /// Mutable holder for one kill. Write and the reading constructor handle it field by field in
    /// the order Creature, KillBonusGold, FirstKillBonusGold.
    /// </summary>
    public class KillEntry
    {
        public IOCreatureInstanceRef Creature;
        public int KillBonusGold;
        public int FirstKillBonusGold;
    }
}
