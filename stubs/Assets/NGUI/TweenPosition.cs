// Replacement for NGUI's TweenPosition (the UI library and its renderer are not rebuilt): a
// position that slides between from and to over duration seconds of game time, then runs
// onFinished. ResetToOriginer is the game's own addition: back to from, no callbacks.
using System.Collections.Generic;
using UnityEngine;

public class TweenPosition : MonoBehaviour
{
    public struct Point
    {
        public float x;
        public float y;

        public Point(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }

    public Point from;
    public Point to;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    private float mFactor;
    private bool mForward = true;
    private bool mPlaying;

    public Point position
    {
        get { return new Point(from.x + (to.x - from.x) * mFactor, from.y + (to.y - from.y) * mFactor); }
    }

    public void Play(bool forward)
    {
        mForward = forward;
        mPlaying = true;
        enabled = true;
    }

    public void ResetToOriginer()
    {
        mFactor = 0f;
        mPlaying = false;
    }

    private void Update()
    {
        if (!mPlaying)
        {
            return;
        }
        float step = duration > 0f ? Time.deltaTime / duration : 1f;
        mFactor = System.Math.Min(1f, System.Math.Max(0f, mFactor + (mForward ? step : -step)));
        if (mFactor == (mForward ? 1f : 0f))
        {
            mPlaying = false;
            foreach (EventDelegate del in new List<EventDelegate>(onFinished))
            {
                del.Execute();
            }
        }
    }
}
