/*
 * Singleton that holds hard-level records and finds them by matching gid against a level number.
 * Initialize replaces the whole list. Until it is called, lookups run on an empty list and find
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class HardLevelManager : Singleton<HardLevelManager>
{
    protected HardLevelManager() { }

    private List<HardLevelInfo> listInfos = new List<HardLevelInfo>();

    public void Initialize(List<HardLevelInfo> rawData)
    {
        // A null argument is ignored, so the previous list stays in place rather than being
        // cleared.
        if (rawData == null)
            return;

        // The caller's list is kept by reference, not copied.
        listInfos = rawData;
    }

    public bool IsHardLevel(int level)
    {
        // Linear search; if gids repeat, the first match wins.
        var info = listInfos.Find(x => x.gid == level);
        return info != null;
    }

    public HardLevelInfo GetHardLevelInfo(int level)
    {
        var info = listInfos.Find(x => x.gid == level);
        return info;
    }

    void PrintHardLevel()
    {
        // Logging happens only in dev builds.
        if (!Singleton<Version_TP>.Instance.isDevVersion)
            return;

        Debug.Log("--- Hard Level List ---");

        foreach (var info in listInfos)
        {
            Debug.LogFormat("Level {0} - item {1}", info.gid, info.best_iid);
        }

        Debug.Log("--- End ---");
    }
}
