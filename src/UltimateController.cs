/*
 * Runs the special-ability button. The button is disabled at game start and after each use, and
 * OnUltimateReady enables it with a sound. Activate forwards a use to the simulator for the target
 * player's ball only while the ability is ready. The ready animation starts after a configurable
 * delay.
 */
using UnityEngine;
using UnityEngine.UI;

public class UltimateController : MonoBehaviour
{
    #pragma warning disable 0649
    public Button UltimateButton;
    [SerializeField] public Animator UltimateButtonAnimator;
    #pragma warning restore 0649

    public float ViewDelayBeforeUltimateReady = 1f;

    private Simulator _simulator;
    private PlayerController _targetPlayer;
    private bool _isUltimateReady;

    public void OnGameStart(Simulator simulator, PlayerController targetPlayer)
    {
        _simulator = simulator;
        _targetPlayer = targetPlayer;
        // Resets to the not-ready state, so the button stays locked until the first ready call.
        // The simulator and player must be set here before Activate can work.
        OnUltimateUsed();
    }
    
    public void Activate()
    {
        // Taps made while the ability is not ready are ignored.
        if (_isUltimateReady)
        {
            _simulator.ActivateUltimate(_targetPlayer.BallId);
            
            OnUltimateUsed();
            GameManager.Instance.AudioManager.PlayUltimateActivation();
        }
    }

    public void OnUltimateReady()
    {
        _isUltimateReady = true;
        UltimateButton.interactable = true;
        GameManager.Instance.AudioManager.PlayUltimateReady();
        
        // With the default value, the ready animation starts 1 s after the button becomes usable.
        LeanTween.delayedCall(UltimateButton.gameObject, ViewDelayBeforeUltimateReady, StartUltimateReadyAnimation);
    }

    private void StartUltimateReadyAnimation()
    {
        UltimateButtonAnimator.SetBool("Activate", true);
    }

    private void StopUltimateReadyAnimation()
    {
        UltimateButtonAnimator.SetBool("Deactivate", true);
    }

    private void OnUltimateUsed()
    {
        LeanTween.cancel(UltimateButton.gameObject);
        _isUltimateReady = false;
        UltimateButton.interactable = false;
        StopUltimateReadyAnimation();
    }
}
