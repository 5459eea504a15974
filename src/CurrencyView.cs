/*
 * Displays one currency's icon and amount, shows or hides itself, and shakes using a LeanTween
 * tween whose id is stored so each new shake cancels the previous one.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrencyView : MonoBehaviour {
    public CurrencyType CurrencyType;

    public Image Icon;
    public UnityEngine.UI.Text Amount;

    /// <summary>
    /// Id of the latest shake tween; -1 until the first shake starts.
    /// </summary>
    private int _shakeAnimation = -1;

    /// <summary>
    /// The panel's place before a shake; a shake that cuts a running one starts from here.
    /// </summary>
    private Vector3 _restPosition;

    public void Show() {
        gameObject.SetActive(true);
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    public void PlayNoEnoughCurrencyAnimation() {
        if (LeanTween.isTweening(gameObject)) {
            transform.localPosition = _restPosition;
        }
        else {
            _restPosition = transform.localPosition;
        }
        LeanTween.cancel(_shakeAnimation);
        // Offsets the panel 10 units right and up over 0.1 seconds, ping-ponging twice.
        _shakeAnimation = LeanTween.moveLocal(gameObject, new Vector3(transform.localPosition.x + 10, transform.localPosition.y + 10, transform.localPosition.z), 0.1f).setLoopPingPong(2).id;
    }

    public virtual void SetData(Sprite icon, int amount) {
        Icon.sprite = icon;
        UpdateAmount(amount);
    }

    public virtual void UpdateAmount(int amount) {
        Amount.text = amount.ToString();
    }
}
