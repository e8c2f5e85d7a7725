/// <summary>
/// Plain data holder pairing an effect action with its effect, action and damage types.
/// </summary>
public class GUISpellEffect 
{
    public EffectActionType EffectActionType;
    public ActionType ActionType;
    public DamageType DamageType;
    public EffectAction Effect;
}
