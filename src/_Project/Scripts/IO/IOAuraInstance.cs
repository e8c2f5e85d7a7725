/*
 * Snapshot of a live aura: the base object fields, the aura data id, the owner's instance id and
 * the instance ids of the creatures the aura is applied to. The live-aura constructor fills both
 * the ids and the live references. The reader constructor restores only the ids, and Init later
 * turns them into AuraData and creature references through the game instance. Write and the reader
 * each handle the base block first and then this class's own versioned block, so their order must
 * stay the same.
 */
using System.IO;
using System.Collections.Generic;

public class IOAuraInstance : IOObjectInstance
{
    const ushort VERSION = 1;

    public IOAuraInstance(AuraInstance aura) : base(aura)
    {
        Data = aura.Data;
        DataID = aura.Data.ID;
        // aura.Data and aura.Owner are dereferenced directly, so both must be non-null.
        Owner = aura.Owner;
        OwnerInstanceID = aura.Owner.InstanceID;
        AppliedToCreatures = new List<CreatureInstance>(aura.AppliedToCreatures);
        AppliedToCreaturesInstanceID = new List<int>();
        foreach (var cr in aura.AppliedToCreatures)
        {
            AppliedToCreaturesInstanceID.Add(cr.InstanceID);
        }
    }

    public IOAuraInstance(IOAuraInstance other) : base(other)
    {
        Data = other.Data;
        DataID = other.DataID;
        Owner = other.Owner;
        OwnerInstanceID = other.OwnerInstanceID;
        AppliedToCreatures = new List<CreatureInstance>(other.AppliedToCreatures);
        AppliedToCreaturesInstanceID = new List<int>(other.AppliedToCreaturesInstanceID);
    }

    public IOAuraInstance(BinaryReader reader) : base(reader)
    {
        ushort version = reader.ReadUInt16();
        DataID = reader.ReadInt32();
        OwnerInstanceID = reader.ReadInt32();
        // After reading, AppliedToCreatures is empty and Data and Owner stay null until Init.
        AppliedToCreatures = new List<CreatureInstance>();
        AppliedToCreaturesInstanceID = new List<int>();
        // The applied-creature count is one byte, matching Write's cast, so up to 255 ids
        // round-trip.
        byte arrayLength = reader.ReadByte();
        for (int i = 0; i < arrayLength; ++i)
        {
            AppliedToCreaturesInstanceID.Add(reader.ReadInt32());
        }
    }

    public int DataID { get; private set; }
    public int OwnerInstanceID { get; private set; }

    public List<int> AppliedToCreaturesInstanceID { get; private set; }

    // Dynamic
    public AuraData Data { get; private set; }
    public CreatureInstance Owner { get; private set; }
    public List<CreatureInstance> AppliedToCreatures { get; private set; }

    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);
        writer.Write(VERSION);
        writer.Write(DataID);
        writer.Write(OwnerInstanceID);
        writer.Write((byte)AppliedToCreaturesInstanceID.Count);
        foreach (var id in AppliedToCreaturesInstanceID)
        {
            writer.Write(id);
        }
    }

    public override void Init(GameInstance game)
    {
        base.Init(game);
        // Owner is stored exactly as GetCreature returns it, while applied creatures that resolve
        // to null are dropped.
        Data = game.Data.GetAura(DataID);
        Owner = game.GetCreature(OwnerInstanceID);

        // The list is rebuilt from the ids on every call, so a repeated Init does not duplicate
        // entries.
        AppliedToCreatures = new List<CreatureInstance>();
        foreach (var id in AppliedToCreaturesInstanceID)
        {
            var cr = game.GetCreature(id);
            if (cr != null)
            {
                AppliedToCreatures.Add(cr);
            }
        }
    }
}
