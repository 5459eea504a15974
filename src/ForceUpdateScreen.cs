/*
 * Screen that opens the store page and retries the internet connection whenever the application
 * gains or loses focus.
 */
using UnityEngine;

public class ForceUpdateScreen : AbstractScreen {

    public void GoToStore() {
        Application.OpenURL("market://details?id=com.syvetia.multi.spiral.jump.watch.online");
    }

    private void OnApplicationFocus(bool hasFocus) {
        GameManager.Instance.TryReconnectToInternet();
    }
}
