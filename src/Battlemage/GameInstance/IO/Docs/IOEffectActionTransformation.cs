/*
 * Serializes a transformation effect action, storing the creature it turns into by data ID and the
 * original and transformed creatures by instance ID. After reading from a stream, only the IDs and
 * the health flag are set. The Init overloads then resolve TransformTo from GameData and both
 * forms from the GameInstance, so those references stay null until the matching Init runs. Write
 * stores the IDs and flag, never the references.
 */
using System.IO;

public class IOEffectActionTransformation : IOEffectAction
{
	private const ushort VERSION = 1;

	public IOEffectActionTransformation(EffectActionTransformation action) : base(action)
	{
		TransformTo = action.TransformTo;
		TransformToDataID = action.TransformToDataID;
		OriginalForm = action.OriginalForm;
		OriginalFormInstanceID = action.OriginalFormInstanceID;
		TransformedForm = action.TransformedForm;
		TransformedFormInstanceID = action.TransformedFormInstanceID;
		RestoreFullHealth = action.RestoreFullHealth;
	}

	public IOEffectActionTransformation(IOEffectActionTransformation other) : base(other)
	{
		TransformTo = other.TransformTo;
		TransformToDataID = other.TransformToDataID;
		OriginalForm = other.OriginalForm;
		OriginalFormInstanceID = other.OriginalFormInstanceID;
		TransformedForm = other.TransformedForm;
		TransformedFormInstanceID = other.TransformedFormInstanceID;
		RestoreFullHealth = other.RestoreFullHealth;
	}

	/// <summary>
	/// Reads in the order Write writes: data ID, original instance ID, transformed instance ID,
	/// then the flag.
	/// </summary>
	public IOEffectActionTransformation(BinaryReader reader) : base((byte)EffectActionType.Transformation, reader)
	{
		ushort version = reader.ReadUInt16();
		TransformToDataID = reader.ReadInt32();
		OriginalFormInstanceID = reader.ReadInt32();
		TransformedFormInstanceID = reader.ReadInt32();
		RestoreFullHealth = reader.ReadBoolean();
	}

	public int TransformToDataID { get; private set; }
	public int OriginalFormInstanceID { get; private set; }
	public int TransformedFormInstanceID { get; private set; }
	public bool RestoreFullHealth { get; private set; }

	public CreatureData TransformTo { get; private set; }
	public CreatureInstance OriginalForm { get; private set; }
	public CreatureInstance TransformedForm { get; private set; }

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(VERSION);
		writer.Write(TransformToDataID);
		writer.Write(OriginalFormInstanceID);
		writer.Write(TransformedFormInstanceID);
		writer.Write(RestoreFullHealth);
	}

	public override void Init(GameData data)
	{
		base.Init(data);
		// Relies on TransformToDataID already being set by one of the constructors.
		TransformTo = data.GetCreature(TransformToDataID);
	}

	public override void Init(GameInstance game)
	{
		base.Init(game);
		OriginalForm = game.GetCreature(OriginalFormInstanceID);
		TransformedForm = game.GetCreature(TransformedFormInstanceID);
	}
}
