// Stand-in for the UniVersionManager asset-store plugin: the app's build version.
using UnityEngine;

public static class UniVersionManager
{
    public static string GetBuildVersion()
    {
        return Application.version;
    }
}
