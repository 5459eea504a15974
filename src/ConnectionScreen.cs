/*
 * Runs a matchmaking screen: ShowGameMode fills two name labels and activates the screen, and
 * StartTimer seeds a countdown. Update then decrements it each frame and pushes whole seconds to
 * the timer display. Hide starts the "Hide" animation and hides the timer.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConnectionScreen : AbstractScreen
{
    public Animator ConnectionScreenAnimator;
    public Animator GameModeNameAnimator;
    public TextSetter GameModeNameTop;
    public TextSetter GameModeNameBottom;
    public ConnectionScreenWaitingPlayers WaitingPlayers;
    public ConnectionScreenTimerCounter Timer;
    public Button CancelButton;

    public void ShowGameMode(string namePart1, string namePart2)
    {
        GameModeNameTop.SetText(namePart1);
        GameModeNameBottom.SetText(namePart2);
        Show();
    }

    public override void Show()
    {
        gameObject.SetActive(true);
    }

    public override void Hide()
    {
        ConnectionScreenAnimator.SetBool("Hide", true);
        HideTimer();
    }

    public void ShowWaitingPlayers()
    {
        WaitingPlayers.Show();
    }

    public void HideWaitingPlayers()
    {
        WaitingPlayers.Hide();
    }

    public void HideTimer()
    {
        Timer.Hide();
    }

    public void ShowTimer(int time)
    {
        Timer.Show(time);
        // Showing the timer also starts hiding the game mode name, so the two are not shown
        // together.
        GameModeNameAnimator.SetBool("Hide", true);
    }

    public void ShowCancelButton()
    {
        CancelButton.gameObject.SetActive(true);
    }

    public void HideCancelButton()
    {
        CancelButton.gameObject.SetActive(false);
    }

    public void UpdatePlayersAmount(int players, int maxPlayers)
    {
        WaitingPlayers.UpdateAmount(players);
    }

    public void UpdateTimer(int time)
    {
        Timer.UpdateTimer(time);
    }

    /// <summary>
    /// Seconds left in the countdown; Update does nothing while it is zero or below.
    /// </summary>
    private float _timer;

    public void StartTimer(float time)
    {
        _timer = time;
        ShowTimer(Mathf.CeilToInt(_timer));
    }

    private void Update()
    {
        if (_timer > 0)
        {
            int previousTimer = Mathf.CeilToInt(_timer);
            _timer -= Time.deltaTime;
            // Clamp so the last ceiling is 0 rather than negative.
            if (_timer < 0)
            {
                _timer = 0;
            }
            int currentTimer = Mathf.CeilToInt(_timer);
            // Example: starting at 3.0 shows 3; at 2.98 the ceiling drops to 2 and the display
            // updates. Reaching 0 sends nothing, so 1 stays shown.
            if (currentTimer < previousTimer && currentTimer > 0)
            {
                UpdateTimer(currentTimer);
            }
        }
    }
}
