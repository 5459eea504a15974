/*
 * Sends analytics for sessions and finished levels. Start initializes GameAnalytics and the
 * Facebook SDK and reads the device id. Each focus gain marks when a session starts. Each focus
 * loss reports the time since then, plus the counts of Training and QuickPlay games that
 * OnGameStart added, and resets those counts. OnLevelFinish sends four events for each finished
 * level.
 */
using System;
using UnityEngine;
using Facebook.Unity;
using PlayFab;

public class AnalyticsManager : MonoBehaviour
{
	private int _quickPlayCount;
	private int _trainingCount;
	/// <summary>
	/// Holds Time.time at the last focus gain, so session_time is measured from that point.
	/// </summary>
	private float _sessionEndTime;
	private string _playerId;
	
	private void Start ()
	{
		print("AnalyticsManager start");

		GameAnalyticsSDK.GameAnalytics.Initialize();
		if (!FB.IsInitialized) {
			// Initialize the Facebook SDK
			FB.Init(InitCallback, OnHideUnity);
		} else {
			// Already initialized, signal an app activation App Event
			FB.ActivateApp();
		}

		_playerId = PlayFabSettings.DeviceUniqueIdentifier;
	}

	private void InitCallback ()
	{
		if (FB.IsInitialized) {
			// Signal an app activation App Event
			FB.ActivateApp();
		} else {
			Debug.Log("Failed to Initialize the Facebook SDK");
		}
	}

	/// <summary>
	/// The Facebook SDK calls this when its UI hides or reveals the game; a timeScale of 0 freezes
	/// time-scaled updates until the game is shown again.
	/// </summary>
	private void OnHideUnity (bool isGameShown)
	{
		if (!isGameShown) {
			// Pause the game - we will need to hide
			Time.timeScale = 0;
		} else {
			// Resume the game - we're getting focus again
			Time.timeScale = 1;
		}
	}

	private void OnApplicationFocus(bool hasFocus)
	{
		print("OnApplicationFocus: " + hasFocus);

		if(!hasFocus)
		{
			AnalyticsHelper.SendEvent("session_end", "player_id", _playerId, "session_time", Time.time - _sessionEndTime);
			AnalyticsHelper.SendEvent("session_end_played", "quickplay_count", _quickPlayCount, "training_count", _trainingCount);
			// Resetting here makes the next session's counts start from zero.
			_trainingCount = _quickPlayCount = 0;
		}
		else
		{
			_sessionEndTime = Time.time;
		}
	}

	public void OnGameStart(GameData gameData)
	{
		switch (gameData.GameMode)
		{
			case GameMode.Training:
				++_trainingCount;
				break;
			case GameMode.QuickPlay:
				++_quickPlayCount;
				break;
			case GameMode.Competition:
				break;
			default:
				// Any GameMode other than the three handled throws, so a new mode needs its own
				// case here.
				throw new ArgumentOutOfRangeException();
		}
	}

	public void OnLevelFinish(int playerPosition, GameData gameData)
	{
		AnalyticsHelper.SendEvent("level_finished", "mode", gameData.GameMode.ToString(), "place", playerPosition.ToString());
		AnalyticsHelper.SendEvent("level_finished_reward", "place", playerPosition.ToString(), "coins_count", gameData.CollectedCoins.ToString());
		AnalyticsHelper.SendEvent("level_finished_ultimate", "ultimate_type", gameData.MyBall.BallData.Ultimate.ToString(), "ultimate_count", gameData.UltimateCount.ToString());
		// Joins the sector counts into one string, for example "destr-3 portal-1 glue-0 neutr-5
		// stone-2".
		AnalyticsHelper.SendEvent("level_finished_sectors", "place", playerPosition.ToString(), "sectors", "destr-" + gameData.DestroyableCount + " portal-" + gameData.PortalCount + " glue-" + gameData.GlueCount + " neutr-" + gameData.NeutralCount + " stone-" + gameData.StoneCount);
	}
}
