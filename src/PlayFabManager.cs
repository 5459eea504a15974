/*
 * Wraps the PlayFab client calls that start a session and sync the player. Init sets the title,
 * and Login signs in with the device id. Each success then starts the next step: display name for
 * new accounts, server time, catalog, then the combined player info. Any failure in that chain
 * reports no internet. The combined info is checked against a minimum version. If the build is too
 * old, only the force-update screen is shown; otherwise the data is handed to the managers and
 * OnConfigsLoaded fires. The remaining methods run cloud script functions and pass parsed results
 * to PlayerManager, RewardsManager or caller callbacks. Server time is estimated from one fetched
 * value plus local elapsed time.
 */
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;

public class PlayFabManager : MonoBehaviour {
	public const string MinSupportedVersionKey = "min_supported_version";

	/// <summary>
	/// Both are set together in UpdateServerTime. Until then both are 0, and GetServerTimeSeconds
	/// returns just the local seconds since startup.
	/// </summary>
	private double _serverTimeOnStart;
	private double _gameTimeOnStart;
	/// <summary>
	/// Set only in OnLoginSuccess and never cleared here.
	/// </summary>
	private bool _isLoggedIn;

	/// <summary>
	/// Must run before Login so that requests go to this title.
	/// </summary>
	public void Init() {
		PlayFabSettings.TitleId = "YOUR_PLAYFAB_TITLE_ID";
	}

	/// <summary>
	/// The device identifier is the custom ID and CreateAccount is set. The first run on a device
	/// creates an account, and later runs sign into the same one.
	/// </summary>
	public void Login() {
		LoginWithCustomIDRequest request = new LoginWithCustomIDRequest {
			CustomId = PlayFabSettings.DeviceUniqueIdentifier,
			CreateAccount = true,
		};
		PlayFabClientAPI.LoginWithCustomID(request, OnLoginSuccess, OnLoginFailure);
	}

	/// <summary>
	/// One request fetches currency, inventory, the listed user and read-only data keys, and the
	/// title data keys, including the minimum supported version.
	/// </summary>
	public void LoadInventory() {
		GetPlayerCombinedInfoRequest request = new GetPlayerCombinedInfoRequest {
			InfoRequestParameters = new GetPlayerCombinedInfoRequestParams {
				GetUserVirtualCurrency = true,
				GetUserInventory = true,
				GetUserData = true,
				UserDataKeys = new List<string> {
					PlayerManager.PlayerCharacterKey,
					PlayerManager.PlayerCharacterTextureKey,
					PlayerManager.PlayerCharacterColorKey,
					PlayerManager.PlayerCharacterAccessoryKey,
					PlayerManager.PlayerCharacterTrailKey,
					PlayerManager.PlayerCharacterIdleAnimationKey,
					PlayerManager.PlayerCharacterJumpAnimationKey,
					PlayerManager.PlayerCharacterWinAnimationKey,
				},
				GetUserReadOnlyData = true,
				UserReadOnlyDataKeys = new List<string> {
						PlayerManager.CharacterLevelDataKey,
						PlayerManager.CharacterMatchingDataKey,
						PlayerManager.PlayerAdsDataKey
				},
				GetTitleData = true,
				TitleDataKeys = new List<string> {
					PlayerManager.CharacterLevelDataKey,
					PlayerManager.CharacterMatchingDataKey,
					PlayerManager.SkipBoxTimeKey,
					PlayerManager.PlayerAdsDataKey,
					PlayerManager.PlayerBoxPointsLimitKey,
					MinSupportedVersionKey
				}
			}
		};
		PlayFabClientAPI.GetPlayerCombinedInfo(request, result => {
			// The version gate runs first. If the title's minimum version is above the running
			// build, no config is applied and the force-update screen replaces loading.
			if (NeedForceUpdate(result.InfoResultPayload.TitleData[MinSupportedVersionKey]))  {
				SceneController.Instance.LoadingScreen.Hide();
				SceneController.Instance.ForceUpdateScreen.Show();
			}
			else {
				var playerManager = GameManager.Instance.PlayerManager;
				playerManager.SetupCurrency(result.InfoResultPayload.UserVirtualCurrency);
				playerManager.SetupInventory(result.InfoResultPayload.UserInventory);
				playerManager.SetupUserData(result.InfoResultPayload.UserData);
				playerManager.SetupUserReadOnlyData(result.InfoResultPayload.UserReadOnlyData);
				GameManager.Instance.LevelManager.SetupLevelConfig(result.InfoResultPayload.TitleData[PlayerManager.CharacterLevelDataKey]);
				CreateLeaguesData(result.InfoResultPayload.TitleData[PlayerManager.CharacterMatchingDataKey]);
				GameManager.Instance.AdsManager.SetupAdsConfig(result.InfoResultPayload.TitleData[PlayerManager.PlayerAdsDataKey]);
				// int.Parse requires these title data values to be plain integer strings.
				playerManager.SkipBoxTimerSeconds = int.Parse(result.InfoResultPayload.TitleData[PlayerManager.SkipBoxTimeKey]);
				playerManager.BoxPointsLimit = int.Parse(result.InfoResultPayload.TitleData[PlayerManager.PlayerBoxPointsLimitKey]);
				// Called last, so it runs after every manager above has its data.
				GameManager.Instance.OnConfigsLoaded();
			}
		}, OnLoginFailure, null);
	}

