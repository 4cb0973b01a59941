// Stand-in for PlayFab: the game's cloud functions, answered plainly from the in-memory title (every call is recorded).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace PlayFab
{
    using PlayFab.ClientModels;

    /// <summary>A cloud function's answer: ToString() gives its JSON text.</summary>
    internal sealed class CloudScriptJson
    {
        readonly string json;
        public CloudScriptJson(object value) { json = JsonSerializer.Serialize(value, PlayFabTitle.Json); }
        public override string ToString() { return json; }
    }

    internal static class CloudScript
    {
        internal static ExecuteCloudScriptResult Execute(TitleAccount s, ExecuteCloudScriptRequest request)
        {
            Dictionary<string, object> p = Parameters(request.FunctionParameter);
            PlayFabTitle.CloudCalls.Add(new CloudCallRecord
            {
                PlayFabId = s.PlayFabId,
                FunctionName = request.FunctionName,
                ParameterJson = JsonSerializer.Serialize(p, PlayFabTitle.Json)
            });
            object answer = Answer(s, request.FunctionName, p);
            // Only Logs and either FunctionResult or Error are filled in this stub, while
            // PlayFab's ExecuteCloudScriptResult also carries fields such as Revision,
            // ExecutionTimeSeconds and APIRequestsIssued.
            var result = new ExecuteCloudScriptResult { Logs = new List<LogStatement>() };
            if (answer == null)
                result.Error = new ScriptExecutionError { Error = "CloudScriptNotFound", Message = "No function named " + request.FunctionName + " was found to execute" };
            else
                result.FunctionResult = answer is string ? answer : new CloudScriptJson(answer);
            return result;
        }

        // Null for an unknown function.
        static object Answer(TitleAccount s, string name, Dictionary<string, object> p)
        {
            var empty = new Dictionary<string, object>();
            switch (name)
            {
                case "GetOffer":
                    return Offer(s);
                case "BoughtOffer":
                    s.OfferName = "";
                    s.OfferTime = 0;
                    return Offer(s);
                case "CheckIn":
                    {
                        DateTime today = DateTime.UtcNow.Date;
                        var r = new Dictionary<string, object>();
                        if (s.LastCheckIn.Date != today)
                        {
                            s.CheckInDays = s.LastCheckIn.Date == today.AddDays(-1) && s.CheckInDays < 7 ? s.CheckInDays + 1 : 1;
                            s.LastCheckIn = today;
                            r["days"] = s.CheckInDays;
                            r["reward"] = s.CheckInDays;
                        }
                        else r["days"] = s.CheckInDays;
                        return r;
                    }
                case "EasterGet":
                    s.UserData["EasterCarGot"] = "true";
                    s.VirtualCurrency["RU"] += 10000;
                    return empty;
                case "PodpiskaNewGet":
                    s.UserData["podpiskaNew"] = "true";
                    s.VirtualCurrency["RU"] += 5000;
                    return empty;
                case "X2":
                    s.VirtualCurrency["RU"] += Int(p, "count");
                    return empty;
                case "BanPlayer":
                    {
                        TitleAccount target = PlayFabTitle.Find(Str(p, "ban"));
                        if (target != null) target.Banned = true;
                        return new Dictionary<string, object> { { "ban", target != null } };
                    }
                case "GetMembersInfo":
                    {
                        var members = new List<object>();
                        if (p.TryGetValue("clp", out object ids) && ids is IEnumerable list)
                            foreach (object id in list)
                            {
                                TitleAccount a = PlayFabTitle.Find(id == null ? null : id.ToString());
                                if (a == null) continue;
                                var info = new Dictionary<string, object>();
                                if (a.DisplayName != null) info["DisplayName"] = a.DisplayName;
                                info["LastLogin"] = a.LastLogin.ToString("o", CultureInfo.InvariantCulture);
                                members.Add(new Dictionary<string, object> { { "PlayFabId", a.PlayFabId }, { "TitleInfo", info } });
                            }
                        return new Dictionary<string, object> { { "members", members } };
                    }
                case "PumpIt":
                    {
                        object paid = null;
                        if (p.ContainsKey("SkinID"))
                        {
                            string key = Str(p, "SkinID") + Str(p, "Type");
                            s.Upgrades.TryGetValue(key, out int level);
                            paid = Charge(s, Str(p, "VC"), PumpPrice(Str(p, "Type"), level + 1, Str(p, "VC")));
                            if (paid != null) s.Upgrades[key] = level + 1;
                        }
                        return Paid(s.Upgrades, paid);
                    }
                case "Plates":
                    {
                        object paid = p.ContainsKey("SkinID") ? Charge(s, "RU", 5000) : null;
                        if (paid != null)
                        {
                            s.Plates[Str(p, "SkinID") + "plate"] = Str(p, "Plate");
                            s.Plates[Str(p, "SkinID") + "region"] = Str(p, "Region");
                        }
                        return Paid(s.Plates, paid);
                    }
                case "StatUpdate":
                case "EndRace":
                case "EndFootball":
                case "Bandit":
                case "Cop":
                case "PickUpCoin":
                case "GGDetected":
                    return empty;
                case "ScriptHandler":
                    if (Str(p, "handlerName") != "clan") return null;
                    return CloudClans.Handle(s, Str(p, "methodName"), Str(p, "parameter"));
            }
            return null;
        }

        // Takes price from the balance in vc; the answer's "vcresult" (after the levels or plates, which its reader
        // stores first), or null with nothing taken when the balance is short.
        static object Charge(TitleAccount s, string vc, int price)
        {
            if (vc == null || !s.VirtualCurrency.TryGetValue(vc, out int balance) || balance < price) return null;
            s.VirtualCurrency[vc] = balance - price;
            return new Dictionary<string, object> { { "VirtualCurrency", vc }, { "Balance", balance - price } };
        }

        // The levels or plates, with "vcresult" after them when the call was paid.
        static Dictionary<string, object> Paid<T>(Dictionary<string, T> values, object paid)
        {
            var r = new Dictionary<string, object>();
            foreach (var v in values) r[v.Key] = v.Value;
            if (paid != null) r["vcresult"] = paid;
            return r;
        }

        // CarSelect.OpenPumpMenu's price of level cur of an upgrade type: roubles for RU, else gems.
        static int PumpPrice(string type, int cur, string vc)
        {
            int rub, gem;
            switch (type)
            {
                case "blockmax": rub = 20000 + 125000 * (cur - 1); gem = 2 + 5 * (cur - 1); break;
                case "blockcd": rub = 20000 + 80000 * (cur - 1); gem = 2 + 4 * (cur - 1); break;
                case "spikescd": rub = 40000 + 60000 * (cur - 1); gem = 3 + 3 * (cur - 1); break;
                case "fuel": rub = 20000 + 76000 * (cur - 1); gem = 2 + 4 * (cur - 1); break;
                case "puncturecd": rub = 10000 + 80000 * (cur - 1); gem = 1 + 4 * (cur - 1); break;
                case "blockpower": rub = 10000 + 60000 * (cur - 1); gem = 1 + 3 * (cur - 1); break;
                default:
                    rub = cur < 12 ? (int)Math.Round(Math.Exp(cur)) * 100 + cur * 500 : (int)(Math.Round(Math.Exp(11)) * 100 + 5500) * (cur - 10);
                    gem = cur;
                    break;
            }
            return vc == "RU" ? rub : gem;
        }

        static Dictionary<string, object> Offer(TitleAccount s)
        {
            return new Dictionary<string, object> { { "OfferName", s.OfferName ?? "" }, { "OfferTime", s.OfferTime } };
        }

        // The FunctionParameter (an anonymous object) as name -> plain value (strings, numbers, bools, lists; anything else
        // as its ToString()).
        static Dictionary<string, object> Parameters(object parameter)
        {
            var p = new Dictionary<string, object>();
            if (parameter is IDictionary dict)
                foreach (DictionaryEntry e in dict) p[e.Key.ToString()] = Plain(e.Value);
            else if (parameter != null)
                foreach (PropertyInfo prop in parameter.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    if (prop.GetIndexParameters().Length == 0) p[prop.Name] = Plain(prop.GetValue(parameter));
            return p;
        }

        static object Plain(object v)
        {
            if (v == null || v is string || v is bool || v is int || v is long || v is short || v is byte || v is uint
                || v is float || v is double || v is decimal)
                return v;
            if (v is IEnumerable e)
            {
                var list = new List<object>();
                foreach (object x in e) list.Add(Plain(x));
                return list;
            }
            // A nested object that is neither a primitive nor enumerable becomes its ToString()
            // text in this stub, whereas the PlayFab SDK serialises the whole FunctionParameter to
            // JSON, so such an object's fields would reach the function as a JSON object.
            return v.ToString();
        }

        static string Str(Dictionary<string, object> p, string key)
        {
            return p.TryGetValue(key, out object v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : null;
        }

        static int Int(Dictionary<string, object> p, string key)
        {
            string v = Str(p, key);
            return v == null ? 0 : (int)double.Parse(v, CultureInfo.InvariantCulture);
        }
    }
}
