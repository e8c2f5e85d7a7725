using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

/// <summary>
/// Single scene-wide camera limit: child collider bounds form the allowed volumes, and planes push
/// the camera back when it crosses them.
/// </summary>
public class CameraMovementVolume : MonoBehaviour
{
    [System.Serializable]
    public class MovementPlane
    {
        [SerializeField]
        private Plane _plane;
        [SerializeField]
        private Vector3 _position;
        [SerializeField]
        private Vector3 _normal;

        public MovementPlane()
        {
            // Default plane faces up through the origin.
            _plane = new Plane(Vector3.up, Vector3.zero);
            _position = Vector3.zero;
        }

        public MovementPlane(Vector3 normal, Vector3 position)
        {
            _position = position;
            _normal = normal;
            _plane = new Plane(_normal, _position);
        }

        public Plane Plane
        {
            get { return _plane; }
        }

        public Vector3 Normal
        {
            get { return _normal; }
            set
            {
                _normal = value;
                // Setting the normal keeps the plane's current distance; the position is reapplied
                // only by Position or SetPlaneValues.
                _plane.normal = _normal;
            }
        }

        public Vector3 Position
        {
            get { return _position; }
            set
            {
                if (_position == value)
                    return;
                _position = value;
                // Keeps the plane's current normal and moves it through the new position.
                _plane.SetNormalAndPosition(_plane.normal, _position);
            }
        }

        /// <summary>
        /// Rebuilds the runtime plane from the serialized normal and position; Awake calls this for
        /// every plane.
        /// </summary>
        public void SetPlaneValues()
        {
            _plane.SetNormalAndPosition(_normal, _position);
        }
    }

    [SerializeField]
    private List<MovementPlane> _planes;

    private List<Bounds> _boundries;

    public int NumberOfPlanes
    {
        // Zero when the list was never created.
        get { return _planes != null ? _planes.Count : 0; }
    }

    public ReadOnlyCollection<MovementPlane> Planes
    {
        // Null, not an empty collection, when the list was never created.
        get { return _planes != null ? _planes.AsReadOnly() : null; }
    }

    public static CameraMovementVolume Instance
    {
        get;
        private set;
    }

    public void AddPlane(Vector3 normal, Vector3 position)
    {
        if (_planes == null)
        {
            _planes = new List<MovementPlane>();
        }
        _planes.Add(new MovementPlane(normal, position));
    }

    public void RemovePlane(int index)
    {
        if (_planes == null || index < 0 || index >= _planes.Count)
            return;
        _planes.RemoveAt(index);
    }

    /// <summary>
    /// Test to see if the given position is within at least one of the camera
    /// movement volumes. If there is no movement volume in the scene the function
    /// returns true; otherwise it returns false if no volume collides with the provided point
    /// </summary>
    /// <param name="position">Desired position - world space</param>
    /// <returns>True if the point is contained in at least one of the volumes</returns>
    public static bool IsWithinBoundries(Vector3 position)
    {
        // With no volume in the scene, or before Awake has run, every position is allowed.
        if(Instance == null || Instance._boundries == null)
            return true;
        // The point is tested as a 1-unit cube, so a point up to half a unit outside a volume
        // still counts as inside; with a volume max x of 10, x 10.4 passes.
        var b = new Bounds(position, Vector3.one);
        return Instance._boundries.Any(b0 => b0.Intersects(b));
    }

    /// <summary>
    /// Used by the camera check the planes in which are colliding with points in space
    /// These planes limit the camera from moving too far from the encapsulating boundries
    /// </summary>
    /// <param name="position">Desired position</param>
    /// <param name="offset">The offset that the camera should use to move the camera back within the collision planes</param>
    public static bool CheckPlanes(ref Vector3 position, out Vector3 offset)
    {
        // Vector3.one is returned when nothing is corrected; callers should go by the return
        // value.
        offset = Vector3.one;

        if(Instance == null || Instance._planes == null)
            return false;
        foreach (var p in Instance._planes)
        {
            float rayDistance;
            // A ray along -normal misses only when the point lies behind the plane; the camera
            // must stay on the side the normal points to.
            var ray = new Ray(position, -p.Normal);
            if (!p.Plane.Raycast(ray, out rayDistance))
            {
                ray.direction = p.Normal;
                if (p.Plane.Raycast(ray, out rayDistance))
                {
                    // The 1.25 factor overshoots the plane: a point 4 units behind is moved 5
                    // units along the normal, ending 1 unit in front.
                    offset = ray.direction*rayDistance*1.25f; //further scale the offset to give the camera some breathing room on the collision
                    position += offset;
                    // Only the first crossed plane is corrected per call.
                    return true;
                }
            }
        }

        return false;
    }


    #region Mono Methods
    public void Awake()
    {
        if (Instance != null)
        {
            Debug.LogWarning("Already a CameraMovementVolume in scene!");
            // A second volume removes its whole GameObject, not just this component.
            Destroy(gameObject);
            return;
        }
        Instance = this;
        _boundries = new List<Bounds>();
        // Bounds are captured once and the colliders destroyed, so moving these objects later does
        // not move the volumes.
        var colliders = GetComponentsInChildren<Collider>();
        foreach (var c in colliders)
        {
            _boundries.Add(c.bounds);
            Destroy(c);
        }

        if (_planes != null)
        {
            foreach (var mp in _planes)
            {
                mp.SetPlaneValues();
            }
        }
    }

    public void OnDestroy()
    {
        // Only the registered instance clears the static state.
        if (Instance != this)
            return;
        Instance = null;
        _boundries = null;
    }

    public void OnDrawGizmosSelected()
    {
        //Draw all movement planes
        if (_planes == null || _planes.Count == 0)
            return;
        //Draw Plane
        Gizmos.color = new Color(1.0f, 0.2f, 0.2f, 1);
        foreach (var p in _planes)
        {
            var pos = p.Position;

            // Rotating up onto the normal lays the drawn square in the plane.
            var rot = Quaternion.FromToRotation(Vector3.up, p.Normal);
            var side = rot*Vector3.left;
            var forward = rot*Vector3.forward;
            
            // Draws a 20 by 20 square centred on the plane position, with both diagonals.
            var topLeft = pos + side * 10 - forward * 10;
            var topRight = pos + side * 10 + forward * 10;
            var bottomLeft = pos - side*10 + forward*10;
            var bottomRight = pos - side*10 - forward*10;

            Gizmos.DrawLine(topLeft, topRight);
            Gizmos.DrawLine(topRight, bottomLeft);
            Gizmos.DrawLine(bottomLeft, bottomRight);
            Gizmos.DrawLine(bottomRight, topLeft);
            Gizmos.DrawLine(topLeft, bottomLeft);
            Gizmos.DrawLine(topRight, bottomRight);
        }
    }
    #endregion
}
