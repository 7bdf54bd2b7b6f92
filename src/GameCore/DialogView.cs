using System;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// The dialog: a title, a text, a confirm button and, for DS_ConfirmCancel, a cancel button.
    /// A click hides it and hands "confirm" or "cancel" to the callback.
    /// </summary>
    public class DialogView : View
    {
        public UILabel title;
        public UILabel content;
        public GameObject cancelButton;

        private Action<string> callback;

        public void Show(DialogStyle style, string title, string content, Action<string> callback)
        {
            this.title.text = title;
            this.content.text = content;
            this.callback = callback;
            cancelButton.SetActive(style == DialogStyle.DS_ConfirmCancel);
            gameObject.SetActive(true);
            Debug.Log("[Dialog] " + style + ": " + (string.IsNullOrEmpty(title) ? string.Empty : title + ": ") + content);
        }

        public void OnConfirmClick()
        {
            Close("confirm");
        }

        public void OnCancelClick()
        {
            Close("cancel");
        }

        private void Close(string answer)
        {
            gameObject.SetActive(false);
            Action<string> answered = callback;
            callback = null;
            Debug.Log("[Dialog] " + answer);
            if (answered != null)
            {
                answered(answer);
            }
        }
    }
}
