/*
 * Colors an indicator image green for the enabled state and red for the disabled state.
 */
using PlayFab;
using UnityEngine;
using UnityEngine.UI;

public class NetworkStatusView : MonoBehaviour
{
    public Image Image;

    public void SetEnabled()
    {
        Image.color = Color.green;
    }

    public void SetDisabled()
    {
        Image.color = Color.red;
    }
}
