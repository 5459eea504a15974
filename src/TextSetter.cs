/*
 * Writes one text into every label it holds, such as a caption and its shadow.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextSetter : MonoBehaviour
{
    public Text[] Texts;

    public void SetText(string text)
    {
        foreach (var label in Texts)
        {
            label.text = text;
        }
    }
}
