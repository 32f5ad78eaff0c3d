using System;
using System.Collections.Generic;

/// <summary>An item of the item shop: three bundles with count, price and sale rate.</summary>
[Serializable]
public class ItemList_Json
{
    public int iid;
    public string name;
    public int unlock_level;
    public int bundle_1_cnt;
    public int bundle_1_price;
    public int bundle_2_cnt;
    public int bundle_2_price;
    public int bundle_2_sale_rate;
    public int bundle_3_cnt;
    public int bundle_3_price;
    public int bundle_3_sale_rate;
}

/// <summary>A life that can be bought with coins.</summary>
[Serializable]
public class LifeList_Json
{
    public int iid;
    public int price;
}

/// <summary>A coin pack; price is in hundredths, tag 1 and 2 mark the badges.</summary>
[Serializable]
public class CoinList_Json
{
    public int cid;
    public int coin;
    public int price;
    public int sale_rate;
    public int tag;
}

/// <summary>A coin pack while a coin sale runs, with the coins it gives outside the sale.</summary>
[Serializable]
public class CoinSaleList_Json
{
    public int cid;
    public int coin;
    public int ori_coin;
    public int price;
    public int tag;
}

/// <summary>The running coin sale: seconds left and the sale rate shown.</summary>
[Serializable]
public class CoinSaleInfo_Json
{
    public int remain_time;
    public int content_value;
}

[Serializable]
public class CoinSaleResult_Json
{
    public CoinSaleInfo_Json coin_sale_info;
    public List<CoinSaleList_Json> coin_sale_list = new List<CoinSaleList_Json>();
}

/// <summary>A coin package (pid 12 to 16 in the shop).</summary>
[Serializable]
public class PackageList_Json
{
    public int pid;
    public string name;
    public int price;
    public int coin;
    public int sale_rate;
    public int tag;
}

/// <summary>What the package coin shop shows first: two packages and three coin packs.</summary>
[Serializable]
public class ShopListInfo_Json
{
    public List<PackageList_Json> shopPackageList = new List<PackageList_Json>();
    public List<CoinList_Json> shopCoinList = new List<CoinList_Json>();
}

/// <summary>When a rewarded ad of a type is offered (level and days since install).</summary>
[Serializable]
public class ADList_Json
{
    public int ad_type;
    public int unlock_level;
    public int reg_since_ago;
}

/// <summary>A loading tip: type 1 by level range or target levels ("3,5,9"), type 2 general.</summary>
[Serializable]
public class ToolTip_Json
{
    public int tid;
    public int type;
    public int less_level;
    public int more_level;
    public string target_level = "";
}

/// <summary>Direct-buy entry of a popup list.</summary>
[Serializable]
public class Items
{
    public int iid;
    public int bundle_id;
}
