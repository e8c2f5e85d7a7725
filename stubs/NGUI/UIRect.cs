// Stand-in for UIRect (NGUI): base of widgets and panels, something with an alpha a tween can fade.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}
