// Replacement for NGUI's UILabel (the UI library is not rebuilt): only the text that the game's
// pages set; showing and hiding uses Behaviour.enabled.
using UnityEngine;

public class UILabel : MonoBehaviour
{
    private string mText = string.Empty;

    public string text
    {
        get { return mText; }
        set { mText = value ?? string.Empty; }
    }
}
