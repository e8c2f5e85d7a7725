/*
 * Shows the bound data as this item's texture; null data keeps the previous texture.
 */
using UnityEngine;

public class GUITextureListItem : TUIListItem
{
    public UITexture Texture;

    protected override void OnDataChanged(object data)
    {
        base.OnDataChanged(data);
        if (data == null)
        {
            return;
        }

        Texture.mainTexture = data as Texture2D;
    }
}
