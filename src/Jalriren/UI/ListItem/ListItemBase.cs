using UnityEngine;

namespace Jalriren.UI.ListItem
{
	/// <summary>
	/// Base of the chat list rows (messages, stamps, other players).
	/// </summary>
	public abstract class ListItemBase : MonoBehaviour
	{
	}
}
