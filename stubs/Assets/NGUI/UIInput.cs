// Replacement for NGUI's UIInput (the UI library is not rebuilt): the typed value and the hint
// shown while it is empty. The host types into it by setting value.
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public string defaultText = string.Empty;

    private string mValue = string.Empty;

    public string value
    {
        get { return mValue; }
        set { mValue = value ?? string.Empty; }
    }
}
