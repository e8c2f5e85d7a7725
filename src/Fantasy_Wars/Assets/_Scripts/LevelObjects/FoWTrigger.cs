/*
 * Reveals fog of war around ExploreCenter by spawning a viewer object whose FoWPlayerUnit sees
 * ViewRadius tiles, once the chosen condition fires. The Start coroutine waits up to two seconds
 * for a running GameController. It then finds the FoWManager and the tile under ExploreCenter, and
 * subscribes to TurnStarted for Turn and Round types. LateUpdate checks tile visibility,
 * OnTriggerEnter handles collision volumes, and OnTurnStarted compares the turn or round counter
 * with Triggervalue.
 */
using System.Collections;
using UnityEngine;

public class FoWTrigger : MonoBehaviour
{
    public enum TriggerType
    {
        OnTileBecameVisible,
        CollisionVolume,
        Turn,
        Round,
    }

    public TriggerType Type;
    public bool Static;
    public byte ViewRadius = 4;
    public int Triggervalue;
    public bool TriggerOnce = true;
    public Transform ExploreCenter;
    public LayerMask CollisionVolumeMask;

    private FoWManager _fow;
    private bool _isTriggered;
    private FoWTileInfo _tile;

    public void Trigger()
    {
        _isTriggered = true;
        _fow.AddViewer(CreateViewer());
        // Destroying the whole game object also runs OnDestroy, which unsubscribes from
        // TurnStarted.
        if (TriggerOnce)
            Destroy(gameObject);
    }

    private GameObject CreateViewer()
    {
        GameObject go = new GameObject(name);
        go.transform.position = ExploreCenter.position;
        var p = go.GetOrAddComponent<FoWPlayerUnit>();
        p.ViewRadiusInTiles = ViewRadius;
        return go;
    }

    private void OnDestroy()
    {
        if (GameController.Current != null)
            GameController.Current.TurnStarted -= OnTurnStarted;
    }

    private void OnTurnStarted(GameController controller)
    {
        switch (Type)
        {
            case TriggerType.Turn:
                // The comparison uses >=, so with TriggerOnce off the trigger fires again at every
                // later turn start.
                if (controller.CurrentTurn >= Triggervalue)
                    Trigger();
                break;
            case TriggerType.Round:
                if (controller.CurrentRound >= Triggervalue)
                    Trigger();
                break;
        }
    }

    public IEnumerator Start()
    {
        var waitTime = Time.time + 2; // 2 seconds of waiting
        while (GameController.Current == null || GameController.Current.State != GameState.Running)
        {
            // If the game is not running within two seconds, Start exits. _fow then stays null, so
            // LateUpdate never triggers and no TurnStarted handler is added.
            if (waitTime < Time.time)
                yield break;
            yield return null;
        }


        _fow = FoWManager.FindInstance();
        if (_fow == null)
        {
            Debug.LogWarning("Could not find Fog Of War Manager");
            yield break;
        }
        if (ExploreCenter == null)
            ExploreCenter = transform;
        _tile = _fow.GetTileFromWorldPosition(ExploreCenter.position);
        if (_tile == null)
        {
            Debug.LogWarning("Could not find tile");
            yield break;
        }
        switch (Type)
        {
            case TriggerType.Round:
            case TriggerType.Turn:
                GameController.Current.TurnStarted += OnTurnStarted;
                break;
                
        }

        // The collider only stays enabled for collision volumes. Other types get no trigger
        // events.
        if (Type != TriggerType.CollisionVolume)
            collider.enabled = false;
    }

    public void LateUpdate()
    {
        if (Type != TriggerType.OnTileBecameVisible || (TriggerOnce && _isTriggered) || _fow == null)
            return;

        // A non-static trigger looks up the tile under its own transform each frame, not under
        // ExploreCenter.
        if (!Static)
            _tile = _fow.GetTileFromWorldPosition(transform.position);

        if (_tile.IsVisibleLogic)
            Trigger();
    }

    public void OnTriggerEnter(Collider other)
    {
        if (Type != TriggerType.CollisionVolume)
            return;
        // This fires only for colliders whose layer bit is absent from the mask. For example,
        // layer 8 with bit 8 set in the mask gives a nonzero result, so nothing happens.
        if ((CollisionVolumeMask & (1 << other.gameObject.layer)) == 0) // not in mask
            Trigger();
    }

    public void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireSphere(ExploreCenter != null ? ExploreCenter.position : transform.position, ViewRadius);
    }
}
