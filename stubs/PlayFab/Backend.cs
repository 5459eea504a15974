// Stand-in for the PlayFab title and its cloud script, in process: accounts kept in the data
// folder; the catalog, title data, start grants, box contents and race rewards come from
// title.json beside this file. Each cloud-script function checks and changes the account.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;

namespace PlayFab
{
    public class Account
    {
        public string PlayFabId;
        public string CustomId;
        public string DisplayName;
        public Dictionary<string, int> Currencies = new Dictionary<string, int>();
        public List<ItemInstance> Inventory = new List<ItemInstance>();
        public Dictionary<string, string> UserData = new Dictionary<string, string>();
        public Dictionary<string, string> ReadOnlyData = new Dictionary<string, string>();
    }

    public class Backend
    {
        private static Backend _instance;
        private readonly string _folder;
        private readonly JsonObject _title;
        private readonly List<CatalogItem> _catalog;
        private readonly Dictionary<string, Account> _accounts;
        private readonly long _startUnix = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        private readonly System.Random _random = new System.Random();
        private Account _account;

        /// <summary>One backend a data folder, made on first use.</summary>
        public static Backend Instance
        {
            get
            {
                if (_instance == null || _instance._folder != Application.persistentDataPath) _instance = new Backend(Application.persistentDataPath);
                return _instance;
            }
        }

        private Backend(string folder)
        {
            _folder = folder;
            _title = (JsonObject)PlayFabSimpleJson.DeserializeObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlayFab", "title.json")));
            _catalog = Catalog();
            _accounts = File.Exists(AccountsPath)
                ? PlayFabSimpleJson.DeserializeObject<Dictionary<string, Account>>(File.ReadAllText(AccountsPath))
                : new Dictionary<string, Account>();
        }

        private string AccountsPath => Path.Combine(_folder, "playfab_accounts.json");

        /// <summary>The server clock, in Unix seconds; it follows the game clock.</summary>
        public long Now => _startUnix + (long)Time.realtimeSinceStartup;

        public Account Current => _account ?? throw new PlayFabException(PlayFabErrorCode.NotAuthenticated, "Not logged in");

        private void Save()
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(AccountsPath, PlayFabSimpleJson.SerializeObject(_accounts));
        }

        private JsonObject Section(string name) => (JsonObject)_title[name];

        public LoginResult Login(LoginWithCustomIDRequest request)
        {
            var created = false;
            if (!_accounts.TryGetValue(request.CustomId, out var account))
            {
                if (request.CreateAccount != true) throw new PlayFabException(PlayFabErrorCode.AccountNotFound, "No account for this id");
                account = new Account { CustomId = request.CustomId, PlayFabId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant() };
                var start = Section("start");
                foreach (var c in (JsonObject)start["currencies"]) account.Currencies[c.Key] = (int)(ulong)c.Value;
                foreach (string itemId in (JsonArray)start["items"]) Grant(account, itemId);
                _accounts[request.CustomId] = account;
                created = true;
            }
            _account = account;
            Save();
            // The session ticket is the PlayFabId itself, unlike the service, which issues a
            // separate ticket string.
            return new LoginResult { PlayFabId = account.PlayFabId, NewlyCreated = created, SessionTicket = account.PlayFabId };
        }

        /// <summary>The catalog as an answer: new objects each time, as the service sends them.</summary>
        public List<CatalogItem> Catalog() => PlayFabSimpleJson.DeserializeObject<List<CatalogItem>>(PlayFabSimpleJson.SerializeObject(_title["catalog"]));

        private CatalogItem CatalogItem(string itemId) =>
            _catalog.FirstOrDefault(i => i.ItemId == itemId) ?? throw new PlayFabException(PlayFabErrorCode.ItemNotFound, "Unknown item " + itemId);

        public string TitleData(string key)
        {
            var value = Section("title_data")[key];
            return value as string ?? PlayFabSimpleJson.SerializeObject(value);
        }

        public GetPlayerCombinedInfoResult CombinedInfo(GetPlayerCombinedInfoRequestParams p)
        {
            var account = Current;
            Dictionary<string, UserDataRecord> Records(Dictionary<string, string> data, List<string> keys) =>
                data.Where(d => keys == null || keys.Contains(d.Key)).ToDictionary(d => d.Key, d => new UserDataRecord { Value = d.Value });
            var payload = new GetPlayerCombinedInfoResultPayload
            {
                UserVirtualCurrency = p.GetUserVirtualCurrency ? new Dictionary<string, int>(account.Currencies) : null,
                UserInventory = p.GetUserInventory ? Copy(account.Inventory) : null,
                UserData = p.GetUserData ? Records(account.UserData, p.UserDataKeys) : null,
                UserReadOnlyData = p.GetUserReadOnlyData ? Records(account.ReadOnlyData, p.UserReadOnlyDataKeys) : null,
                TitleData = p.GetTitleData ? p.TitleDataKeys.Where(k => Section("title_data").ContainsKey(k)).ToDictionary(k => k, TitleData) : null
            };
            return new GetPlayerCombinedInfoResult { PlayFabId = account.PlayFabId, InfoResultPayload = payload };
        }

