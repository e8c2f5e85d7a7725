/*
 * Decides whether an AI condition holds by comparing the highest weight of one action type with a
 * rival weight. The rival is the chosen other type, or, when that is None, the largest of the
 * Attack, Augment and Move weights other than the type's own. The comparison result is then
 * matched against the inherited Value flag, so a false Value inverts the test.
 */
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;

[System.Serializable]
public class AIWeightCondition : AICondition
{
	[XmlAttribute("action")]  public AIActionType ActionType;
	[XmlAttribute("other")]   public AIActionType OtherActionType;
	[XmlAttribute("compare")] public AICompareType Compare;
	
	public AIWeightCondition()
		: base (AIConditionType.Weight)
	{
		OtherActionType = AIActionType.None;
	}
	public override bool IsOpen ()
	{
		int thisWeight  = AIUtil.GetHighestWeight (ActionType);
		// Starting at int.MinValue lets the first Mathf.Max take whatever weight it is given.
		int otherWeight = int.MinValue;
		if (OtherActionType == AIActionType.None)
		{
			if (ActionType != AIActionType.Attack)
				otherWeight = Mathf.Max (AIUtil.GetHighestWeight (AIActionType.Attack), otherWeight);
			if (ActionType != AIActionType.Augment)
				otherWeight = Mathf.Max (AIUtil.GetHighestWeight (AIActionType.Augment), otherWeight);
			if (ActionType != AIActionType.Move)
				otherWeight = Mathf.Max (AIUtil.GetHighestWeight (AIActionType.Move), otherWeight);
		}
		else 
		{
			otherWeight = AIUtil.GetHighestWeight (OtherActionType);
		}
		// A Compare value outside the five cases below leaves check false.
		bool check = false;
		switch (Compare)
		{
		case AICompareType.Less:
			check = thisWeight < otherWeight;
			break;
		case AICompareType.LessEqual:
			check = thisWeight <= otherWeight;
			break;
		case AICompareType.Equal:
			check = thisWeight == otherWeight;
			break;
		case AICompareType.GreaterEqual:
			check = thisWeight >= otherWeight;
			break;
		case AICompareType.Greater:
			check = thisWeight > otherWeight;
			break;
		}
		return check == Value;
	}
}
