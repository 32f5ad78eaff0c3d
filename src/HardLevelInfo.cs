/*
 * Serializable record pairing a level's gid with its best_iid, read by HardLevelManager.
 */
using UnityEngine;

[System.Serializable]
public class HardLevelInfo
{
    public int gid;
    public int best_iid;
}
