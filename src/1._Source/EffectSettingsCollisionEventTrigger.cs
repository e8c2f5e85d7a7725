/*
 * Posts the attached EventTrigger's event for an effect found in a parent EffectSettings. It fires
 * on collision when Proximity is within the collider radius; otherwise LateUpdate fires it once
 * the effect comes within Proximity of its target, until TriggerCount runs out.
 */
using Fabric;
using UnityEngine;

[RequireComponent(typeof(EventTrigger))]
public class EffectSettingsCollisionEventTrigger : MonoBehaviour
{
    public float Proximity;
    
    private EffectSettings _effectSettings;
    private EventTrigger _trigger;
    private int _numberOfTriggers;

    public int TriggerCount = 1;

    public void Awake()
    {
        _trigger = GetComponent<EventTrigger>();
        if (_trigger == null)
        {
            Debug.LogWarning("Could not find eventTrigger");
            enabled = false;
            return;
        }

        _effectSettings = GetComponentInParent<EffectSettings>();
        if (_effectSettings == null)
        {
            Debug.LogWarning("Could not find EffectSettings in parent");
            enabled = false;
            return;
        }

        _numberOfTriggers = TriggerCount;
        // The collision subscription is chosen once here, so changing Proximity or the radius
        // later does not add or remove it.
        if (Proximity <= _effectSettings.ColliderRadius)
        {
            _effectSettings.CollisionEnter += EffectSettingsOnCollisionEnter;
        }
    }

    public void LateUpdate()
    {
        // When the count reaches zero, the distance checks stop.
        if (Proximity <= _effectSettings.ColliderRadius || _numberOfTriggers <= 0)
        {
            return;
        }

        // With Proximity 5, radius 1 and TriggerCount 2, the event fires on the first two frames
        // the distance is at most 5.
        var distance = Vector3.Distance(_effectSettings.transform.position, _effectSettings.Target.transform.position);
        if (distance <= Proximity)
        {
            Trigger();
        }
    }
    
    private void EffectSettingsOnCollisionEnter(object sender, CollisionInfo collisionInfo)
    {
        Trigger();
    }

    private void Trigger()
    {
        if (_trigger != null)
        {
            _numberOfTriggers--;
            _trigger.PostEvent();
        }
    }
}
