/*
 * Saves and loads a passive action's link: a version number, then the action's ID, its trigger
 * flags as an int and its target as a byte. The action object itself is not stored, so after
 * reading ActionData stays null until Init looks it up by ID in the game data.
 */
using System.IO;

public class IOPassiveActionData
{
    private const ushort VERSION = 1;

    #region Properties

    public int ActionDataID { get; private set; }
    public int Triggers { get; private set; }
    public byte Target { get; private set; }

    public ActionData ActionData { get; private set; }

    #endregion

    #region Constructors

    public IOPassiveActionData(PassiveActionData data)
    {
        ActionData = data.Action;
        // A missing action is saved as ID 0.
        ActionDataID = data.Action != null ? data.Action.ID : 0;
        Triggers = (int)data.Triggers;
        Target = (byte)data.Target;
    }

    public IOPassiveActionData(IOPassiveActionData other)
    {
        ActionData = other.ActionData;
        ActionDataID = other.ActionDataID;
        Triggers = other.Triggers;
        Target = other.Target;
    }

    public IOPassiveActionData(BinaryReader reader)
    {
        var version = reader.ReadUInt16();

        ActionDataID = reader.ReadInt32();
        Triggers = reader.ReadInt32();
        Target = reader.ReadByte();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Writes the fields in the exact order the reading constructor expects them.
    /// </summary>
    public void Write(BinaryWriter writer)
    {
        writer.Write(VERSION);

        writer.Write(ActionDataID);
        writer.Write(Triggers);
        writer.Write(Target);
    }

    public void Init(GameData data)
    {
        ActionData = data.GetAction(ActionDataID);
    }

    #endregion
}
