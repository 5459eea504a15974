/*
 * Moves the camera vertically after the tracked ball and orbits it around a level axis, driven by
 * simulator notifications and calls from the scene. Two flags choose what LateUpdate follows: the
 * player's simulated Y or the physical body's transform. When both are on, the body wins because
 * it is applied last. Finishing and final-floor transitions tween the Y offset, pitch and field of
 * view with LeanTween, and all tweens are cancelled on destroy. Notify and LateUpdate read
 * _targetPlayer, so OnGameStart must have set it first.
 */
using EZCameraShake;
using UnityEngine;
using Utils;

public class MainCameraController : MonoBehaviour, INoticeListener<SimulatorEvent>
{
    public float DistanceToLevelAxis;
    public Transform LevelAxis;

    [Header("Finishing state")] public float FinishingXAngle;

    /// <summary>
    /// Added to every followed Y; OnFinishing changes it for good, not just for the duration of a
    /// tween.
    /// </summary>
    public float YOffset = 3;
    public float GameFov = 55;
    public float FinishingYOffset = -1.5f;

    [Header("Final state")] public float AdditionalFinalYOffset = -1.5f;

    public float FinalFov = 30;
    public float FinalXAngle = 13.2f;

    [Header("Shake")] public float ShakeMagnitude = 3;

    public float ShakeRoughness = 4;
    public float ShakeFadeInTime = 0.1f;
    public float ShakeFadeOutTime = 0.5f;

    /// <summary>
    /// Follow player while game process
    /// </summary>
    private PlayerController _targetPlayer;

    private bool _followTarget = false;

    /// <summary>
    /// Follow player body while waiting end of player floors
    /// </summary>
    private PlayerBody _targetBody;

    private bool _followBody = false;

    public Camera Camera;

    /// <summary>
    /// Snaps to the target once; continuous following starts with the StartGame notification.
    /// </summary>
    public void OnGameStart(PlayerController targetPlayer)
    {
        _targetPlayer = targetPlayer;
        SyncPosWithTarget();
        _followBody = false;
    }

    private void SmoothChangeFov(float toFov, float duration)
    {
        LeanTween.value(gameObject, Camera.fieldOfView, toFov, duration)
            .setEase(LeanTweenType.easeOutQuart)
            .setOnUpdate((float fov) => { Camera.fieldOfView = fov; });
    }

    public void BeforeGameStart(PlayerController targetPlayer)
    {
        _targetBody = targetPlayer.Body;
        _followBody = true;
        // Zooms to GameFov and orbits from angle 0 to the ball's angle while the camera follows
        // the body.
        SmoothChangeFov(GameFov, 0.8f);
        SmoothUpdateAngle(targetPlayer.BallData.Angle);
    }

    public void OnFinishing(float animTime)
    {
        var startRotation = transform.rotation.eulerAngles;
        var startYOffset = YOffset;

        // Progress runs from 0 to 1 and drives linear blends. Example: YOffset 3 with
        // FinishingYOffset -1.5 at progress 0.5 gives 2.25. Pitch moves toward FinishingXAngle,
        // while yaw and roll are reread each frame so a concurrent orbit is kept.
        LeanTween.value(gameObject, 0f, 1f, animTime).setOnUpdate(progress =>
        {
            YOffset = startYOffset + FinishingYOffset * progress;
            var curRotation = transform.rotation.eulerAngles;
            var newRotation = new Vector3(startRotation.x + progress * (FinishingXAngle - startRotation.x),
                curRotation.y, curRotation.z);
            transform.rotation = Quaternion.Euler(newRotation);
        });
    }

    public void OnFinalFloor(Transform pos, float animTime)
    {
        // Body following stops so the tween alone drives the height; the target's Y is reread each
        // frame and YOffset is still added by SetPos.
        _followBody = false;
        SmoothChangeFov(FinalFov, animTime);
        var startRotation = transform.rotation.eulerAngles;

        LeanTween.value(gameObject, 0f, 1f, animTime).setOnUpdate(progress =>
            {
                SetPos(pos.position.y + AdditionalFinalYOffset * progress);
                var curRotation = transform.rotation.eulerAngles;
                var newRotation = new Vector3(startRotation.x + progress * (FinalXAngle - startRotation.x),
                    curRotation.y, curRotation.z);
                transform.rotation = Quaternion.Euler(newRotation);
            });
    }

