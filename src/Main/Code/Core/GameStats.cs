/*
 * Keeps one statistics entry per player, built empty or from a saved IO snapshot, and creates an
 * entry lazily the first time a player is asked for. Creature lookups and additions go through the
 * owning player's entry.
 */
using System.Collections.Generic;

public class GameStats
{
    public GameStats()
    {
        PlayersStats = new List<PlayerStats>();
    }

    public GameStats(IOGameStats io)
        : this()
    {
        foreach (IOPlayerStats playerStats in io.PlayersStats)
        {
            PlayerStats ps = new PlayerStats(playerStats);
            PlayersStats.Add(ps);
        }
    }

    public List<PlayerStats> PlayersStats { get; private set; }

    public PlayerStats LocalHumanPlayerStats
    {
        get
        {
            // During a running game the entry belongs to the local human player and is created if
            // missing; otherwise it falls back to the stored flag and may be null.
            if (GameInstance.Current != null)
            {
                return GetStats(GameInstance.Current.LocalHumanPlayer);
            }

            return PlayersStats.Find(s => s.IsLocalHuman);
        }
    }

    public PlayerStats GetStats(PlayerInstance player)
    {
        if (player == null) return null;

        PlayerStats stats = PlayersStats.Find(p => p.PlayerID == player.ID);
        // Lookup is by player ID, so repeated calls for the same player share one entry.
        if (stats == null)
        {
            stats = new PlayerStats(player);
            PlayersStats.Add(stats);
        }

        return stats;
    }

    public CreatureStats GetStats(CreatureInstance creature)
    {
        if (creature == null) return null;

        PlayerStats stats = GetStats(creature.Player);
        return stats.GetStats(creature);
    }

    public void AddCreature(CreatureInstance creature)
    {
        if (creature == null) return;

        PlayerStats stats = GetStats(creature.Player);
        stats.AddCreature(creature);
    }
}
