/*
 * Serializable form of an aura definition: its id, four byte-sized settings and a list of effect
 * records. The live-data constructor and the reader constructor both chain to the private
 * constructor so that Effects exists before they fill it. Write emits a version, the id, the four
 * bytes, a byte count and then each effect. The reader consumes the same sequence, and Init then
 * hands game data to every effect.
 */
using System.Collections.Generic;
using System.IO;

public class IOAuraData
{
    const ushort VERSION = 1;

    /// <summary>
    /// Every public constructor chains here, so Effects is never null when they begin adding to it.
    /// </summary>
    private IOAuraData()
    {
        Effects = new List<IOEffectAction>();
    }

    public IOAuraData(AuraData data) : this()
    {
        ID = data.ID;
        Type = (byte)data.Type;
        DamageType = (byte)data.DamageType;
        Range = (byte)data.Range;
        Strength = (byte)data.Strength;        

        foreach(var effect in data.Effects)
        {
            // Create can return null for an effect it does not map, and that effect is dropped, so
            // Effects can hold fewer entries than data.Effects.
            var ioEffect = IOEffectAction.Create(effect);
            if (ioEffect != null)
            {
                Effects.Add(ioEffect);
            }
        }
    }

    public IOAuraData(IOAuraData other) : this()
    {
        ID = other.ID;
        Type = other.Type;
        DamageType = other.DamageType;
        Range = other.Range;
        Strength = other.Strength;

        foreach(var ioEffect in other.Effects)
        {
            // Each effect passes through IOEffectAction.Copy and is added without a null check,
            // unlike the other two constructors.
            var ioEffectCopy = IOEffectAction.Copy(ioEffect);
            Effects.Add(ioEffectCopy);
        }
    }

    public IOAuraData(BinaryReader reader) : this()
    {
        // The version is read to advance the stream but is not used, because only one layout
        // exists.
        ushort version = reader.ReadUInt16();
        ID = reader.ReadInt32();
        Type = reader.ReadByte();
        DamageType = reader.ReadByte();
        Range = reader.ReadByte();
        Strength = reader.ReadByte();
        
        // The count is a single byte, matching the byte cast in Write, so at most 255 effects
        // survive a round trip.
        byte arrayLength = reader.ReadByte();
        for (int i = 0; i < arrayLength; ++i)
        {
            var ioEffect = IOEffectAction.Create(reader);
            if (ioEffect != null)
            {
                Effects.Add(ioEffect);
            }
        }
    }

    public int ID { get; private set; }
    public byte Type { get; private set; } // AuraType
    public byte DamageType { get; private set; } // DamageType
    public byte Range { get; private set; }
    public byte Strength { get; private set; }

    public List<IOEffectAction> Effects { get; private set; }

    public void Write(BinaryWriter writer)
    {
        writer.Write(VERSION);
        writer.Write(ID);
        writer.Write(Type);
        writer.Write(DamageType);
        writer.Write(Range);
        writer.Write(Strength);

        writer.Write((byte)Effects.Count);
        foreach(var effect in Effects)
        {
            effect.Write(writer);
        }
    }

    /// <summary>
    /// Forwards the game data to each effect in list order, and this one call is the only step that
    /// touches the effects after loading.
    /// </summary>
    public void Init(GameData data)
    {
        foreach(var effect in Effects)
        {
            effect.Init(data);
        }
    }
}
