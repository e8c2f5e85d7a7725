/*
 * Captures a running action effect as a serializable record layered on IOObjectInstance. The base
 * part is written or read first, followed by this class's version and fields. Live objects (action
 * data, target node and creature, affected creatures, creator action and creature) are stored as
 * IDs, and after reading, Init(GameInstance) turns them back into objects and also initializes the
 * nested effect data. Built from a live effect, the record keeps only some of the affected
 * creatures, and the reader uses version checks to accept older streams.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class IOActionEffectInstance : IOObjectInstance
{
	/// <summary>
	/// Going by the reader's checks, version 2 added the creator IDs, 3 the splash flag and 4 the
	/// affected node list. Write always emits all of them.
	/// </summary>
	private const ushort VERSION = 4;

	/// <summary>
	/// Creators are kept as IDs so they can be written out and resolved in Init. A value of 0 means
	/// there was no creator.
	/// </summary>
	private int _createdByActionInstanceID;
	private int _createdByCreatureInstanceID;

	public IOActionEffectInstance(ActionEffectInstance actionEffect): base(actionEffect)
	{
		ActionData = actionEffect.ActionData;
		ActionDataID = actionEffect.ActionData.ID;
		ActionEffectData = new IOActionEffectData(actionEffect.EffectData);
		EulerAngle = actionEffect.EulerAngle;
        IsSplashAction = actionEffect.IsSplashAction;
		// Clamped rather than cast, so out-of-range strength saturates: 300 becomes 255 and -5
		// becomes 0.
		Strength = (byte)Mathf.Clamp(actionEffect.Strength, 0, byte.MaxValue);
		// A negative duration is stored as 255.
		Duration =  actionEffect.Duration < 0 ? (byte)255 : (byte)actionEffect.Duration;
		TargetCreature = actionEffect.TargetCreature;
		TargetCreatureInstanceID = actionEffect.TargetCreatureInstanceID;
		TargetNode = actionEffect.TargetNode;
		TargetNodeID = actionEffect.TargetNodeID;
		AppliedToCreatures = new List<CreatureInstance>();
		AppliedToCreaturesInstanceID = new List<int>();
		foreach(CreatureInstance creature in actionEffect.AppliedToCreatures)
		{
			// Skips null entries and killed creatures. The exception is a killed wizard belonging
			// to the local human player, which stays in the list.
			if(creature == null || (creature.State == UnitState.Killed && !IsHumanWizard(creature))) continue;
			
			AppliedToCreatures.Add(creature);
			AppliedToCreaturesInstanceID.Add(creature.InstanceID);
		}

		AppliedToNodesID = new List<int>(actionEffect.AppliedToNodesID);
		CreatedByAction = actionEffect.CreatedByAction;
		CreatedByCreature = actionEffect.CreatedByCreature;
		_createdByActionInstanceID = CreatedByAction != null ? CreatedByAction.InstanceID : 0;
		_createdByCreatureInstanceID = CreatedByCreature != null ? CreatedByCreature.InstanceID : 0;
	}
	
	/// <summary>
	/// The lists are new, but the creatures, nodes and actions in them are shared by reference.
	/// ActionEffectData is copied as its own record.
	/// </summary>
	public IOActionEffectInstance(IOActionEffectInstance other) : base(other)
	{
		ActionData = other.ActionData;
		ActionDataID = other.ActionDataID;
		ActionEffectData = new IOActionEffectData(other.ActionEffectData);
		EulerAngle = other.EulerAngle;
 		IsSplashAction = other.IsSplashAction;
		Strength = other.Strength;
		Duration = other.Duration;
		TargetCreature = other.TargetCreature;
		TargetCreatureInstanceID = other.TargetCreatureInstanceID;
		TargetNode = other.TargetNode;
		TargetNodeID = other.TargetNodeID;
		AppliedToCreatures = new List<CreatureInstance>(other.AppliedToCreatures);
		AppliedToCreaturesInstanceID = new List<int>(other.AppliedToCreaturesInstanceID);
		AppliedToNodesID = new List<int>(other.AppliedToNodesID);
		CreatedByAction = other.CreatedByAction;
		CreatedByCreature = other.CreatedByCreature;
		_createdByActionInstanceID = other._createdByActionInstanceID;
		_createdByCreatureInstanceID = other._createdByCreatureInstanceID;
	}
	
 	public IOActionEffectInstance(BinaryReader reader): base(reader)
	{
		ushort version = reader.ReadUInt16();
 		// The lists are created here because base(reader) runs first and they are filled only
 		// below. Object references stay null until Init.
 		AppliedToCreatures = new List<CreatureInstance>();
 		AppliedToCreaturesInstanceID = new List<int>();
 		AppliedToNodesID = new List<int>();
		
		ActionDataID =  reader.ReadInt32();
		ActionEffectData = new IOActionEffectData(reader);
		Strength = reader.ReadByte();
		Duration = reader.ReadByte();
		TargetNodeID = reader.ReadInt32();
		TargetCreatureInstanceID = reader.ReadInt32();
		EulerAngle = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
		// Older streams lack the flag, so IsSplashAction is left false.
		if (version >= 3U)
		{
			IsSplashAction = reader.ReadBoolean();
		}
		// The creature count is a single byte, while the node count below is a full int.
		int count = reader.ReadByte();
		for(int i = 0; i < count; ++i)
		{
			AppliedToCreaturesInstanceID.Add(reader.ReadInt32());
		}
 		if (version >= 4U)
 		{
 			count = reader.ReadInt32();
 			for(int i = 0; i < count; ++i)
 			{
 				AppliedToNodesID.Add(reader.ReadInt32());
 			}
 		}
 		
		// Streams before version 2 leave both creator IDs at 0.
		if(version >= 2U)
		{
			_createdByActionInstanceID = reader.ReadInt32();
			_createdByCreatureInstanceID = reader.ReadInt32();
		}
 	}
 	
 	public int ActionDataID{ get; private set;}
 	public IOActionEffectData ActionEffectData { get; private set; }
 	public byte Strength { get; private set; }
	public byte Duration { get; private set;}
 	public int TargetNodeID { get; private set;}
 	public int TargetCreatureInstanceID { get; private set;}
 	public List<int> AppliedToCreaturesInstanceID { get; private set; }
 	public List<int> AppliedToNodesID { get; private set; }
 	public Vector3 EulerAngle { get; private set;}
 	public bool IsSplashAction { get; private set;}
 	public ActionData ActionData{ get; private set;}
	public NavNode TargetNode { get; private set;}
 	public CreatureInstance TargetCreature { get; private set; }
 	public List<CreatureInstance> AppliedToCreatures { get; private set;}
	public ActionInstance CreatedByAction { get; private set; }
	public CreatureInstance CreatedByCreature { get; private set; }

	public override void Write(BinaryWriter writer)
 	{
 		base.Write(writer);
 		writer.Write(VERSION);
 		writer.Write(ActionDataID);
		ActionEffectData.Write(writer);
		writer.Write(Strength);
		writer.Write(Duration);
		writer.Write(TargetNodeID);
		writer.Write(TargetCreatureInstanceID);
		writer.Write(EulerAngle.x);
		writer.Write(EulerAngle.y);
		writer.Write(EulerAngle.z);
 		writer.Write(IsSplashAction);
		writer.Write((byte)AppliedToCreaturesInstanceID.Count);
		foreach(int creatureInstanceID in AppliedToCreaturesInstanceID)
		{
			writer.Write(creatureInstanceID);
		}
		
		writer.Write(AppliedToNodesID.Count);
		foreach(int nodeID in AppliedToNodesID)
		{
			writer.Write(nodeID);
		}

		writer.Write(_createdByActionInstanceID);
		writer.Write(_createdByCreatureInstanceID);
 	}
 	
 	public override void Init(GameInstance game)
 	{
 		base.Init(game);
 		ActionData = game.Data.GetAction(ActionDataID);
		TargetNode = game.GetNavNode(TargetNodeID);
		TargetCreature = game.GetCreature(TargetCreatureInstanceID);

		// Rebuilt from the ID list. An ID for which GetCreature returns null is left out of
		// AppliedToCreatures but remains in AppliedToCreaturesInstanceID.
		AppliedToCreatures.Clear();
		foreach(int creatureInstanceID in AppliedToCreaturesInstanceID)
		{
			CreatureInstance creature = game.GetCreature(creatureInstanceID);
			if(creature != null)
			{
				AppliedToCreatures.Add(creature);
			}
		}
 		
		// Resolves the nested effect's actions against both the game data and the game instance.
		ActionEffectData.Init(game);

		CreatedByAction = game.GetAction(_createdByActionInstanceID);
		CreatedByCreature = game.GetCreature(_createdByCreatureInstanceID);
 	}

	/// <summary>
	/// Reads creature.Player, so it needs a creature that has a player assigned. It is only reached
	/// for killed creatures.
	/// </summary>
	private bool IsHumanWizard(CreatureInstance creature)
 	{
 		return creature.Type == CreatureType.Wizard && creature.Player.IsLocalHuman;
 	}
}
