/*
 * Places a drop item on a walkable, empty NavNode, links it to that node and counts down its
 * remaining turns, updating the model's DropItemEffect as they fall. An instance is built either
 * fresh from a DropItemData or from a saved IODropItemInstance. A fresh instance takes a new ID
 * from a static counter. A restored one keeps its saved ID and raises the counter past it, so
 * later IDs stay unique. Units stepping on the node are reported through DropItemEntered.
 */
using System;
using UnityEngine;

public class DropItemInstance : MonoBehaviour
{
	private static int _currentID = 1;

	private DropItemData _data;

	private int _remainingTurns;

	private NavNode _node;

	private int _instanceID;

	private DropItemEffect _effect;

	public int InstanceID => _instanceID;

	public DropItemData Data => _data;

	public int RemainingTurns => _remainingTurns;

	public NavNode Node => _node;

	public DropItemType Type => Data.Type;

	/// <summary>
	/// Reading this property consumes an ID: it returns the counter and then advances it.
	/// </summary>
	private int CurrentInstanceID => _currentID++;

	public event Action<DropItemInstance, UnitInstance> DropItemEntered;

	public bool Init(DropItemData data, NavNode node)
	{
		if (data == null || !IsValidNode(node))
		{
			return false;
		}
		_instanceID = CurrentInstanceID;
		_data = data;
		_remainingTurns = _data.Duration;
		SetNode(node);
		GameObject spawnEffectPrefab = _data.SpawnEffectPrefab;
		if (spawnEffectPrefab != null)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(spawnEffectPrefab, base.transform.position, Quaternion.identity) as GameObject;
			gameObject.transform.parent = base.transform;
			EffectSettings componentInChildren = GetComponentInChildren<EffectSettings>();
			if (componentInChildren != null)
			{
				componentInChildren.Target = base.gameObject;
			}
		}
		OnInitialized();
		return true;
	}

	public bool Init(IODropItemInstance io)
	{
		_data = io.Data;
		if (_data == null)
		{
			Debug.LogError("No such drop item data: " + io.DataID);
			return false;
		}
		_instanceID = io.InstanceID;
		_remainingTurns = io.RemainingTurns;
		// This path does not run IsValidNode, so the saved node is used as it is.
		SetNode(io.Node);
		if (_instanceID >= _currentID)
		{
			_currentID = _instanceID + 1;
		}
		OnInitialized();
		return true;
	}

	public void OnTurnEnded()
	{
		if (!(bool)Arena.Active)
		{
			return;
		}
		_remainingTurns--;
		SetEffect();
	}

	public void OnUnitEntered(UnitInstance unit)
	{
		if (this.DropItemEntered != null)
		{
			this.DropItemEntered(this, unit);
		}
	}

	private void SetNode(NavNode node)
	{
		if (_node != null)
		{
			// Clears the old node's link before moving, so the old node no longer points at this
			// instance.
			_node.DropItem = null;
			base.transform.parent = null;
		}
		_node = node;
		if (_node != null)
		{
			_node.DropItem = this;
			base.transform.parent = _node.transform;
			base.transform.localPosition = Vector3.zero;
		}
	}

	private bool IsValidNode(NavNode node)
	{
		if (node == null)
		{
			return false;
		}
		if (node.Type != NavNodeType.Walkable)
		{
			return false;
		}
		if (node.Unit != null)
		{
			return false;
		}
		if (node.LevelObject != null)
		{
			return false;
		}
		if (node.DropItem != null)
		{
			return false;
		}
		return true;
	}

	private void OnInitialized()
	{
		GameObject modelPrefab = Data.ModelPrefab;
		if (modelPrefab != null)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(modelPrefab, base.transform.position, Quaternion.identity) as GameObject;
			gameObject.transform.parent = base.transform;
			gameObject.transform.localPosition = Vector3.zero;
			_effect = gameObject.GetComponentInChildren<DropItemEffect>();
			SetEffect();
		}
	}

	private void SetEffect()
	{
		if (_effect == null)
		{
			return;
		}
		// Two turns map to one effect step. For example, 5 turns give ceil(2.5) minus 1, which is
		// 2; 1 turn gives 0; and 0 turns give -1, which SetRemainingRounds clamps to 0.
		int rounds = Mathf.CeilToInt((float)_remainingTurns / 2f) - 1;
		_effect.SetRemainingRounds(rounds);
	}
}
