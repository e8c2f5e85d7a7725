/*
 * Shows one attribute modifier as a row: it turns every attribute icon off, turns on only the one
 * matching the attribute, and writes the modifier text followed by the value. Data that is not an
 * EffectActionAttribute leaves the row as it was.
 */
using UnityEngine;

public class GUIAttributeListItem : TUIListItem 
{
	public UITexture ToughnessTexture;
	public UITexture DexterityTexture;
	public UITexture WillpowerTexture;
	public UITexture SpeedTexture;
	public UITexture SkillTexture;
	public UILabel Label;

	protected override void OnDataChanged(object data)
	{
		base.OnDataChanged(data);
		
		EffectActionAttribute attribute = data as EffectActionAttribute;
		if(attribute == null)
		{
			return;
		}

		// Clearing all five icons first keeps a reused row from showing two icons; an attribute
		// outside the five cases shows none.
		SpeedTexture.enabled = false;
		DexterityTexture.enabled = false;
		ToughnessTexture.enabled = false;
		WillpowerTexture.enabled = false;
		SkillTexture.enabled = false;

		switch(attribute.Attribute)
		{
			case CreatureAttribute.Speed:SpeedTexture.enabled = true;break;
			case CreatureAttribute.Dexterity:DexterityTexture.enabled = true;break;
			case CreatureAttribute.Toughness:ToughnessTexture.enabled = true;break;
			case CreatureAttribute.Willpower:WillpowerTexture.enabled = true;break;
			case CreatureAttribute.Skill:SkillTexture.enabled = true;break;
		}
		
		// The label is the Mod text followed directly by the number, with no separator.
		Label.text = string.Format("{0}{1}", attribute.Mod.ToText(), attribute.Value);
	}
}
