// Stand-in for the UniAndroidPermission plugin: every Android permission counts as granted.
using System;

public enum AndroidPermission { READ_EXTERNAL_STORAGE }

public static class UniAndroidPermission
{
	public static bool IsPermitted(AndroidPermission permission) { return true; }
	public static void RequestPremission(AndroidPermission permission, Action onAllow, Action onDeny) { onAllow(); }
}
