/*
 * Swaps the shader of every material on this object's child renderers and can restore the original
 * shaders. Awake caches the renderers and records each material slot's shader. Enable applies
 * Shader to every material, optionally copying property values from a given material, and Disable
 * writes the recorded shaders back slot by slot. The SetValue and GetColor methods act on each
 * renderer's first material. With ControlManually off, enabling and disabling the component swaps
 * the shaders automatically, and destroying it always restores them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class SwapShader : MonoBehaviour
{
	public Shader Shader;
	public bool ControlManually = true;

	/// <summary>
	/// Filled in Awake; the other methods rely on it, and Enable returns without doing anything
	/// until Awake has run.
	/// </summary>
	private List<Renderer> _renderers;
	/// <summary>
	/// Original shader of each material slot, per renderer; an empty slot records null.
	/// </summary>
	private Dictionary<Renderer, Shader[]> _shaders;

	public void Enable(Material copyProperties = null)
	{
		if(_renderers == null)
		{
			return;
		}

		foreach(var renderer in _renderers)
		{
			if(renderer == null)
			{
				continue;
			}

			// Reading materials gives this renderer its own material instances, so other objects
			// that share the asset keep their shader.
			var materials = renderer.materials;
			foreach(var mat in materials)
			{
				if(mat == null)
				{
					continue;
				}

				mat.shader = Shader;
				if(copyProperties != null)
				{
					mat.CopyPropertiesFromMaterial(copyProperties);
				}
			}
		}
	}

	public void Disable()
	{
		if(_shaders == null)
		{
			return;
		}

		foreach(KeyValuePair<Renderer, Shader[]> entry in _shaders)
		{
			var renderer = entry.Key;
			var shaders = entry.Value;
			if(renderer == null)
			{
				continue;
			}

			// Restores slot by slot, stopping at whichever array is shorter, so a renderer whose
			// material count changed is only partly restored.
			for(var i = 0; i < renderer.materials.Length && i < shaders.Length; i++)
			{
				if(renderer.materials[i] == null)
				{
					continue;
				}

				renderer.materials[i].shader = shaders[i];
			}
		}
	}

	public void ToggleRenderers(bool isEnabled)
	{
		foreach(var renderer in _renderers)
		{
			if(renderer == null)
			{
				continue;
			}

			renderer.enabled = isEnabled;
		}
	}

	public void SetValue(string propertyName, float value)
	{
		foreach(var renderer in _shaders.Keys)
		{
			if(renderer == null)
			{
				continue;
			}

			renderer.material.SetFloat(propertyName, value);
		}
	}

	public void SetValue(string propertyName, Texture2D value)
	{
		foreach(var renderer in _shaders.Keys)
		{
			if(renderer == null || renderer.material == null)
			{
				continue;
			}

			renderer.material.SetTexture(propertyName, value);
		}
	}

	public void SetValue(string propertyName, Color value)
	{
		foreach(var renderer in _shaders.Keys)
		{
			if(renderer == null)
			{
				continue;
			}

			renderer.material.SetColor(propertyName, value);
		}
	}

	public Color GetColor(string propertyName)
	{
		// Reads from the first cached renderer's first material, and returns white when that
		// material is missing.
		var material = _shaders.FirstOrDefault().Key.material;
		if(material != null)
		{
			return material.GetColor(propertyName);
		}
		else
		{
			return Color.white;
		}
	}

	public Texture2D GetTexture(Shader shader, string maintex)
	{
		foreach(KeyValuePair<Renderer, Shader[]> entry in _shaders)
		{
			var renderer = entry.Key;
			var shaders = entry.Value;

			for(var i = 0; i < renderer.materials.Length && i < shaders.Length; i++)
			{
				// Matches on the shader recorded in Awake, not the current one, so the texture can
				// be found while the swap is active.
				if(shaders[i] == shader && renderer.materials[i] != null)
				{
					return renderer.materials[i].GetTexture(maintex) as Texture2D;
				}
			}
		}

		return null;
	}

	public void Awake()
	{
		// Includes renderers on this object and all its active children; each renderer is recorded
		// once.
		_renderers = GetComponentsInChildren<Renderer>().ToList();
		_shaders = new Dictionary<Renderer, Shader[]>();

		foreach(var renderer in _renderers)
		{
			var shaders = new Shader[renderer.materials.Length];
			for(var i = 0; i < renderer.materials.Length; i++)
			{
				if(renderer.materials[i] == null)
				{
					continue;
				}

				shaders[i] = renderer.materials[i].shader;
			}

			_shaders.Add(renderer, shaders);
		}
	}

	public void OnEnable()
	{
		if(!ControlManually)
		{
			Enable();
		}
	}

	public void OnDisable()
	{
		if(!ControlManually)
		{
			Disable();
		}
	}

	public void OnDestroy()
	{
		// Always restores the original shaders, even when ControlManually is on.
		Disable();
	}
}
