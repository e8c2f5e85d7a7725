/*
 * Serializable copy of a magic item card: it takes the cost modifier and allowed wind from a
 * MagicItemCard and writes them, under its own version stamp, after the base action card's record.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public class IOMagicItemCard : IOActionCard
{
  private const ushort VERSION = 2;
  public IOMagicItemCard(MagicItemCard card)
    : base(card)
  {
    CostMod = card.CostMod;
    AllowedWindind = (byte)card.AllowedWind;
  }
  public IOMagicItemCard(BinaryReader reader)
    : base(reader)
  {
    ushort version = reader.ReadUInt16();

    // Streams written before version 2 have neither field, so both stay at their defaults of 0.
    if(version >= 2)
    {
      CostMod = reader.ReadInt32();
      AllowedWindind = reader.ReadByte();
    }
  }

  #region Properties

  public override byte Type { get { return (byte)eCardTypes.MagicItem; } }
  public int CostMod { get; private set; }
  public byte AllowedWindind { get; private set; }

  #endregion

  #region Methods

  public override void Write(BinaryWriter writer)
  {
    base.Write(writer);
    writer.Write(VERSION);

    writer.Write(CostMod);
    // The wind value is written as a single byte, the same width ReadByte consumes in the reader
    // constructor.
    writer.Write(AllowedWindind);
  }

  #endregion
}
