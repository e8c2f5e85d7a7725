/*
 * Shows a card's details in one label. SetCard stores the card and Refresh clears the label, then
 * writes text for the card's type: an attribute list for monsters, the description for spells,
 * scrolls and magic items, and for abilities either attribute pairs or the description. DrawText
 * replaces the whole label text, so only the last text written is shown.
 */
using System;
using System.Linq;
using UnityEngine;

public class GUICardStats : MonoBehaviour
{
    #region Parameters

    public UILabel Label;

    #endregion

    #region Properties

    private Card _card;

    /// <summary>
    /// Typed views of the stored card through an as cast; each is null unless the card is of that
    /// type.
    /// </summary>
    public MonsterCard Monster { get { return _card as MonsterCard; } }
    public SpellCard Spell { get { return _card as SpellCard; } }
    public MagicItemCard MagicItem { get { return _card as MagicItemCard; } }
    public ScrollCard Scroll { get { return _card as ScrollCard; } }
    public AbilityCard Ability { get { return _card as AbilityCard; } }

    #endregion

    #region Public Methods

    public void SetCard(Card card)
    {
        _card = card;
        Refresh();
    }

	#endregion

    #region Private Methods

    private void Refresh()
    {
        // Reset text label.
        Label.text = string.Empty;

        // Draw type specific information.
        if (Monster != null)
            DrawAttributes(Monster);

        if (Spell != null)
            DrawText(Spell.Description);

        if (Scroll != null)
            DrawText(Scroll.Description);

        if (MagicItem != null)
            DrawText(MagicItem.Description);

        if (Ability != null)
        {
            string description = string.Empty;
            if (Ability.AbilityType == CreatureAbilityType.Generic)
            {
                // Generic abilities list their attribute pairs, such as "Key: Value", joined with
                // no separator.
                foreach (var kvp in Ability.Ability.CreatureAttributes)
                {
                    description += string.Format("{0}: {1}", kvp.Key, kvp.Value);
                }
            }
            else
                description = Ability.Description;

            DrawText(description);
        }
    }

    private void DrawAttributes(MonsterCard monster)
    {
        // Every CreatureAttribute value, in declaration order. lastAtt is used so that no newline
        // follows the final line.
        CreatureAttribute[] attributes = Enum.GetValues(typeof(CreatureAttribute)).Cast<CreatureAttribute>().ToArray();
        string text = string.Empty;
        CreatureAttribute lastAtt = attributes.LastOrDefault();

        foreach (var attribute in attributes)
        {
            if (monster == null)
                return;

            int maxModifierValue;
            int modifierValue = monster.GetAttributeModifierValue(attribute, out maxModifierValue);
            text += string.Format("{0}: {1}", attribute, modifierValue);

            // When a maximum modifier exists, it is appended in green after the value, shown as
            // "(+N)".
            if (maxModifierValue > 0)
                text += string.Format(" ([{1}]+{0}[-])", maxModifierValue, NGUIText.EncodeColor(Color.green));

            if (attribute != lastAtt)
                text += "\n";
        }

        DrawText(text);
    }

    private void DrawText(string text)
    {
        // Without a Label, nothing is drawn.
        if (Label == null)
            return;

        Label.text = string.Format(@"{0}", text);
    }

	#endregion
}
