using System;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>The board's typed commands: `tap COL ROW` and `board`.</summary>
public static class BoardCommands
{
    public static bool Run(string[] words)
    {
        switch (words[0])
        {
            case "tap":
                Console.WriteLine(Tap(int.Parse(words[1]), int.Parse(words[2])) ? "tapped " + words[1] + "_" + words[2] : "no such cell");
                return true;
            case "board":
                Console.Write(Board());
                return true;
        }
        return false;
    }

    /// <summary>A press and release on cell (col, row), through Input as InputController reads it.</summary>
    public static bool Tap(int col, int row)
    {
        GameObject tile = GameObject.Find("BlockBoard")?.transform.Find(col + "_" + row)?.gameObject;
        if (tile == null)
        {
            return false;
        }
        // Camera.main maps screen to world 1:1, so the cell's world position is the screen point.
        Input.mousePosition = tile.transform.position;
        Input.SetMouseButtonDown(0);
        EngineLoop.Run(1 / 60f);
        Input.SetMouseButtonUp(0);
        EngineLoop.Run(1 / 60f);
        return true;
    }

    /// <summary>The board's block codes, top row first ("." empty, "#" hole, "code+cover"), then moves, score and goals left.</summary>
    public static string Board()
    {
        MapDataManager map = Singleton<MapDataManager>.Instance;
        var slots = map.GetAllSlots();
        if (GameObject.Find("BlockBoard") == null || slots.Count == 0)
        {
            return "no board\n";
        }
        StringBuilder sb = new StringBuilder();
        int maxCol = slots.Max(s => s.col), maxRow = slots.Max(s => s.row);
        Func<TileSlot, string> cell = slot => slot == null ? "" : slot.IsSleep ? "#" : (slot.getBlock() == null ? "." : slot.getBlock().code)
            + (slot.GetCover() != null ? "+" + slot.GetCover().code : "");
        int width = Math.Max(5, slots.Max(s => cell(s).Length) + 1);
        for (int row = maxRow; row >= 0; row--)
        {
            sb.Append(row.ToString().PadLeft(2)).Append(' ');
            for (int col = 0; col <= maxCol; col++)
            {
                sb.Append(cell(slots.FirstOrDefault(s => s.col == col && s.row == row)).PadRight(width));
            }
            sb.Append('\n');
        }
        sb.Append("   ");
        for (int col = 0; col <= maxCol; col++)
        {
            sb.Append(col.ToString().PadRight(width));
        }
        IngameDataStorage data = Singleton<IngameDataStorage>.Instance;
        sb.Append("\nmoves ").Append(data.moveCount.Value).Append("  score ").Append(Singleton<ScoreManager>.Instance.totalScore.Value)
            .Append("  goals ").Append(string.Join(" ", data.collectGoals.Select(g => g.Key + ":" + g.Value))).Append('\n');
        return sb.ToString();
    }
}