        private static List<ItemInstance> Copy(List<ItemInstance> items) =>
            PlayFabSimpleJson.DeserializeObject<List<ItemInstance>>(PlayFabSimpleJson.SerializeObject(items));

        public string SetDisplayName(string name)
        {
            // Only the length is checked here. The service also rejects a display name that
            // another player already uses, with NameNotAvailable.
            if (name == null || name.Length < 3 || name.Length > 25) throw new PlayFabException(PlayFabErrorCode.InvalidParams, "Display name must be 3 to 25 characters");
            Current.DisplayName = name;
            Save();
            Engine.Print("[playfab] display name " + name);
            return name;
        }

        public void SetUserData(Dictionary<string, string> data)
        {
            foreach (var p in data)
            {
                if (p.Value == null) Current.UserData.Remove(p.Key);
                else Current.UserData[p.Key] = p.Value;
            }
            Save();
        }

        /// <summary>Gives an item (a bundle gives its bundled items) and returns the new instances.</summary>
        private List<ItemInstance> Grant(Account account, string itemId, Dictionary<string, string> customData = null)
        {
            var item = CatalogItem(itemId);
            if (item.Bundle != null && item.Bundle.BundledItems != null)
                return item.Bundle.BundledItems.SelectMany(id => Grant(account, id)).ToList();
            var instance = new ItemInstance
            {
                ItemId = item.ItemId,
                ItemClass = item.ItemClass,
                DisplayName = item.DisplayName,
                ItemInstanceId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant(),
                CustomData = customData
            };
            account.Inventory.Add(instance);
            return new List<ItemInstance> { instance };
        }

        private static void Charge(Account account, string code, int price)
        {
            account.Currencies.TryGetValue(code, out var amount);
            if (amount < price) throw new PlayFabException(PlayFabErrorCode.InsufficientFunds, "Not enough " + code);
            account.Currencies[code] = amount - price;
        }

        private static int Price(CatalogItem item) =>
            item.VirtualCurrencyPrices != null && item.VirtualCurrencyPrices.TryGetValue("CN", out var p) ? (int)p : 0;

        // ---- cloud script ---------------------------------------------------------------------

        /// <summary>Runs a cloud-script function; returns its answer as JSON text.</summary>
        public string Execute(string function, object parameter)
        {
            var account = Current;
            var arg = parameter as string;
            object answer;
            switch (function)
            {
                case "startBoxUnlocking": answer = Reply(() => StartBoxUnlocking(account, arg)); break;
                case "skipBoxTimer": answer = SkipBoxTimer(account, arg); break;
                case "openBox": answer = Reply(() => OpenBox(account, arg)); break;
                case "onFinishQuickPlay": answer = Reply(() => FinishQuickPlay(account, PlayFabSimpleJson.DeserializeObject<JsonObject>(arg))); break;
                case "upgradeUltimate": answer = UpgradeUltimate(account, arg); break;
                case "buyCharacter": answer = BuyCharacter(account, arg); break;
                case "buyCustomizationItem": answer = BuyCustomizationItem(account, arg); break;
                default: throw new PlayFabException(PlayFabErrorCode.CloudScriptError, "Unknown function " + function);
            }
            Save();
            return PlayFabSimpleJson.SerializeObject(answer);
        }

