using UnityEngine;

/// <summary>
/// A wizard of the team setup / wizards view lists (owned or for sale).
/// </summary>
public class GUICharacterListItem : TUIListItem
{
    public UILabel NameLabel;
    public UITexture ImageTexture;
    public GameObject BuyButton;

    public CreatureData Creature { get; private set; }

    protected override void OnDataChanged(object data)
    {
        base.OnDataChanged(data);

        Creature = data as CreatureData;
        if (Creature == null)
            return;

        if (NameLabel != null)
            NameLabel.text = Creature.Name;
        if (ImageTexture != null)
            ImageTexture.mainTexture = Creature.PreviewImage;
        if (BuyButton != null)
            BuyButton.SetActive(!Game.Inventory.HasWizard(Creature));
    }
}
