using System;
using System.Collections.Generic;
using System.Reflection;
using Ingame;
using PathologicalGames;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

/// <summary>The "Ingame" scene: the board, its controllers, pools, block and effect prefabs, the HUD.</summary>
public static class IngameScene
{
    static readonly string[] Colours = { "1", "2", "3", "4", "5", "6", "7" };

    public static void Build()
    {
        GameObject cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();

        // Everything below is made inactive and woken at once, as a scene load does.
        GameObject root = new GameObject("Ingame");
        root.SetActive(false);
        Transform r = root.transform;

        BlockSpecDB specs = ScriptableObject.CreateInstance<BlockSpecDB>();
        EffectDB effects = ScriptableObject.CreateInstance<EffectDB>();
        BuildSpecs(specs, effects);
        Pool(r, GameDefine.BLOCK_POOL_NAME, Distinct(specs.blockSpecList.ConvertAll(s => s.prefab)));
        Pool(r, GameDefine.EFFECT_POOL_NAME, effects.effectPrefabList);

        // The level's data and score live in this scene, so the next level starts from a new board.
        Wire.Make<MapDataManager>("MapDataManager", r);
        Wire.Make<IngameDataStorage>("IngameDataStorage", r);
        Wire.Make<ScoreManager>("ScoreManager", r);

        HSPoolManager pools = Wire.Make<HSPoolManager>("HSPoolManager", r);
        Wire.Set(pools, "_blockSpecDB", specs);
        Wire.Set(pools, "_effectDB", effects);
        Wire.Set(Wire.Make<BlockFactory>("BlockFactory", r), "_blockSpecDB", specs);
        EffectFactory effectFactory = Wire.Make<EffectFactory>("EffectFactory", r);
        Wire.Set(effectFactory, "blockSpecDB", specs);
        effectFactory.ufoBlockVibratePrefab = Fx(effects, "FX_UFOVibrate");
        effectFactory.ufoBlockLInePrefab = Fx(effects, "FX_UFOLine");
        effectFactory.ufoX2Prefab = Fx(effects, "FX_UFOX2");
        Wire.Set(effectFactory, "effectTestPrefab", Fx(effects, "FX_Test"));

        BlockPreviewIconController preview = Wire.Make<BlockPreviewIconController>("BlockPreviewIconController", r);
        SpecialBlockController special = Wire.Make<SpecialBlockController>("SpecialBlockController", r);
        Wire.Set(special, "_blockPreviewController", preview);

        BlockBoard board = Wire.Make<BlockBoard>("BlockBoard", r);
        board.boardShaker = board.gameObject.AddComponent<BoardShaker>();

        // The HUD.
        UIIngameMain uiMain = Wire.Make<UIIngameMain>("UIIngameMain", r);
        UIIngameTopController top = Wire.Make<UIIngameTopController>("UIIngameTopController", uiMain.transform);
        UIIngameTopGoal goal = Wire.Make<UIIngameTopGoal>("goal", top.transform);
        goal.viewGoalItems = new UIIngameTopGoalItem[4];
        for (int i = 0; i < 4; i++)
        {
            UIIngameTopGoalItem item = Wire.Make<UIIngameTopGoalItem>("GoalItem" + (i + 1), goal.transform);
            Wire.Set(item, "blockIcons", Wire.Children<Image>(item.transform, "blockIcon", i + 1));
            Wire.Set(item, "successCheckIcon", Wire.Children<Image>(item.transform, "successCheckIcon", i + 1));
            Wire.Set(item, "txtGoalAmouts", Wire.Children<Text>(item.transform, "txtGoalAmout", i + 1));
            Wire.Set(item, "blockAtlas", new SpriteAtlas("GoalAtlas"));
            goal.viewGoalItems[i] = item;
        }
        UIIngameTopScore score = Wire.Make<UIIngameTopScore>("score", top.transform);
        Wire.Set(score, "medalIcons", Objects(score.transform, "medalIcon", 3));
        Wire.Set(score, "TrophyIcons", Objects(score.transform, "TrophyIcon", 3));
        Wire.Set(top, "goal", goal);
        Wire.Set(top, "score", score);
        UIIngameBottomController bottom = Wire.Make<UIIngameBottomController>("UIIngameBottomController", uiMain.transform);
        UIHardItem[] hardItems = new UIHardItem[4];
        for (int i = 0; i < 4; i++)
        {
            UIHardItem item = Wire.Make<UIHardItem>("HardItem" + (i + 2), bottom.transform);
            Wire.Set(item, "_iid", i + 2);
            Wire.OnClick(item.gameObject, item.SelectItem);
            hardItems[i] = item;
        }
        Wire.Set(bottom, "uIHardItems", hardItems);
        Wire.OnClick(bottom.transform.Find("btnPause").gameObject, bottom.BtnPauseHandler);
        Wire.Set(uiMain, "_uiTopController", top);
        Wire.Set(uiMain, "_uiBottomController", bottom);

        // The controllers, one object each, as GameManager.refControllers lists them.
        GameObject controllers = new GameObject("Controllers");
        controllers.transform.SetParent(r, false);
        Transform c = controllers.transform;
        BlockPlaceController place = Wire.Make<BlockPlaceController>("BlockPlaceController", c);
        place.blockBoard = board;
        place.blockDB = specs;
        place.clusterController = place.gameObject.AddComponent<ClusteringBlockPlaceController>();
        Wire.Set(place, "_blockIconPreviewController", preview);
        place.tile_prefab = EngineLoop.Prefab(() =>
        {
            GameObject tile = new GameObject("TileSlot");
            tile.tag = "tile_slot";
            tile.AddComponent<SpriteRenderer>();
            tile.AddComponent<CircleCollider2D>().radius = 0.28f;
            Wire.Fill(tile.AddComponent<TileSlot>());
            return tile;
        });
        place.blockSpawnerPrefab = EngineLoop.Prefab(() =>
        {
            GameObject spawner = new GameObject("BlockSpawner");
            spawner.AddComponent<BlockSpawner>();
            return spawner;
        });
        SpecialBlockSpawner spawnerCtl = Wire.Make<SpecialBlockSpawner>("SpecialBlockSpawner", c);
        Wire.Set(spawnerCtl, "_blockIconPreviewController", preview);
        DropController drop = Wire.Make<DropController>("DropController", c);
        Wire.Set(drop, "_blockIconPreviewController", preview);
        ShuffleChecker shuffle = Wire.Make<ShuffleChecker>("ShuffleChecker", c);
        Wire.Set(shuffle, "_blockIconPreviewController", preview);
        FinaleController finale = Wire.Make<FinaleController>("FinaleController", r);
        InputController input = Wire.Make<InputController>("InputController", c);
        Wire.Set(input, "finaleController", finale);
        Wire.Set(finale, "inputController", input);
        LevelResultChecker result = Wire.Make<LevelResultChecker>("LevelResultChecker", c);
        Wire.Set(result, "finaleController", finale);
        Wire.Set(result, "LevelClearEffect", Wire.Make<LevelClearTextEffect>("LevelClearTextEffect", r));
        List<GameObject> refControllers = new List<GameObject>
        {
            place.gameObject, Wire.Make<MatchingController>("MatchingController", c).gameObject, spawnerCtl.gameObject,
            drop.gameObject, shuffle.gameObject, result.gameObject,
            Wire.Make<TurnCompleteController>("TurnCompleteController", c).gameObject, input.gameObject,
            Wire.Make<StartItemController>("StartItemController", c).gameObject,
            Wire.Make<IngamePopUpChecker>("IngamePopUpChecker", c).gameObject,
            Wire.Make<SpecialBlockFlowController>("SpecialBlockFlowController", c).gameObject,
        };

        HardItemManager hardItemManager = Wire.Make<HardItemManager>("HardItemManager", r);
        Wire.Set(hardItemManager, "inputController", input);
        UIIngameItemDescription itemDesc = Wire.Make<UIIngameItemDescription>("ItemDesc", hardItemManager.transform);
        Wire.Set(itemDesc, "icons", new List<Sprite> { Sprite.Blank("Item_2"), Sprite.Blank("Item_3"), Sprite.Blank("Item_4"), Sprite.Blank("Item_5") });
        Wire.Set(hardItemManager, "ItemDesc", itemDesc);
        Wire.Set(hardItemManager, "changeLayerTargets", new Canvas[0]);

        Wire.Make<SlideManager>("SlideManager", r);
        UITutorial tutorialView = Wire.Make<UITutorial>("UITutorial", r);
        Wire.Set(tutorialView, "Arrows", Objects(tutorialView.transform, "Arrow", 4));
        Wire.Set(tutorialView, "characters", Objects(tutorialView.transform, "character", 2));
        Wire.Set(tutorialView, "uiHardItems", hardItems);
        foreach (FieldInfo f in Wire.Fields(typeof(UITutorial)))
        {
            if (f.GetValue(tutorialView) is GameObject ui)
            {
                ui.AddComponent<RectTransform>();
            }
        }
        Wire.Set(Wire.Make<TutorialManager>("TutorialManager", r), "tutorialView", tutorialView);

        GameManager gm = Wire.Make<GameManager>("GameManager", r);
        Wire.Set(gm, "levelDataParser", Wire.Make<LevelDataParser>("LevelDataParser", r));
        Wire.Set(gm, "uiMain", uiMain);
        Wire.Set(gm, "refControllers", refControllers);

        IngamePopups.Build();
        if (UnityEngine.Object.FindObjectOfType<InGameStartPopup>(true) == null)
        {
            StartPopup(r);
        }
        if (!PoolManager.Pools.ContainsKey("popupPool"))
        {
            // The goal slide's ad booster (SlideManager) comes from this pool.
            Pool(r, "popupPool", new List<GameObject> { EngineLoop.Prefab(() => Wire.Make<InGameStartBoosterAD>("InGameStartBooster").gameObject) });
        }
        root.SetActive(true);
    }

