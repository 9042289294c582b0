// Stand-in for Colorful (CC_PhotoFilter): the camera's photo filter image effect; only its density and enabled state are kept.
using UnityEngine;

public class CC_PhotoFilter : MonoBehaviour
{
	public float density;
}
