/*
 * Shows a countdown number on the connection screen. Show sets the first number and activates the
 * object. UpdateTimer stores the next number, sets the animator's Count flag and plays a tick
 * sound. OnChangeNumber then writes the stored number into the text, so it shows whatever value
 * the last UpdateTimer call gave.
 */
using UnityEngine;

public class ConnectionScreenTimerCounter : MonoBehaviour
{
    public Animator Animator;
    public TextSetter TimerText;

    private int _newValue;

    public void Show(int timeSeconds)
    {
        TimerText.SetText(timeSeconds.ToString());
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        Animator.SetBool("Hide", true);
    }

    public void OnChangeNumber()
    {
        TimerText.SetText(_newValue.ToString());
    }

    public void UpdateTimer(int timeSeconds)
    {
        _newValue = timeSeconds;
        Animator.SetBool("Count", true);
        GameManager.Instance.AudioManager.PlayTimerTick();
    }
}