    /// <summary>The goal slide's popup, unless the in-game popups' builder made it.</summary>
    static void StartPopup(Transform parent)
    {
        InGameStartPopup popup = Wire.Make<InGameStartPopup>("InGameStartPopup", parent);
        popup.gameObject.AddComponent<PopupTween>();
        List<UISlideLevelStartGoalItem> goals = new List<UISlideLevelStartGoalItem>();
        for (int i = 0; i < 4; i++)
        {
            UISlideLevelStartGoalItem item = Wire.Make<UISlideLevelStartGoalItem>("GoalItem" + (i + 1), popup.Main.transform);
            Wire.Set(item, "txtGoalAmouts", Wire.Children<Text>(item.transform, "txtGoalAmout", i + 1));
            Wire.Set(item, "IconGoalList", Wire.Children<Image>(item.transform, "IconGoal", i + 1));
            Wire.Set(item, "blockAtlas", new SpriteAtlas("GoalAtlas"));
            goals.Add(item);
        }
        Wire.Set(popup, "GoalList", goals);
        popup.Switch.SetActive(false);
    }

    /// <summary>One spec per block code, with its prefab (the block's class on a sprite) and its effects.</summary>
    static void BuildSpecs(BlockSpecDB db, EffectDB fx)
    {
        SpriteAtlas atlas = new SpriteAtlas("BlockAtlas");
        GameObject breakFx = Fx(fx, "FX_BlockBreak");
        foreach (string name in new[] { "FX_Block", "FX_BlockSPHint", "FX_WoodBlock", "FX_Ball", "FX_JackInTheBox", "FX_JackInTheBox_Collecting" })
        {
            Fx(fx, name);
        }
        foreach (string colour in GameDefine.EFFECT_BLOCK_COLOR_CODE)
        {
            Fx(fx, "FX_Balloon" + colour);
        }
        void Add(string code, GameObject prefab, bool drop = true, bool bring = false, string fxName = null)
        {
            db.blockSpecList.Add(new BlockSpec
            {
                code = code, prefab = prefab, blockAtlas = atlas, IsDropEnable = drop, ISBringDownBlock = bring,
                breakEffectPrefab = breakFx,
                createEffectPrefab = fxName == null ? breakFx : Fx(fx, fxName + "Create"),
                RunEffectPrefab = fxName == null ? breakFx : Fx(fx, fxName + "Run"),
                RunEffectPrefab2 = fxName == null ? breakFx : Fx(fx, fxName + "Run2"),
                AttackEnableHardItemList = new[] { 2, 3, 4, 5, 15 },
            });
        }
        GameObject general = BlockPrefab<GeneralBlock>("GeneralBlock");
        GameObject ufo = BlockPrefab<BlockUFO>("BlockUFO");
        foreach (string d in Colours)
        {
            Add("b" + d, general);
            Add("u" + d, ufo, fxName: "FX_UFO");
            Add("opb" + d, BlockPrefab<BlockColorPlane>("BlockColorPlane"));
            GameObject balloon = BlockPrefab<BlockBalloon>("BlockBalloon" + d);
            Wire.Set(balloon.GetComponent<BlockBalloon>(), "color_code", "b" + d);
            Add("obl" + d, balloon);
        }
        Add(GameDefine.ROCKET, BlockPrefab<BlockRocket>("BlockRocket"), fxName: "FX_Rocket");
        Add(GameDefine.TNT, BlockPrefab<BlockTNT>("BlockTNT"), fxName: "FX_TNT");
        Add(GameDefine.ROCKETX2, BlockPrefab<BlockRocketX2>("BlockRocketX2"), fxName: "FX_RocketX2");
        Add(GameDefine.TNTX2, BlockPrefab<BlockTNTX2>("BlockTNTX2"), fxName: "FX_TNTX2");
        Add(GameDefine.UFOX2, BlockPrefab<BlockUFOX2>("BlockUFOX2"), fxName: "FX_UFOX2Mix");
        Add(GameDefine.TNT_ROCKET, BlockPrefab<BlockTNT_Rocket>("BlockTNT_Rocket"), fxName: "FX_TNTRocket");
        Add(GameDefine.UFO_ROCKET, BlockPrefab<BlockUFO_Rocket>("BlockUFO_Rocket"), fxName: "FX_UFORocket");
        Add(GameDefine.UFO_TNT, BlockPrefab<BlockUFO_TNT>("BlockUFO_TNT"), fxName: "FX_UFOTNT");
        Add("ow", BlockPrefab<BlockWood>("BlockWood"), drop: false);
        Add("opl", BlockPrefab<BlockPlane>("BlockPlane"));
        Add("opc", BlockPrefab<BlockPopCorn>("BlockPopCorn"), drop: false);
        Add(GameDefine.BLOCK_JACK_IN_THE_BOX, BlockPrefab<BlockJack>("BlockJack"), drop: false);
        Add("oba", BlockPrefab<BlockBall>("BlockBall"));
        Add("opn", BlockPrefab<BlockPinata>("BlockPinata"), drop: false);
        Add("ocb", BlockPrefab<BlockBubble>("BlockBubble"), drop: false);
        Add("0", BlockPrefab<Block>("BlockHole"), drop: false);
        GameObject bring = BlockPrefab<BlockBring>("BlockBring");
        foreach (string d in new[] { "1", "2", "3" })
        {
            Add("ob" + d, bring, bring: true);
        }
        // Action effects whose end ends the round: a rocket's line starts 0.272 s in (two rockets' 0.368 s) and
        // runs up to 12 cells, one every ROCKET_INTERVAL, to the board's edge; two TNTs hit at 1.4 s.
        Duration(Fx(fx, "FX_RocketCreate"), 1f);
        Duration(Fx(fx, "FX_RocketX2Create"), 1.1f);
        Duration(Fx(fx, "FX_TNTX2Create"), 1.6f);
    }

