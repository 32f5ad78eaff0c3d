using System;
using UnityEngine;

/// <summary>Commands kept while offline (or without an account) so they can be sent later.</summary>
public enum EnumOfflineDataType
{
    game_start,
    game_start_tbox,
    game_end,
    game_end_tbox,
    item_use,
}

/// <summary>
/// Queue of commands made while offline, kept in PlayerPrefs so it survives a restart. It is sent
/// as one command batch (ids in order) before the next game init or item buy.
/// </summary>
public class OfflineDataManager : Singleton<OfflineDataManager>
{
    const string SaveKey = "OfflineData";

    protected OfflineDataManager() { }

    JSONObject Load()
    {
        string saved = PlayerPrefs.GetString(SaveKey);
        JSONObject list = string.IsNullOrEmpty(saved) ? null : new JSONObject(saved);
        return (list != null && list.list != null) ? list : new JSONObject();
    }

    public void AddOfflineData(EnumOfflineDataType type, JSONObject param)
    {
        JSONObject list = Load();
        JSONObject command = new JSONObject();
        command.AddField("cmd", type.ToString());
        command.AddField("id", list.list == null ? 0 : list.list.Count);
        command.AddField("params", param);
        list.Add(command);
        PlayerPrefs.SetString(SaveKey, list.ToString());
    }

    public bool IsOfflineDataExist()
    {
        JSONObject list = Load();
        return list.list != null && list.list.Count > 0;
    }

    public string GetOfflineDataToString()
    {
        return Load().ToString();
    }

    public void ClearOfflineData()
    {
        PlayerPrefs.DeleteKey(SaveKey);
    }
}
