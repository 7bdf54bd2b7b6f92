// Stand-in for the Unity engine (not rebuilt): UnityEngine.Events, listeners called in the order added.
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private UnityAction listeners;

        public void AddListener(UnityAction call)
        {
            listeners += call;
        }

        public void RemoveListener(UnityAction call)
        {
            listeners -= call;
        }

        public void Invoke()
        {
            listeners?.Invoke();
        }
    }

    // Abstract in Unity; a plain class here, so it may be used as it is.
    public class UnityEvent<T0>
    {
        private UnityAction<T0> listeners;

        public void AddListener(UnityAction<T0> call)
        {
            listeners += call;
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            listeners -= call;
        }

        public void Invoke(T0 arg0)
        {
            listeners?.Invoke(arg0);
        }
    }
}
