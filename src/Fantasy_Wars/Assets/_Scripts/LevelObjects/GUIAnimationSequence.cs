using UnityEngine;

/// <summary>
/// One picture of a level's outro: an image and a text shown for a time by GUIAnimationViewer.
/// </summary>
[System.Serializable]
public class GUIAnimationSequence
{
    [SerializeField]
    [Resource(typeof(Texture2D))]
    private Resource _image;

    [SerializeField]
    private string _textKey;

    [SerializeField]
    private float _duration = 5f;

    public Texture2D Image
    {
        get { return _image == null ? null : _image.Asset as Texture2D; }
    }

    public string Text
    {
        get { return string.IsNullOrEmpty(_textKey) ? string.Empty : Localization.Get(_textKey); }
    }

    public float Duration
    {
        get { return _duration; }
    }
}
