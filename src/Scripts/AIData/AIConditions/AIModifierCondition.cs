/*
 * Opens when any active creature from AIUtil has the modifier whose enum value is stored as an
 * int, or, with Value false, when none has it.
 */
using System.Xml.Serialization;

public class AIModifierCondition : AICondition
{
	[XmlAttribute("modifier")]
	public int Modifier = 1;

	public AIModifierCondition() : base(AIConditionType.Modifier)
	{
	}

	public override bool IsOpen()
	{
		var creatures = AIUtil.ActiveCreatures;
		var result = false;
		var check = (CreatureModifier)Modifier;
		foreach (var creature in creatures)
		{
			if (!creature.HasModifier(check))
				continue;

			result = true;
			break;
		}

		return result == Value;
	}
}
