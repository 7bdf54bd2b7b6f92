// Replacement for NGUI's EventDelegate (the UI library is not rebuilt): a callback kept in a
// list, such as TweenPosition.onFinished.
using System.Collections.Generic;

public class EventDelegate
{
    public delegate void Callback();

    private readonly Callback mCallback;

    public EventDelegate(Callback callback)
    {
        mCallback = callback;
    }

    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        EventDelegate del = new EventDelegate(callback);
        list.Clear();
        list.Add(del);
        return del;
    }

    public void Execute()
    {
        if (mCallback != null)
        {
            mCallback();
        }
    }
}