    /// <summary>
    /// Runs after the frame's Update calls, so it reads positions already moved this frame.
    /// </summary>
    private void LateUpdate()
    {
        if (_followTarget)
        {
            SyncPosWithTarget();
        }

        if (_followBody)
        {
            SetPos(_targetBody.transform.position.y);
        }
    }

    private void SyncPosWithTarget()
    {
        SetPos(_targetPlayer.BallData.Y);
    }

    public void SetPos(float y)
    {
        var curPos = transform.position;
        transform.position = new Vector3(curPos.x, y + YOffset, curPos.z);
    }

    public void SmoothUpdateAngle(float toAngle)
    {
        // Always starts from 0, not from the current angle, and takes 1 second.
        LeanTween.value(gameObject, 0f, toAngle, 1f).setEase(LeanTweenType.easeInOutCubic).setOnUpdate(UpdateAngle);
    }

    public void UpdateAngle(float angle)
    {
        var direction = GameSceneController.AngleToDirection(angle);

        var levelAxisPos = LevelAxis.position;
        var cameraLevelPos = new Vector3(levelAxisPos.x, transform.position.y, levelAxisPos.z);
        // Places the camera DistanceToLevelAxis away from the axis along the direction, at its
        // current height.
        transform.position = cameraLevelPos + direction * DistanceToLevelAxis;

        var targetRotaion = Quaternion.LookRotation(-direction).eulerAngles;
        var currentRotaion = transform.rotation.eulerAngles;
        // Looks back toward the axis (-direction) for yaw only, keeps the current pitch and zeroes
        // roll.
        var newRotaion = new Vector3(currentRotaion.x, targetRotaion.y, 0);
        transform.rotation = Quaternion.Euler(newRotaion);
    }

    public void Notify(SimulatorEvent type, EventData data)
    {
        switch (type)
        {
            case SimulatorEvent.StartGame:
                _followTarget = true;
                break;

            case SimulatorEvent.FloorCompleted:
                if (IsTargetBall(data.Get<int>(0)))
                {
                    _followTarget = true;
                }

                break;

            case SimulatorEvent.FinishGame:
                _followTarget = false;
                break;

            case SimulatorEvent.OnSectorCollision:
                // A sector hit stops Y tracking; a Finish sector switches to following the body
                // instead.
                if (data.Get<int>(0) == _targetPlayer.BallData.Id)
                {
                    _followTarget = false;
                    if (data.Get<FloorSectorType>(2) == FloorSectorType.Finish)
                    {
                        _followBody = true;
                    }
                }

                break;

            case SimulatorEvent.EffectStart:
                if (IsTargetBall(data.Get<int>(0)))
                {
                    ProcessEffectStart(data.Get<EffectType>(1));
                }

                break;

            case SimulatorEvent.EffectEnd:
                if (IsTargetBall(data.Get<int>(0)))
                {
                    ProcessEffectEnd(data.Get<EffectType>(1));
                }

                break;
        }
    }

    private void ProcessEffectStart(EffectType effectType)
    {
        switch (effectType)
        {
            case EffectType.Portal:
                var data = _targetPlayer.BallData.GetEffectByType(effectType);
                // For a portal, tweens the camera to the ball's Y plus the offset over the
                // effect's time; SmoothTeleport turns following back on when it completes.
                SmoothTeleport(_targetPlayer.BallData.Y + YOffset, data.Time);
                break;
        }
    }

    private void ProcessEffectEnd(EffectType effectType)
    {
        switch (effectType)
        {
            case EffectType.Slow:
                // The camera shakes once when the slow effect ends.
                CameraShaker.Instance.ShakeOnce(ShakeMagnitude, ShakeRoughness, ShakeFadeInTime, ShakeFadeOutTime);
                break;
        }
    }

    private void SmoothTeleport(float toPosY, float time)
    {
        LeanTween.moveY(gameObject, toPosY, time).setOnComplete(() => { _followTarget = true; });
    }

    private bool IsTargetBall(int ballId)
    {
        return ballId == _targetPlayer.BallData.Id;
    }

    private void OnDestroy()
    {
        LeanTween.cancel(gameObject);
    }
}
