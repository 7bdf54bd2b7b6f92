using UnityEngine;

namespace GameCore
{
    public delegate void CallBack();

    public enum DialogStyle
    {
        DS_ConfirmOnly,
        DS_ConfirmCancel
    }

    /// <summary>
    /// A page or control of the UI. UIHandler activates shown pages and refreshes them.
    /// </summary>
    public class View : MonoBehaviour
    {
        public virtual bool FullScreen
        {
            get { return true; }
        }

        public virtual void RefreshView()
        {
        }
    }

    public class ControlInfo
    {
        public View view;
    }
}
