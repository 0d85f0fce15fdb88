// Stand-in for the game's servers: the sign-in (authPE.php) and the index.php commands, kept in memory per user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

public partial class GameServer {
    /// <summary>What the server keeps for one user.</summary>
    public class Account {
        public long Id;
        public string Auth;
        /// <summary>Linked sign-in platforms: platform name (e.g. "DeviceID") -> foreign id.</summary>
        public Dictionary<string, string> Platforms = new Dictionary<string, string>();
        /// <summary>The cloud save (JSON text as sent) and its sequence; Blob is null until the first save.</summary>
        public string Blob;
        public int Sequence;
        public Dictionary<string, string> Keys = new Dictionary<string, string>();
        public List<Dictionary<string, string>> Purchases = new List<Dictionary<string, string>>();
        public List<int> Achievements = new List<int>();
        public Dictionary<string, Dictionary<string, string>> Notifs = new Dictionary<string, Dictionary<string, string>>();
        public List<Dictionary<string, string>> SupportEmails = new List<Dictionary<string, string>>();
        public List<string> VideoAdViews = new List<string>();
        public int Rating, ShareTime, NextPopupTime, RatingDone;
        /// <summary>Per distribution: {"status": n, "wait_time": unix seconds}.</summary>
        public JsonObject RatingData = new JsonObject();
        public long RefBy;
        public int ReferralScans;
        public List<Message> Messages = new List<Message>();
        /// <summary>Pending push items, cleared by PushClear.</summary>
        public JsonArray Push = new JsonArray();
        public string Distro, Lang;
    }

    public class Message {
        public int Id;
        public string Text;
        public string Attachment;
        public bool Read, Opened;
    }

    private readonly Dictionary<long, Account> _users = new Dictionary<long, Account>();
    private readonly Dictionary<string, Account> _byForeign = new Dictionary<string, Account>();
    private int _lastNotif;

    public List<Account> Users {
        get { lock (_lock) return _users.Values.ToList(); }
    }

