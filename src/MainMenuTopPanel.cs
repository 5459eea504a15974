/*
 * Shows the coins panel on every main-menu screen except Settings, where it hides it, then passes
 * the state to the back button; an unhandled state throws before the back button is updated.
 */
using System;
using UnityEngine;

public class MainMenuTopPanel : MonoBehaviour
{
	public CurrencyView CoinsPanel;
	public BackButton BackButton;

	public void UpdateState(MainSceneUIController.MainSceneUIState newState)
	{
		switch (newState)
		{
			case MainSceneUIController.MainSceneUIState.StartScreen:
			case MainSceneUIController.MainSceneUIState.HeroScreen:
			case MainSceneUIController.MainSceneUIState.CustomizationScreen:
			case MainSceneUIController.MainSceneUIState.RewardScreen:
				CoinsPanel.Show();
				break;
			case MainSceneUIController.MainSceneUIState.SettingsScreen:
				CoinsPanel.Hide();
				break;
			default:
				throw new ArgumentOutOfRangeException("newState", newState, null);
		}

		BackButton.UpdateState(newState);
	}
}
