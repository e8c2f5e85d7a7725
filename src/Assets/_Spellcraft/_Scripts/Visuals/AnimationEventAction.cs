/// <summary>
/// Describes one effect fired from an animation event: its kind (spawn an object, toggle
/// visibility, animate a material property, send a message or scale), when it happens, where, and
/// with which values. The generic BoolValue, VectorValue and StringValue fields change meaning with
/// Type. OnBeforeSerialize clears the fields the chosen type leaves unused. ActionObject and
/// Material turn the resource fields into assets. The Event-prefixed properties expose these under
/// the names AnimationCallbackEvent reads, and ToString builds a multi-line label for each type.
/// </summary>
[System.Serializable]
public class AnimationEventAction
{
    //--------------------------------------------------------------------------
    #region Enums

    public enum ActionType
    {
        Instantiation,

        Visibility,

        MaterialPropertyChange,

        SendMessage,

        Scale
    }

	public enum EventTarget
	{
		Bone,
        Self,
        ActionTarget,
        TerminationTarget,
		Center,
		SplashTarget,
		EffectTarget
	}

	public enum EventOrigin
	{
		EventTarget,
		Bone,
		Self,
		EffectTarget,
	}

	#endregion // Enums



	//--------------------------------------------------------------------------
	#region Members

	public float Delay;

	/// <summary>
	/// For Visibility this is the active state given to the object, read through Toggle.
	/// </summary>
	public bool BoolValue;

	/// <summary>
	/// For Instantiation this offset is added to the spawned object's local position under the
	/// bone.
	/// </summary>
	public UnityEngine.Vector3 VectorValue;

	/// <summary>
	/// For SendMessage this is the method name sent. When MustMatchStateName is set,
	/// AnimationCallbackEvent reads it as the animator state name.
	/// </summary>
	public string StringValue;

	/// <summary>
	/// For MaterialPropertyChange this curve is sampled up to its last key, and each value is added
	/// to the property's starting value.
	/// </summary>
	public UnityEngine.AnimationCurve PropertyChangeCurve;

	public ActionType Type;

	public EventTarget Target;

	public EventOrigin Origin;

	public bool ForceRoot;

	public int Order;

	public bool IsCataclysm = false;

	[Resource(typeof(UnityEngine.GameObject))]
	public Resource ObjectResource;

	[Resource(typeof(UnityEngine.Material))]
	public Resource MaterialResource;


	public bool UseRenderer = true;

	// Used by AnimationCallbackEvent (an animation callback's event effects)
	public UnityEngine.Transform Bone;

	/// <summary>
	/// The Animator layer whose current state is compared when MustMatchStateName is set.
	/// </summary>
	public int LayerIndex;

	public bool MustMatchStateName;

	public string PropertyName;

	#endregion // Members



	//--------------------------------------------------------------------------
	#region Properties

	public UnityEngine.GameObject ActionObject
	{
		// Null when no resource is set or when its asset is not a GameObject.
		get { return ObjectResource != null ? ObjectResource.Asset as UnityEngine.GameObject : null; }
	}

	public UnityEngine.Material Material
	{
		get { return MaterialResource != null ? MaterialResource.Asset as UnityEngine.Material : null; }
	}

	// The names AnimationCallbackEvent reads an event effect by
	public ActionType EventType
	{
		get { return Type; }
	}

	public bool Toggle
	{
		get { return BoolValue; }
	}

	public UnityEngine.GameObject EventGameObject
	{
		get { return ActionObject; }
	}

	public UnityEngine.Material EventMaterial
	{
		get { return Material; }
	}

	#endregion // Properties



	//--------------------------------------------------------------------------
	#region Public

	public void OnBeforeSerialize()
	{
		// Each case clears what its type ignores. Visibility clears the curve, material, vector
		// and object. Scale keeps VectorValue and the curve but drops both resources.
		switch (Type)
		{
			case ActionType.Instantiation:
				PropertyChangeCurve = null;
				MaterialResource = null;
				break;

			case ActionType.Visibility:
				PropertyChangeCurve = null;
				MaterialResource = null;
				VectorValue = UnityEngine.Vector3.zero;
				ObjectResource = null;
				break;

			case ActionType.MaterialPropertyChange:
				ObjectResource = null;
				VectorValue = UnityEngine.Vector3.zero;
				break;

			case ActionType.SendMessage:
				PropertyChangeCurve = null;
				MaterialResource = null;
				VectorValue = UnityEngine.Vector3.zero;
				break;

			case ActionType.Scale:
				MaterialResource = null;
				ObjectResource = null;
				break;
		}
	}

	public override string ToString()
	{
		switch (Type)
		{
			case ActionType.Instantiation:
				var objectName = ActionObject ? ActionObject.name : "root";
				// Placeholders go by index, not by argument order: {4} is Order, {2} is Delay with
				// two decimals and {5} is Target. For example, Order 3 starts the label with
				// "[3]".
				return string.Format("[{4}] - Create {0}\non {1}\n({3}\nat {2:0.00}s\nPlace on {5}",
									 objectName,
									 string.IsNullOrEmpty(StringValue) ? "root" : StringValue,
									 Delay,
									 VectorValue,
                                     Order,
									 Target);

			case ActionType.Visibility:
				return string.Format("[{2}] - Set {0}\nto {1}", StringValue, BoolValue ? "Visible" : "Invisible", Order);

			case ActionType.MaterialPropertyChange:
				return string.Format("[{2}] - Change {0}\non {1}", StringValue, Material, Order);

			case ActionType.SendMessage:
				return string.Format("[{2}] - Send {0}\nto {1}", StringValue, Target, Order);

			case ActionType.Scale:
				return string.Format("[{2}] - Scale {0}\nto {1} on {3}", StringValue, VectorValue, Order, Target); 
		}

		// Reached only for a Type value outside the enum.
		return "Action";
	}

	#endregion // Public
}
