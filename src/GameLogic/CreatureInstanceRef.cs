/// <summary>
/// Reference to a creature instance that outlives it (kill lists, stats): its IDs and data.
/// </summary>
public class CreatureInstanceRef
{
    private CreatureInstance _creature;

    public CreatureInstanceRef(CreatureInstance creature)
    {
        _creature = creature;
        InstanceID = creature.InstanceID;
        PlayerID = creature.PlayerID;
        SpawnID = creature.SpawnID;
        Data = creature.Data;
    }

    public CreatureInstanceRef(IOCreatureInstanceRef io)
    {
        InstanceID = io.InstanceID;
        PlayerID = io.PlayerID;
        SpawnID = io.SpawnID;
        Data = GameResources.GetCreature(io.DataID);
    }

    public int InstanceID { get; private set; }

    public int PlayerID { get; private set; }

    public int SpawnID { get; private set; }

    public CreatureData Data { get; private set; }

    public bool IsWizard
    {
        get { return Data != null && Data.Type == CreatureType.Wizard; }
    }

    // The referenced creature while it exists in the running game.
    private CreatureInstance Creature
    {
        get
        {
            if (_creature == null && GameInstance.Current != null)
            {
                _creature = GameInstance.Current.GetCreature(InstanceID);
            }
            return _creature;
        }
    }

    /// <summary>
    /// True when the creature is dead or gone from the running game.
    /// </summary>
    public bool IsKilled
    {
        get
        {
            if (GameInstance.Current == null)
            {
                return false;
            }
            CreatureInstance creature = Creature;
            return creature == null || creature.State == UnitState.Killed || creature.Hitpoints <= 0;
        }
    }
}
