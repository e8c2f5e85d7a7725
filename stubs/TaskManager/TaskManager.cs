// Stand-in for TaskManager (free Unity script): runs coroutines on one hidden object that survives scene loads.
using System.Collections;
using UnityEngine;

public class TaskManager : MonoBehaviour
{
    private static TaskManager _instance;

    public static Coroutine StartTask(IEnumerator routine)
    {
        if (_instance == null)
        {
            var go = new GameObject("TaskManager");
            go.hideFlags = HideFlags.HideInHierarchy;
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<TaskManager>();
        }
        return _instance.StartCoroutine(routine);
    }
}
