/*
 * Collects the child SpawnInfo components under one game mode and finds the enclosing
 * LevelInstance.
 */
using RogoDigital.Lipsync;

using UnityEngine;


public class SpawnInfoGroup : MonoBehaviour
{
    [DisableInInspector]
    public GameMode GameMode;

    public SpawnInfo[] SpawnInfos { get { return GetComponentsInChildren<SpawnInfo>(); } }

    public LevelInstance Level { get { return GetComponentInParent<LevelInstance>(); } }
}
