/*
 * Wraps Unity Ads for rewarded video. Init starts the ads SDK with a game id and test flag, and
 * SetupAdsConfig fills AdsConfig from a JSON string. ShowRewardedVideo plays an ad only when the
 * player may watch ads, the "rewardedVideo" placement is ready and the network is up, and it
 * passes the ad result to the caller's callback.
 */
using System;
using GameAnalyticsSDK;
using PlayFab.Json;
using UnityEngine;
using UnityEngine.Advertisements;

public class AdsManager : MonoBehaviour
{
    [Serializable]
    public class AdsData
    {
        [JsonProperty(PropertyName = "amount")]
        public int DefaultAmount;
        [JsonProperty(PropertyName = "timer")]
        public int TimerSecond;
    }

    private readonly string _googlePlayStoreGameId = "YOUR_UNITY_ADS_GAME_ID";
    public AdsData AdsConfig;
    public bool TestAds = true;

    public void Init()
    {
        Advertisement.Initialize(_googlePlayStoreGameId, TestAds);
     }

    public void SetupAdsConfig(string adsDataJson)
    {
        var json = new SimpleJsonInstance();
        // The JSON keys "amount" and "timer" fill DefaultAmount and TimerSecond.
        AdsConfig = json.DeserializeObject<AdsData>(adsDataJson);
    }

    public bool IsRewardedVideoAvailable()
    {
        return GameManager.Instance.PlayerManager.CanViewAds() && Advertisement.IsReady("rewardedVideo");
    }

    public void ShowRewardedVideo(Action<ShowResult> onFinish)
    {
        // If any check fails, nothing is shown, no event is sent and onFinish is never called.
        if (IsRewardedVideoAvailable() && GameManager.Instance.NetworkChecker.IsNetworkAvailable())
        {

            var options = new ShowOptions { resultCallback = onFinish };
            Advertisement.Show("rewardedVideo", options);
            AnalyticsHelper.SendEvent("ad_started");
        }
    }
}