	/// <summary>
	/// Forces an update when the server's minimum version is greater than Application.version, as
	/// judged by ApplicationVersion.IsGreater.
	/// </summary>
	private bool NeedForceUpdate(string minSupportedVersionStr) {
		var minSupportedVersion = new ApplicationVersion(minSupportedVersionStr);
		var currentVersion = new ApplicationVersion(Application.version);

		return minSupportedVersion.IsGreater(currentVersion);
	}

	private void CreateLeaguesData(string leaguesJson) {
		var leagues = new SimpleJsonInstance().DeserializeObject<PlayerLeaguesDescriptor>(leaguesJson);
		GameManager.Instance.PlayerManager.SetupLeaguesData(leagues);
	}

	/// <summary>
	/// Stores server time and local realtime as one pair so GetServerTimeSeconds can extrapolate.
	/// Catalog loading starts only after this succeeds.
	/// </summary>
	private void UpdateServerTime() {
		PlayFabClientAPI.GetTime(new GetTimeRequest(), result => {
			_serverTimeOnStart = TimeUtils.ConvertToUnixSeconds(result.Time);
			_gameTimeOnStart = TimeUtils.RealtimeSinceStartup;
			LoadCatalogItems();
		}, OnLoginFailure, null);
	}

	/// <summary>
	/// Server time at fetch plus local seconds elapsed since, truncated. Server 1000.0 fetched at
	/// realtime 5.0, read at realtime 12.7, gives (int)(1000 + 7.7) = 1007.
	/// </summary>
	public int GetServerTimeSeconds() {
		var timeNow = TimeUtils.RealtimeSinceStartup;

		var deltaTime = timeNow - _gameTimeOnStart;
		return (int) (_serverTimeOnStart + deltaTime);
	}

	/// <summary>
	/// Runs startBoxUnlocking with the box instance id. If the script returns an error, the box
	/// state is refreshed against the estimated server time instead. Request errors are only
	/// printed.
	/// </summary>
	public void StartBoxUnlocking(string boxInstanceId) {
		ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest {
			FunctionName = "startBoxUnlocking",
			FunctionParameter = boxInstanceId,
		};
		PlayFabClientAPI.ExecuteCloudScript (request, resultData => {
			var body = (JsonObject)resultData.FunctionResult;
			var jsonResult = new PlayfabCloudScriptResponse(body);
			if (jsonResult.Error == null) {
				// BoxUnlockData is built from the script result and supplies the unlock time and
				// server time passed on below.
				var data = new BoxUnlockData(jsonResult.Result);
				GameManager.Instance.PlayerManager.StartBoxUnlocking(boxInstanceId, data.UnlockTime, data.ServerTime);
			}
			else {
				Debug.LogWarning("Can't start box unlocking. Error: "+jsonResult.Error.ErrorCode);
				GameManager.Instance.PlayerManager.UpdateBoxState(boxInstanceId, GetServerTimeSeconds());
			}
		},
			print);
	}

