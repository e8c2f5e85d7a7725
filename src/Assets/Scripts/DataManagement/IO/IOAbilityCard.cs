/*
 * Serializes a card that carries a creature ability: normally only the ability ID is written, but
 * a generic ability is written in full through a nested IOCreatureAbility. Init later resolves
 * Ability, either by rebuilding it from that nested data or by looking up the ID in GameData or
 * GameResources.
 */
using System;
using UnityEngine;

public class IOAbilityCard : IOCard
{
  private const ushort VERSION = 1;

  private readonly IOCreatureAbility _ioAbility;
  
  public IOAbilityCard(AbilityCard card) : base(card)
  {
    // card.Ability must not be null, since its ID is read right away.
    Ability = card.Ability;
    AbilityID = Ability.ID;

    if (Ability.IsGeneric)
      _ioAbility = new IOCreatureAbility(Ability);
  }

  public IOAbilityCard(System.IO.BinaryReader reader) : base(reader)
  {
    // Fields are read in the order Write emits them: base fields, version, ability ID, custom
    // flag, then the nested ability only when the flag is set.
    var version = reader.ReadUInt16();
    AbilityID = reader.ReadInt32();

    // Check if the ability is a custom one
    var isCustomAbility = reader.ReadBoolean();
    if (isCustomAbility)
      _ioAbility = new IOCreatureAbility(reader);
  }

  public override byte Type
  {
    get { return 5; }
  }

  public int AbilityID { get; private set; }

  public CreatureAbility Ability { get; private set; }

  public override void Write(System.IO.BinaryWriter writer)
  {
    base.Write(writer);
    
    writer.Write(VERSION);
    writer.Write(AbilityID);

    // Check if the ability is a custom one
    var isCustomAbility = _ioAbility != null;
    writer.Write(isCustomAbility);

    if (isCustomAbility)
      _ioAbility.Write(writer);
  }

  public override void Init(GameData data)
  {
    base.Init(data);

    // A custom ability gets a new CreatureAbility instance on each Init call, replacing any
    // ability taken from the card.
    if (_ioAbility != null)
    {
      _ioAbility.Init(data);
      Ability = ScriptableObject.CreateInstance<CreatureAbility>();
      Ability.Init(_ioAbility);
    }

    // Without custom data, this falls back to a lookup by ID; an Ability already set by the card
    // constructor is kept.
    if (Ability == null)
      Ability = data.GetCreatureAbility(AbilityID);
  }

  public override void Init()
  {
    base.Init();

    if (_ioAbility != null)
    {
      _ioAbility.Init();
      Ability = ScriptableObject.CreateInstance<CreatureAbility>();
      Ability.Init(_ioAbility);
    }

    if (Ability == null)
      Ability = GameResources.GetCreatureAbility(AbilityID);
  }
}
