// Stand-in for the game's server: the commands, each answered from the request and the player's state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
    public partial class GameServer
    {
        const int MaxLife = 5, LifeSec = 1800;
        JArray lastGacha;

        JObject Handle(string cmd, JObject p)
        {
            if (cmd == "check_version" || cmd == "version_check") return CheckVersion(p);
            if (cmd == "auth" || cmd == "check_auth") return Auth(p);
            if (State == null) NewPlayer(Valid(S(p, "ca_uid")) ? S(p, "ca_uid") : null);
            Regen();
            if (State.ad_day != Today) { State.ad_day = Today; State.ad_used.Clear(); }
            var s = State;
            switch (cmd)
            {
                case "game_init_v2": return GameInit(p);
                case "user_info": return Ok(UserInfo());
                case "user_item": return Ok(MyItems());
                case "game_start": return GameStart(p);
                case "game_end": return GameEnd(p);
                case "quest_process": return QuestEntry();
                case "item_use":
                    if (Count(I(p, "iid")) > 0) s.items[I(p, "iid")]--;
                    return Ok(new { iid = I(p, "iid"), item_cnt = Count(I(p, "iid")) });
                case "item_buy": return ItemBuy(p);
                case "life_buy": return LifeBuy(p);
                // ads: each watched ad uses one of the day's views of its kind
                case "life_view_ad": return Ad(cmd, () => { s.life = Math.Min(MaxLife, s.life + 1); });
                case "coin_view_ad": return Ad(cmd, () => s.coin += I(Options, "ad_coin_reward"));
                // the start slide's booster: flag 1 buys it with coins (the game's price, 100), else an ad was watched
                case "game_booster_view_ad":
                    if (I(p, "flag") != 1) return Ad(cmd, null);
                    if (s.coin < 100) return Fail("not enough coins");
                    s.coin -= 100;
                    return Ok(new { coin = s.coin.ToString() });
                case "game_fail_view_ad":
                case "game_fail_tbox_view_ad":
                case "honor_double_view_ad":
                case "game_play_view_ad":
                case "game_quit_view_ad": return Ad(cmd, null);
                case "action_ad":
                case "set_ad_log": s.ad_log++; return Ok();
                case "buy_coin":
                case "buy_coin_sale": return BuyCoin(p, cmd == "buy_coin" ? "coin_list" : "coin_sale_list");
                case "buy_package":
                case "buy_labor_package":
                case "set_ev_optimove_bonus": return BuyPackage(p, cmd != "buy_package");
                case "get_gacha_info": return GachaInfo(Ok(null));
                case "get_spec_gacha": // the prizes of machine 1 (free) and 2 (coin), all shown (tag 1)
                    return Ok(new[] { 1, 2 }.SelectMany(m => catalog["gacha"].Select(g => new JObject { ["machine_type"] = m, ["tag"] = 1, ["reward_1"] = g["reward_id"], ["reward_1_num"] = g["reward_num"] })));
                case "set_gacha": return SetGacha(p);
                case "set_tutorial": s.tutorial_flags[I(p, "type")] = I(p, "flag"); return Ok();
                case "set_coppa": s.coppa_year = I(p, "year"); s.coppa_month = I(p, "month"); return Ok();
                case "set_gdpr": s.gdpr_status = I(p, "status"); return Ok();
                case "get_push_setting": return new JObject { ["success"] = true, ["push_life"] = 1, ["push_event"] = 1, ["push_night"] = 0 };
                case "get_tbox_info": return TboxInfo();
                case "game_start_tbox": return TboxStart(p);
                case "game_end_tbox": return TboxEnd(p);
                case "quest_claim": return QuestClaim(p);
                case "quest_cancel": return QuestCancel(p);
                case "quest_extra_claim": return QuestExtra();
                case "quest_test": foreach (var q in s.quests) q.process_value = q.q_goal_num; return Ok();
                case "get_world_rank": return WorldRank(S(p, "rank_key") ?? "world_rank_game_level");
                case "set_claim_hwshare":
                    if (s.share_day == Today) return Fail("already claimed today");
                    s.share_day = Today; s.coin += I(Options, "share_function_coin_reward");
                    return new JObject { ["success"] = true, ["status_code"] = 0, ["result"] = new JObject { ["coin"] = s.coin.ToString() } };
                case "get_message": return Ok(s.messages);
                case "claim_message": return ClaimMessages(p);
                case "send_life":
                case "send_move":
                    if (cmd == "send_life") s.sent_life += Uids(p).Count; else s.sent_move += Uids(p).Count;
                    return Ok(new { sent = Uids(p).Count });
                case "ask_life":
                case "ask_move": return Ask(p, cmd == "ask_life" ? "life" : "move");
                case "get_notice": return Ok(Notices());
                case "set_notice": return SetNotice(I(p, "nid"));
                case "set_welcomeback_reward":
                    if (s.welcomeback_at == 0) return Fail("no welcome-back reward");
                    s.welcomeback_at = 0; Grant((int)catalog["welcomeback"]["reward_1"], (int)catalog["welcomeback"]["reward_1_num"]);
                    return Ok(UserInfo());
                case "set_life_once": s.life_once_received = 1; s.life = Math.Max(s.life, 1); return Ok(UserInfo());
                case "set_move_once": s.move_once_received = 1; return Ok(UserInfo());
                case "get_coin_sale": return Ok(new JObject { ["coin_sale_list"] = catalog["coin_sale_list"], ["coin_sale_info"] = catalog["coin_sale_info"] });
                case "get_starter_pack": return Ok(new { pid = 12, available = s.pay_count == 0 && !s.packages_claimed.Contains(12) ? 1 : 0 });
                case "get_data": return GetData(p);
                case "get_ev_amazon_info":
                    return new JObject { ["success"] = true, ["is_reward_level30"] = s.game_level > 30 ? 1 : 0, ["is_reward_level100"] = 0, ["is_reward_treasurehunt"] = 0 };
                case "get_ev_amazon_product": return new JObject { ["success"] = true, ["remain"] = 0 };
                case "set_ev_amazon_reward": return Fail("no amazon event");
                case "action_rate":
                case "set_ev_optimove_view":
                case "set_network_log":
                case "set_server_count": return Ok();
            }
            return null;
        }

        JObject Options => (JObject)catalog["options"];
        static bool Valid(string ca) => !string.IsNullOrEmpty(ca) && ca != "none" && ca != "off";

        // ---- version, auth, player ----
        JObject CheckVersion(JObject p)
        {
            string v = string.IsNullOrEmpty(RequiredVersion) ? S(p, "version") ?? "0" : RequiredVersion;
            return Ok(new JObject
            {
                ["version"] = long.TryParse(v, out long n) ? n : double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (JToken)d : v,
                ["force"] = ForceUpdate,
                ["title"] = "Update",
                ["message"] = ForceUpdate == 1 ? "A new version is required." : "A new version is available.",
                ["link"] = "market://details",
                ["options"] = Options
            });
        }

        JObject Auth(JObject p)
        {
            string ca = S(p, "ca_uid"), fb = S(p, "fb_uid") ?? S(p, "fbuid") ?? S(p, "fb_id"), token = S(p, "access_token");
            // The Facebook stand-in's tokens name their user, as the real server learns it from the Graph API.
            if (string.IsNullOrEmpty(fb) && !string.IsNullOrEmpty(token))
                fb = token.StartsWith("local-user-token-") ? token.Substring(17) : "fb" + (uint)token.Aggregate(17, (h, c) => h * 31 + c);
            bool valid = Valid(ca);
            bool isNew = false;
            if (State != null && !string.IsNullOrEmpty(fb) && State.fb_uid == fb) { }
            else if (State != null && valid && State.ca_uid == ca) { }
            else { NewPlayer(valid ? ca : null); isNew = true; }
            if (!string.IsNullOrEmpty(fb) && string.IsNullOrEmpty(State.fb_uid))
            {
                State.fb_uid = fb;
                State.name = S(p, "name") ?? "Player " + fb.Substring(Math.Max(0, fb.Length - 4));
                State.fname = State.name.Split(' ')[0];
            }
            if (!isNew && State.last_login > 0 && Now - State.last_login > (long)catalog["welcomeback"]["days"] * 86400) State.welcomeback_at = Now;
            State.last_login = Now;
            var u = UserInfo();
            u["is_new"] = isNew ? "1" : "0";
            return Ok(u);
        }

        void NewPlayer(string ca)
        {
            State = new PlayerState { ca_uid = ca ?? (20000000 + new Random().Next(70000000)).ToString(), reg_time = Now, last_login = Now, life_at = Now, ad_day = Today };
            foreach (var kv in (JObject)catalog["start_items"]) State.items[int.Parse(kv.Key)] = (int)kv.Value;
            for (int i = 0; i < 3; i++) State.quests.Add(NewQuest());
            Console.WriteLine("[server] new player " + State.ca_uid);
        }

        void Regen()
        {
            var s = State;
            long n = Now;
            while (s.life < MaxLife && n - s.life_at >= LifeSec) { s.life++; s.life_at += LifeSec; }
            if (s.life >= MaxLife) s.life_at = n;
        }

        int Count(int iid) => State.items.TryGetValue(iid, out int n) ? n : 0;
        int Stars => State.levels.Values.Sum(l => l.star);

        JObject UserInfo()
        {
            var s = State;
            Func<object, JToken> str = o => o.ToString();
            return new JObject
            {
                ["ca_uid"] = s.ca_uid, ["fb_uid"] = s.fb_uid, ["name"] = s.name, ["fname"] = s.fname, ["fb_imgsrc"] = s.fb_imgsrc,
                ["game_level"] = str(s.game_level), ["game_level_tbox"] = str(s.game_level_tbox), ["coin"] = str(s.coin),
                ["star_point"] = str(Stars), ["gold_star_point"] = str(s.levels.Values.Count(l => l.star == 3)),
                ["crystal_star_point"] = str(s.levels.Values.Count(l => l.star == 4)),
                ["league_honor_point"] = str(s.league_honor_point), ["league_type"] = "0",
                ["pay_count"] = str(s.pay_count), ["pay_price"] = str(s.pay_price), ["vip_grade"] = s.pay_price >= 50 ? "1" : "0",
                ["reg_since_ago"] = str((Now - s.reg_time) / 86400), ["reg_date"] = DateTimeOffset.FromUnixTimeSeconds(s.reg_time).ToString("yyyy-MM-dd"),
                ["last_login_since_ago"] = "0", ["is_new"] = s.success_count + s.fail_count == 0 ? "1" : "0",
                ["life"] = str(s.life), ["life_remain_time"] = str(s.life >= MaxLife ? 0 : LifeSec - (Now - s.life_at)),
                ["free_life_remain_time"] = str(Math.Max(0, s.free_life_until - Now)),
                ["life_once_received"] = str(s.life_once_received), ["move_once_received"] = str(s.move_once_received),
                ["game_success_count"] = str(s.success_count), ["game_fail_count"] = str(s.fail_count)
            };
        }

        JArray MyItems() => new JArray(State.items.OrderBy(kv => kv.Key).Select(kv => new JObject { ["iid"] = kv.Key, ["item_cnt"] = kv.Value }));

        /// <summary>Reward ids: 1 coin, 10-12 unlimited lives (seconds), 9/13/16-22 timed buffs (seconds), others items by iid.</summary>
        void Grant(int id, int num)
        {
            var s = State;
            if (id == 1) s.coin += num;
            else if (id >= 10 && id <= 12) s.free_life_until = Math.Max(Now, s.free_life_until) + num;
            else if (id == 9 || id == 13 || (id >= 16 && id <= 22)) s.buffs[id] = Math.Max(Now, s.buffs.TryGetValue(id, out long u) ? u : 0) + num;
            else if (id > 0) s.items[id] = Count(id) + num;
        }

        // ---- game init ----
        JObject GameInit(JObject p)
        {
            var s = State;
            string token = S(p, "access_token");
            if (!string.IsNullOrEmpty(token) && string.IsNullOrEmpty(s.fb_uid)) Auth(new JObject { ["ca_uid"] = s.ca_uid, ["access_token"] = token });
            int cached = I(p, "MAX_LEVEL");
            var adAvail = new JObject();
            foreach (var kv in (JObject)catalog["ad_available"]) adAvail[kv.Key] = AdLeft((string)kv.Value);
            return Ok(new JObject
            {
                ["user_info"] = UserInfo(),
                ["user_item"] = MyItems(),
                ["level_list"] = levelList,
                ["new_levels"] = new JArray(levelList.Skip(cached)),
                ["level_rank"] = new JArray(s.levels.OrderBy(kv => kv.Key).Select(kv => new JObject { ["gid"] = kv.Key, ["best_score"] = kv.Value.score.ToString(), ["star_point"] = kv.Value.star })),
                ["item_list"] = catalog["item_list"], ["life_list"] = catalog["life_list"],
                ["coin_list"] = catalog["coin_list"], ["coin_sale_list"] = catalog["coin_sale_list"], ["coin_sale_info"] = catalog["coin_sale_info"],
                ["package_list"] = catalog["package_list"],
                ["shop_list"] = new JObject { ["shopPackageList"] = new JArray(catalog["package_list"].Where(x => (int)x["shop"] == 1)), ["shopCoinList"] = catalog["coin_list"] },
                ["ad_list"] = catalog["ad_list"], ["ad_available"] = adAvail,
                ["tooltip_list"] = catalog["tooltip_list"], ["tutorial_list"] = catalog["tutorial_list"],
                ["tutorial_flags"] = new JArray(s.tutorial_flags.Select(kv => new JObject { ["type"] = kv.Key, ["flag"] = kv.Value })),
                ["quest_list"] = QuestList(), ["quest_extra_info"] = QuestExtraInfo(),
                ["league_honor_point_info"] = catalog["league_honor_point_info"],
                ["friends"] = Friends(), ["message_list"] = JArray.FromObject(s.messages),
                ["options"] = Options, ["notice_list"] = Notices(),
                ["welcomeback"] = s.welcomeback_at == 0 ? null : catalog["welcomeback"],
                ["tbox_id"] = s.tbox_id, ["tbox_level_list"] = TboxLevels(), ["tbox_reward_list"] = catalog["tbox_reward_list"],
                ["hard_level_list"] = catalog["hard_level_list"],
                ["buffs"] = new JObject(s.buffs.Select(kv => new JProperty(kv.Key.ToString(), Math.Max(0, kv.Value - Now)))),
                ["gacha"] = GachaInfo(new JObject()),
                ["server_time"] = Now
            });
        }

        JArray Friends()
        {
            if (string.IsNullOrEmpty(State.fb_uid)) return new JArray();
            return new JArray(catalog["npc"].Select(n => new JObject
            {
                ["ca_uid"] = "npc" + n["fb_uid"], ["fb_uid"] = n["fb_uid"], ["name"] = n["name"], ["fname"] = n["name"], ["fb_imgsrc"] = "",
                ["game_level"] = n["game_level"].ToString(), ["star_point"] = ((int)n["game_level"] * 2).ToString(),
                ["gold_star_point"] = n["gold"].ToString(), ["crystal_star_point"] = n["crystal"].ToString(), ["league_type"] = "0"
            }));
        }

        JArray Notices() => new JArray(catalog["notice_list"].Where(n => !State.notices_read.Contains((int)n["nid"])));

        JObject SetNotice(int nid)
        {
            var n = catalog["notice_list"].FirstOrDefault(x => (int)x["nid"] == nid);
            if (n == null || State.notices_read.Contains(nid)) return Fail("notice already read or unknown");
            State.notices_read.Add(nid);
            for (int i = 1; i <= 3; i++) Grant((int)n["reward_" + i], (int)n["reward_" + i + "_num"]);
            return Ok(UserInfo());
        }

        // ---- levels ----
        // Codes in levels.json (GameDefine, 13x11): b1-b5 colours, "" empty, "0" hole, bla locked cell, bcr cluster cell, ow wood,
        // opl beach ball, opb<d> colour balloon, opc<h> popcorn (h hits), oj jack-in-the-box, ob<d> bring-down, rnd random colour,
        // oba ball, obl<d> balloon of colour b<d>, opn pinata, r rocket, t TNT, u<d> UFO; covers: ocb bubble.
        JObject Level(int gid) => (JObject)levelList.FirstOrDefault(l => (int)l["gid"] == gid);

        JObject GameStart(JObject p)
        {
            int gid = I(p, "gid");
            var level = Level(gid);
            if (level == null || gid > State.game_level) return Fail("level " + gid + " is not open");
            for (int i = 1; p["special_ball_" + i] != null; i++)
            {
                int iid = I(p, "special_ball_" + i);
                if (iid > 0 && Count(iid) > 0) State.items[iid]--;
            }
            Progress(gid).play++;
            return new JObject { ["success"] = true, ["gameInfo"] = level, ["move_handle"] = 0 };
        }

        LevelProgress Progress(int gid)
        {
            if (!State.levels.TryGetValue(gid, out var lp)) State.levels[gid] = lp = new LevelProgress();
            return lp;
        }

        JObject GameEnd(JObject p)
        {
            var s = State;
            int gid = I(p, "gid"), score = I(p, "score");
            var level = Level(gid);
            if (level == null) return Fail("unknown level " + gid);
            bool win = S(p, "result") == "success";
            var lp = Progress(gid);
            if (win)
            {
                int star = I(p, "crystal") == 1 ? 4 : score >= (int)level["star_point_3"] ? 3 : score >= (int)level["star_point_2"] ? 2 : 1;
                var honor = catalog["league_honor_point_info"].FirstOrDefault(h => (int)h["clear_type"] == star);
                if (star > lp.star) { s.league_honor_point += honor == null ? 0 : (int)honor["honor_point"]; lp.star = star; }
                lp.score = Math.Max(lp.score, score);
                lp.clear++; s.success_count++;
                if (gid == s.game_level && gid < levelList.Count) s.game_level++;
                if (p["quest"] is JArray quests)
                    foreach (JObject q in quests.OfType<JObject>())
                    {
                        var mine = s.quests.FirstOrDefault(x => x.qid == S(q, "qid"));
                        if (mine != null) mine.process_value = Math.Min(mine.q_goal_num, mine.process_value + I(q, "value"));
                    }
            }
            else
            {
                lp.fail++; s.fail_count++;
                if (s.free_life_until <= Now && s.life > 0) { if (s.life >= MaxLife) s.life_at = Now; s.life--; }
            }
            bool update = double.TryParse(S(p, "version"), NumberStyles.Float, CultureInfo.InvariantCulture, out double have)
                && double.TryParse(RequiredVersion, NumberStyles.Float, CultureInfo.InvariantCulture, out double need) && have < need;
            return new JObject
            {
                ["success"] = true, ["check_update"] = update ? "1" : "0",
                ["result"] = new JObject { ["gid"] = gid, ["star_point"] = lp.star, ["best_score"] = lp.score.ToString(), ["game_level"] = s.game_level.ToString(), ["life"] = s.life.ToString() }
            };
        }

        JObject GetData(JObject p)
        {
            int gid = p["where"] is JObject w ? I(w, "gid") : I(p, "gid");
            var level = Level(gid);
            return level == null ? Fail("no level " + gid) : Ok(level);
        }

        // ---- shop ----
        JObject ItemBuy(JObject p)
        {
            var s = State;
            int iid = I(p, "iid"), bundle = I(p, "bundle_id", 1);
            string hash = S(p, "hash");
            var item = catalog["item_list"].FirstOrDefault(x => (int)x["iid"] == iid);
            JObject Answer(bool ok, string why) => new JObject
            {
                ["success"] = ok, ["result_code"] = ok ? "1" : "0", ["error"] = why ?? "",
                ["result"] = new JObject { ["iid"] = iid, ["item_cnt"] = Count(iid), ["coin"] = s.coin.ToString() }
            };
            if (hash != null && s.hashes.Contains(hash)) return Answer(true, null);
            if (item == null || item["bundle_" + bundle + "_cnt"] == null || (int)item["bundle_" + bundle + "_cnt"] == 0) return Answer(false, "unknown item or bundle");
            int price = (int)item["bundle_" + bundle + "_price"];
            if (s.coin < price) return Answer(false, "not enough coins");
            s.coin -= price;
            if (iid != 1) s.items[iid] = Count(iid) + (int)item["bundle_" + bundle + "_cnt"]; // Move+5 is used at once
            if (hash != null) s.hashes.Add(hash);
            return Answer(true, null);
        }

        JObject LifeBuy(JObject p)
        {
            var s = State;
            string hash = S(p, "hash");
            int price = (int)catalog["life_list"][0]["price"];
            if (hash == null || !s.hashes.Contains(hash))
            {
                if (s.coin < price) return new JObject { ["success"] = false, ["result_code"] = "0", ["error"] = "not enough coins", ["result"] = UserInfo() };
                s.coin -= price;
                s.life = MaxLife;
                s.life_at = Now;
                if (hash != null) s.hashes.Add(hash);
            }
            return new JObject { ["success"] = true, ["result_code"] = "1", ["result"] = new JObject { ["life"] = s.life.ToString(), ["coin"] = s.coin.ToString() } };
        }

        JObject BuyCoin(JObject p, string list)
        {
            var c = catalog[list].FirstOrDefault(x => (int)x["cid"] == I(p, "cid"));
            if (c == null) return Fail("unknown cid " + I(p, "cid"));
            State.coin += (int)c["coin"];
            State.pay_count++;
            State.pay_price += ((int)c["price"] + 99) / 100; // price in hundredths
            return Ok(new { coin = State.coin.ToString(), add_coin = (int)c["coin"] });
        }

        JObject BuyPackage(JObject p, bool free)
        {
            int pid = I(p, "pid");
            var pk = catalog["package_list"].FirstOrDefault(x => (int)x["pid"] == pid);
            if (pk == null) return Fail("unknown pid " + pid);
            if (free && State.packages_claimed.Contains(pid)) return Fail("package already claimed");
            State.packages_claimed.Add(pid);
            Grant(1, (int)pk["coin"]);
            foreach (var kv in (JObject)pk["items"]) Grant(int.Parse(kv.Key), (int)kv.Value);
            Grant(10, (int)pk["free_life_time"]);
            if (!free) { State.pay_count++; State.pay_price += ((int)pk["price"] + 99) / 100; }
            return Ok(new { pid, coin = State.coin.ToString() });
        }

        int AdLeft(string kind) => Math.Max(0, ((int?)catalog["ad_daily"][kind] ?? 0) - (State.ad_used.TryGetValue(kind, out int n) ? n : 0));

        JObject Ad(string kind, Action reward)
        {
            if (AdLeft(kind) <= 0) return Fail("no " + kind + " left today");
            State.ad_used[kind] = (State.ad_used.TryGetValue(kind, out int n) ? n : 0) + 1;
            reward?.Invoke();
            return Ok(new { left = AdLeft(kind) });
        }

        // ---- gacha ----
        JObject GachaInfo(JObject o)
        {
            o["gacha_remain_time"] = (int)Math.Max(0, State.gacha_free_at - Now);
            o["sale_pay_gacha"] = State.gacha_paid == 0 ? 1 : 0;
            o["paid_gacha_count"] = State.gacha_paid;
            o["is_tutorial"] = State.gacha_seq == 0 ? 1 : 0;
            o["gacha_free_since_ago"] = (State.gacha_free_at == 0 ? 0 : Math.Max(0, Now - State.gacha_free_at)).ToString();
            return o;
        }

        JObject SetGacha(JObject p)
        {
            var s = State;
            bool free = I(p, "flag") == 0; // GachaType: 0 free (one capsule), 1 coin (three)
            lastGacha = new JArray();
            if (free && s.gacha_free_at > Now) return GachaInfo(Fail("free draw not ready"));
            if (!free)
            {
                // the first coin draw is on sale; every coin_gacha_free_available-th one after it is free
                int every = Math.Max(1, I(Options, "coin_gacha_free_available", 5));
                int price = s.gacha_paid > 0 && s.gacha_paid % every == 0 ? 0 : I(Options, s.gacha_paid == 0 ? "from_free_to_coin_price" : "coin_gacha_price");
                if (s.coin < price) return GachaInfo(Fail("not enough coins"));
                s.coin -= price;
                s.gacha_paid++;
            }
            else s.gacha_free_at = Now + I(Options, "gacha_free_sec");
            var table = catalog["gacha"].ToList();
            for (int n = free ? 1 : 3; n > 0; n--)
            {
                int roll = (int)((uint)++s.gacha_seq * 2654435761u % (uint)table.Sum(g => (int)g["rate"])); // repeatable draws
                var pick = table.First(g => (roll -= (int)g["rate"]) < 0);
                Grant((int)pick["reward_id"], (int)pick["reward_num"]);
                lastGacha.Add(new JObject { ["mid"] = pick["mid"], ["reward_id"] = pick["reward_id"], ["reward_num"] = pick["reward_num"] });
            }
            var o = GachaInfo(Ok(null));
            o["reward"] = lastGacha;
            return o;
        }

        // ---- quests ----
        Quest NewQuest()
        {
            var pool = (JArray)catalog["quest_pool"];
            var q = pool[State.quest_seq % pool.Count].ToObject<Quest>();
            q.qid = "q" + ++State.quest_seq;
            return q;
        }

        JArray QuestList() => new JArray(State.quests.Select(q => { var o = JObject.FromObject(q); o["state"] = q.process_value >= q.q_goal_num ? 1 : 0; return o; }));
        JObject QuestExtraInfo() => new JObject { ["extraGoalProcess"] = State.quest_extra, ["extraGoalNum"] = catalog["quest_extra"]["goal"] };
        JObject QuestEntry() { var o = Ok(QuestList()); o["extra"] = QuestExtraInfo(); return o; }

        JObject QuestClaim(JObject p)
        {
            var q = State.quests.FirstOrDefault(x => x.qid == S(p, "qid"));
            if (q == null || q.process_value < q.q_goal_num) return Fail("quest not complete");
            Grant(q.q_reward_1, q.q_reward_1_num * (I(p, "ad_watch") == 1 ? 2 : 1));
            State.quests[State.quests.IndexOf(q)] = NewQuest();
            State.quest_extra = Math.Min(State.quest_extra + 1, (int)catalog["quest_extra"]["goal"]);
            return Ok(new { reward_id = q.q_reward_1, reward_num = q.q_reward_1_num * (I(p, "ad_watch") == 1 ? 2 : 1) });
        }

        JObject QuestCancel(JObject p)
        {
            int i = State.quests.FindIndex(x => x.qid == S(p, "qid"));
            if (i < 0) return Fail("unknown quest");
            State.quests[i] = NewQuest();
            return Ok();
        }

        JObject QuestExtra()
        {
            var e = catalog["quest_extra"];
            if (State.quest_extra < (int)e["goal"]) return Fail("extra goal not reached");
            State.quest_extra = 0;
            Grant(1, (int)e["coin"]);
            Grant((int)e["reward_id"], (int)e["reward_num"]);
            return Ok(new JObject { ["coin"] = e["coin"], ["reward_1"] = e["reward_id"], ["reward_1_num"] = e["reward_num"], ["extraGoalProcess"] = State.quest_extra });
        }

        // ---- treasure (tbox): ten levels of their own (levels.json tbox_levels) ----
        JArray TboxLevels() => (JArray)Resource("levels.json")["tbox_levels"];

        JObject TboxInfo() => new JObject
        {
            ["success"] = true, ["tboxID"] = State.tbox_id, ["game_level_tbox"] = State.game_level_tbox,
            ["remain_time"] = (int)(86400 - Now % 86400), ["tbox_level_list"] = TboxLevels(), ["tbox_reward_list"] = catalog["tbox_reward_list"]
        };

        JObject TboxStart(JObject p)
        {
            int gid = I(p, "gid");
            if (gid < 1 || gid > 10 || gid > State.game_level_tbox) return Fail("treasure level " + gid + " is not open");
            return new JObject { ["success"] = true, ["gameInfo"] = TboxLevels()[gid - 1] };
        }

        JObject TboxEnd(JObject p)
        {
            var s = State;
            int gid = I(p, "gid");
            var rewards = new JArray();
            if (S(p, "result") == "success")
            {
                var r = catalog["tbox_reward_list"].FirstOrDefault(x => (int)x["gid"] == gid);
                for (int i = 1; r != null && i <= 5; i++)
                    if ((int)r["reward_" + i] != 0)
                    {
                        Grant((int)r["reward_" + i], (int)r["reward_" + i + "_num"]);
                        rewards.Add(new JObject { ["reward_type"] = r["reward_" + i], ["reward_value"] = r["reward_" + i + "_num"].ToString() });
                    }
                s.game_level_tbox = gid >= 10 ? 1 : Math.Max(s.game_level_tbox, gid + 1);
                if (gid >= 10) s.tbox_id++;
            }
            else s.game_level_tbox = 1;
            return Ok(new JObject { ["rewardInfo"] = rewards, ["game_level_tbox"] = s.game_level_tbox });
        }

        // ---- ranking, friends, messages ----
        JObject WorldRank(string key)
        {
            Func<JToken, int> npcValue = n => key.Contains("gold") ? (int)n["gold"] : key.Contains("crystal") ? (int)n["crystal"] : (int)n["game_level"];
            var u = UserInfo();
            int mine = key.Contains("gold") ? (int)u["gold_star_point"] : key.Contains("crystal") ? (int)u["crystal_star_point"] : State.game_level;
            var rows = catalog["npc"].Select(n => new JObject { ["ca_uid"] = "npc" + n["fb_uid"], ["fb_uid"] = n["fb_uid"], ["name"] = n["name"], ["value"] = npcValue(n) })
                .Append(new JObject { ["ca_uid"] = State.ca_uid, ["fb_uid"] = State.fb_uid, ["name"] = State.name, ["value"] = mine })
                .OrderByDescending(r => (int)r["value"]).ToList();
            for (int i = 0; i < rows.Count; i++) rows[i]["rank"] = i + 1;
            var o = new JObject
            {
                ["success"] = true, ["rank_top_100"] = new JArray(rows),
                ["rank_my"] = rows.FindIndex(r => (string)r["ca_uid"] == State.ca_uid) + 1
            };
            if (key == "world_rank_game_level") o["rank_champ_point"] = rows[0]["value"];
            return o;
        }

        static List<string> Uids(JObject p)
        {
            JToken t = p["fb_uids"] ?? p["to"] ?? p["fb_uid"];
            if (t is JArray a) return a.Select(x => x.ToString()).ToList();
            return (t?.ToString() ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>Friends asked for a life or moves answer at once with a message in the inbox.</summary>
        JObject Ask(JObject p, string type)
        {
            var asked = Uids(p);
            foreach (var n in Friends().Where(f => asked.Count == 0 || asked.Contains((string)f["fb_uid"])))
                State.messages.Add(new Message { mid = ++State.message_seq, type = type, fb_uid = (string)n["fb_uid"], name = (string)n["name"], time = Now });
            return Ok(State.messages);
        }

        JObject ClaimMessages(JObject p)
        {
            var mids = p["mids"] is JArray a ? a.Select(x => (int)x).ToList() : new List<int> { I(p, "mid") };
            var claimed = State.messages.Where(m => mids.Contains(m.mid) || mids.Contains(0)).ToList();
            if (claimed.Count == 0) return Fail("no such message");
            foreach (var m in claimed)
            {
                if (m.type == "life") State.life = Math.Min(MaxLife, State.life + 1);
                else Grant(8, 1);
                State.messages.Remove(m);
            }
            return Ok(UserInfo());
        }
    }
}
