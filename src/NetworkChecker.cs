/*
 * Watches the device's reachability once StartCheck is called: losing the network tells the
 * GameManager, and the scene's status view shows the current state.
 */
using UnityEngine;

public class NetworkChecker : MonoBehaviour
{
    private bool _checking;
    private bool _available;

    public void StartCheck()
    {
        _checking = true;
        _available = IsNetworkAvailable();
        UpdateStatusView();
    }

    public bool IsNetworkAvailable()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    private void Update()
    {
        if (!_checking)
        {
            return;
        }

        var available = IsNetworkAvailable();
        if (available == _available)
        {
            return;
        }

        _available = available;
        UpdateStatusView();
        if (!available)
        {
            GameManager.Instance.OnNoInternet();
        }
    }

    private void UpdateStatusView()
    {
        var view = FindObjectOfType<NetworkStatusView>();
        if (view == null)
        {
            return;
        }

        if (_available)
        {
            view.SetEnabled();
        }
        else
        {
            view.SetDisabled();
        }
    }
}