        /// <summary>The envelope the game reads: {"result": ...} or {"error": {"code": ...}}.</summary>
        private static object Reply(Func<object> function)
        {
            try
            {
                return new Dictionary<string, object> { { "result", function() } };
            }
            catch (PlayFabException e)
            {
                return new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "code", e.Message } } } };
            }
        }

        private ItemInstance Box(Account account, string instanceId) =>
            account.Inventory.FirstOrDefault(i => i.ItemInstanceId == instanceId && i.ItemClass == "box")
            ?? throw new PlayFabException(PlayFabErrorCode.ItemNotFound, "UnknownBox");

        private static long UnlockTime(ItemInstance box) =>
            box.CustomData != null && box.CustomData.TryGetValue("unlock_time", out var t) ? long.Parse(t, CultureInfo.InvariantCulture) : 0;

        private static void SetUnlockTime(ItemInstance box, long time)
        {
            box.CustomData ??= new Dictionary<string, string>();
            box.CustomData["unlock_time"] = time.ToString(CultureInfo.InvariantCulture);
        }

        private object StartBoxUnlocking(Account account, string instanceId)
        {
            var box = Box(account, instanceId);
            if (UnlockTime(box) > 0) throw new PlayFabException(PlayFabErrorCode.InvalidParams, "AlreadyUnlocking");
            if (account.Inventory.Any(i => i.ItemClass == "box" && UnlockTime(i) > Now)) throw new PlayFabException(PlayFabErrorCode.InvalidParams, "AnotherBoxUnlocking");
            var duration = PlayFabSimpleJson.DeserializeObject<JsonObject>(CatalogItem(box.ItemId).CustomData)["duration_seconds"];
            var unlock = Now + (long)(ulong)duration;
            SetUnlockTime(box, unlock);
            return new Dictionary<string, object> { { "server_time", Now }, { "unlock_time", unlock } };
        }

        private object SkipBoxTimer(Account account, string instanceId)
        {
            var box = Box(account, instanceId);
            var unlock = UnlockTime(box);
            if (unlock <= Now) throw new PlayFabException(PlayFabErrorCode.InvalidParams, "BoxNotUnlocking");
            var ads = PlayFabSimpleJson.DeserializeObject<JsonObject>(TitleData("ads_data"));
            var state = account.ReadOnlyData.TryGetValue("ads_data", out var json) ? PlayFabSimpleJson.DeserializeObject<JsonObject>(json) : new JsonObject { { "remains", 0UL }, { "skip_time", 0UL } };
            var remains = Convert.ToInt64(state["remains"]);
            if (remains <= 0 && Convert.ToInt64(state["skip_time"]) > Now) throw new PlayFabException(PlayFabErrorCode.InvalidParams, "NoAdsLeft");
            if (--remains < 0)
            {
                remains = Convert.ToInt64(ads["amount"]) - 1;
                state["skip_time"] = Now + Convert.ToInt64(ads["timer"]);
            }
            state["remains"] = remains;
            account.ReadOnlyData["ads_data"] = PlayFabSimpleJson.SerializeObject(state);
            unlock = Math.Max(Now, unlock - int.Parse(TitleData("skip_timer_seconds"), CultureInfo.InvariantCulture));
            SetUnlockTime(box, unlock);
            return unlock;
        }

        private object OpenBox(Account account, string instanceId)
        {
            var box = Box(account, instanceId);
            var unlock = UnlockTime(box);
            if (unlock == 0 || unlock > Now) throw new PlayFabException(PlayFabErrorCode.InvalidParams, "BoxNotReady");
            account.Inventory.Remove(box);
            var contents = (JsonObject)Section("boxes")[box.ItemId];
            var multiplier = box.CustomData != null && box.CustomData.TryGetValue("currency_multiplier", out var m) ? float.Parse(m, CultureInfo.InvariantCulture) : 1f;
            var currencies = new Dictionary<string, object>();
            foreach (var c in (JsonObject)contents["currencies"])
            {
                var range = (JsonArray)c.Value;
                var amount = (int)(_random.Next((int)(ulong)range[0], (int)(ulong)range[1] + 1) * multiplier);
                account.Currencies[c.Key] = account.Currencies.GetValueOrDefault(c.Key) + amount;
                currencies[c.Key] = amount;
            }
            var classes = ((JsonArray)contents["item_classes"]).Cast<string>().ToList();
            var candidates = _catalog.Where(i => classes.Contains(i.ItemClass) && account.Inventory.All(o => o.ItemId != i.ItemId)).ToList();
            var granted = new List<ItemInstance>();
            for (var n = (int)(ulong)contents["items"]; n > 0 && candidates.Count > 0; n--)
            {
                var pick = candidates[_random.Next(candidates.Count)];
                candidates.Remove(pick);
                granted.AddRange(Grant(account, pick.ItemId));
            }
            return new Dictionary<string, object> { { "GrantedItems", granted }, { "VirtualCurrency", currencies } };
        }

        private object FinishQuickPlay(Account account, JsonObject results)
        {
            var rules = Section("quick_play");
            var place = (int)(ulong)results["position"];
            var coins = (int)(ulong)results["coins"];
            int ByPlace(string table)
            {
                var values = (JsonArray)rules[table];
                return (int)(ulong)values[Math.Min(Math.Max(place, 1), values.Count) - 1];
            }
            account.Currencies["CN"] = account.Currencies.GetValueOrDefault("CN") + coins;
            var boxPoints = ByPlace("box_points_by_place");
            account.Currencies["BP"] = account.Currencies.GetValueOrDefault("BP") + boxPoints;
            var limit = int.Parse(TitleData("box_points_limit"), CultureInfo.InvariantCulture);
            var answer = new Dictionary<string, object> { { "box_points", boxPoints }, { "box_points_price", 0 } };
            if (account.Currencies["BP"] >= limit)
            {
                account.Currencies["BP"] -= limit;
                answer["box_points_price"] = limit;
                answer["box"] = Grant(account, (string)rules["box"])[0];
            }
            answer["rating"] = UpdateRating(account, ByPlace("rating_by_place"));
            return answer;
        }

        private JsonObject UpdateRating(Account account, int rating)
        {
            var charId = account.UserData.GetValueOrDefault("PC");
            var all = account.ReadOnlyData.TryGetValue("matching_data", out var json) ? PlayFabSimpleJson.DeserializeObject<JsonArray>(json) : new JsonArray();
            var entry = all.Cast<JsonObject>().FirstOrDefault(e => (string)e["charId"] == charId);
            if (entry == null)
            {
                entry = new JsonObject { { "charId", charId }, { "currRating", 0L }, { "count", 0L }, { "prevRating", 0L } };
                all.Add(entry);
            }
            entry["currRating"] = Convert.ToInt64(entry["currRating"]) + rating;
            entry["count"] = Convert.ToInt64(entry["count"]) + 1;
            var reset = Convert.ToInt64(PlayFabSimpleJson.DeserializeObject<JsonObject>(TitleData("matching_data"))["reset"]);
            if (Convert.ToInt64(entry["count"]) >= reset)
            {
                entry["prevRating"] = entry["currRating"];
                entry["currRating"] = 0L;
                entry["count"] = 0L;
            }
            account.ReadOnlyData["matching_data"] = PlayFabSimpleJson.SerializeObject(all);
            return entry;
        }

        private object UpgradeUltimate(Account account, string charId)
        {
            if (account.Inventory.All(i => i.ItemId != charId)) throw new PlayFabException(PlayFabErrorCode.ItemNotFound, "Character not owned");
            var levels = account.ReadOnlyData.TryGetValue("level_data", out var json) ? PlayFabSimpleJson.DeserializeObject<JsonArray>(json) : new JsonArray();
            var entry = levels.Cast<JsonObject>().FirstOrDefault(e => (string)e["charId"] == charId);
            var next = (entry == null ? 1 : Convert.ToInt64(entry["ultLvl"])) + 1;
            var config = PlayFabSimpleJson.DeserializeObject<JsonArray>(TitleData("level_data")).Cast<JsonObject>()
                .FirstOrDefault(c => Convert.ToInt64(c["lvl"]) == next) ?? throw new PlayFabException(PlayFabErrorCode.InvalidParams, "MaxLevel");
            Charge(account, "CN", (int)Convert.ToInt64(config["price"]));
            if (entry == null) levels.Add(entry = new JsonObject { { "charId", charId } });
            entry["ultLvl"] = next;
            account.ReadOnlyData["level_data"] = PlayFabSimpleJson.SerializeObject(levels);
            return next;
        }

        private object BuyCharacter(Account account, string charId)
        {
            if (account.Inventory.Any(i => i.ItemId == charId)) throw new PlayFabException(PlayFabErrorCode.InvalidParams, "Character owned");
            var pack = _catalog.FirstOrDefault(i => i.ItemClass == "char_pack" && i.Bundle.BundledItems.Contains(charId) && Price(i) > 0)
                       ?? throw new PlayFabException(PlayFabErrorCode.ItemNotFound, "Character not for sale");
            Charge(account, "CN", Price(pack));
            return new Dictionary<string, object> { { "res", Grant(account, pack.ItemId) } };
        }

        private object BuyCustomizationItem(Account account, string itemId)
        {
            var item = CatalogItem(itemId);
            if (Price(item) <= 0) throw new PlayFabException(PlayFabErrorCode.InvalidParams, "Item not for sale");
            if (account.Inventory.Any(i => i.ItemId == itemId)) throw new PlayFabException(PlayFabErrorCode.InvalidParams, "Item owned");
            Charge(account, "CN", Price(item));
            return new Dictionary<string, object> { { "res", Grant(account, itemId) } };
        }
    }
}
