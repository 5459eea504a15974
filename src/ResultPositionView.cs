/*
 * One row of the results panel for a fixed place: the nickname and the result, in the font and
 * colour that the panel picks for the local player or the others.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultPositionView : MonoBehaviour
{
    public int Position;
    public Text NicknameText;
    public Text ResultText;

    public void Show(string nickname, string result, bool isMine, Font font, Color color)
    {
        NicknameText.text = nickname;
        NicknameText.font = font;
        NicknameText.color = color;
        ResultText.text = result;
        ResultText.font = font;
        ResultText.color = color;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
