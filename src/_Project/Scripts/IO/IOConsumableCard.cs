/*
 * A consumable card record that appends a consumable-type byte and a ushort amount after the
 * IOCard block, each under its own version.
 */
using System.IO;
using UnityEngine;

public class IOConsumableCard : IOCard
{
    const ushort VERSION = 1;

    public IOConsumableCard(ConsumableCard card) : base(card)
    {
        ConsumableType = (byte)card.ConsumableType;
        // Clamping keeps the ushort cast from wrapping, so an amount of 70000 is stored as 65535
        // and -5 is stored as 0.
        Amount = (ushort)Mathf.Clamp(card.Amount, 0, ushort.MaxValue);
    }

    public IOConsumableCard(BinaryReader reader) : base(reader)
    {
        ushort version = reader.ReadUInt16();
        ConsumableType = reader.ReadByte();
        Amount = reader.ReadUInt16();
    }

    public override byte Type { get { return 6; } }

    public byte ConsumableType { get; private set; }
    public ushort Amount { get; private set; }

    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);
        writer.Write(VERSION);
        writer.Write(ConsumableType);
        writer.Write(Amount);
    }
}
