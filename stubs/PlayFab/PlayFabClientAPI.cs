// Stand-in for the PlayFab client SDK (PlayFab, PlayFab.ClientModels): the calls the game makes,
// answered on a later frame by the in-process backend in Backend.cs; with the network off every
// call fails with a connection error. A cloud-script function that refuses answers with Error set.
using System;
using System.Collections.Generic;
using System.IO;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
    public enum PlayFabErrorCode { Unknown, ConnectionError, InvalidParams, AccountNotFound, NotAuthenticated, CloudScriptError, InsufficientFunds, ItemNotFound }

    public class PlayFabError
    {
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public int HttpCode;

        public string GenerateErrorReport() => Error + ": " + ErrorMessage;
        public override string ToString() => GenerateErrorReport();
    }

    public class PlayFabException : Exception
    {
        public readonly PlayFabError Error;

        public PlayFabException(PlayFabErrorCode code, string message) : base(message)
        {
            // Every error built here carries HTTP code 400, whatever the cause; the service
            // reports the status of the actual response.
            Error = new PlayFabError { Error = code, ErrorMessage = message, HttpCode = 400 };
        }
    }

    public static class PlayFabSettings
    {
        public static string TitleId;

        /// <summary>Stable per data folder: made once and kept there.</summary>
        public static string DeviceUniqueIdentifier
        {
            get
            {
                // The PlayFab Unity SDK takes this identifier from the device through Unity rather
                // than from a file, so in this stub the value changes whenever the persistent data
                // folder is cleared or moved.
                var path = Path.Combine(Application.persistentDataPath, "device_id.txt");
                if (File.Exists(path)) return File.ReadAllText(path).Trim();
                var id = Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(path, id);
                return id;
            }
        }
    }

    public static class PlayFabClientAPI
    {
        /// <summary>
        /// Reachability is read when the call is made rather than when the deferred callback runs.
        /// The SDK finds a connection failure only when the web request fails. The customData
        /// argument of every public call is dropped, while the SDK hands it back on the result
        /// object.
        /// </summary>
        private static void Call<TResult>(Func<TResult> request, Action<TResult> onSuccess, Action<PlayFabError> onError)
        {
            var online = Application.internetReachability != NetworkReachability.NotReachable;
            Engine.Later(() =>
            {
                TResult result;
                try
                {
                    if (!online) throw new PlayFabException(PlayFabErrorCode.ConnectionError, "Cannot connect to the PlayFab server");
                    result = request();
                }
                catch (PlayFabException e)
                {
                    onError?.Invoke(e.Error);
                    return;
                }
                onSuccess?.Invoke(result);
            });
        }

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
            Call(() => Backend.Instance.Login(request), resultCallback, errorCallback);

        public static void GetTime(GetTimeRequest request, Action<GetTimeResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
            Call(() => new GetTimeResult { Time = DateTimeOffset.FromUnixTimeSeconds(Backend.Instance.Now).UtcDateTime }, resultCallback, errorCallback);

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
            Call(() => new GetCatalogItemsResult { Catalog = Backend.Instance.Catalog() }, resultCallback, errorCallback);

        public static void GetPlayerCombinedInfo(GetPlayerCombinedInfoRequest request, Action<GetPlayerCombinedInfoResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
            Call(() => Backend.Instance.CombinedInfo(request.InfoRequestParameters), resultCallback, errorCallback);

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
            Call(() => new UpdateUserTitleDisplayNameResult { DisplayName = Backend.Instance.SetDisplayName(request.DisplayName) }, resultCallback, errorCallback);

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
            Call(() => { Backend.Instance.SetUserData(request.Data); return new UpdateUserDataResult(); }, resultCallback, errorCallback);

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
            Call(() =>
            {
                var result = new ExecuteCloudScriptResult { FunctionName = request.FunctionName };
                // A function that throws answers as the service does: the call succeeds with the
                // script's error and no function result.
                try { result.FunctionResult = Json.PlayFabSimpleJson.DeserializeObject(Backend.Instance.Execute(request.FunctionName, request.FunctionParameter)); }
                catch (PlayFabException e) when (e.Error.Error != PlayFabErrorCode.NotAuthenticated)
                {
                    result.Error = new ScriptExecutionError { Error = "JavascriptException", Message = e.Message };
                }
                return result;
            }, resultCallback, errorCallback);
    }
}

namespace PlayFab.ClientModels
{
    public class LoginWithCustomIDRequest
    {
        public string CustomId;
        public bool? CreateAccount;
    }

    public class LoginResult
    {
        public string PlayFabId;
        public bool NewlyCreated;
        public string SessionTicket;
    }

    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetUserVirtualCurrency;
        public bool GetUserInventory;
        public bool GetUserData;
        public List<string> UserDataKeys;
        public bool GetUserReadOnlyData;
        public List<string> UserReadOnlyDataKeys;
        public bool GetTitleData;
        public List<string> TitleDataKeys;
    }

    public class GetPlayerCombinedInfoRequest
    {
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class GetPlayerCombinedInfoResultPayload
    {
        public Dictionary<string, int> UserVirtualCurrency;
        public List<ItemInstance> UserInventory;
        public Dictionary<string, UserDataRecord> UserData;
        public Dictionary<string, UserDataRecord> UserReadOnlyData;
        public Dictionary<string, string> TitleData;
    }

    public class GetPlayerCombinedInfoResult
    {
        public string PlayFabId;
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;
    }

    public class GetTimeRequest { }

    public class GetTimeResult
    {
        public DateTime Time;
    }

    public class GetCatalogItemsRequest
    {
        public string CatalogVersion;
    }

    public class GetCatalogItemsResult
    {
        public List<CatalogItem> Catalog;
    }

    public class CatalogItemBundleInfo
    {
        public List<string> BundledItems;
        public Dictionary<string, uint> BundledVirtualCurrencies;
    }

    public class CatalogItem
    {
        public string ItemId;
        public string ItemClass;
        public string DisplayName;
        public string Description;
        public List<string> Tags;
        public CatalogItemBundleInfo Bundle;
        public Dictionary<string, uint> VirtualCurrencyPrices;
        public string CustomData;
    }

    public class ItemInstance
    {
        public string ItemId;
        public string ItemInstanceId;
        public string ItemClass;
        public string DisplayName;
        public Dictionary<string, string> CustomData;
    }

    public enum UserDataPermission { Private, Public }

    public class UserDataRecord
    {
        public string Value;
        public DateTime LastUpdated;
        public UserDataPermission? Permission;
    }

    public class UpdateUserTitleDisplayNameRequest
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult
    {
        public string DisplayName;
    }

    public class UpdateUserDataRequest
    {
        public Dictionary<string, string> Data;
        public UserDataPermission? Permission;
    }

    public class UpdateUserDataResult { }

    public class ExecuteCloudScriptRequest
    {
        public string FunctionName;
        public object FunctionParameter;
    }

    public class ExecuteCloudScriptResult
    {
        public string FunctionName;
        public object FunctionResult;
        public ScriptExecutionError Error;
    }

    public class ScriptExecutionError
    {
        public string Error;
        public string Message;
    }
}
