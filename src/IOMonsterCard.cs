/*
 * Serializable copy of a monster card that carries an array of ability cards, where any slot may
 * be null. The stream holds a byte count, then for each slot a boolean presence flag followed,
 * when set, by that ability card's own record. After reading, only IOAbilityCards is filled. Init
 * rebuilds AbilityCards from it, either through Card.Create with game data or by constructing
 * AbilityCard directly.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public class IOMonsterCard : IOActionCard
{
  private const ushort VERSION = 1;
  public IOMonsterCard(MonsterCard card)
    : base(card)
  {
    ReadOnlyCollection<AbilityCard> abilityCards = card.AbilityCards;
    IOAbilityCards = new IOAbilityCard[abilityCards.Count];
    AbilityCards = new AbilityCard[abilityCards.Count];
    for(int i = 0; i < abilityCards.Count; ++i)
    {
      AbilityCard abilityCard = abilityCards[i];
      // Null slots keep their index in both arrays, so positions stay aligned between the live and
      // serialized cards.
      if(abilityCard != null)
      {
        IOAbilityCards[i] = new IOAbilityCard(abilityCard);
      }
      AbilityCards[i] = abilityCard;
    }
  }
  public IOMonsterCard(BinaryReader reader)
    : base(reader)
  {
    ushort version = reader.ReadUInt16();

    byte cards = reader.ReadByte();
    IOAbilityCards = new IOAbilityCard[cards];
    // AbilityCards holds only nulls after reading until Init fills it.
    AbilityCards = new AbilityCard[cards];

    for(int i = 0; i < cards; ++i)
    {
      bool isNotNull = reader.ReadBoolean();
      if(isNotNull)
      {
        // The as cast leaves the slot null when the card read is not an IOAbilityCard.
        IOAbilityCard abilityCard = IOCard.Create(reader) as IOAbilityCard;
        IOAbilityCards[i] = abilityCard;
      }
    }
  }

  #region Properties

  public IOAbilityCard[] IOAbilityCards { get; private set; }
  public AbilityCard[] AbilityCards { get; private set; }
  public override byte Type { get { return (byte)eCardTypes.Monster; } }

  #endregion

  #region Methods

  public override void Write(BinaryWriter writer)
  {
    base.Write(writer);
    writer.Write(VERSION);

    // The length is written as a byte to match the ReadByte in the reader constructor.
    writer.Write((byte)IOAbilityCards.Length);
    foreach(IOAbilityCard ioCard in IOAbilityCards)
    {
      bool isNotNull = ioCard != null;
      writer.Write(isNotNull);
      if(isNotNull)
      {
        ioCard.Write(writer);
      }
    }
  }

  public override void Init(GameData data)
  {
    base.Init(data);
    // The array is rebuilt, so slots whose model is null stay null.
    AbilityCards = new AbilityCard[IOAbilityCards.Length];
    for(int i = 0; i < IOAbilityCards.Length; ++i)
    {
      IOAbilityCard iocard = IOAbilityCards[i];
      if(iocard == null)
      {
        continue;
      }

      iocard.Init(data);
      // Each model is initialized before the live card is built from it, and the as cast yields
      // null for a non-ability result.
      AbilityCards[i] = Card.Create(iocard) as AbilityCard;
    }
  }
  public override void Init()
  {
    base.Init();
    AbilityCards = new AbilityCard[IOAbilityCards.Length];
    for(int i = 0; i < IOAbilityCards.Length; ++i)
    {
      IOAbilityCard iocard = IOAbilityCards[i];
      if(iocard == null)
      {
        continue;
      }

      iocard.Init();
      // Without game data the live card comes straight from the AbilityCard constructor instead of
      // Card.Create.
      AbilityCards[i] = new AbilityCard(iocard);
    }
  }

  #endregion
}
