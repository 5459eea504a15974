/*
 * Drives the body Animator by setting a bool parameter named after the chosen state, using the
 * idle, jump and win animations a skin supplies in Setup. Every play call goes through
 * ForceSetState, which first cancels any pending win repeat.
 */
using UnityEngine;

public class PlayerAnimationController : MonoBehaviour
{
    public PlayerController PlayerController;

    private IdleAnimation Idle;
    private JumpAnimation[] Jump = new JumpAnimation[2];
    private WinAnimation Win;

    private AnimationState _currentAnim;
    private int _winId;

    public void Setup(PlayerSkin playerSkin)
    {
        Idle = playerSkin.IdleAnimation;
        Jump[1] = playerSkin.JumpAnimation;
        Win = playerSkin.WinAnimation;
    }

    private void ForceSetState(AnimationState state)
    {
        ForceSetState(state.ToString());
        // Assigned after the string overload, which resets it to Idle, so the enum state is what
        // stays recorded.
        _currentAnim = state;
    }

    private void ForceSetState(string state)
    {
        // A skin's idle, jump or win animation ends the Rocket state: Idle stands for them, as at the start.
        _currentAnim = AnimationState.Idle;
        LeanTween.cancel(_winId);
        _winId = -1;
        PlayerController.Body.Animator.SetBool(state, true);
    }

    public void PlayIdle()
    {
        ForceSetState(Idle.ToString());
    }

    public void PlayJump()
    {
        // Random.Range with ints excludes the upper bound, so index 0 or 1 is picked.
        PlayJump(Jump[Random.Range(0, Jump.Length)]);
    }

    public void PlayJump(JumpAnimation jumpAnimation)
    {
        ForceSetState(jumpAnimation.ToString());
    }

    public void PlayWin()
    {
        ForceSetState(Win.ToString());
        // Reschedules itself every 3 seconds. The new id is stored after ForceSetState cancelled
        // the old one, so the loop runs until another play call cancels it.
        _winId = LeanTween.delayedCall(gameObject, 3f, PlayWin).uniqueId;
    }

    public void PlayFly()
    {
        ForceSetState(AnimationState.Fly);
    }

    public void PlayRocket()
    {
        if (_currentAnim != AnimationState.Rocket)
        {
            ForceSetState(AnimationState.Rocket);
        }     
    }

    public void PlaySticky()
    {
        ForceSetState(AnimationState.Sticky);
    }

    public void PlayCannon()
    {
        ForceSetState(AnimationState.Cannon);
    }

    private enum AnimationState
    {
        Idle,
        Jump,
        Fly,
        Rocket,
        Sticky,
        Cannon
    }
}
