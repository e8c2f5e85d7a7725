using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A ring of creature models (the wizard select scene): each creature asked for gets its front-end model, placed on the
/// ring at Radius from the carousel's centre, AngleStep degrees after the previous one, facing outwards (so a camera in
/// front of the model, as WizardCamera places itself, looks at it from outside the ring).
/// </summary>
public class ObjectCarousel : MonoBehaviour
{
	public float Radius = 3f;

	public float AngleStep = 45f;

	private readonly Dictionary<int, Transform> _models = new Dictionary<int, Transform>();

	/// <summary>
	/// The model of the creature (made on first request), null for no creature or one without a front-end prefab.
	/// </summary>
	public Transform GetTransformByCreatureData(CreatureData creature)
	{
		if (creature == null)
			return null;

		Transform model;
		if (_models.TryGetValue(creature.ID, out model) && model != null)
			return model;

		if (creature.FrontendPrefab == null)
			return null;

		Quaternion rotation = transform.rotation * Quaternion.Euler(0f, _models.Count * AngleStep, 0f);
		Vector3 position = transform.position + rotation * Vector3.forward * Radius;

		GameObject instance = Instantiate(creature.FrontendPrefab, position, rotation) as GameObject;
		if (instance == null)
			return null;

		instance.transform.parent = transform;
		_models[creature.ID] = instance.transform;
		return instance.transform;
	}
}
