using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Daily reward table
/// </summary>
public class DailyRewardTable
{
    /// <summary>
    /// One day's reward. The Reward object is handed out by reference through GetReward and
    /// GetRewards.
    /// </summary>
    private struct TableEntry
    {
        public int Day;
        public Reward Reward;

        public TableEntry(int day, RewardItem item)
        {
            this.Day = day;
			this.Reward = new Reward(new List<RewardItem>() { item });
        }

        public TableEntry(int day, IEnumerable<RewardItem> items)
        {
            this.Day = day;
            this.Reward = new Reward(items);
        }
    }

    private const int DEFAULT_VERSION = 3;

    /// <summary>
    /// Reward items for specific day.
    /// 
    /// Day 1      100 gold
    /// Day 2      100 gold
    /// Day 3      100 gold
    /// Day 4      100 gold
    /// Day 5      200 gold
    /// Day 6      200 gold
    /// Day 7      300 gold
    /// </summary>
    private readonly List<TableEntry> _entries = new List<TableEntry>();

    /// <summary>
    /// Star faire version for which the table data for specific day is made
    /// </summary>
    public int Version
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets reward for the specified (consecutive) day.
    /// </summary>
    /// <param name="day">Day</param>
    /// <returns>Reward or null</returns>
    public Reward GetReward(int day)
    {
        // The table must hold at least one entry, because Max throws on an empty list. Days beyond
        // the last are clamped to it: with the default table, day 10 gives day 7's 300 gold, while
        // day 0 or less finds no entry and returns null.
        int max = _entries.Max(e => { return e.Day; });
        day = Mathf.Clamp(day, 0, max);

        foreach (TableEntry entry in _entries)
        {
            if (entry.Day == day)
            {
                return entry.Reward;
            }
        }

        return null;
    }

	/// <summary>
	/// Get a list of all the rewards in the row of rewards
	/// </summary>
	public List<Reward> GetRewards()
	{
		List<Reward> rewards = new List<Reward>();
		foreach(TableEntry entry in _entries)
		{
			rewards.Add(entry.Reward);
		}
		return rewards;
	}

    /// <summary>
    /// Loads default entries
    /// </summary>
    public void LoadDefault()
    {
        Version = DEFAULT_VERSION;

        _entries.Clear();
        _entries.Add(new TableEntry(1, new RewardItem() { Type = RewardItemType.Gold, Amount = 100 }));
        _entries.Add(new TableEntry(2, new RewardItem() { Type = RewardItemType.Gold, Amount = 100 }));
        _entries.Add(new TableEntry(3, new RewardItem() { Type = RewardItemType.Gold, Amount = 100 }));
        _entries.Add(new TableEntry(4, new RewardItem() { Type = RewardItemType.Gold, Amount = 100 }));
        _entries.Add(new TableEntry(5, new RewardItem() { Type = RewardItemType.Gold, Amount = 200 }));
        _entries.Add(new TableEntry(6, new RewardItem() { Type = RewardItemType.Gold, Amount = 200 }));
        _entries.Add(new TableEntry(7, new RewardItem() { Type = RewardItemType.Gold, Amount = 300 }));
    }

     /// <summary>
    /// Called to load the table configuration
    /// </summary>
    /// <param name="reader">Data reader</param>
    public void Load(BinaryReader reader)
    {
        // Layout must match Save: version, count, then day and reward per entry.
        this.Version = reader.ReadInt32();
        _entries.Clear();
        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            TableEntry entry;
			
            // Both fields are assigned before the struct is used, as the language requires for an
            // unconstructed local.
            entry.Day = reader.ReadInt32();
			IOReward io = new IOReward(reader);
			entry.Reward = new Reward(io);
            _entries.Add(entry);
        }

        // Older tables are still read in full, which moves the reader past them, and are then
        // replaced by the defaults.
        if (Version < DEFAULT_VERSION)
        {
            LoadDefault();
		}
    }

    /// <summary>
    /// Called to save the table configuration
    /// </summary>
    /// <param name="writer">Data writer</param>
    public void Save(BinaryWriter writer)
    {
        // Written in the same order Load reads it back.
        writer.Write(Version);
        writer.Write(_entries.Count);
        foreach (TableEntry entry in _entries)
        {
            writer.Write(entry.Day);
			IOReward io = new IOReward(entry.Reward);
			io.Write(writer);
        }
    }
    
}
