using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The game data from game init: levels (also cached in a file, so the client tells the server how
/// many it has), the player's results per level, and everything NetworkManager keeps. Without a
/// reply the last stored init reply (HexaGameInit.txt) is used.
/// </summary>
public class GameDataManager : Singleton<GameDataManager>
{
    public class GameInitData
    {
        public List<LevelData> newLevelsInfo;
        public List<GameRank_Json> gameLevelRankingList = new List<GameRank_Json>();
    }

    /// <summary>The player's best score and stars per level (gid).</summary>
    public class LevelRankingManager
    {
        public GameRank_Json GetRank(int gid)
        {
            return GameData.gameLevelRankingList.Find(x => x != null && x.gid == gid);
        }

        public GameRank_Json GetCurrentLevelRankingList()
        {
            return GetRank(GameGlobalData.NowPlayLevel);
        }

        /// <summary>Levels cleared with one, two and three or more stars.</summary>
        public void GetStarCount(out int star1, out int star2, out int star3)
        {
            star1 = star2 = star3 = 0;
            foreach (GameRank_Json rank in GameData.gameLevelRankingList)
            {
                if (rank == null) continue;
                if (rank.star_point == 1) star1++;
                else if (rank.star_point == 2) star2++;
                else if (rank.star_point >= 3) star3++;
            }
        }

        /// <summary>The entry of level index (0-based), added with no result if missing.</summary>
        public GameRank_Json CheckAndAddRankData(int index, int score, int starPoint)
        {
            GameRank_Json rank = GetRank(index + 1);
            if (rank == null)
            {
                rank = new GameRank_Json();
                rank.gid = index + 1;
                GameData.gameLevelRankingList.Add(rank);
            }
            return rank;
        }
    }

    public static GameInitData GameData = new GameInitData();
    public static LevelRankingManager LevelRanking = new LevelRankingManager();
    static bool dataInitialized = false;

    string LevelFilePath { get { return Application.persistentDataPath + "/LevelData.txt"; } }
    string InitFilePath { get { return Application.persistentDataPath + "/HexaGameInit.txt"; } }

    protected GameDataManager() { }

    public static bool IsDataInitialized()
    {
        return dataInitialized;
    }

    /// <summary>Loads the cached levels into NetworkManager.levelInfoList.</summary>
    public void SetGameLevelDataFromFile()
    {
        List<LevelData> levels = new List<LevelData>();
        if (File.Exists(LevelFilePath))
        {
            LevelData[] cached = JsonHelper.FromJson<LevelData>(File.ReadAllText(LevelFilePath));
            if (cached != null) levels.AddRange(cached);
        }
        SetLevels(levels);
    }

    public int GetCachedLevelDataCount()
    {
        List<LevelData> levels = Singleton<NetworkManager>.Instance.levelInfoList;
        return levels == null ? 0 : levels.Count;
    }

    /// <summary>Puts new or changed levels (by gid) into the level list and the cache file.</summary>
    public void CompareAndUpdateCachedLevelDataFile(List<LevelData> newLevels)
    {
        List<LevelData> levels = new List<LevelData>(Singleton<NetworkManager>.Instance.levelInfoList ?? new List<LevelData>());
        foreach (LevelData level in newLevels)
        {
            int index = levels.FindIndex(x => x.gid == level.gid);
            if (index >= 0) levels[index] = level;
            else levels.Add(level);
        }
        levels.Sort((a, b) => a.gid.CompareTo(b.gid));
        SetLevels(levels);
        // A bare array, as JsonHelper.FromJson reads it back.
        File.WriteAllText(LevelFilePath, JsonFx.Json.JsonWriter.Serialize(levels.ToArray()));
        GameData.newLevelsInfo = null;
    }

    void SetLevels(List<LevelData> levels)
    {
        Singleton<NetworkManager>.Instance.levelInfoList = levels;
        GameGlobalData.GameMaxLevel = levels.Count;
        GameGlobalData.GameMaxStage = (levels.Count + 14) / 15;
        GameGlobalData.VisibleMaxStage = GameGlobalData.GameMaxStage;
    }

    public int GetStarPoint(int level)
    {
        GameRank_Json rank = LevelRanking.GetRank(level);
        return rank == null ? 0 : rank.star_point;
    }

    /// <summary>
    /// Applies a game init reply (an array holding the game_init_v2 entry, whose "result" holds
    /// the data).
    /// </summary>
    public void SetAllGameData(string text, bool isOffline)
    {
        JSONObject json = new JSONObject(text);
        JSONObject result = null;
        if (json.IsArray)
        {
            foreach (JSONObject entry in json.list)
            {
                if (entry != null && entry["result"] != null) result = entry["result"];
            }
        }
        else if (json.IsObject)
        {
            result = json["result"] ?? json;
        }
        if (result == null || !result.IsObject)
        {
            Debug.LogWarning("[GameData] game init without data" + (isOffline ? " (offline)" : ""));
            return;
        }

        JSONObject levels = result["new_levels"] ?? result["level_list"];
        if (levels != null && levels.IsArray)
        {
            GameData.newLevelsInfo = ParseList<LevelData>(levels);
        }
        JSONObject ranks = result["level_rank"];
        if (ranks != null && ranks.IsArray)
        {
            GameData.gameLevelRankingList = ParseList<GameRank_Json>(ranks);
        }
        if (result["options"] != null)
        {
            ApplyGlobalOptions(result["options"]);
        }
        Singleton<NetworkManager>.Instance.ApplyGameInitData(result);

        // Offline the new levels are not merged later by the login, so they go in now.
        if (isOffline && GameData.newLevelsInfo != null)
        {
            CompareAndUpdateCachedLevelDataFile(GameData.newLevelsInfo);
        }
        dataInitialized = true;
    }

    /// <summary>Game data without the server: the last init reply. A new player has none, so the data stays not ready.</summary>
    public void SetOfflineGameData()
    {
        if (dataInitialized) return;
        if (File.Exists(InitFilePath))
        {
            SetAllGameData(File.ReadAllText(InitFilePath), true);
        }
    }

    public static List<T> ParseList<T>(JSONObject array)
    {
        List<T> list = new List<T>();
        if (array == null || !array.IsArray) return list;
        foreach (JSONObject item in array.list)
        {
            try
            {
                list.Add(JsonUtility.FromJson<T>(item.ToString()));
            }
            catch (Exception e)
            {
                Debug.LogWarning("[GameData] skipped " + typeof(T).Name + ": " + e.Message);
            }
        }
        return list;
    }

    /// <summary>Server options that name a field of GameGlobalData set that field.</summary>
    public static void ApplyGlobalOptions(JSONObject options)
    {
        if (options == null || !options.IsObject) return;
        for (int i = 0; i < options.list.Count; i++)
        {
            FieldInfo field = typeof(GameGlobalData).GetField(options.keys[i], BindingFlags.Public | BindingFlags.Static);
            if (field == null || field.IsLiteral || field.IsInitOnly) continue;
            JSONObject value = options.list[i];
            string text = value.IsString ? value.str : value.ToString();
            try
            {
                if (field.FieldType == typeof(bool))
                {
                    field.SetValue(null, text == "1" || text.ToLower() == "true");
                }
                else if (field.FieldType == typeof(List<string>))
                {
                    field.SetValue(null, new List<string>(text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)));
                }
                else if (field.FieldType == typeof(int) || field.FieldType == typeof(double) || field.FieldType == typeof(float) || field.FieldType == typeof(string))
                {
                    field.SetValue(null, Convert.ChangeType(text, field.FieldType, CultureInfo.InvariantCulture));
                }
            }
            catch (FormatException)
            {
                Debug.LogWarning("[GameData] bad option " + options.keys[i] + " = " + text);
            }
        }
    }
}
