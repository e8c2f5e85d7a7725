using UnityEngine;

// Base class for all instantiated objects in the game world.
public abstract class ObjectInstance : MonoBehaviour
{
    // Returns the player that owns the object.
    public abstract PlayerInstance Player { get; set; }

    // Returns the object ID of the instance.
    public abstract string ItemID { get; }
    
    // Returns the unique ID of the object instance.
    public int InstanceID { get; set; }

    // Returns the player ID of the player that owns the object.
    public int PlayerID { get { return Player != null ? Player.ID : 0; } }

    // Returns the collider for the object.
    public virtual Collider Collider { get { return GetComponentInChildren<Collider>(); } }

    // Returns the object's collider as a box.
    public BoxCollider BoxCollider { get { return Collider as BoxCollider; } }

    // Returns the object's collider as a sphere.
    public SphereCollider SphereCollider { get { return Collider as SphereCollider; } }

    // Returns the object's collider as a capsule.
    public CapsuleCollider CapsuleCollider { get { return Collider as CapsuleCollider; } }

    // Initializes the object from the transient object
    public virtual void Init(IOObjectInstance ioObject)
    {
        // Set values
        InstanceID = ioObject.InstanceID;
        // Player may be null. PlayerID then reports 0.
        Player = ioObject.Player;
    }

    // Returns true if the object instance is not out of sync.
    public virtual bool Validate(IOObjectInstance ioObject)
    {
        // Validate IDs
        if (InstanceID != ioObject.InstanceID)
            return false;
        // PlayerID is 0 for an unowned object, so an object unowned on both sides still validates.
        // Any mismatch in ID or owner marks the instance as out of sync.
        if (PlayerID != ioObject.PlayerID)
            return false;

        // Valid
        return true;
    }
    
    // Add instance to game
    public virtual void Awake() { GameInstance.Current.Add(this); }

    // Perform startup for objects when they are already instantiated
    public virtual void Start() { GameInstance.Current.Add(this); }

    // Called when the object is about to be destroyed
    public virtual void OnDestroy() { if (GameInstance.Current != null) GameInstance.Current.Remove(this); }
}
