// Stand-in for the UniAndroidPermission asset-store plugin (Android runtime permissions).
// The device stand-in grants every permission.
using System;

public enum AndroidPermission
{
    WRITE_EXTERNAL_STORAGE,
}

public static class UniAndroidPermission
{
    public static bool IsPermitted(AndroidPermission permission)
    {
        return true;
    }

    public static void RequestPermission(AndroidPermission permission)
    {
        Console.WriteLine("Permission " + permission + " granted");
    }
}
