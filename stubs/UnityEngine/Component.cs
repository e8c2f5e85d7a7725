// Stand-in for UnityEngine.Component and UnityEngine.Behaviour (Unity engine): a part of a GameObject.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject _go;

		public GameObject gameObject { get { return _go; } }
		public Transform transform { get { return _go?.transform; } }

		public T GetComponent<T>() { return _go.GetComponent<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return _go.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return _go.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return _go.GetComponentsInChildren(type, includeInactive); }
		public T GetComponentInParent<T>() { return _go.GetComponentInParent<T>(); }

		// Unity 4 shortcuts
		public Renderer renderer { get { return _go.renderer; } }
		public Collider collider { get { return _go.collider; } }
		public Camera camera { get { return _go.camera; } }
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				// Only a MonoBehaviour's switch reaches Engine; other behaviours just keep the
				// flag, unlike Unity.
				if (this is MonoBehaviour mb) Engine.Sync(mb);
			}
		}
		public bool isActiveAndEnabled { get { return _enabled && !_destroyed && _go != null && !_go._isAsset && _go.activeInHierarchy; } }
	}
}
