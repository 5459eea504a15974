/*
 * Keeps the main menu's current screen state. Awake publishes this object as Instance, and
 * UpdateState records the new state and forwards it to the top panel.
 */
using UnityEngine;

public class MainSceneUIController : MonoBehaviour
{
	public static MainSceneUIController Instance;

	public MainSceneUIState CurrentState;

	public MainMenuTopPanel MainMenuTopPanel;

	[Header("Screens")]
	public StartScreen StartScreen;
	public HeroScreen HeroScreen;
	public CustomizationScreen CustomizationScreen;
	public SettingsScreen SettingsScreen;
	
	private void Awake()
	{
		Instance = this;
	}

	public void UpdateState(MainSceneUIState newState)
	{
		CurrentState = newState;
		MainMenuTopPanel.UpdateState(newState);
	}
	/// <summary>
	/// MainMenuTopPanel throws on any value it lacks a case for, so a new state needs a case there.
	/// </summary>
	public enum MainSceneUIState
	{
		StartScreen,
		HeroScreen,
		CustomizationScreen,
		SettingsScreen,
		RewardScreen
	}
}
