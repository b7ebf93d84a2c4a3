using UnityEngine;

/// <summary>
/// Brings every menu in the scene back in front of the user.
/// </summary>
public static class MenuNavigator
{
	public static void Reposition()
	{
		foreach (Menu m in Object.FindObjectsOfType<Menu>()) {
			m.Reposition();
		}
	}
}
