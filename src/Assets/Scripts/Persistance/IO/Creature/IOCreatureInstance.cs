/*
 * Saves and restores the runtime state of one creature as a binary record that follows the
 * IOUnitInstance data handled by the base class. Links to its definition, summoner, binding
 * creature, actions, passive actions, magic items and auras are stored as instance IDs. After the
 * reading constructor, the object properties stay empty until Init resolves the IDs through a
 * GameInstance. The capture constructor snapshots a CreatureInstance, including its transform's
 * Euler rotation, and the copy constructor clones another record. Records of versions 1 and 2
 * remain readable, with the missing fields defaulted.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class IOCreatureInstance : IOUnitInstance
{
    /// <summary>
    /// Written after the base record's own data. Version 2 added Rotation and version 3 added
    /// BoundByInstanceID.
    /// </summary>
    private const ushort VERSION = 3;

    #region Properties

    public int DataID { get; private set; }
    public int SummonedByInstanceID { get; private set; }
    public int BoundByInstanceID { get; private set; }
    /// <summary>
    /// Hit points, stat modifiers, shield and the counters are each narrowed to one byte (the
    /// modifiers signed, -128..127) to match their stream fields.
    /// </summary>
    public byte MaxHitpoints { get; private set; }
    public byte Hitpoints { get; private set; }
    public sbyte SpeedMod { get; private set; }
    public sbyte SkillMod { get; private set; }
    public sbyte DexterityMod { get; private set; }
    public sbyte ToughnessMod { get; private set; }
    public sbyte WillpowerMod { get; private set; }
    public byte Shield { get; private set; }

    public Dictionary<byte, short> Modifiers { get; private set; }
    public bool HasMoved { get; private set; }
    public byte ActionCount { get; private set; }

    public int DefaultActionInstanceID { get; private set; }
    public int GrandMagicActionInstanceID { get; private set; }
    public List<int> ActionsInstanceID { get; private set; }
    public List<int> PassiveActionsInstanceID { get; private set; }
    public List<int> MagicItemActionsInstanceID { get; private set; }
    /// <summary>
    /// Held as ushort, which takes two bytes in the stream.
    /// </summary>
    public ushort SpawnID { get; private set; }
    public List<int> AurasInstanceID { get; private set; }
    public bool IsActiveAI { get; private set; }
    public byte NrOfRoundsKilled { get; private set; }
    public Vector3 Rotation { get; private set; }

    /// <summary>
    /// These are the objects behind the ID fields. The capture constructor or Init sets them; the
    /// reading constructor leaves them null.
    /// </summary>
    public CreatureData Data { get; private set; }
    public ActionInstance SummonedBy { get; private set; }
    public CreatureInstance BoundBy { get; private set; }

    public ActionInstance DefaultAction { get; private set; }
    public ActionInstance GrandMagicAction { get; private set; }
    public List<ActionInstance> Actions { get; private set; }
    public List<PassiveActionInstance> PassiveActions { get; private set; }
    public List<ActionInstance> MagicItemActions { get; private set; }
    public List<AuraInstance> Auras { get; private set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Snapshots a live creature, with base(creature) capturing the shared unit state first. For
    /// actions, passive actions, magic items and auras, null entries are dropped. Each kept entry
    /// adds its object and its InstanceID at the same position, so each object list lines up index
    /// by index with its ID list.
    /// </summary>
    public IOCreatureInstance(CreatureInstance creature) : base(creature)
    {
        Data = creature.Data;
        DataID = Data.ID;
        SummonedBy = creature.SummonedBy;
        SummonedByInstanceID = creature.SummonedByInstanceID;
        BoundBy = creature.BoundBy;
        BoundByInstanceID = creature.BoundByInstanceID;
        MaxHitpoints = (byte) creature.MaxHitpoints;
        Hitpoints = (byte) creature.Hitpoints;
        SpeedMod = (sbyte) creature.SpeedMod;
        SkillMod = (sbyte) creature.SkillMod;
        DexterityMod = (sbyte) creature.DexterityMod;
        ToughnessMod = (sbyte) creature.ToughnessMod;
        WillpowerMod = (sbyte) creature.WillpowerMod;
        Shield = (byte) creature.Shield;
        HasMoved = creature.HasMoved;
        ActionCount = (byte) creature.ActionCount;
        SpawnID = (ushort) creature.SpawnID;
        IsActiveAI = creature.IsActiveAI;
        NrOfRoundsKilled = (byte) creature.NrOfRoundsKilled;

        Modifiers = new Dictionary<byte, short>();
        foreach (var modifier in creature.Modifiers)
        {
            var key = (byte) modifier.Key;
            var value = (short) modifier.Value;
            Modifiers.Add(key, value);
        }

        DefaultAction = creature.DefaultAction;
        DefaultActionInstanceID = creature.DefaultActionInstanceID;
        GrandMagicAction = creature.GrandMagicAction;
        GrandMagicActionInstanceID = creature.GrandMagicActionInstanceID;

        Actions = new List<ActionInstance>();
        ActionsInstanceID = new List<int>();
        foreach (var action in creature.Actions)
        {
            if (action != null)
            {
                Actions.Add(action);
                ActionsInstanceID.Add(action.InstanceID);
            }
        }

        PassiveActions = new List<PassiveActionInstance>();
        PassiveActionsInstanceID = new List<int>();
        foreach (var passiveAction in creature.PassiveActions)
        {
            if (passiveAction != null)
            {
                PassiveActions.Add(passiveAction);
                PassiveActionsInstanceID.Add(passiveAction.InstanceID);
            }
        }

        MagicItemActions = new List<ActionInstance>();
        MagicItemActionsInstanceID = new List<int>();
        foreach (var magicItem in creature.MagicItems)
        {
            if (magicItem != null)
            {
                MagicItemActions.Add(magicItem);
                MagicItemActionsInstanceID.Add(magicItem.InstanceID);
            }
        }

        Auras = new List<AuraInstance>();
        AurasInstanceID = new List<int>();
        foreach (var aura in creature.Auras)
        {
            if (aura != null)
            {
                Auras.Add(aura);
                AurasInstanceID.Add(aura.InstanceID);
            }
        }

        // Takes the transform's Euler angles, which the reader later rebuilds from three floats.
        Rotation = creature.transform.eulerAngles;
    }

    /// <summary>
    /// Every list and the modifier dictionary are new containers, but the referenced instances and
    /// data are the same objects as in other.
    /// </summary>
    public IOCreatureInstance(IOCreatureInstance other) : base(other)
    {
        Data = other.Data;
        DataID = other.DataID;
        SummonedBy = other.SummonedBy;
        SummonedByInstanceID = other.SummonedByInstanceID;
        BoundBy = other.BoundBy;
        BoundByInstanceID = other.BoundByInstanceID;
        MaxHitpoints = other.MaxHitpoints;
        Hitpoints = other.Hitpoints;
        SpeedMod = other.SpeedMod;
        SkillMod = other.SkillMod;
        DexterityMod = other.DexterityMod;
        ToughnessMod = other.ToughnessMod;
        WillpowerMod = other.WillpowerMod;
        Shield = other.Shield;
        HasMoved = other.HasMoved;
        ActionCount = other.ActionCount;
        SpawnID = other.SpawnID;
        IsActiveAI = other.IsActiveAI;
        NrOfRoundsKilled = other.NrOfRoundsKilled;

        Modifiers = new Dictionary<byte, short>(other.Modifiers);

        DefaultAction = other.DefaultAction;
        DefaultActionInstanceID = other.DefaultActionInstanceID;
        GrandMagicAction = other.GrandMagicAction;
        GrandMagicActionInstanceID = other.GrandMagicActionInstanceID;

        Actions = new List<ActionInstance>(other.Actions);
        ActionsInstanceID = new List<int>(other.ActionsInstanceID);
        PassiveActions = new List<PassiveActionInstance>(other.PassiveActions);
        PassiveActionsInstanceID = new List<int>(other.PassiveActionsInstanceID);
        MagicItemActions = new List<ActionInstance>(other.MagicItemActions);
        MagicItemActionsInstanceID = new List<int>(other.MagicItemActionsInstanceID);
        Auras = new List<AuraInstance>(other.Auras);
        AurasInstanceID = new List<int>(other.AurasInstanceID);

        Rotation = other.Rotation;
    }

    /// <summary>
    /// base(reader) consumes the unit record first, so this creature's version field is read only
    /// after it, mirroring Write. Collections are created here because this constructor chains to
    /// no other constructor that would create them.
    /// </summary>
    public IOCreatureInstance(BinaryReader reader) : base(reader)
    {
        var version = reader.ReadUInt16();

        Modifiers = new Dictionary<byte, short>();
        Actions = new List<ActionInstance>();
        ActionsInstanceID = new List<int>();
        PassiveActions = new List<PassiveActionInstance>();
        PassiveActionsInstanceID = new List<int>();
        MagicItemActions = new List<ActionInstance>();
        MagicItemActionsInstanceID = new List<int>();
        Auras = new List<AuraInstance>();
        AurasInstanceID = new List<int>();

        DataID = reader.ReadInt32();
        SummonedByInstanceID = reader.ReadInt32();

        // Version 1 and 2 records have no binding field, so BoundByInstanceID keeps the int
        // default of 0.
        if (version >= 3)
        {
            BoundByInstanceID = reader.ReadInt32();
        }

        MaxHitpoints = reader.ReadByte();
        Hitpoints = reader.ReadByte();
        SpeedMod = reader.ReadSByte();
        SkillMod = reader.ReadSByte();
        DexterityMod = reader.ReadSByte();
        ToughnessMod = reader.ReadSByte();
        WillpowerMod = reader.ReadSByte();
        Shield = reader.ReadByte();
        HasMoved = reader.ReadBoolean();
        ActionCount = reader.ReadByte();
        SpawnID = reader.ReadUInt16();
        IsActiveAI = reader.ReadBoolean();
        NrOfRoundsKilled = reader.ReadByte();

        // Modifiers are a one-byte count followed by pairs of a byte key and an Int16 value.
        // Dictionary.Add throws if a key repeats.
        var nrModifiers = reader.ReadByte();
        for (var i = 0; i < nrModifiers; i++)
        {
            var key = reader.ReadByte();
            var value = reader.ReadInt16();
            Modifiers.Add(key, value);
        }

        DefaultActionInstanceID = reader.ReadInt32();
        GrandMagicActionInstanceID = reader.ReadInt32();

        // The four ID lists follow in a fixed order (actions, passive actions, magic items,
        // auras), each prefixed by a one-byte count.
        var count = reader.ReadByte();
        for (var i = 0; i < count; i++)
        {
            ActionsInstanceID.Add(reader.ReadInt32());
        }

        count = reader.ReadByte();
        for (var i = 0; i < count; i++)
        {
            PassiveActionsInstanceID.Add(reader.ReadInt32());
        }

        count = reader.ReadByte();
        for (var i = 0; i < count; i++)
        {
            MagicItemActionsInstanceID.Add(reader.ReadInt32());
        }

        count = reader.ReadByte();
        for (var i = 0; i < count; i++)
        {
            AurasInstanceID.Add(reader.ReadInt32());
        }

        // Version 2 added the rotation, and older records load with Vector3.zero.
        if (version >= 2)
        {
            var x = reader.ReadSingle();
            var y = reader.ReadSingle();
            var z = reader.ReadSingle();
            Rotation = new Vector3(x,y,z);
        }
        else
        {
            Rotation = Vector3.zero;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Writes the base record before VERSION, matching the reading constructor, then the version 3
    /// layout, in which BoundByInstanceID and the three rotation floats are always present. Only
    /// the ID lists are written, not the object lists.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);

        writer.Write(VERSION);

        writer.Write(DataID);
        writer.Write(SummonedByInstanceID);
        writer.Write(BoundByInstanceID);
        writer.Write(MaxHitpoints);
        writer.Write(Hitpoints);
        writer.Write(SpeedMod);
        writer.Write(SkillMod);
        writer.Write(DexterityMod);
        writer.Write(ToughnessMod);
        writer.Write(WillpowerMod);
        writer.Write(Shield);
        writer.Write(HasMoved);
        writer.Write(ActionCount);
        writer.Write(SpawnID);
        writer.Write(IsActiveAI);
        writer.Write(NrOfRoundsKilled);

        writer.Write((byte) Modifiers.Count);
        foreach (var modifier in Modifiers)
        {
            writer.Write(modifier.Key);
            writer.Write(modifier.Value);
        }

        writer.Write(DefaultActionInstanceID);
        writer.Write(GrandMagicActionInstanceID);

        writer.Write((byte) ActionsInstanceID.Count);
        foreach (var id in ActionsInstanceID)
        {
            writer.Write(id);
        }

        writer.Write((byte) PassiveActionsInstanceID.Count);
        foreach (var id in PassiveActionsInstanceID)
        {
            writer.Write(id);
        }

        writer.Write((byte) MagicItemActionsInstanceID.Count);
        foreach (var id in MagicItemActionsInstanceID)
        {
            writer.Write(id);
        }

        writer.Write((byte) AurasInstanceID.Count);
        foreach (var id in AurasInstanceID)
        {
            writer.Write(id);
        }

        writer.Write(Rotation.x);
        writer.Write(Rotation.y);
        writer.Write(Rotation.z);
    }

    /// <summary>
    /// Calls base.Init before resolving this record's IDs. The definition comes from game.Data, and
    /// the summoner, binding creature, default and grand magic actions take whatever the lookups
    /// return. Each list is cleared and rebuilt from its ID list, skipping IDs whose lookup returns
    /// null, so order is kept but an object list can be shorter. For example, passive IDs 3 and 8
    /// with 8 missing leave one entry.
    /// </summary>
    public override void Init(GameInstance game)
    {
        base.Init(game);

        Data = game.Data.GetCreature(DataID);

        SummonedBy = game.GetAction(SummonedByInstanceID);
        BoundBy = game.GetCreature(BoundByInstanceID);

        DefaultAction = game.GetAction(DefaultActionInstanceID);
        GrandMagicAction = game.GetAction(GrandMagicActionInstanceID);

        Actions.Clear();
        foreach (var id in ActionsInstanceID)
        {
            var action = game.GetAction(id);
            if (action != null)
            {
                Actions.Add(action);
            }
        }

        PassiveActions.Clear();
        foreach (var id in PassiveActionsInstanceID)
        {
            var passiveAction = game.GetPassiveAction(id);
            if (passiveAction != null)
            {
                PassiveActions.Add(passiveAction);
            }
        }

        MagicItemActions.Clear();
        foreach (var id in MagicItemActionsInstanceID)
        {
            var magicItem = game.GetAction(id);
            if (magicItem != null)
            {
                MagicItemActions.Add(magicItem);
            }
        }

        Auras.Clear();
        foreach (var id in AurasInstanceID)
        {
            var aura = game.GetAura(id);
            if (aura != null)
            {
                Auras.Add(aura);
            }
        }
    }

    #endregion
}