    /// <summary>A block prefab: its class on a sprite, with its effect children filled.</summary>
    static GameObject BlockPrefab<T>(string name) where T : Block
    {
        return EngineLoop.Prefab(() =>
        {
            GameObject go = new GameObject(name);
            go.AddComponent<SpriteRenderer>();
            T block = go.AddComponent<T>();
            foreach (FieldInfo f in Wire.Fields(typeof(T)))
            {
                if ((f.FieldType == typeof(Effector) || f.FieldType == typeof(EffectorByTimer)) && f.GetValue(block) == null)
                {
                    f.SetValue(block, FxObject(go.transform, f.Name).GetComponent(f.FieldType));
                }
                else if (f.FieldType == typeof(GameObject) && f.GetValue(block) == null)
                {
                    f.SetValue(block, FxObject(go.transform, f.Name));
                }
            }
            if (block is BlockPopCorn popcorn)
            {
                for (int i = 0; i <= 4; i++)
                {
                    popcorn.popCornIcons.Add(Sprite.Create(null, new Rect(), Vector2.zero));
                }
            }
            Wire.Fill(block);
            return go;
        });
    }

    /// <summary>An effect prefab listed in the effect DB: an animator with both effector kinds and the children effects look up.</summary>
    static GameObject Fx(EffectDB fx, string name)
    {
        GameObject found = fx.effectPrefabList.Find(p => p.name == name);
        if (found != null)
        {
            return found;
        }
        GameObject prefab = EngineLoop.Prefab(() => FxObject(null, name));
        fx.effectPrefabList.Add(prefab);
        return prefab;
    }

