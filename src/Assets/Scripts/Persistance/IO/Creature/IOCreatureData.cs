/*
 * Converts a creature's static definition to and from a versioned binary record. One constructor
 * copies from a live CreatureData, one clones another record, and one reads a stream in the same
 * field order that Write emits. Links to actions and the aura are stored as integer IDs, so after
 * reading, the object properties stay empty until Init looks the IDs up in a GameData. Records of
 * versions 1 and 2 can still be read: a later field gets a default and a block that is no longer
 * written is skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class IOCreatureData
{
    /// <summary>
    /// Written at the head of every record, and the reader branches on the stored value, so raising
    /// it needs matching branches in the reading constructor.
    /// </summary>
    private const ushort VERSION = 3;

    #region Properties

    public int ID { get; private set; }
    public byte Type { get; private set; }
    /// <summary>
    /// Stats are held in single bytes (0..255, and -128..127 for the signed Skill) to match their
    /// one-byte stream fields.
    /// </summary>
    public byte StartHitpoints { get; private set; }
    public sbyte Skill { get; private set; }
    public byte Speed { get; private set; }
    public byte Dexterity { get; private set; }
    public byte Toughness { get; private set; }
    public byte Willpower { get; private set; }

    public int DefaultActionID { get; private set; }
    public int GrandMagicActionID { get; private set; }
    public List<int> ActionsID { get; private set; }
    public Dictionary<byte, short> Modifiers { get; private set; }
    public List<IOPassiveActionData> PassiveActions { get; private set; }
    public int AuraID { get; private set; }
    /// <summary>
    /// Set to -1 when read from a record older than version 2.
    /// </summary>
    public int ArcaneFulcrumBonusPower { get; private set; }

    /// <summary>
    /// These are the objects behind the ID fields above. The CreatureData constructor or Init fills
    /// them; the stream reader does not.
    /// </summary>
    public ActionData DefaultAction { get; private set; }
    public ActionData GrandMagicAction { get; private set; }
    public List<ActionData> Actions { get; private set; }
    public AuraData Aura { get; private set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Creates the empty collections that every public constructor chains to, so their Add calls
    /// never hit a null list.
    /// </summary>
    private IOCreatureData()
    {
        ActionsID = new List<int>();
        Modifiers = new Dictionary<byte, short>();
        PassiveActions = new List<IOPassiveActionData>();
        Actions = new List<ActionData>();
    }

    /// <summary>
    /// Copies a live definition and narrows each stat to its byte field. ActionData and AuraData
    /// references are shared, while each passive action is wrapped in a new IOPassiveActionData.
    /// </summary>
    public IOCreatureData(CreatureData data) : this()
    {
        ID = data.ID;
        Type = (byte)data.Type;
        StartHitpoints = (byte)data.StartHitpoints;
        Skill = (sbyte)data.Skill;
        Speed = (byte)data.Speed;
        Dexterity = (byte)data.Dexterity;
        Toughness = (byte)data.Toughness;
        Willpower = (byte)data.Willpower;

        DefaultAction = data.DefaultAction;
        DefaultActionID = data.DefaultActionID;
        GrandMagicAction = data.GrandMagicAction;
        GrandMagicActionID = data.GrandMagicActionID;

        foreach (var action in data.Actions)
        {
            Actions.Add(action);
            ActionsID.Add(action.ID);
        }

        foreach (var modifier in data.Modifiers)
        {
            var key = (byte)modifier.Key;
            var value = (short)modifier.Value;
            Modifiers.Add(key, value);
        }

        foreach (var passiveAction in data.PassiveActions)
        {
            var passiveActionData = new IOPassiveActionData(passiveAction);
            PassiveActions.Add(passiveActionData);
        }

        Aura = data.Aura;
        AuraID = data.AuraID;

        ArcaneFulcrumBonusPower = data.ArcaneFulcrumBonusPower;
    }

    /// <summary>
    /// Makes new list and dictionary containers, so changing one record's collections leaves the
    /// other alone, but the ActionData and AuraData elements are the same objects.
    /// </summary>
    public IOCreatureData(IOCreatureData other) : this()
    {
        ID = other.ID;
        Type = other.Type;
        StartHitpoints = other.StartHitpoints;
        Skill = other.Skill;
        Speed = other.Speed;
        Dexterity = other.Dexterity;
        Toughness = other.Toughness;
        Willpower = other.Willpower;

        DefaultAction = other.DefaultAction;
        DefaultActionID = other.DefaultActionID;
        GrandMagicAction = other.GrandMagicAction;
        GrandMagicActionID = other.GrandMagicActionID;

        Actions.AddRange(other.Actions);
        ActionsID.AddRange(other.ActionsID);

        Modifiers = new Dictionary<byte, short>(other.Modifiers);

        foreach (var passiveAction in other.PassiveActions)
        {
            var passiveActionData = new IOPassiveActionData(passiveAction);
            PassiveActions.Add(passiveActionData);
        }

        Aura = other.Aura;
        AuraID = other.AuraID;

        ArcaneFulcrumBonusPower = other.ArcaneFulcrumBonusPower;
    }

    /// <summary>
    /// Fields are read in the exact order Write writes them; reordering either side shifts every
    /// later read.
    /// </summary>
    public IOCreatureData(BinaryReader reader) : this()
    {
        var version = reader.ReadUInt16();

        ID = reader.ReadInt32();
        Type = reader.ReadByte();
        StartHitpoints = reader.ReadByte();
        Skill = reader.ReadSByte();
        Speed = reader.ReadByte();
        Dexterity = reader.ReadByte();
        Toughness = reader.ReadByte();
        Willpower = reader.ReadByte();

        DefaultActionID = reader.ReadInt32();
        GrandMagicActionID = reader.ReadInt32();
        var nrActions = reader.ReadByte();
        ActionsID = new List<int>();
        for (var i = 0; i < nrActions; i++)
        {
            ActionsID.Add(reader.ReadInt32());
        }

        var nrModifiers = reader.ReadByte();
        for (var i = 0; i < nrModifiers; i++)
        {
            var key = reader.ReadByte();
            var value = reader.ReadInt16();
            // Dictionary.Add throws on a repeated key, so a stream holding the same modifier key
            // twice fails here.
            Modifiers.Add(key, value);
        }

        // Records before version 3 carry an extra byte-count-prefixed run of bytes that is read
        // and discarded. Write no longer emits it.
        if (version < 3)
        {
            var counter = reader.ReadByte();
            for (var i = 0; i < counter; i++)
            {
                reader.ReadByte();
            }
        }

        var nrPassiveActions = reader.ReadByte();
        for (var i = 0; i < nrPassiveActions; i++)
        {
            PassiveActions.Add(new IOPassiveActionData(reader));
        }

        AuraID = reader.ReadInt32();

        if (version >= 2)
        {
            ArcaneFulcrumBonusPower = reader.ReadInt32();
        }
        else
        {
            ArcaneFulcrumBonusPower = -1;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Emits VERSION and then the version 3 layout: there is no retired block, and
    /// ArcaneFulcrumBonusPower is always present. Each list count goes out as one byte.
    /// </summary>
    public void Write(BinaryWriter writer)
    {
        writer.Write(VERSION);

        writer.Write(ID);
        writer.Write(Type);
        writer.Write(StartHitpoints);
        writer.Write(Skill);
        writer.Write(Speed);
        writer.Write(Dexterity);
        writer.Write(Toughness);
        writer.Write(Willpower);

        writer.Write(DefaultActionID);
        writer.Write(GrandMagicActionID);
        writer.Write((byte)ActionsID.Count);
        foreach (var actionID in ActionsID)
        {
            writer.Write(actionID);
        }

        writer.Write((byte)Modifiers.Count);
        foreach (var modifier in Modifiers)
        {
            writer.Write(modifier.Key);
            writer.Write(modifier.Value);
        }

        writer.Write((byte)PassiveActions.Count);
        foreach (var passiveActionData in PassiveActions)
        {
            passiveActionData.Write(writer);
        }

        writer.Write(AuraID);

        writer.Write(ArcaneFulcrumBonusPower);
    }

    /// <summary>
    /// Rebinds the ID fields to objects from data after a read. Actions is rebuilt from ActionsID
    /// and skips IDs for which GetAction returns null, so it keeps ActionsID's order but can be
    /// shorter. For example, IDs 4, 9 and 12 with 9 unknown give two actions.
    /// </summary>
    public void Init(GameData data)
    {
        DefaultAction = data.GetAction(DefaultActionID);
        GrandMagicAction = data.GetAction(GrandMagicActionID);

        Actions.Clear();
        foreach (var id in ActionsID)
        {
            var action = data.GetAction(id);

            if (action != null)
            {
                Actions.Add(action);
            }
        }

        foreach (var passiveAction in PassiveActions)
        {
            passiveAction.Init(data);
        }

        Aura = data.GetAura(AuraID);
    }

    #endregion
}
