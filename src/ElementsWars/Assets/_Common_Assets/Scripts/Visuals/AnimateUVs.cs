/// <summary>
/// Scrolls a texture on this object's renderer by setting its offset to Direction × time × Speed
/// each frame. For example, Direction (1,0) with Speed 0.5 at 4 seconds gives an offset of (2,0).
/// </summary>
public class AnimateUVs : UnityEngine.MonoBehaviour
{
    //--------------------------------------------------------------------------
    #region Members

    public UnityEngine.Vector2 Direction;

	private UnityEngine.Material _material;

    public float Speed = 1.0f;

	public bool UseSharedMaterial = true;

	public string PropertyName = "_MainTex";

    #endregion // Members



    //--------------------------------------------------------------------------
    #region MonoBehaviour

    public void Start()
    {
		// A shared material moves the texture on every renderer using it. renderer.material gives
		// this renderer its own copy.
		_material = UseSharedMaterial ? renderer.sharedMaterial : renderer.material;

		if (_material == null)
			enabled = false;
    }

	public void Update()
	{
		// If the material lacks the named property, Update does nothing that frame.
		if (_material.HasProperty(PropertyName) == false)
			return;

		_material.SetTextureOffset(PropertyName, Direction * UnityEngine.Time.time * Speed);
	}

	#endregion // MonoBehaviour
}