    static GameObject FxObject(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<Animator>();
        Wire.Set(go.AddComponent<Effector>(), "duration", 0.3f);
        Wire.Set(go.AddComponent<EffectorByTimer>(), "time", 0.3f);
        go.AddComponent<ZalriBex.PCSortingGroup>();
        foreach (string child in new[] { "Block", "Wild_00" })
        {
            GameObject ch = new GameObject(child);
            ch.transform.SetParent(go.transform, false);
            ch.AddComponent<SpriteRenderer>();
        }
        return go;
    }

    /// <summary>An effect's length as its inspector sets it, on both effector kinds.</summary>
    static void Duration(GameObject effect, float seconds)
    {
        Wire.Set(effect.GetComponent<Effector>(), "duration", seconds);
        Wire.Set(effect.GetComponent<EffectorByTimer>(), "time", seconds);
    }

    static void Pool(Transform parent, string name, List<GameObject> prefabs)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        SpawnPool pool = go.AddComponent<SpawnPool>();
        pool.poolName = name;
        foreach (GameObject prefab in prefabs)
        {
            pool._perPrefabPoolOptions.Add(new PrefabPool(prefab.transform) { preloadAmount = 0 });
        }
    }

    static List<GameObject> Distinct(List<GameObject> list)
    {
        List<GameObject> result = new List<GameObject>();
        list.ForEach(go => { if (!result.Contains(go)) result.Add(go); });
        return result;
    }

    static GameObject[] Objects(Transform parent, string name, int count)
    {
        GameObject[] list = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            list[i] = ((RectTransform)Wire.Child(parent, name + i, typeof(RectTransform))).gameObject;
        }
        return list;
    }
}
