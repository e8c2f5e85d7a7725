/*
 * Base for cards that refer to an action by ID: it writes only the ID after the base card data and
 * resolves it to an ActionData in Init.
 */
using System;
using UnityEngine;

public abstract class IOActionCard : IOCard
{
  private const ushort VERSION = 1;
  
  protected IOActionCard(ActionCard card) : base(card)
  {
    // With no action, ActionID stays 0, which GameResources.GetAction resolves to null.
    if (card.Action != null)
      ActionID = card.Action.ID;
  }

  protected IOActionCard(System.IO.BinaryReader reader) : base(reader)
  {
    var version = reader.ReadUInt16();
    ActionID = reader.ReadInt32();
  }

  public int ActionID { get; private set; }

  public ActionData Action { get; private set; }

  public override void Write(System.IO.BinaryWriter writer)
  {
    base.Write(writer);
    
    writer.Write(VERSION);
    writer.Write(ActionID);
  }

  public override void Init(GameData data)
  {
    base.Init(data);
    Action = data.GetAction(ActionID);
  }

  public override void Init()
  {
    base.Init();
    Action = GameResources.GetAction(ActionID);
  }
}
