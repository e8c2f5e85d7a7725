using UnityEngine;

// Marks the point of a unit's model that effects, projectiles and looks aim at
// (UnitInstance.EffectTarget, CreatureInstance.LookAt find it among the unit's children).
public class EffectTarget : MonoBehaviour
{
}
