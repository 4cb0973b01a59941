// Stand-in for PlayFab: the "clan" handler of the ScriptHandler cloud function, a small in-memory clan table.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace PlayFab
{
    /// <summary>Answers are JSON text: ClanRequest {success, error, clanData}, or UserClanState {inClan, joining, clanData}
    /// for getClanInfo and addScore. error is a Localization key.</summary>
    internal static class CloudClans
    {
        internal sealed class Clan
        {
            public string clanId, title, cl;
            public int bank, level = 1, capacity = Capacity, score, totalscore;
            public List<string> pending = new List<string>(), members = new List<string>();
        }

        internal const int CreatePrice = 50;   // GM
        internal const int Capacity = 20;      // members
        static readonly int[] levelUpPrices = { 100, 250, 500, 1000 }; // bank cost from level 1, 2, 3, 4

        internal static readonly Dictionary<string, Clan> Clans = new Dictionary<string, Clan>(); // stand-in only: tag -> clan

        internal static void Clear()
        {
            Clans.Clear();
        }

        // Null for an unknown method (answered as CloudScriptNotFound).
        internal static string Handle(TitleAccount s, string method, string parameterJson)
        {
            JsonElement p;
            using (var doc = JsonDocument.Parse(string.IsNullOrEmpty(parameterJson) ? "{}" : parameterJson))
                p = doc.RootElement.Clone();
            string id = s.PlayFabId;
            Clan own = MemberOf(id);
            switch (method)
            {
                case "create":
                    {
                        string tag = Str(p, "clanTag");
                        if (string.IsNullOrEmpty(tag)) return Error("ClanErrorWrongTag");
                        if (Clans.ContainsKey(tag)) return Error("ClanErrorTagTaken");
                        if (own != null) return Error("ClanErrorAlreadyInClan");
                        if (s.VirtualCurrency["GM"] < CreatePrice) return Error("ClanErrorNotEnoughMoney");
                        s.VirtualCurrency["GM"] -= CreatePrice;
                        Clan pendingIn = PendingIn(id);
                        if (pendingIn != null) pendingIn.pending.Remove(id);
                        var c = new Clan { clanId = tag, title = Str(p, "clanTitle"), cl = id };
                        c.members.Add(id);
                        Clans[tag] = c;
                        s.UserData["clan"] = tag;
                        return Ok(c);
                    }
                case "join":
                    {
                        Clan c = Get(Str(p, "clanTag"));
                        if (c == null) return Error("ClanErrorNotFound");
                        if (own != null) return Error("ClanErrorAlreadyInClan");
                        if (PendingIn(id) != null) return Error("ClanErrorAlreadyJoining");
                        c.pending.Add(id);
                        return Ok(c);
                    }
                case "add":
                    {
                        string target = Str(p, "playFabId");
                        if (own == null || own.cl != id) return Error("ClanErrorNotAdmin");
                        if (!own.pending.Contains(target)) return Error("ClanErrorNotFound");
                        if (own.members.Count >= own.capacity) return Error("ClanErrorFull");
                        own.pending.Remove(target);
                        own.members.Add(target);
                        SetClanData(target, own.clanId);
                        return Ok(own);
                    }
                case "kick":
                    {
                        string target = Str(p, "playFabId");
                        if (own == null || own.cl != id) return Error("ClanErrorNotAdmin");
                        if (target == id) return Error("ClanErrorWrongParams");
                        if (own.pending.Remove(target)) return Ok(own);
                        if (!own.members.Remove(target)) return Error("ClanErrorNotFound");
                        SetClanData(target, null);
                        return Ok(own);
                    }
                case "changeCL":
                    {
                        string target = Str(p, "playFabId");
                        if (own == null || own.cl != id) return Error("ClanErrorNotAdmin");
                        if (target == id || !own.members.Contains(target)) return Error("ClanErrorNotFound");
                        own.cl = target;
                        return Ok(own);
                    }
                case "leave":
                    {
                        if (own != null)
                        {
                            if (own.cl == id) return Error("ClanErrorAdminLeave");
                            own.members.Remove(id);
                            s.UserData.Remove("clan");
                            return Ok(own);
                        }
                        Clan c = PendingIn(id);
                        if (c == null) return Error("ClanErrorNotInClan");
                        c.pending.Remove(id);
                        return Ok(c);
                    }
                case "remove":
                    {
                        if (own == null || own.cl != id) return Error("ClanErrorNotAdmin");
                        foreach (string m in own.members) SetClanData(m, null);
                        Clans.Remove(own.clanId);
                        return Ok(own);
                    }
                case "get":
                    {
                        Clan c = Get(Str(p, "clanTag"));
                        return c == null ? Error("ClanErrorNotFound") : Ok(c);
                    }
                case "getClanInfo":
                    return State(Str(p, "playFabId"));
                case "donate":
                    {
                        int amount = Int(p, "donateAmount");
                        if (own == null) return Error("ClanErrorNotInClan");
                        if (amount <= 0) return Error("ClanErrorWrongParams");
                        if (s.VirtualCurrency["GM"] < amount) return Error("ClanErrorNotEnoughMoney");
                        s.VirtualCurrency["GM"] -= amount;
                        own.bank += amount;
                        return Ok(own);
                    }
                case "levelUp":
                    {
                        if (own == null || own.cl != id) return Error("ClanErrorNotAdmin");
                        if (own.level < 1 || own.level > levelUpPrices.Length) return Error("ClanErrorMaxLevel");
                        int price = levelUpPrices[own.level - 1];
                        if (own.bank < price) return Error("ClanErrorNotEnoughBank");
                        own.bank -= price;
                        own.level++;
                        return Ok(own);
                    }
                case "addScore":
                    if (own != null)
                    {
                        int add = Int(p, "score");
                        own.score += add;
                        own.totalscore += add;
                    }
                    return State(id);
            }
            return null;
        }

        static Clan Get(string tag)
        {
            return tag != null && Clans.TryGetValue(tag, out Clan c) ? c : null;
        }

        static Clan MemberOf(string playFabId)
        {
            foreach (Clan c in Clans.Values) if (c.members.Contains(playFabId)) return c;
            return null;
        }

        static Clan PendingIn(string playFabId)
        {
            foreach (Clan c in Clans.Values) if (c.pending.Contains(playFabId)) return c;
            return null;
        }

        static void SetClanData(string playFabId, string tag)
        {
            TitleAccount a = PlayFabTitle.Find(playFabId);
            if (a == null) return;
            if (tag == null) a.UserData.Remove("clan");
            else a.UserData["clan"] = tag;
        }

        static string State(string playFabId)
        {
            Clan member = MemberOf(playFabId);
            Clan pending = member == null ? PendingIn(playFabId) : null;
            return Serialize(new Dictionary<string, object>
            {
                { "inClan", member != null },
                { "joining", pending != null },
                { "clanData", Data(member ?? pending) }
            });
        }

        static string Ok(Clan c)
        {
            return Serialize(new Dictionary<string, object> { { "success", true }, { "error", null }, { "clanData", Data(c) } });
        }

        static string Error(string key)
        {
            return Serialize(new Dictionary<string, object> { { "success", false }, { "error", key }, { "clanData", null } });
        }

        internal static Dictionary<string, object> Data(Clan c)
        {
            if (c == null) return null;
            return new Dictionary<string, object>
            {
                { "clanId", c.clanId }, { "title", c.title }, { "cl", c.cl }, { "bank", c.bank }, { "level", c.level },
                { "capacity", c.capacity }, { "score", c.score }, { "totalscore", c.totalscore },
                { "pending", c.pending.ToArray() }, { "members", c.members.ToArray() }
            };
        }

        static string Serialize(object value)
        {
            return JsonSerializer.Serialize(value, PlayFabTitle.Json);
        }

        static string Str(JsonElement p, string key)
        {
            if (p.ValueKind != JsonValueKind.Object || !p.TryGetProperty(key, out JsonElement v)) return null;
            return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
        }

        static int Int(JsonElement p, string key)
        {
            string v = Str(p, key);
            return v == null ? 0 : (int)double.Parse(v, CultureInfo.InvariantCulture);
        }
    }
}
