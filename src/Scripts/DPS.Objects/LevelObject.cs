using System;
using Fabric;

/// <summary>
/// Instance of an object placed on a level
/// </summary>
public class LevelObjectInstance : ObjectInstance
{
	#region ObjectInstance

	/// <summary>
	/// Level objects are not owned by a player
	/// </summary>
	public override PlayerInstance Player
	{
		get
		{
			return null;
		}
		// Assignments are ignored.
		set { }
	}

	/// <summary>
	/// ID used to reference this item
	/// </summary>
	public override string ItemID
	{
		get
		{
			// Data.ID 7 gives "LEVEL_OBJECT_7".
			return string.Format("LEVEL_OBJECT_{0}", Data.ID);
		}
	}

	#endregion

	/// <summary>
	/// Event for when this LevelObject has had a unit enter
	/// </summary>
	public event Action<LevelObjectInstance, UnitInstance> UnitEntered;

	/// <summary>
	/// Data used to instantiate this level object
	/// </summary>
	public LevelObjectData Data { get; private set; }

	/// <summary>
	/// NavNode this object is currently on
	/// </summary>
	public NavNode Node { get; private set; }

	/// <summary>
	/// ID of spawn used to spawn this object
	/// </summary>
	public int SpawnID { get; private set; }

	/// <summary>
	/// Game Object that is the visible representation of this object, if one is available
	/// </summary>
	UnityEngine.GameObject _modelInstance;
	public LevelInstance Level
	{
		get
		{
			return LevelInstance.Current;
		}
	}
	public int LevelID
	{
		get
		{
			if (Level != null)
			{
				return Level.Data.ID;
			}

			// 0 when there is no current level.
			return 0;
		}
	}

	/// <summary>
	/// Type of level object
	/// </summary>
	public LevelObjectType Type
	{
		get
		{
			return Data.Type;
		}
	}

	/// <summary>
	/// Initializes a level object from an object spawn
	/// </summary>
	/// <param name="data">Dataset to pull information about this level object from</param>
	/// <param name="spawn">The spawn that spawned this level object</param>
	public bool Init(LevelObjectData data, SpawnInfo spawn)
	{
		if (data == null || spawn == null)
		{
			return false;
		}

		this.Node = spawn.GetSpawnNode();
		if (Node == null)
		{
			return false;
		}

		this.Data = data;
		this.SpawnID = spawn.ID;

		transform.rotation = UnityEngine.Quaternion.Euler(spawn.Rotation);

		OnInitialized();

		// A unit already standing on the spawn node counts as entering. If this destroys the
		// object, Unity defers the destroy to the end of the frame, so Init still returns true.
		if (Node.Unit != null)
		{
			OnUnitEnter(Node.Unit);
		}

		return true;
	}

	/// <summary>
	/// Initializes a level object from an IO object
	/// </summary>
	/// <param name="ioObject">The IO object containing the information about how to initialize this object</param>
	public override void Init(IOObjectInstance ioObject)
	{
		base.Init(ioObject);

		// Throws InvalidCastException if ioObject is not an IOLevelObjectInstance.
		var levelObject = (IOLevelObjectInstance)ioObject;
		this.Data = levelObject.Data;
		this.Node = levelObject.Node;
		this.SpawnID = levelObject.SpawnID;

		transform.rotation = UnityEngine.Quaternion.Euler(levelObject.Rotation);

		// Unlike the spawn path, a unit already on Node does not trigger OnUnitEnter here.
		OnInitialized();
	}

	/// <summary>
	/// Triggers the UnitEntered event and checks if this object needs to destroy itself.
	/// </summary>
	/// <param name="unit"></param>
	public void OnUnitEnter(UnitInstance unit)
	{
		if (UnitEntered != null)
		{
			// Handlers run before any destroy below.
			UnitEntered(this, unit);
		}

		if (Data.DestroyOnUnitEnter)
		{
			UnityEngine.GameObject.Destroy(this.gameObject);
		}
	}

	/// <summary>
	/// Called when this object has been fully initialized.
	/// </summary>
	private void OnInitialized()
	{
		// The null check keeps a second call from creating a second model.
		if (_modelInstance == null && Data.ModelPrefab != null)
		{
			// The model spawns at the old position, but once parented it follows this object when
			// it moves to the node below.
			_modelInstance = UnityEngine.GameObject.Instantiate(Data.ModelPrefab, this.transform.position, this.transform.rotation) as UnityEngine.GameObject;
			if (_modelInstance != null)
			{
				_modelInstance.transform.parent = this.transform;
			}
		}

		this.transform.position = Node.transform.position;
		this.transform.parent = Node.transform;

		var fowUnit = gameObject.GetOrAddComponent<FoWNonPlayerUnit>();
		fowUnit.IsStatic = true;

		gameObject.name = string.Format("Level Object - {0}", Data.Type);
	}
}