    /// <summary>
    /// authPE.php: payload = Base64 JSON {platform: {isLoggedIn, userId, authKey}}. The user is the one the request's
    /// auth names, else the one a signed-in platform id is linked to, else a new one; unlinked platform ids are linked
    /// to it. Reply: userId, auth, platforms {platform: {foreignId, foreignAuth, state}} for each signed-in platform,
    /// state "connected", or "cross_connected" when that id belongs to another user.
    /// </summary>
    private JsonObject SignIn(Dictionary<string, string> f) {
        JsonObject creds = DecodePayload(f) as JsonObject;
        if (creds == null) return Fail("bad payload");
        Account user = Str(f, "auth") == string.Empty ? null : _users.Values.FirstOrDefault(u => u.Auth == f["auth"]);
        List<string[]> signedIn = new List<string[]>();
        foreach (KeyValuePair<string, JsonNode> p in creds) {
            JsonObject c = p.Value as JsonObject;
            if (c == null || Num(c["isLoggedIn"]) != 1 || c["userId"] == null) continue;
            string foreignId = c["userId"].ToString();
            signedIn.Add(new[] { p.Key, foreignId, c["authKey"] == null ? string.Empty : c["authKey"].ToString() });
            if (user == null) _byForeign.TryGetValue(p.Key + ":" + foreignId, out user);
        }
        if (user == null && signedIn.Count == 0) return Fail("no platform signed in");
        if (user == null) {
            user = new Account { Id = _users.Count + 1, Auth = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16)) };
            _users[user.Id] = user;
        }

        JsonObject platforms = new JsonObject();
        foreach (string[] s in signedIn) {
            Account owner;
            if (!_byForeign.TryGetValue(s[0] + ":" + s[1], out owner)) {
                owner = _byForeign[s[0] + ":" + s[1]] = user;
                user.Platforms[s[0]] = s[1];
            }
            platforms[s[0]] = new JsonObject { ["foreignId"] = s[1], ["foreignAuth"] = s[2], ["state"] = owner == user ? "connected" : "cross_connected" };
        }
        JsonObject reply = Reply(1);
        reply["userId"] = user.Id;
        reply["auth"] = user.Auth;
        reply["platforms"] = platforms;
        return reply;
    }

    /// <summary>index.php: field c names the command; all but TypesGetCachable and Null need a signed-in auth.</summary>
    private JsonObject Command(string c, Dictionary<string, string> f) {
        if (c == "TypesGetCachable") return TypesGetCachable(f);
        if (c == "Null") return Reply(1);
        Account user = _users.Values.FirstOrDefault(u => u.Auth == Str(f, "auth") && u.Auth != string.Empty);
        if (user == null) return Fail("not signed in");
        JsonObject reply = Reply(1);
        switch (c) {
            case "GetMe":
                user.Distro = Str(f, "distro");
                user.Lang = Str(f, "lang");
                reply["userId"] = user.Id;
                return reply;
            case "CloudSave": {
                // The sequence is the save generation the client holds (users[""].cs_seq): a save older than the
                // stored one would overwrite newer data, so it is refused unless forced.
                int sequence = Int(f, "sequence");
                if (!f.ContainsKey("blob")) return Fail("no blob");
                if (user.Blob != null && sequence < user.Sequence && Int(f, "force") != 1) {
                    reply = Fail("older sequence");
                } else {
                    user.Blob = f["blob"];
                    user.Sequence = sequence;
                }
                reply["sequence"] = user.Sequence;
                return reply;
            }
            case "CloudLoad":
                // Only a newer save than the client's comes back (code 1 + blob); otherwise the client keeps its data.
                if (user.Blob == null || user.Sequence <= Int(f, "sequence")) reply = Fail("no newer save");
                else reply["blob"] = user.Blob;
                reply["sequence"] = user.Sequence;
                return reply;
            case "PESaveKeys": {
                JsonObject keys = DecodePayload(f) as JsonObject;
                if (keys == null) return Fail("bad payload");
                foreach (KeyValuePair<string, JsonNode> k in keys) user.Keys[k.Key] = k.Value == null ? string.Empty : k.Value.ToString();
                return reply;
            }
            case "IAPProcess":
                // A validation server refuses a purchase without its receipt.
                if (Str(f, "payload") == string.Empty) return Fail("no receipt");
                user.Purchases.Add(f);
                reply["typeId"] = Int(f, "typeId");
                return reply;
            case "PEAchievementClaim":
                if (user.Achievements.Contains(Int(f, "achType"))) return Fail("already claimed");
                user.Achievements.Add(Int(f, "achType"));
                return reply;
            case "PELeaderboardsTop":
                reply["top"] = LeaderboardTop(Int(f, "boardType"), Int(f, "limit"));
                return reply;
            case "NotifSchedule": {
                string id = (++_lastNotif).ToString();
                user.Notifs[id] = f;
                reply["notifId"] = id;
                return reply;
            }
            case "NotifUnschedule":
                return user.Notifs.Remove(Str(f, "notifId")) ? reply : Fail("unknown notification");
            case "SendSupportEmail":
                user.SupportEmails.Add(f);
                return reply;
            case "VideoAdViewLog":
                user.VideoAdViews.Add(Str(f, "provider"));
                return reply;
            case "RatingSave":
            case "PERatingMade":
                user.Rating = Int(f, "rating");
                reply["rating"] = user.Rating;
                return reply;
            case "RatingShareTimeSave":
                user.ShareTime = Int(f, "shareTime");
                return reply;
            case "RatingNextPopupTimeSave":
                user.NextPopupTime = Int(f, "nextPopupTime");
                user.RatingDone = Int(f, "ratingDone");
                return reply;
            case "PERatingSaveStatus": {
                // wait_time="1" asks the server to stamp its own time (the "later" answer).
                JsonObject d = user.RatingData[Str(f, "distribution")] as JsonObject ?? new JsonObject();
                d["status"] = Int(f, "status");
                if (Str(f, "wait_time") == "1") d["wait_time"] = Now();
                user.RatingData[Str(f, "distribution")] = d;
                reply["rating_data"] = user.RatingData.ToJsonString();
                return reply;
            }
            case "ReferralSet": {
                Account who;
                if (user.RefBy != 0 || !_users.TryGetValue(Int(f, "who"), out who) || who == user) return Fail("referral refused");
                user.RefBy = who.Id;
                return reply;
            }
            case "ReferralScan":
                user.ReferralScans++;
                reply["ref_by"] = user.RefBy;
                reply["referrals"] = _users.Values.Count(u => u.RefBy == user.Id);
                return reply;
            case "MessagesRead": {
                JsonArray list = new JsonArray();
                foreach (Message m in user.Messages) {
                    m.Read = true;
                    list.Add(new JsonObject { ["id"] = m.Id, ["text"] = m.Text, ["attachment"] = m.Attachment, ["opened"] = m.Opened });
                }
                reply["messages"] = list;
                return reply;
            }
            case "MessageDelete":
                return user.Messages.RemoveAll(m => m.Id == Int(f, "messageId")) > 0 ? reply : Fail("unknown message");
            case "MessageOpenAttachment": {
                Message m = user.Messages.FirstOrDefault(x => x.Id == Int(f, "messageId"));
                if (m == null || m.Attachment == null || m.Opened) return Fail("no attachment to open");
                m.Opened = true;
                reply["attachment"] = m.Attachment;
                return reply;
            }
            case "PushClear":
                user.Push.Clear();
                return reply;
        }
        return Fail("unknown command");
    }

    /// <summary>
    /// Fields "&lt;table&gt;_hash" hold the client's hashes. Reply: hashes of every table, and in "ins" a TypeSet for each
    /// table whose hash differs or that the client lacks, then an ObjDef for each object definition.
    /// </summary>
    private JsonObject TypesGetCachable(Dictionary<string, string> f) {
        JsonObject hashes = new JsonObject();
        JsonArray ins = new JsonArray();
        foreach (KeyValuePair<string, JsonNode> t in Types) {
            string hash = t.Value?["hash"]?.ToString() ?? string.Empty;
            hashes[t.Key] = hash;
            string clientHash;
            if (!f.TryGetValue(t.Key + "_hash", out clientHash) || clientHash != hash)
                ins.Add(new JsonObject { ["0"] = "TypeSet", ["table"] = t.Key, ["data"] = (t.Value?["data"] ?? new JsonObject()).DeepClone() });
        }
        foreach (KeyValuePair<string, JsonNode> d in Defs)
            ins.Add(new JsonObject { ["0"] = "ObjDef", ["object"] = d.Key, ["rowSets"] = d.Value?.DeepClone() });
        JsonObject reply = Reply(1);
        reply["hashes"] = hashes;
        reply["ins"] = ins;
        return reply;
    }

    /// <summary>Best scores for the stat that table "leaderboards" names for boardType, read from each cloud save's stats row (column c).</summary>
    private JsonArray LeaderboardTop(int boardType, int limit) {
        string stat = Types["leaderboards"]?["data"]?[boardType.ToString()]?["stat"]?.ToString();
        List<KeyValuePair<long, long>> scores = new List<KeyValuePair<long, long>>();
        foreach (Account u in _users.Values) {
            if (u.Blob == null || stat == null) continue;
            JsonObject stats = null;
            try { stats = JsonNode.Parse(u.Blob)?["stats"] as JsonObject; } catch (Exception) { }
            JsonNode row = stats?[stat] ?? stats?.Select(r => r.Value).FirstOrDefault(r => r?["tag"]?.ToString() == stat);
            scores.Add(new KeyValuePair<long, long>(u.Id, Num(row?["c"])));
        }
        JsonArray top = new JsonArray();
        foreach (KeyValuePair<long, long> s in scores.OrderByDescending(s => s.Value).Take(limit > 0 ? limit : 50))
            top.Add(new JsonObject { ["rank"] = top.Count + 1, ["userId"] = s.Key, ["score"] = s.Value });
        return top;
    }
}
