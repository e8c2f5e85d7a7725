/*
 * Slowly moves and rescales a texture on the shared material, so every renderer using that
 * material is affected. An angle advances by one radian every _time seconds, so a full cycle takes
 * 2π × _time seconds. Its cosine and sine push the offset steadily and swing the scale around its
 * starting value by up to _amount.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class UvStretch : MonoBehaviour
{
	[SerializeField] private float _amount = 0.1f;
	[SerializeField] private float _time = 10.0f;
	[SerializeField] private string _propertyName = "_MainTex";

	private float _angle;
	private Renderer _renderer;
	private Vector2 _uvScaling;
	private Vector2 _uvTiling;

	public Renderer Renderer
	{
		get
		{
			return _renderer
				?? (_renderer = GetComponent<Renderer>());
		}
	}

	public void Start()
	{
		_uvScaling = Renderer.sharedMaterial.GetTextureScale(_propertyName);
	}

	public void Update()
	{
		// A _time of zero stops the animation instead of dividing by zero.
		if(Mathf.Approximately(_time, 0.0f))
			return;

		_angle += Time.deltaTime / _time;
		// Wrapped at one full turn so the angle stays small.
		if(_angle > Mathf.PI * 2)
			_angle -= Mathf.PI * 2;

		float cos = Mathf.Cos(_angle), sin = Mathf.Sin(_angle);
		_uvTiling += new Vector2(cos * (_amount / _uvScaling.x), sin * (_amount / _uvScaling.x));

		var scaling = _uvScaling + new Vector2(cos * _amount, sin * _amount);
		var mat = Renderer.sharedMaterial;
		mat.SetTextureOffset(_propertyName, _uvTiling);
		mat.SetTextureScale(_propertyName, scaling);
	}
}
