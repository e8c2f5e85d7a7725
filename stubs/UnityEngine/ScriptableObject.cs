// Stand-in for UnityEngine.ScriptableObject (Unity engine): a data asset with serialization defaults and OnEnable on creation.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Serializer.SetDefaults(so);
			so.Created();
			return so;
		}

		/// <summary>Unity sends Awake and OnEnable once the instance holds its data.</summary>
		internal void Created()
		{
			Engine.CallMessage(this, "Awake", null, false);
			Engine.CallMessage(this, "OnEnable", null, false);
		}
	}
}
