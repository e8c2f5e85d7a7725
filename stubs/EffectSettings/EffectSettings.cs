// Stand-in for the effects pack's EffectSettings (projectile/VFX settings): flies to Target and raises CollisionEnter on arrival.
using System;
using UnityEngine;

public class CollisionInfo : EventArgs
{
}

public class EffectSettings : MonoBehaviour
{
    public GameObject Target;
    public float MoveSpeed = 1f;
    public float MoveDistance = 20f;
    public float ColliderRadius = 0.2f;
    public bool IsHit = true;
    public LayerMask LayerMask = -1;
    public bool DeactivateAfterCollision = true;
    public float DeactivateTimeDelay = 4f;

    private float _travelled;
    private bool _collided;
    private float _deactivateTime;

    public event EventHandler<CollisionInfo> CollisionEnter;

    /// <summary>Moves towards the target at MoveSpeed; it collides once it has covered MoveDistance or reached the target.</summary>
    private void Update()
    {
        if (_collided)
        {
            if (DeactivateAfterCollision && Time.time >= _deactivateTime)
                gameObject.SetActive(false);
            return;
        }
        if (Target == null)
            return;

        Vector3 to = Target.transform.position;
        float step = MoveSpeed * Time.deltaTime;
        float left = Vector3.Distance(transform.position, to);
        transform.position = step >= left ? to : transform.position + (to - transform.position) * (step / left);
        _travelled += step;

        if (_travelled >= MoveDistance || Vector3.Distance(transform.position, to) <= ColliderRadius)
        {
            _collided = true;
            _deactivateTime = Time.time + DeactivateTimeDelay;
            if (CollisionEnter != null)
                CollisionEnter(this, new CollisionInfo());
        }
    }
}