	/// <summary>
	/// Follows the same pattern as StartBoxUnlocking, using openBox. The parsed BoxOpenData goes to
	/// PlayerManager with both ids.
	/// </summary>
	public void OpenBox(string boxItemId, string boxInstanceId) {
		ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest {
			FunctionName = "openBox",
			FunctionParameter = boxInstanceId,
		};
		PlayFabClientAPI.ExecuteCloudScript (request, resultData => {
			var body = (JsonObject)resultData.FunctionResult;
			var jsonResult = new PlayfabCloudScriptResponse(body);
			if (jsonResult.Error == null) {
				var data = new BoxOpenData(jsonResult.Result);
				GameManager.Instance.PlayerManager.OpenBox(boxItemId, boxInstanceId, data);
			}
			else {
				Debug.LogWarning("Can't start box unlocking. Error: "+jsonResult.Error.ErrorCode);
				GameManager.Instance.PlayerManager.UpdateBoxState(boxInstanceId, GetServerTimeSeconds());
			}
		},
			print);
	}

	/// <summary>
	/// The display name is pushed only for newly created accounts. Fetching server time then starts
	/// the catalog and inventory chain.
	/// </summary>
	private void OnLoginSuccess(LoginResult result) {
		_isLoggedIn = true;
		Debug.Log("Playfab Login Success. playfabid="+result.PlayFabId);
		if(result.NewlyCreated)
			UpdatePlayfabName();
		UpdateServerTime();
	}

	/// <summary>
	/// LoadInventory starts only after the catalog has been handed to PlayerManager.
	/// </summary>
	private void LoadCatalogItems() {
		PlayFabClientAPI.GetCatalogItems(new GetCatalogItemsRequest(),
			catalogItems => {
				GameManager.Instance.PlayerManager.SetupItemsCatalog(catalogItems.Catalog);
				LoadInventory();
			}, OnLoginFailure);
	}
    
	public void UpdatePlayfabName() {
		UpdateUserTitleDisplayNameRequest userNameRequest = new UpdateUserTitleDisplayNameRequest {
			DisplayName = GameManager.Instance.PlayerManager.PlayerData.PlayerName,
		};
		PlayFabClientAPI.UpdateUserTitleDisplayName(userNameRequest, print, print);
	}

	/// <summary>
	/// Every step of the login chain, including the combined-info request, shares this handler. Any
	/// failure there is reported as no internet.
	/// </summary>
	private void OnLoginFailure(PlayFabError error) {
		GameManager.Instance.OnNoInternet();
	}
    
	/// <summary>
	/// Sends position and coins as JSON. On success, rewards are added and the rating of the
	/// current skin's character is set to ResultRating.
	/// </summary>
	public void OnFinishQuickPlay(int position, int collectedCoins) {
		var functionParams = new QuickPlayResults(position, collectedCoins);
		ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest {
			FunctionName = "onFinishQuickPlay",
			FunctionParameter = JsonUtility.ToJson(functionParams),
		};
		PlayFabClientAPI.ExecuteCloudScript (request, resultData => {
			var body = (JsonObject)resultData.FunctionResult;
			var jsonResult = new PlayfabCloudScriptResponse(body);
			if (jsonResult.Error == null) {
				// QuickPlayRewardsData receives collectedCoins as well as the script result.
				var data = new QuickPlayRewardsData(jsonResult.Result, collectedCoins);
				GameManager.Instance.RewardsManager.AddQuickPlayRewards(data);
				GameManager.Instance.PlayerManager.UpdateCharacterRating(
					GameManager.Instance.PlayerManager.PlayerData.PlayerSkin.Template.PlayFabId,
					data.ResultRating,
					GameManager.Instance.PlayerManager.PlayerData.PlayerSkin.Template.UltimateType
				);
			}
			else {
				Debug.LogWarning("onFinishQuickPlay Error: "+jsonResult.Error.ErrorCode);
			}
		},
			print);
	}

