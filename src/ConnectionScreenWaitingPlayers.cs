/*
 * Shows how many players have joined by activating that many filler icons from a fixed row.
 */
using UnityEngine;

public class ConnectionScreenWaitingPlayers : MonoBehaviour
{
    public GameObject[] PlayerIconFillers;

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void UpdateAmount(int amount)
    {
        for (int i = 0; i < PlayerIconFillers.Length; i++)
        {
            // Fills from index 0: an amount of 2 with 4 icons activates icons 0 and 1; amounts
            // above the length fill all, and zero or less clears all.
            PlayerIconFillers[i].SetActive(i < amount);
        }
    }
}
