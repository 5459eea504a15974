/*
 * Turns touch input into callbacks on the assigned SceneController. Each frame, the first touch's
 * horizontal movement becomes a rotation amount. When the touch lifts, the drag is checked for a
 * vertical swipe, a drag stop is sent, and the tap is checked for a double tap. The sensitivity
 * setting scales the rotation factors from the values captured in Start.
 */
using System;
using UnityEngine;

public class InputController : MonoBehaviour
{
    /// <summary>
    /// Time of the last lift, compared against the next lift to detect double taps.
    /// </summary>
    private float _clicktime;
    private Vector2 _startDragPos;

    public SceneController SceneController;

    /// <summary>
    /// Clickdelay is the longest gap, in seconds, between two lifts that still counts as a double
    /// tap. SwipeDistance is the vertical screen distance, in pixels, that a drag must cover to
    /// count as a swipe.
    /// </summary>
    public float Clickdelay = 0.5f;
    public float DragAngleMultiplier = 10;
    public float TouchAngleMultiplier = 0.5f;
    public float ArrowControlAngle = 10;
    public float SwipeDistance = 200;

    /// <summary>
    /// Inspector values saved in Start, so each sensitivity change scales from them instead of
    /// compounding.
    /// </summary>
    private float _originalDragAngleMultiplier;
    private float _originalTouchAngleMultiplier;
    private float _originalArrowControlAngle;

    void Start()
    {
        _originalDragAngleMultiplier = DragAngleMultiplier;
        _originalTouchAngleMultiplier = TouchAngleMultiplier;
        _originalArrowControlAngle = ArrowControlAngle;
    }

    /// <summary>
    /// Must run after Start because it reads the saved values. With Fast, the defaults become 20, 1
    /// and 20; with Slow, they become 5, 0.25 and 5.
    /// </summary>
    public void UpdateSensitivity()
    {
        float multiplier;
        switch (GameManager.Instance.ConfigManager.Settings.Sensitivity)
        {
            case MouseSensitivity.Slow : 
                multiplier = 0.5f;
                break;
            case MouseSensitivity.Normal : 
                multiplier = 1f;
                break;
            case MouseSensitivity.Fast : 
                multiplier = 2f;
                break;
            // Any setting other than the three listed throws.
            default: throw new ArgumentOutOfRangeException();
        }
        
        DragAngleMultiplier = _originalDragAngleMultiplier * multiplier;
        TouchAngleMultiplier = _originalTouchAngleMultiplier * multiplier;
        ArrowControlAngle = _originalArrowControlAngle * multiplier;
    }

    public void OnGameStart()
    {
        UpdateSensitivity();
    }

    void Update()
    {
        HandleGameInput();
    }

    private void HandleGameInput()
    {
        HandleMobileInput();
    }

    private void HandlePCInput()
    {
        if (Input.GetMouseButtonDown(0))
        {
            OnDragStart(Input.mousePosition);
        }
        
        if (Input.GetMouseButton(0))
        {
            float dx = Input.GetAxis("Mouse X") * DragAngleMultiplier;
            SceneController.OnDragX(dx);
        }

        if (Input.GetMouseButtonUp(0))
        {
            OnDragEnd(Input.mousePosition);
            Click();
        }
    }

    private void HandleMobileInput()
    {
        if (Input.touchCount > 0)
        {
            // Only the first touch is read; any others are ignored.
            var touch = Input.touches[0];
            // Sent every frame a touch exists, including its first and last frames. For example, a
            // 40 px move with the 0.5 factor passes 20, which the main screen applies as -20
            // degrees about the up axis.
            var dx = touch.deltaPosition.x * TouchAngleMultiplier;
            SceneController.OnDragX(dx);

            switch (touch.phase)
            {
                case TouchPhase.Began:
                    OnDragStart(touch.position);
                    break;
                case TouchPhase.Ended:
                    OnDragEnd(touch.position);
                    Click();
                    break;
            }
        }
    }
    
    private void OnDragStart(Vector2 pos)
    {
        _startDragPos = pos;
    }
    
    private void OnDragEnd(Vector2 pos)
    {
        // Screen y grows upward, so a start-minus-end distance of at least SwipeDistance means the
        // finger moved down. A drag from 800 to 550 is 250, which is a swipe down with the default
        // of 200.
        if (_startDragPos.y - pos.y >= SwipeDistance)
        {
            SceneController.OnSwipeDown();
        }
        else if (pos.y - _startDragPos.y >= SwipeDistance)
        {
            SceneController.OnSwipeUp();
        }
        
        // A drag stop is sent after every lift, whether or not it was a swipe.
        SceneController.OnDragStop();
    }

    void Click()
    {
        // Two lifts 0.3 s apart fall within the 0.5 s default and fire OnDoubleClick. Otherwise this
        // lift's time is stored, so a third quick lift starts a new pair.
        if (Time.time - _clicktime < Clickdelay)
        {
            _clicktime = 0;
            
            SceneController.OnDoubleClick();
        }
        else
        {
            _clicktime = Time.time;
        }
    }
}