	/// <summary>
	/// Writes every skin field as public user data, under the same keys LoadInventory reads back.
	/// The animation enums are stored as their integer values.
	/// </summary>
	public void UpdateActiveSkin(PlayerSkin playerSkin) {
		var request = new UpdateUserDataRequest {
			Data = new Dictionary<string, string> {
				{PlayerManager.PlayerCharacterKey, playerSkin.Template.PlayFabId},
				{PlayerManager.PlayerCharacterTextureKey, playerSkin.TextureIndex.ToString()},
				{PlayerManager.PlayerCharacterColorKey, playerSkin.ColorIndex.ToString()},
				{PlayerManager.PlayerCharacterAccessoryKey, playerSkin.AccessoryIndex.ToString()},
				{PlayerManager.PlayerCharacterTrailKey, playerSkin.TrailIndex.ToString()},
				{PlayerManager.PlayerCharacterIdleAnimationKey, ((int) playerSkin.IdleAnimation).ToString()},
				{PlayerManager.PlayerCharacterJumpAnimationKey, ((int) playerSkin.JumpAnimation).ToString()},
				{PlayerManager.PlayerCharacterWinAnimationKey, ((int) playerSkin.WinAnimation).ToString()},
			},
			Permission = UserDataPermission.Public
		};
		PlayFabClientAPI.UpdateUserData(request, print, print);
	}

	public bool IsLoggedIn() {
		return _isLoggedIn;
	}

	/// <summary>
	/// The result and any error are only printed; no local state changes.
	/// </summary>
	public void UpgradeUltimate(string characterId) {
		ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest {
			FunctionName = "upgradeUltimate",
			FunctionParameter = characterId,
		};
		PlayFabClientAPI.ExecuteCloudScript (request, print, print);
	}

	/// <summary>
	/// The script result is read as a ulong and narrowed to int for onSuccess. Script errors and
	/// request errors both call onFail.
	/// </summary>
	public void SkipBoxTime(string boxInstanceId, System.Action<int> onSuccess, System.Action onFail) {
		ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest {
			FunctionName = "skipBoxTimer",
			FunctionParameter = boxInstanceId,
		};
		PlayFabClientAPI.ExecuteCloudScript (request, resultData => {
			if (resultData.Error != null) {
				onFail();
				return;
			}
			onSuccess((int) (ulong) resultData.FunctionResult);
		},
			error => {
				onFail();
			});
	}

	/// <summary>
	/// Expects the script result to be an object whose res array holds item instances. Each one is
	/// parsed with PlayfabHelper and passed to onSuccess as a list.
	/// </summary>
	public void BuyCharacter(string characterId, System.Action<List<ItemInstance>> onSuccess, System.Action onFail) {
		ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest {
			FunctionName = "buyCharacter",
			FunctionParameter = characterId,
		};
		PlayFabClientAPI.ExecuteCloudScript (request, resultData => {
			if (resultData.Error != null) {
				onFail();
				return;
			}
			var body = (JsonObject)resultData.FunctionResult;
			var res = (JsonArray)body["res"];
			var result = new List<ItemInstance>();
			foreach (var item in res) {
				result.Add(PlayfabHelper.ParseItemInstance((JsonObject)item));
			}
			onSuccess(result);
		}, error => {	
			onFail();
		});
	}

	/// <summary>
	/// Parses the result the same way as BuyCharacter, but calls buyCustomizationItem.
	/// </summary>
	public void BuyCustomizationItem(string itemId, System.Action<List<ItemInstance>> onSuccess, System.Action onFail) {
		ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest {
			FunctionName = "buyCustomizationItem",
			FunctionParameter = itemId,
		};
		PlayFabClientAPI.ExecuteCloudScript (request, resultData => {
			if (resultData.Error != null) {
				onFail();
				return;
			}
			var body = (JsonObject)resultData.FunctionResult;
			var res = (JsonArray)body["res"];
			var result = new List<ItemInstance>();
			foreach (var item in res) {
				result.Add(PlayfabHelper.ParseItemInstance((JsonObject)item));
			}
			onSuccess(result);
		}, error => {	
			onFail();
		});
	}
}
