/*
 * Plays served levels in the Ingame scene and checks what happens. Level asks the in-process
 * server for game_init_v2, copies its level, item and tutorial lists into the NetworkManager
 * singleton, seeds Random with the level id, loads the scene and runs the intro. Each test then
 * taps cells through BoardCommands.Tap, advances time with play.Run, and reads the result from
 * shared singletons: the map, the move count and goals, the score and the input state. Group,
 * TapPair and Seen search the board at run time, while the fixed cell coordinates elsewhere depend
 * on the seeded board. Each test disposes its Play through using.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Ingame;
using Xunit;

/// <summary>The in-game board: a served level loaded into the Ingame scene and played through Input.</summary>
public class BoardTests
{
    /// <summary>Sets what the login sets from the server's game_init (levels, items, tutorials, the player), then loads Ingame.</summary>
    static Play Level(int gid, int playerLevel = 0, float intro = 8, params int[] startItems)
    {
        Play play = new Play();
        // The command goes as a one-element JSON array, and element 0 of the answer array is its
        // reply.
        JObject result = (JObject)JArray.Parse(play.Server.HandleText("[{\"cmd\":\"game_init_v2\",\"id\":0,\"params\":{}}]"))[0];
        // The reply may wrap its data in "result" or carry it at the top level; without that key
        // the whole object is used.
        result = (JObject)(result["result"] ?? result);
        NetworkManager net = Singleton<NetworkManager>.Instance;
        net.levelInfoList = GameDataManager.ParseList<LevelData>(new JSONObject(result["level_list"].ToString()));
        net.itemList = GameDataManager.ParseList<ItemList_Json>(new JSONObject(result["item_list"].ToString()));
        net.tutorialList = GameDataManager.ParseList<TutorialInfo_Json>(new JSONObject(result["tutorial_list"].ToString()));
        // With playerLevel left at 0 the player stands one level above the one played, so gid 1
        // gives game level 2. Tutorial_ShowsOnLevel1 passes 1 to make it equal. Every listed item
        // is owned three times.
        net.userInfo = new UserInfo_Jons { game_level = playerLevel > 0 ? playerLevel : gid + 1, myItemList = net.itemList.Select(i => new MyItem_Json { iid = i.iid, item_cnt = 3 }).ToList() };
        GameGlobalData.NowPlayLevel = gid;
        HomeStoryGlobalDataStorage.Instance.levelStartItems.Clear();
        HomeStoryGlobalDataStorage.Instance.levelStartItems.AddRange(startItems);
        // Seeding with the level id makes the drawn blocks repeat from run to run, which the fixed
        // cells, codes and counts asserted below depend on.
        UnityEngine.Random.InitState(gid);
        SceneManager.LoadSceneNow("Ingame");
        // With intro 0 no time runs here, so the caller can change level data or step through the
        // intro frame by frame before input opens.
        play.Run(intro);
        return play;
    }

    /// <summary>The same-code group around (col, row), as MatchingController fills it.</summary>
    static List<TileSlot> Group(TileSlot start)
    {
        List<TileSlot> group = new List<TileSlot> { start };
        // Breadth-first fill: the list grows while it is walked, and Contains keeps a cell from
        // joining twice. Example: a start with two same-code neighbours, one of which touches a
        // third, ends with four cells after three passes.
        for (int i = 0; i < group.Count; i++)
        {
            foreach (TileSlot n in Map.GetAroundSixSlots(group[i].col, group[i].row))
            {
                // Only general blocks of the start's code join; the start itself is always in the
                // list, whatever its block.
                if (!group.Contains(n) && n.getBlock() is GeneralBlock && n.code == start.code)
                {
                    group.Add(n);
                }
            }
        }
        return group;
    }

    /// <summary>Taps a group of 2-4 general blocks whose code passes want; false when there is none.</summary>
    static bool TapPair(Play play, Func<string, bool> want, Func<TileSlot, bool> where = null)
    {
        // Groups of five or more are skipped; BigGroups_MakeRocketTntUfo shows such taps make
        // rocket, TNT or UFO pieces. Group is recomputed for every candidate, which is cheap on a
        // board of this size.
        TileSlot slot = Map.GetAllSlots().FirstOrDefault(s => s.getBlock() is GeneralBlock && want(s.code) && (where == null || where(s)) && Group(s).Count is >= 2 and <= 4);
        if (slot == null)
        {
            return false;
        }
        BoardCommands.Tap(slot.col, slot.row);
        // Three seconds covers the pop, the fall and the refill before the next tap or assertion.
        play.Run(3);
        return true;
    }

    /// <summary>Runs frame by frame and gives every block code seen on the board meanwhile.</summary>
    static HashSet<string> Seen(Play play, float seconds)
    {
        HashSet<string> seen = new HashSet<string>();
        // 1/60 steps sample every frame, so codes that exist only briefly, such as combination
        // pieces, are caught. Twelve seconds is about 720 samples; float rounding can add one.
        for (float t = 0; t < seconds; t += 1 / 60f)
        {
            play.Run(1 / 60f);
            // An empty slot adds "" to the set.
            seen.UnionWith(Map.GetAllSlots().Select(s => s.getBlock()?.code ?? ""));
        }
        return seen;
    }

    static MapDataManager Map => Singleton<MapDataManager>.Instance;
    static IngameDataStorage Data => Singleton<IngameDataStorage>.Instance;
    /// <summary>
    /// Gives null for an empty slot.
    /// </summary>
    static string Code(int col, int row) => Map.getTileSlot(col, row).getBlock()?.code;

    [Fact]
    public void Level1_LoadsAndBuildsTheBoard()
    {
        using Play play = Level(1);
        Assert.Equal(137, Map.GetAllSlots().Count);
        Assert.Equal("b1", Code(0, 8));
        Assert.Equal(30, Data.moveCount.Value);
        Assert.Equal(10, Data.collectGoals["b1"]);
        Console.WriteLine(BoardCommands.Board());
        Assert.Equal(INPUT_STATE.DEFAULT, GameManager.Instance.getController<InputController>().CurrentState);
    }

    [Fact]
    public void TapPair_PopsUsesAMoveScoresAndRefills()
    {
        using Play play = Level(1);
        // Cell (0, 8) holds a b1 in a pair on the seeded board; Tap reports whether the tap was
        // taken.
        Assert.True(BoardCommands.Tap(0, 8));
        play.Run(4);
        Console.WriteLine(BoardCommands.Board());
        Assert.Equal(29, Data.moveCount.Value);
        // The pair was two b1 blocks, so the goal drops from 10 to 8 and the score is two blocks'
        // worth.
        Assert.Equal(8, Data.collectGoals["b1"]);
        Assert.Equal(2 * GameDefine.MATCHING_SCORE, Singleton<ScoreManager>.Instance.totalScore.Value);
        Assert.All(Map.GetAllSlots(), s => Assert.NotNull(s.getBlock()));
        Assert.True(TurnCompleteController.IS_TURN_COMPLETE);
    }

    [Fact]
    public void Intro_PutsTheStartBoostersOnTheBoard()
    {
        using Play play = Level(1, 0, 0, GameDefine.START_ITEM_ROCKET_IID, GameDefine.START_ITEM_TNT_IID, GameDefine.START_ITEM_UFO_IID);
        // Input opens only once every booster is on the board.
        for (int i = 0; i < 600 && GameManager.Instance.getController<InputController>().CurrentState != INPUT_STATE.DEFAULT; i++)
        {
            play.Run(1 / 60f);
        }
        Assert.Contains(Map.GetAllSlots(), s => s.getBlock() is BlockRocket);
        Assert.Contains(Map.GetAllSlots(), s => s.getBlock() is BlockTNT);
        Assert.Contains(Map.GetAllSlots(), s => s.getBlock() is BlockUFO);
        Assert.Equal(INPUT_STATE.DEFAULT, GameManager.Instance.getController<InputController>().CurrentState);
    }

    [Fact]
    public void LoneTap_ShakesAndUsesNoMove()
    {
        using Play play = Level(1);
        // A cell whose group is only itself, so a tap has nothing to match.
        TileSlot lone = Map.GetAllSlots().First(s => Group(s).Count == 1);
        Block block = lone.getBlock();
        BoardCommands.Tap(lone.col, lone.row);
        play.Run(1);
        Assert.Equal(30, Data.moveCount.Value);
        // Same block object: it only shook and was not replaced.
        Assert.Same(block, lone.getBlock());
    }

    [Fact]
    public void BigGroups_MakeRocketTntUfoOnTheTappedCell()
    {
        using Play play = Level(8);
        BoardCommands.Tap(1, 2);
        play.Run(3);
        BoardCommands.Tap(6, 2);
        play.Run(3);
        BoardCommands.Tap(11, 4);
        play.Run(3);
        Console.WriteLine(BoardCommands.Board());
        // Each piece sits in the tapped cell's column, fallen as the group's other cells emptied.
        Assert.Contains(Map.GetAllSlots(), s => s.col == 1 && s.getBlock() is BlockRocket);
        Assert.Contains(Map.GetAllSlots(), s => s.col == 6 && s.getBlock() is BlockTNT);
        Assert.Contains(Map.GetAllSlots(), s => s.col == 11 && s.getBlock()?.code == "u5");
        // Level 8 starts with 20 moves (see the pinata test), and three taps leave 17.
        Assert.Equal(17, Data.moveCount.Value);
    }

    /// <summary>Every general block the special clears scores and counts for its goal.</summary>
    [Theory]
    [InlineData(8, 0, 10, 12, "b1:18 b4:19")]   // a rocket's line down to the board's right edge
    [InlineData(11, 10, 10, 4, "b1:89 b2:90")]  // a TNT's blast (the UFOs in it stay)
    [InlineData(11, 12, 10, 34, "b1:56 b2:90")] // a UFO's colour
    public void TapSpecial_FiresItAndTheBoardRefills(int gid, int col, int row, int cleared, string goals)
    {
        using Play play = Level(gid);
        Block special = Map.getTileSlot(col, row).getBlock();
        int moves = Data.moveCount.Value;
        var errors = new List<string>();
        // Error logs are gathered only while the special plays out; the handler is removed before
        // the assertions.
        Application.LogCallback onLog = (text, stack, type) => { if (type == LogType.Error) errors.Add(text); };
        Application.logMessageReceived += onLog;
        BoardCommands.Tap(col, row);
        play.Run(10);
        Application.logMessageReceived -= onLog;
        Assert.Empty(errors);   // its effects go back to their pools once
        Assert.IsAssignableFrom<SpecialBlock>(special);
        Assert.DoesNotContain(Map.GetAllSlots(), s => s.getBlock() == special);
        Assert.Equal(moves - 1, Data.moveCount.Value);
        // Score counts only general blocks cleared: for example, a rocket clearing 12 gives 12
        // times MATCHING_SCORE.
        Assert.Equal(cleared * GameDefine.MATCHING_SCORE, Singleton<ScoreManager>.Instance.totalScore.Value);
        // Goals are joined in the dictionary's enumeration order, which the expected strings
        // follow.
        Assert.Equal(goals, string.Join(" ", Data.collectGoals.Select(g => g.Key + ":" + g.Value)));
        Assert.All(Map.GetAllSlots(), s => Assert.NotNull(s.getBlock()));
        Assert.True(TurnCompleteController.IS_TURN_COMPLETE);
    }

    [Theory]
    [InlineData(0, GameDefine.TNTX2)]
    [InlineData(2, GameDefine.TNT_ROCKET)]
    [InlineData(4, GameDefine.UFO_ROCKET)]
    [InlineData(6, GameDefine.UFO_TNT)]
    [InlineData(8, GameDefine.UFOX2)]
    public void TouchingSpecials_Combine(int col, string combo)
    {
        using Play play = Level(11);
        BoardCommands.Tap(col, 10);
        // The combination's code must show on the board in at least one sampled frame within 12
        // seconds.
        Assert.Contains(combo, Seen(play, 12));
        // Once played out, no mix piece is left behind.
        Assert.DoesNotContain(Map.GetAllSlots(), s => s.getBlock() is BlockMix);
        Assert.Equal(24, Data.moveCount.Value);
        Assert.True(TurnCompleteController.IS_TURN_COMPLETE);
    }

    [Fact]
    public void TouchingRockets_CombineIntoRocketX2()
    {
        using Play play = Level(8);
        BoardCommands.Tap(12, 10);
        Assert.Contains(GameDefine.ROCKETX2, Seen(play, 4));
        // Its lines clear 21 general blocks to the board's edges, five b1 and six b4 among them.
        Assert.Equal(21 * GameDefine.MATCHING_SCORE, Singleton<ScoreManager>.Instance.totalScore.Value);
        // 15 and 14 are the goals left after the five b1 and six b4 counted from the lines.
        Assert.Equal(15, Data.collectGoals["b1"]);
        Assert.Equal(14, Data.collectGoals["b4"]);
        Assert.DoesNotContain(Map.GetAllSlots(), s => s.getBlock() is BlockMix);
        Assert.True(TurnCompleteController.IS_TURN_COMPLETE);
    }

    [Fact]
    public void Level1_WonByTappingPairs_FinaleThenClear()
    {
        using Play play = Level(1);
        WinByPairs(play);
        Assert.Equal(INPUT_STATE.FINALE, GameManager.Instance.getController<InputController>().CurrentState);
        // Moves and score are taken when the finale begins, so the bonus can be measured against
        // them.
        int moves = Data.moveCount.Value, score = Singleton<ScoreManager>.Instance.totalScore.Value;
        play.Run(15);
        Assert.Equal(0, Data.moveCount.Value);
        // At least FINALE points per move that was left; other clears during the finale can add
        // more.
        Assert.True(Singleton<ScoreManager>.Instance.totalScore.Value >= score + moves * GameDefine.FINALE);
        Assert.True(LevelResultChecker.level_finish);
    }

    internal static void WinByPairs(Play play)
    {
        // At most 30 taps, level 1's move count; the loop stops once every goal is 0 or below.
        for (int i = 0; i < 30 && Data.collectGoals.Values.Any(v => v > 0); i++)
        {
            // A pair in a colour that still has a goal is tried first, then any pair; the
            // assertion fails if neither exists.
            Assert.True(TapPair(play, code => Data.collectGoals.TryGetValue(code, out int left) && left > 0) || TapPair(play, code => true));
        }
    }

    [Fact]
    public void Finale_ATapSkipsIt()
    {
        using Play play = Level(1);
        WinByPairs(play);
        InputController input = GameManager.Instance.getController<InputController>();
        // Waits up to 600 frames for the finale to begin.
        for (int i = 0; i < 600 && input.CurrentState != INPUT_STATE.FINALE; i++)
        {
            play.Run(1 / 60f);
        }
        // Moves must be left so that skipping the finale can be seen to empty them.
        Assert.True(Data.moveCount.Value > 3);
        // A tap in the finale skips it: the moves left are scored at once.
        BoardCommands.Tap(6, 5);
        play.Run(0.2f);
        Assert.Equal(0, Data.moveCount.Value);
        play.Run(10);
        Assert.True(LevelResultChecker.level_finish);
    }

    [Fact]
    public void MovesRunOut_LevelIsLost()
    {
        using Play play = Level(1);
        // One move left, so the next pair uses the last one.
        Data.moveCount.Value = 1;
        Assert.True(TapPair(play, code => true));
        play.Run(5);
        Console.WriteLine(BoardCommands.Board());
        Assert.Equal(0, Data.moveCount.Value);
        Assert.False(LevelResultChecker.level_finish);
        // The fail popup closes (its own part): the level finishes, every controller with it.
        PopupSingleton<LevelFailPopup>.Instance.DispatchEvent(EventDispatcher.COMPLETE);
        Assert.True(GameManager.Instance.IsLevelFinish);
        Assert.True(LevelResultChecker.level_finish);
        // After the level finishes, every slot is empty.
        Assert.All(Map.GetAllSlots(), s => Assert.Null(s.getBlock()));
    }

    [Theory]
    [InlineData(2, "ow", null)]
    [InlineData(3, "opl", null)]
    [InlineData(3, "opc", null)]
    [InlineData(4, "opb1", "b1")]
    [InlineData(5, "oj", null)]
    [InlineData(7, "oba", null)]
    [InlineData(7, "obl1", "b1")]
    public void Obstacle_ReactsToAMatchBesideIt(int gid, string code, string colour)
    {
        using Play play = Level(gid);
        // Codes are matched by prefix, so "ow" finds any block whose code begins with it.
        TileSlot slot = Map.GetAllSlots().First(s => s.getBlock()?.code.StartsWith(code) == true);
        Block before = slot.getBlock();
        // Reads the private _currentHP by reflection; for any other block it is 0 both times, so
        // the HP branch of the check below cannot pass.
        Func<int> hp = () => before is BlockPopCorn ? (int)typeof(BlockPopCorn).GetField("_currentHP", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(before) : 0;
        // GetValueOrDefault gives 0 when the level has no jack-in-the-box goal.
        int hpBefore = hp(), jackGoal = Data.collectGoals.GetValueOrDefault("ojg");
        // A neighbour in a tappable 2-4 group; colour limits it to the one colour that coloured
        // obstacles react to.
        TileSlot beside = Map.GetAroundSixSlots(slot.col, slot.row).First(n => n.getBlock() is GeneralBlock && (colour == null || n.code == colour) && Group(n).Count is >= 2 and <= 4);
        BoardCommands.Tap(beside.col, beside.row);
        play.Run(3);
        // Broken or collected (gone), a popcorn hit (one HP less), a jack-in-the-box jumped (its goal counted).
        Assert.True(slot.getBlock() != before || hp() < hpBefore || Data.collectGoals.GetValueOrDefault("ojg") < jackGoal);
        Assert.True(TurnCompleteController.IS_TURN_COMPLETE);
    }

    [Fact]
    public void BubbleCover_PopsWhenTheBlockUnderItMatches()
    {
        using Play play = Level(5);
        // A covered cell whose own block is in a tappable 2-4 group, so the tap matches the block
        // under the cover.
        TileSlot slot = Map.GetAllSlots().First(s => s.GetCover() != null && s.getBlock() is GeneralBlock && Group(s).Count is >= 2 and <= 4);
        BoardCommands.Tap(slot.col, slot.row);
        play.Run(3);
        Assert.Null(slot.GetCover());
        Assert.Equal(5, Data.collectGoals["ocb"]);
    }

    [Fact]
    public void CoverEntryWithoutCode_IsSkipped()
    {
        using Play play = Level(5, 0, 0);
        // With no intro time run yet, an entry with no code ("/7_1") is added to this level's
        // cover data; after 8 seconds the board still has six covers and input is open.
        Singleton<NetworkManager>.Instance.levelInfoList[4].block_cover_data += "/7_1";
        play.Run(8);
        Assert.Equal(6, Map.GetAllSlots().Count(s => s.GetCover() != null));
        Assert.Equal(INPUT_STATE.DEFAULT, GameManager.Instance.getController<InputController>().CurrentState);
    }

    [Fact]
    public void BringDown_IsCollectedOnTheBottomRow()
    {
        using Play play = Level(6);
        Block piece = Map.getTileSlot(2, 9).getBlock();
        // Keeps going while the piece's goal is still 3, for at most 25 rounds.
        for (int i = 0; i < 25 && Data.collectGoals["ob1"] == 3; i++)
        {
            // The piece moves down as cells under it clear, so its slot is read again each round.
            TileSlot at = piece.getConnectedSlot();
            // A cell below it in its column that is either a special or in a group of two or more;
            // groups of five or more may make a special, which still clears below.
            TileSlot below = Map.GetAllSlots().FirstOrDefault(s => s.col == at.col && s.row < at.row && (s.getBlock() is SpecialBlock || s.getBlock() is GeneralBlock && Group(s).Count > 1));
            if (below == null || !BoardCommands.Tap(below.col, below.row))
            {
                // If there is none, or the tap is refused, a pair in a neighbouring column below
                // the piece is tried, then any pair.
                Assert.True(TapPair(play, code => true, s => Math.Abs(s.col - at.col) == 1 && s.row < at.row) || TapPair(play, code => true));
            }
            play.Run(3);
        }
        Assert.Equal(2, Data.collectGoals["ob1"]);
    }

    [Fact]
    public void LockedAndClusterCells_FillAtTheStart()
    {
        using Play play = Level(2);
        // These row-0 cells are filled with general blocks when the level starts.
        Assert.All(new[] { 0, 4, 8, 12 }, col => Assert.IsType<GeneralBlock>(Map.getTileSlot(col, 0).getBlock()));
        // The three cluster cells share one code, and it is a general b code.
        Assert.Equal(1, new[] { Code(5, 9), Code(5, 10), Code(6, 10) }.Distinct().Count());
        Assert.StartsWith("b", Code(5, 9));
    }

    [Fact]
    public void Pinata_TappedShakesAndUsesNoMove_ASpecialBlockBreaksIt()
    {
        using Play play = Level(8);
        Block pinata = Map.getTileSlot(6, 0).getBlock();
        BoardCommands.Tap(6, 0);
        play.Run(1);
        Assert.IsType<BlockPinata>(pinata);
        Assert.Same(pinata, Map.getTileSlot(6, 0).getBlock());
        // Tapping the pinata uses no move; level 8's 20 are all still there.
        Assert.Equal(20, Data.moveCount.Value);
        // The b5 group above it makes a TNT that falls beside it; the TNT's blast breaks it.
        BoardCommands.Tap(6, 2);
        play.Run(3);
        Assert.IsType<BlockTNT>(Map.getTileSlot(6, 1).getBlock());
        BoardCommands.Tap(6, 1);
        play.Run(3);
        Assert.DoesNotContain(Map.GetAllSlots(), s => s.getBlock() is BlockPinata);
    }

    [Fact]
    public void PreviewIcons_ShowWhatAGroupWouldMake()
    {
        using Play play = Level(8);
        // Each block's sprite name shows what its group would make.
        Assert.Equal("Rocket_b5", Map.getTileSlot(1, 2).getBlock().GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal("TNT_b5", Map.getTileSlot(6, 2).getBlock().GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal("UFO_b5", Map.getTileSlot(11, 4).getBlock().GetComponent<SpriteRenderer>().sprite.name);
        Assert.True(Map.getTileSlot(12, 10).HasAdjacencySpecialBlockEffect());
    }

    [Fact]
    public void Rockets_TurnAfterEachTurn()
    {
        using Play play = Level(8);
        Block rocket = Map.getTileSlot(0, 10).getBlock();
        // Reads the private _currentDirection by reflection; the boxed values are compared through
        // Equals.
        Func<object> direction = () => typeof(BlockRocket).GetField("_currentDirection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(rocket);
        object before = direction();
        Assert.True(TapPair(play, code => true));
        Assert.NotEqual(before, direction());
    }

    [Fact]
    public void NoMoveAtTheStart_TheBoardShuffles()
    {
        using Play play = Level(12);
        // Level 12 has no pair at the start; after the shuffle at least one group of two or more
        // exists and input is open.
        Assert.Contains(Map.GetAllSlots(), s => s.getBlock() is GeneralBlock && Group(s).Count > 1);
        Assert.Equal(INPUT_STATE.DEFAULT, GameManager.Instance.getController<InputController>().CurrentState);
    }

    [Fact]
    public void NoMoveAndNoShuffle_GameOver()
    {
        using Play play = Level(13);
        BoardCommands.Tap(6, 5);
        play.Run(3);
        // Level 13: after one tap with 9 moves left and no shuffle possible, the restart fail
        // popup is the one shown.
        Assert.Equal(9, Data.moveCount.Value);
        Assert.Equal(POPUP_DEFINE.POPUP_LEVEL_FAIL_RESTART, POPUP_DEFINE.POPUP_STATE);
        PopupSingleton<LevelFailPopup>.Instance.DispatchEvent(EventDispatcher.COMPLETE);
        Assert.True(GameManager.Instance.IsLevelFinish);
    }

    [Fact]
    public void Tutorial_ShowsOnLevel1AndItsTapPlays()
    {
        using Play play = Level(1, playerLevel: 1);
        Assert.True(TutorialManager.Instance.IsTutorial);
        BoardCommands.Tap(0, 8);
        play.Run(4);
        Assert.Equal(29, Data.moveCount.Value);
        // The tutorial tap plays like any other: it uses one move and ends the tutorial.
        Assert.False(TutorialManager.Instance.IsTutorial);
    }
}
