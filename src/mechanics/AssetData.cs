using UnityEngine;

/// <summary>
/// This class is the base of specific asset types.
/// It provides access to the asset's id, name, description and preview image.
/// </summary>
public class AssetData : ScriptableObject
{
	[DisableInInspector][SerializeField] private int _id;
	[SerializeField][Resource(typeof(Texture2D))] private Resource _previewImage;

	public int ID { get { return _id; } }
	/// <summary>
	/// Defaults to the asset's Unity object name; subclasses may override it.
	/// </summary>
	public virtual string Name { get { return name; } }
	public virtual string Description { get { return string.Empty; } }

	/// <summary>
	/// Null when no preview resource is set or the loaded asset is not a Texture2D.
	/// </summary>
	public Texture2D PreviewImage { get { return (_previewImage != null) ? _previewImage.Asset as Texture2D : null; } }
}
