/*
 * Temporarily changes the type of a navigation node and restores it in Remove. Apply stores the
 * node's current type under its Id before overwriting it. Remove writes the stored type back and
 * drops the entry. Both ask the current GameController, if there is one, to refresh the move
 * nodes. Init copies the settings and the stored map from saved data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EffectActionNodeType : EffectAction
{
	//--------------------------------------------------------------------------
	#region Members

	[SerializeField]
	private bool _ignoreIfUnitInNode = false;

	[SerializeField]
	private NavNodeType _nodeType;

	private Dictionary<int, NavNodeType> _originalNodeTypes = new Dictionary<int, NavNodeType>();

	#endregion // Members



	//--------------------------------------------------------------------------
	#region Properties

	public override EffectActionType Type
	{
		get { return EffectActionType.NodeType; }
	}

	public bool IgnoreIfUnitInNode
	{
		get { return _ignoreIfUnitInNode; }
	}

	public NavNodeType NodeType
	{
		get { return _nodeType; }
	}

	public Dictionary<int, NavNodeType> OriginalNodeTypes
	{
		get { return _originalNodeTypes; }
	}

	#endregion // Properties



	//--------------------------------------------------------------------------
	#region Public

	public override bool Apply(EffectActionArgs args)
	{
		// A node already in the map is refused, so its first original type is never overwritten
		// with the effect's own type.
		if (CanApply(args) == false || _originalNodeTypes.ContainsKey(args.Target.Id) == true)
			return false;

		// NOTE: Dont switch node types on occupied nodes
		if (_ignoreIfUnitInNode && args.TargetUnit != null)
			return false;

		_originalNodeTypes.Add(args.Target.Id, args.Target.Type);

		args.Target.Type = _nodeType;

		if (GameController.Current != null)
			GameController.Current.TriggerUpdateMoveNodes();

		return true;
	}

	public override void Remove(EffectActionArgs args)
	{
		if (_originalNodeTypes.ContainsKey(args.Target.Id) == false)
			return;

		args.Target.Type = _originalNodeTypes[args.Target.Id];

		_originalNodeTypes.Remove(args.Target.Id);

		if (GameController.Current != null)
			GameController.Current.TriggerUpdateMoveNodes();
	}

	public override void Init(IOEffectAction data)
	{
		base.Init(data);

		IOEffectActionNodeType nodeData = data as IOEffectActionNodeType;

		_ignoreIfUnitInNode = nodeData.IgnoreIfUnitInNode;
		_nodeType = nodeData.NodeType;
		// A new dictionary, so later changes here do not alter the saved data's map.
		_originalNodeTypes = new Dictionary<int, NavNodeType>(nodeData.OriginalNodeTypes);
	}

	#endregion // Public

}
