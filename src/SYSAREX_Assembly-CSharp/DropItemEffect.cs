/*
 * Shows one effect object out of _effects to mark how many rounds a drop item has left, and
 * switches the projector, that effect and all child mesh renderers on or off together. If nothing
 * sets the rounds before Start, the last effect is shown.
 */
using UnityEngine;

public class DropItemEffect : MonoBehaviour
{
	[SerializeField]
	private Projector _projector;

	private int _currentRound;

	private bool _roundsSet;

	[SerializeField]
	private GameObject[] _effects = new GameObject[3];

	public void SetRemainingRounds(int rounds)
	{
		_roundsSet = true;
		// Counts outside the array are clamped, so a negative count shows the first effect.
		_currentRound = Mathf.Clamp(rounds, 0, _effects.Length - 1);
		for (int i = 0; i < _effects.Length; i++)
		{
			_effects[i].SetActive(i == _currentRound);
		}
	}

	public void SetVisible(bool on)
	{
		_projector.enabled = on;
		_effects[_currentRound].SetActive(on);
		foreach (MeshRenderer meshRenderer in GetComponentsInChildren<MeshRenderer>())
		{
			meshRenderer.enabled = on;
		}
	}

	public void Start()
	{
		if (_roundsSet)
		{
			return;
		}
		_currentRound = Mathf.Max(0, _effects.Length - 1);
		SetRemainingRounds(_currentRound);
	}
}
