/*
 * Keeps a static mouse-handled flag that is cleared every frame.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{
	public static bool MouseHandled {get;set;}

	void Awake () {
		MouseHandled = false;
	}

	void LateUpdate()
	{
		// Runs after all Update calls, so the flag lasts one frame.
		MouseHandled = false;
	}
}
