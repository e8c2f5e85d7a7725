/*
 * Moves a platform between two local positions with an iTween tween and carries the unit standing
 * on the parent NavNode along with it. MoveUp and MoveDown check CanMove against the move mode,
 * then run Move, which starts the tween and yields each frame until the tween's oncomplete
 * callback clears IsMoving. While the tween runs, OnMoveUpdate snaps the node's unit to the
 * platform and scales ScaleObject. Start must find a NavNode among the parents; if it finds none,
 * the component disables itself and CanMove refuses every move.
 */
using System.Collections;
using UnityEngine;

public class Elevator : MonoBehaviour
{
	public enum ElevatorState
	{
		Down,
		Up,
	}
    public enum MoveMode
    {
        Normal,
        /// <summary>
        /// Will only move if the elevator is not occupied
        /// </summary>
        OnlyIfEmpty,
        /// <summary>
        /// Will only move if there is a unit on the elevator
        /// </summary>
        OnlyIfNotEmpty,
    }
	
	public ElevatorState StartState;
	public Vector3 DownPosition;
	public Vector3 UpPosition;
	public GameObject ScaleObject;

	public iTween.EaseType DownEaseType = iTween.EaseType.linear;
	public iTween.EaseType UpEaseType = iTween.EaseType.linear;
	
	public float Speed = 10;

    private NavNode _node;

    public ElevatorState State
    {
        get;
        private set;
    }

    public bool IsMoving
    {
        get;
        private set;
    }

    /// <summary>
    /// Steps through Move by hand and passes on each yielded value, so a caller that yields this
    /// coroutine waits until the tween ends. If CanMove refuses, it ends without yielding.
    /// </summary>
    public IEnumerator MoveDown(MoveMode mode = MoveMode.Normal)
    {
        if (CanMove(ElevatorState.Down, mode))
        {
            var move = Move(ElevatorState.Down);
            while (move.MoveNext())
                yield return move.Current;
        }
    }

    public IEnumerator MoveUp(MoveMode mode = MoveMode.Normal)
    {
        if (CanMove(ElevatorState.Up, mode))
        {
            var move = Move(ElevatorState.Up);
            while (move.MoveNext())
                yield return move.Current;
        }
    }
    
    /// <summary>
    /// Returned the positioned elevator to the desired state, bypassing the animation.
    /// This method is usually used to prepare the elevator if it is not in the correct position
    /// before the game starts.
    /// </summary>
    /// <param name="state">Elevtor state</param>
    public void SetState(ElevatorState state)
    {
        switch (state)
        {
            case ElevatorState.Down:
                transform.localPosition = DownPosition;
                break;
            case ElevatorState.Up:
                transform.localPosition = UpPosition;
                break;
        }
        State = state;
        // Calling OnMoveComplete clears IsMoving and places the node's unit on the platform, just
        // as a finished tween would.
        OnMoveComplete();
    }

    #region Move Animation

    private IEnumerator Move(ElevatorState pos)
    {
        // State changes before the tween starts. While moving up, a second MoveUp is refused, but
        // MoveDown still passes CanMove.
        State = pos;
        var targetPos = pos == ElevatorState.Down ? DownPosition : UpPosition;
        var distance = Vector3.Distance(transform.localPosition, targetPos);
        // Duration is distance over speed. For example, 5 units at Speed 10 takes 0.5 seconds.
        var time = Mathf.Abs(distance)/Speed;

        // iTween calls the onupdate and oncomplete entries by method name on this game object, so
        // renaming OnMoveUpdate or OnMoveComplete silently stops these callbacks.
        var args = iTween.Hash("position", targetPos,
            "islocal", true,
            "time", time,
            "easetype", pos == ElevatorState.Down ? DownEaseType : UpEaseType,
            "onupdate", "OnMoveUpdate",
            "oncomplete", "OnMoveComplete");
        IsMoving = true;
        iTween.MoveTo(gameObject, args);
        while (IsMoving)
        {
            yield return null;
        }
    }

    private bool CanMove(ElevatorState pos, MoveMode mode)
    {
        if (!enabled || State == pos)
            return false;

	    // Any unit on the node blocks this mode, including a killed one.
	    if(mode == MoveMode.OnlyIfEmpty && _node.Unit != null) 
            return false;
	
	    // Here a killed unit counts as no unit, so only a living unit lets the elevator move.
	    if(mode == MoveMode.OnlyIfNotEmpty && 
			(_node.Unit == null || _node.Unit.State == UnitState.Killed)) 
            return false;

        return true;
    }

    private void OnMoveUpdate()
    {
        if (_node.Unit != null)
        {
            _node.Unit.transform.position = transform.position;
            if(ScaleObject != null)
                ScaleObject.transform.localScale = Vector3.one*Mathf.InverseLerp(DownPosition.y, UpPosition.y, transform.position.y);
        }
    }

    private void OnMoveComplete()
    {
        IsMoving = false;
        OnMoveUpdate();
    }

    #endregion

    #region Mono Methods

    public void Start()
    {
        _node = GetComponentInParent<NavNode>();
        if (_node == null)
        {
            Debug.LogError("Elevator not child of NavNode", this);
            enabled = false;
            return;
        }

        SetState(StartState);
    }

    public void OnDestroy()
    {
        if(_node == null || _node.Unit == null)
            return;
        var c = _node.Unit as CreatureInstance;
        // A creature left on a raised elevator falls. Any other unit, or any unit when the
        // elevator is down, is put back at the node's own position.
        if (State == ElevatorState.Up && c != null)
        {
            c.Fall();
        }
        else
        {
            _node.Unit.transform.position = _node.transform.position;
        }
    }

    #endregion
}
