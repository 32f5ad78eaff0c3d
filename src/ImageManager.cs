/*
 * Holds sprite and texture arrays assigned in the Unity inspector and turns game codes into the
 * sprite to display. Other code reads the arrays directly by index; for example, GoodsEarnManager
 * indexes earnItemImage by goods type. The lookup methods map reward indexes, costume grade
 * letters and block/obstacle types to entries of these arrays and return null when no case
 * matches. Each lookup assumes its array is long enough for the indexes it uses.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageManager : Singleton<ImageManager>
{
    protected ImageManager() { } // guarantee this will be always a singleton only - can't use the constructor!.

    public Texture2D textureDefaultPic;
    public Sprite[] NormalBlock;
    /// <summary>
    /// GetImageName reads this array at color offsets from 0, 16, 24 and 40, and at the fixed index
    /// 48 for UFO, so the array needs at least 49 entries.
    /// </summary>
    public Sprite[] SpecialBlock;
    public Sprite[] LegoBlock;
    public Sprite[] ButtonBlock;
    public Sprite[] JackBlock;
    public Sprite[] SpinBlock;

    public Sprite[] BackGroundTile;
    public Sprite[] TileFishImage;
    public Sprite[] WarpHole;
    public Sprite[] LobbYBackGroundImage;
    public Sprite[] CrownModeBackGroundImage;
    public Sprite[] GoalUIImage;
    public Sprite[] PogoTile;
    public Sprite[] PogoTileStart;
    public Sprite pogoStart;
    public Sprite pogoEnd;

    public Texture[] DummyImage;
    public Sprite[] userFrameImage;
    public Sprite[] tickImage;
    public Sprite[] packImage;
    public Sprite[] questIconImage;
    public Sprite[] questRewardImage;

    /// <summary>
    /// Indexed by (int)Goods.Type in GoodsEarnManager.ShowEarnEffect.
    /// </summary>
    public Sprite[] earnItemImage;
    public Sprite[] adRewardImage;

    public Sprite rewardBox;
    public Sprite[] randomBoxImage;
    public Sprite[] cushionBlockImage;
    public Sprite[] rocketUpImage;
    public Sprite[] rocketDownImage;

    public Sprite[] bubbleImage;

    public Sprite defaultPortrait;
    /// <summary>
    /// GetIconImage reads indexes up to 15 here, so the array needs at least 16 entries.
    /// </summary>
    public Sprite[] TreasureLevelBallImage;
    public Sprite[] TreasureRewardIconImage;
    public Sprite[] fenceImage;
    public Sprite[] JoyceEmoticonImage;
    public Sprite[] JoyceToyImage;
    public Sprite[] JandiImage;
    public Sprite BunnyImage;
    public Sprite BringDownImage;

    [Header("아이템 아이콘")]
    public Sprite[] ItemIconImage;
    public Sprite[] PackageItemImage;
    public Sprite[] BoosterItemImage;
    public Sprite[] CoinPackageImage;
    public Sprite[] CoinTagImage;

    public Sprite[] BubbleFishImage;

    /// <summary>
    /// GetIconImage maps reward indexes 30 to 35 onto entries 0 to 5 here.
    /// </summary>
    public Sprite[] CostumeImage;
    /// <summary>
    /// Ordered A, B, S, as GetGradeImage reads it; CostumeGradeBackImage uses the same order.
    /// </summary>
    public Sprite[] CostumeGradeImage;
    public Sprite[] CostumeGradeBackImage;

    public Sprite[] GachaBallUpImage;
    public Sprite[] GachaBallDownImage;

    public Sprite[] WelcomebackRewardBox;

    /// <summary>
    /// Maps a reward index to an icon with a chain of equality checks. Indexes 2 to 8 use the entry
    /// one lower; for example, 4 gives TreasureRewardIconImage[3].
    /// </summary>
    public Sprite GetIconImage(int idx)
    {
        Sprite rtn = null;
        if (idx == 2)
        {
            rtn = TreasureRewardIconImage[1];
        }
        else if (idx == 3)
        {
            rtn = TreasureRewardIconImage[2];
        }
        else if (idx == 4)
        {
            rtn = TreasureRewardIconImage[3];
        }
        else if (idx == 5)
        {
            rtn = TreasureRewardIconImage[4];
        }
        else if (idx == 6)
        {
            rtn = TreasureRewardIconImage[5];
        }
        else if (idx == 7)
        {
            rtn = TreasureRewardIconImage[6];
        }
        else if (idx == 8)
        {
            rtn = TreasureRewardIconImage[7];
        }
        else if (idx == 9)
        {
            // Index 9 shares entry 15 with index 22.
            rtn = TreasureRewardIconImage[15];
        }
        else if (idx == 10)
        {
            // Indexes 10, 11 and 12 all give entry 10.
            rtn = TreasureRewardIconImage[10];
        }
        else if (idx == 11)
        {
            rtn = TreasureRewardIconImage[10];
        }
        else if (idx == 12)
        {
            rtn = TreasureRewardIconImage[10];
        }
        else if (idx == 15)
        {
            rtn = TreasureRewardIconImage[11];
        }
        else if (idx == 16)
        {
            // Even indexes 16, 18 and 20 give entry 13, and odd indexes 17, 19 and 21 give entry
            // 14.
            rtn = TreasureRewardIconImage[13];
        }
        else if (idx == 17)
        {
            rtn = TreasureRewardIconImage[14];
        }
        else if (idx == 18)
        {
            rtn = TreasureRewardIconImage[13];
        }
        else if (idx == 19)
        {
            rtn = TreasureRewardIconImage[14];
        }
        else if (idx == 20)
        {
            rtn = TreasureRewardIconImage[13];
        }
        else if (idx == 21)
        {
            rtn = TreasureRewardIconImage[14];
        }
        else if (idx == 22) //redim cube
        {
            rtn = TreasureRewardIconImage[15];
        }
        else if (idx == 30) // grade comstume
        {
            // Indexes 30 to 35 map to CostumeImage[idx - 30]; for example, 33 gives
            // CostumeImage[3].
            rtn = CostumeImage[0];
        }
        else if (idx == 31) // grade comstume
        {
            rtn = CostumeImage[1];
        }
        else if (idx == 32) // grade comstume
        {
            rtn = CostumeImage[2];
        }
        else if (idx == 33) // grade comstume
        {
            rtn = CostumeImage[3];
        }
        else if (idx == 34) // grade comstume
        {
            rtn = CostumeImage[4];
        }
        else if (idx == 35) // grade comstume
        {
            rtn = CostumeImage[5];
        }
        // Any unlisted index, such as 0, 1, 13, 14, 23 to 29 or anything above 35, returns null.
        return rtn;
    }

    public Sprite GetGradeImage(string str)
    {
        Sprite rtn = null;
        // Matching is exact and case-sensitive, so "a", an empty string or null returns null.
        if (str == "A")
        {
            rtn = CostumeGradeImage[0];
        }
        else if (str == "B")
        {
            rtn = CostumeGradeImage[1];
        }
        else if (str == "S")
        {
            rtn = CostumeGradeImage[2];
        }
        return rtn;
    }

    public Sprite GetGradeBackImage(string str)
    {
        Sprite rtn = null;
        if (str == "A")
        {
            rtn = CostumeGradeBackImage[0];
        }
        else if (str == "B")
        {
            rtn = CostumeGradeBackImage[1];
        }
        else if (str == "S")
        {
            rtn = CostumeGradeBackImage[2];
        }
        return rtn;
    }
    /// <summary>
    /// Picks a block sprite from the block type and color, then lets a matching obstacle type
    /// replace it.
    /// </summary>
    public Sprite GetImageName(HexaObjectDefine.BlockType blockType, HexaObjectDefine.ColorType color, HexaObjectDefine.ObstacleType obstacleType)
    {
        Sprite rtnSprite = null;
        if (blockType == HexaObjectDefine.BlockType.Normal)
        {
            // The color's integer value is used directly as the index.
            rtnSprite = NormalBlock[(int)color];
        }

        if (blockType == HexaObjectDefine.BlockType.Boomerang)
        {
            rtnSprite = SpecialBlock[0 + (int)color];
        }

        if (blockType == HexaObjectDefine.BlockType.HorizontalRocket)
        {
            // For example, a horizontal rocket whose color value is 2 gives SpecialBlock[16 + 2] =
            // SpecialBlock[18].
            rtnSprite = SpecialBlock[16 + (int)color];
        }

        if (blockType == HexaObjectDefine.BlockType.VerticalRocket)
        {
            rtnSprite = SpecialBlock[24 + (int)color];
        }

        if (blockType == HexaObjectDefine.BlockType.TNT)
        {
            rtnSprite = SpecialBlock[40 + (int)color];
        }

        if (blockType == HexaObjectDefine.BlockType.UFO)
        {
            // UFO uses a single sprite whatever the color.
            rtnSprite = SpecialBlock[48];
        }

        // The obstacle checks run after the block checks, so a matching obstacle replaces any
        // block sprite chosen above.
        if (obstacleType == HexaObjectDefine.ObstacleType.WoodBlock)
        {
            rtnSprite = GoalUIImage[3];
        }

        if (obstacleType == HexaObjectDefine.ObstacleType.JackInTheBox)
        {
            rtnSprite = GoalUIImage[0];
        }

        if (obstacleType == HexaObjectDefine.ObstacleType.TeddyBear)
        {
            rtnSprite = packImage[5];
        }

        // At most one obstacle case can match, because obstacleType holds a single value.
        if (obstacleType == HexaObjectDefine.ObstacleType.Shield)
        {
            rtnSprite = cushionBlockImage[0];
        }
        else if (obstacleType == HexaObjectDefine.ObstacleType.Bunny)
        {
            rtnSprite = BunnyImage;
        }
        else if (obstacleType == HexaObjectDefine.ObstacleType.BringDown_1)
        {
            rtnSprite = BringDownImage;
        }
        else if (obstacleType == HexaObjectDefine.ObstacleType.SplashTile)
        {
            rtnSprite = BackGroundTile[5];
        }
        else if (obstacleType == HexaObjectDefine.ObstacleType.MiddleLayerObstacle)
        {
            rtnSprite = TileFishImage[0];
        }
        // Returns null when neither the block type nor the obstacle type matched.
        return rtnSprite;
    }
}
