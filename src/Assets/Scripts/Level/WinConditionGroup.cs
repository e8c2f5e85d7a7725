/*
 * Collects the child WinCondition components under one game mode and finds the enclosing
 * LevelInstance.
 */
using RogoDigital.Lipsync;

using UnityEngine;


public class WinConditionGroup : MonoBehaviour
{
    [DisableInInspector]
    public GameMode GameMode;

    public WinCondition[] WinConditions { get { return GetComponentsInChildren<WinCondition>(); } }

    public LevelInstance Level { get { return GetComponentInParent<LevelInstance>(); } }
}
