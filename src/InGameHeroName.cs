/*
 * Writes a nickname into a UI Text label, or hides the label's object.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameHeroName : MonoBehaviour {
    public Text Text;

    public void SetText(string nickname) {
        Text.text = nickname;
    }

    public void Hide() {
        // Deactivates this whole GameObject and its children, not only the Text.
        gameObject.SetActive(false);
    }
}
