using UnityEngine;

// What a vortex spell leaves on the board: its action, effect, strength and start direction.
public class VortexData
{
	public VortexData(ActionEffectData effect, NavLocalDirection startDirection, int strength)
	{
		Effect = new ActionEffectData(effect);
		StartDirection = startDirection;
		Strength = strength;
	}

	public VortexData(IOVortexData io)
	{
		Action = io.Action;
		Effect = new ActionEffectData(io.Effect);
		StartDirection = (NavLocalDirection)io.StartDirection;
		Strength = io.Strength;
	}

	public ActionData Action { get; private set; }

	public ActionEffectData Effect { get; private set; }

	public NavLocalDirection StartDirection { get; private set; }

	public int Strength { get; private set; }

	// Creates the vortex of the action on the node; vortexObject (the spell's projectile, may be null) becomes its visual.
	public VortexInstance CreateInstance(NavNode node, ActionInstance action, GameObject vortexObject)
	{
		if (node == null || action == null)
			return null;

		Action = action.Data;
		VortexInstance vortex = new GameObject(Action.name + "-Vortex").AddComponent<VortexInstance>();
		if (!vortex.Init(this, node, action, vortexObject))
		{
			Object.Destroy(vortex.gameObject);
			return null;
		}
		return vortex;
	}
}
