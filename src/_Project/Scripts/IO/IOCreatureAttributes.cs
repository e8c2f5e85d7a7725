/*
 * Stores six creature attributes as one byte each after a ushort version. The live-attribute
 * constructor, the copy constructor, the reader constructor and Write all use the same order:
 * Skill, Hitpoints, Speed, Dexterity, Toughness and Willpower.
 */
using System.IO;

public class IOCreatureAttributes
{
    const ushort VERSION = 1;

    public IOCreatureAttributes(CreatureAttributes attributes)
    {
        // Each attribute is narrowed to a byte, so the format holds only 0 to 255 per attribute.
        Skill = (byte)attributes.Skill;
        Hitpoints = (byte)attributes.Hitpoints;
        Speed = (byte)attributes.Speed;
        Dexterity = (byte)attributes.Dexterity;
        Toughness = (byte)attributes.Toughness;
        Willpower = (byte)attributes.Willpower;
    }

    public IOCreatureAttributes(IOCreatureAttributes other)
    {
        Skill = other.Skill;
        Hitpoints = other.Hitpoints;
        Speed = other.Speed;
        Dexterity = other.Dexterity;
        Toughness = other.Toughness;
        Willpower = other.Willpower;
    }

    public IOCreatureAttributes(BinaryReader reader)
    {
        // The version is read to advance the stream but is not used.
        ushort version = reader.ReadUInt16();

        Skill = reader.ReadByte();
        Hitpoints = reader.ReadByte();
        Speed = reader.ReadByte();
        Dexterity = reader.ReadByte();
        Toughness = reader.ReadByte();
        Willpower = reader.ReadByte();
    }

    public byte Skill { get; private set; }
    public byte Hitpoints { get; private set; }
    public byte Speed { get; private set; }
    public byte Dexterity { get; private set; }
    public byte Toughness { get; private set; }
    public byte Willpower { get; private set; }

    public void Write(BinaryWriter writer)
    {
        writer.Write(VERSION);

        writer.Write(Skill);
        writer.Write(Hitpoints);
        writer.Write(Speed);
        writer.Write(Dexterity);
        writer.Write(Toughness);
        writer.Write(Willpower);
    }
}
