/*
 * Serializable creature ability: its id, action and aura ids, rarity, and four dictionaries keyed
 * by byte with short values. Converting from a live ability narrows every key to byte and every
 * value to short. Write stores each dictionary as a byte count followed by key-value pairs, and
 * the reader reads them back in the same fixed order. Action and Aura are live references that
 * Init fills from either GameData or GameResources.
 */
using System.Collections.Generic;
using System.IO;

public class IOCreatureAbility
{
    const ushort VERSION = 1;

    /// <summary>
    /// Creates the four dictionaries that the live-ability and reader constructors fill.
    /// </summary>
    private IOCreatureAbility()
    {
        CreatureModifiers = new Dictionary<byte, short>();
        CreatureAttributes = new Dictionary<byte, short>();
        ActionModifiers = new Dictionary<byte, short>();
        ActionAttributes = new Dictionary<byte, short>();
    }

    public IOCreatureAbility(CreatureAbility ability) : this()
    {
        ID = ability.ID;
        Action = ability.Action;
        // An id of 0 is stored when there is no action or aura.
        ActionID = Action != null ? Action.ID : 0;
        Aura = ability.Aura;
        AuraID = Aura != null ? Aura.ID : 0;
        Rarity = (byte)ability.Rarity;

        foreach (var p in ability.CreatureModifiers)
        {
            // In the default unchecked context these casts wrap, so a value of 40000 becomes
            // -25536. Two source keys that narrow to the same byte, such as 1 and 257, would make
            // Add throw an ArgumentException.
            byte key = (byte)p.Key;
            short value = (short)p.Value;
            CreatureModifiers.Add(key, value);
        }

        foreach (var p in ability.CreatureAttributes)
        {
            byte key = (byte)p.Key;
            short value = (short)p.Value;
            CreatureAttributes.Add(key, value);
        }

        foreach (var p in ability.ActionModifiers)
        {
            byte key = (byte)p.Key;
            short value = (short)p.Value;
            ActionModifiers.Add(key, value);
        }

        foreach (var p in ability.ActionAttributes)
        {
            byte key = (byte)p.Key;
            short value = (short)p.Value;
            ActionAttributes.Add(key, value);
        }
    }

    /// <summary>
    /// The copy constructor does not chain to the private one, so it builds all four dictionaries
    /// itself as independent copies.
    /// </summary>
    public IOCreatureAbility(IOCreatureAbility other)
    {
        ID = other.ID;
        Action = other.Action;
        ActionID = other.ActionID;
        Aura = other.Aura;
        AuraID = other.AuraID;
        Rarity = other.Rarity;

        CreatureModifiers = new Dictionary<byte, short>(other.CreatureModifiers);
        CreatureAttributes = new Dictionary<byte, short>(other.CreatureAttributes);
        ActionModifiers = new Dictionary<byte, short>(other.ActionModifiers);
        ActionAttributes = new Dictionary<byte, short>(other.ActionAttributes);
    }

    public IOCreatureAbility(BinaryReader reader) : this()
    {
        ushort version = reader.ReadUInt16();

        ID = reader.ReadInt32();
        ActionID = reader.ReadInt32();
        AuraID = reader.ReadInt32();
        Rarity = reader.ReadByte();

        // The dictionaries are read in the order Write emits them: creature modifiers, creature
        // attributes, action modifiers and then action attributes.
        byte dictionaryLength = reader.ReadByte();
        for (int i = 0; i < dictionaryLength; ++i)
        {
            byte key = reader.ReadByte();
            short value = reader.ReadInt16();
            // A repeated key keeps its first value, and the later pair's bytes are still consumed
            // so the stream stays aligned.
            if (!CreatureModifiers.ContainsKey(key))
            {
                CreatureModifiers.Add(key, value);
            }
        }

        dictionaryLength = reader.ReadByte();
        for (int i = 0; i < dictionaryLength; ++i)
        {
            byte key = reader.ReadByte();
            short value = reader.ReadInt16();
            if (!CreatureAttributes.ContainsKey(key))
            {
                CreatureAttributes.Add(key, value);
            }
        }

        dictionaryLength = reader.ReadByte();
        for (int i = 0; i < dictionaryLength; ++i)
        {
            byte key = reader.ReadByte();
            short value = reader.ReadInt16();
            if (!ActionModifiers.ContainsKey(key))
            {
                ActionModifiers.Add(key, value);
            }
        }

        dictionaryLength = reader.ReadByte();
        for (int i = 0; i < dictionaryLength; ++i)
        {
            byte key = reader.ReadByte();
            short value = reader.ReadInt16();
            if (!ActionAttributes.ContainsKey(key))
            {
                ActionAttributes.Add(key, value);
            }
        }
    }

    public int ID { get; private set; }
    public int ActionID { get; private set; }
    public int AuraID { get; private set; }
    public byte Rarity { get; private set; } // Rarity

    public Dictionary<byte, short> CreatureModifiers { get; private set; }
    public Dictionary<byte, short> CreatureAttributes { get; private set; }

    public Dictionary<byte, short> ActionModifiers { get; private set; }
    public Dictionary<byte, short> ActionAttributes { get; private set; }

    public ActionData Action { get; private set; }
    public AuraData Aura { get; private set; }

    public void Write(BinaryWriter writer)
    {
        writer.Write(VERSION);

        writer.Write(ID);
        writer.Write(ActionID);
        writer.Write(AuraID);
        writer.Write(Rarity);

        // The count is cast to byte, so a dictionary with 256 entries writes a count of 0 while
        // still writing all its pairs.
        writer.Write((byte)CreatureModifiers.Count);
        foreach (var p in CreatureModifiers)
        {
            writer.Write(p.Key);
            writer.Write(p.Value);
        }

        writer.Write((byte)CreatureAttributes.Count);
        foreach (var p in CreatureAttributes)
        {
            writer.Write(p.Key);
            writer.Write(p.Value);
        }

        writer.Write((byte)ActionModifiers.Count);
        foreach (var p in ActionModifiers)
        {
            writer.Write(p.Key);
            writer.Write(p.Value);
        }

        writer.Write((byte)ActionAttributes.Count);
        foreach (var p in ActionAttributes)
        {
            writer.Write(p.Key);
            writer.Write(p.Value);
        }
    }

    /// <summary>
    /// Looks up both ids in the given game data, whereas the parameterless overload uses
    /// GameResources.
    /// </summary>
    public void Init(GameData data)
    {
        Action = data.GetAction(ActionID);

        Aura = data.GetAura(AuraID);
    }

    public void Init()
    {
        Action = GameResources.GetAction(ActionID);

        Aura = GameResources.GetAura(AuraID);
    }
}
