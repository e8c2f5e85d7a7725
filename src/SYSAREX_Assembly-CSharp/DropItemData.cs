/*
 * Serialized definition of a drop item: its duration in turns, its type, and the prefabs for its
 * model and spawn effect. Create spawns a DropItemInstance on a node from it, while Init and
 * validate load or check duration and type against an IODropItemData record.
 */
using UnityEngine;

public class DropItemData : AssetData
{
	[SerializeField]
	[Header("Duration in turns")]
	private int _duration;

	[SerializeField]
	private DropItemType _type;

	[Resource(typeof(GameObject))]
	[SerializeField]
	private Resource _modelPrefab;

	[Resource(typeof(GameObject))]
	[SerializeField]
	private Resource _spawnEffectPrefab;

	public int Duration => _duration;

	public DropItemType Type => _type;

	public GameObject ModelPrefab
	{
		get
		{
			if (_modelPrefab != null)
			{
				return _modelPrefab.Asset as GameObject;
			}
			return null;
		}
	}

	public GameObject SpawnEffectPrefab
	{
		get
		{
			if (_spawnEffectPrefab != null)
			{
				return _spawnEffectPrefab.Asset as GameObject;
			}
			return null;
		}
	}

	public DropItemInstance Create(NavNode node)
	{
		GameObject obj = new GameObject(base.name);
		DropItemInstance dropItemInstance = obj.AddComponent<DropItemInstance>();
		// Init refuses a null definition or an occupied or unwalkable node; the empty object is
		// then destroyed and null returned.
		if (!dropItemInstance.Init(this, node))
		{
			Object.Destroy(dropItemInstance.gameObject);
			return null;
		}
		return dropItemInstance;
	}

	public void Init(IODropItemData ioData)
	{
		_duration = ioData.Duration;
		_type = (DropItemType)ioData.Type;
	}

	public bool validate(IODropItemData ioData)
	{
		if (ID != ioData.ID)
		{
			return false;
		}
		if ((int)Type != ioData.Type)
		{
			return false;
		}
		if (Duration != ioData.Duration)
		{
			return false;
		}
		return true;
	}
}
