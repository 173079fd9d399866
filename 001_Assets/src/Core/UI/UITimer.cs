/*
 * Label that shows a countdown or count-up. The SetTimer overloads store the time and mark it
 * changed. CalcText then formats it at once and restarts the TimeProcess coroutine, but only while
 * the object is active in the hierarchy. Every timeGap seconds ProcessTimerText moves the time by
 * the whole number of gaps that passed in real time and reformats the label. A countdown stops at
 * 0 and calls the end callback, while StopTimer halts without calling it.
 */
using System;
using System.Collections;
using UnityEngine;

namespace ZENLANIX.UI
{
    public class UITimer : UILabel
    {
        public enum TimerDirection
        {
            TD_Up,
            TD_Down
        }

        public enum TimerFormat {
            TF_H_M_S,
            TF_M_S,
            TF_S,
            ShortTime,
            Auto
        }

        private float mTime;
        private float mTimeGap = 1.0f;
        private TimerDirection mTd = TimerDirection.TD_Down;
        private TimerFormat mTf;
        private bool mChanged;
        private bool mRunning = false;
        private float mLastUpdateTime;

        /// <summary>
        /// Called once when a countdown reaches zero, but not when StopTimer is used.
        /// </summary>
        private OnTimerEnd_ OnTimerEnd;

        public OnTimerEnd_ timeEndEvent
        {
            set
            {
                this.OnTimerEnd = value;
            }
        }
        public TimerDirection timerDirection {
            get
            {
                return this.mTd;
            }
            set
            {
                this.mTd = value;
                this.mChanged = true;
            }
        }

        public TimerFormat timerFormat {
            get
            {
                return this.mTf;
            }
            set
            {
                this.mTf = value;
                this.mChanged = true;
            }
        }

        /// <summary>
        /// The coroutine gets the gap when it starts, so a new value takes effect only at the next
        /// CalcText.
        /// </summary>
        public float timeGap {
            get
            {
                return this.mTimeGap;
            }

            set
            {
                this.mTimeGap = value;
            }
        }

        public void SetTimer(int time, TimerDirection td, TimerFormat tf)
        {
            this.mTime = time;
            this.mTf = tf;
            this.mTd = td;
            this.mChanged = true;
            CalcText();
        }

        public void SetTimer(float time)
        {
            this.mTime = time;
            this.mChanged = true;
            CalcText();
        }

        public void SetTimer(float time, TimerFormat tf)
        {
            this.mTime = time;
            this.mTf = tf;
            this.mChanged = true;
            CalcText();
        }

        public void SetTimer(float time, TimerDirection td)
        {
            this.mTime = time;
            this.mTd = td;
            this.mChanged = true;
            CalcText();
        }

        private void CalcText()
        {
            // On an inactive object nothing is shown or started, since Unity cannot start a
            // coroutine there. An already running coroutine is stopped by name first, otherwise
            // two would each move the time.
            if (this.mChanged && this.gameObject.activeInHierarchy)
            {
                FormatString((int)mTime);
                if (this.mRunning)
                {
                    StopCoroutine("TimeProcess");
                }
                this.mRunning = true;
                // Sets the baseline that the first tick measures elapsed real time from.
                this.mLastUpdateTime = Time.realtimeSinceStartup;
                StartCoroutine("TimeProcess", this.mTimeGap);
            }
        }

        public void StopTimer() {
            if (mRunning) {
                StopCoroutine("TimeProcess");
                mRunning = false;
            }
        }

        public void SetTimerText(int time) {
            FormatString(time);
        }

        private void FormatString(int tm)
        {
            string t = String.Empty;
            switch (mTf)
            {
                case TimerFormat.TF_H_M_S:
                    // For tm=3725: s=5, m=(3720/60)%60=2, h=1, which gives "1:02:05".
                    int s = tm % 60;
                    int m = ((tm - s) / 60) % 60;
                    int h = ((tm - s) / 60) / 60;
                    if (tm < 60)
                    {
                        t = String.Format("0:0:{0:d2}", s);
                    }
                    else if (mTime > 60 && mTime < 3600)
                    {
                        t = String.Format("0:{0:d2}:{1:d2}", m, s);
                    }
                    else
                    {
                        t = String.Format("{0}:{1:d2}:{2:d2}", h, m, s);
                    }
                    break;
                case TimerFormat.TF_M_S:
                    int _s = tm % 60;
                    int _m = ((tm - _s) / 60) % 60;
                    if (tm < 60)
                    {
                        t = String.Format("0:{0:d2}", _s);
                    }
                    else if (mTime > 60 && mTime < 3600)
                    {
                        t = String.Format("{0:d2}:{1:d2}", _m, _s);
                    }
                    else
                    {
                        t = String.Format("{0:d2}:{1:d2}", _m, _s);
                    }
                    break;

                case TimerFormat.TF_S:
                    t = String.Format("{0}", tm);
                    break;
                case TimerFormat.ShortTime:
                    // 125 gives "2:05", and 3725 gives "1:02:05".
                    t = tm < 3600 ? String.Format("{0}:{1:d2}", tm / 60, tm % 60) : String.Format("{0}:{1:d2}:{2:d2}", tm / 3600, tm / 60 % 60, tm % 60);
                    break;
                case TimerFormat.Auto:
                    // 45 gives "45", 125 gives "02:05", and 3725 gives "1:02:05".
                    t = tm < 60 ? String.Format("{0}", tm) : tm < 3600 ? String.Format("{0:d2}:{1:d2}", tm / 60, tm % 60) : String.Format("{0}:{1:d2}:{2:d2}", tm / 3600, tm / 60 % 60, tm % 60);
                    break;
            }
            text = t;
        }

        private void ProcessTimerText() {
            // A baseline near zero is treated as unset and taken from now.
            if (mLastUpdateTime<0.0000001f) mLastUpdateTime = Time.realtimeSinceStartup;
            float timeElapsed = Time.realtimeSinceStartup - mLastUpdateTime;
            // Counts the whole gaps that passed, at least 1. With a gap of 1 and 3.4 s elapsed,
            // for example after a stall, the time moves by 3. The 0.4 s remainder is dropped
            // because the baseline resets to now.
            int t = (int)(timeElapsed / mTimeGap);
            if (t < 1) t = 1;
            mLastUpdateTime = Time.realtimeSinceStartup;

            if (mTd == TimerDirection.TD_Down) {
                mTime -= mTimeGap * t;
                if (mTime <= 0) {
                    mTime = 0;
                    mRunning = false;
                }
            } else {
                mTime += mTimeGap * t;
            }

            FormatString((int)mTime);
        }

        /// <summary>
        /// Waits, ticks, and repeats while running. When a tick clears mRunning because a countdown
        /// reached 0, it fires the callback and ends. StopTimer stops the coroutine directly, so
        /// the callback is skipped then.
        /// </summary>
        private IEnumerator TimeProcess(float sec) {

            while (mRunning)
            {
                yield return new WaitForSeconds(sec);
                ProcessTimerText();
                if (!mRunning)
                {
                    StopCoroutine("TimeProcess");
                    if (OnTimerEnd != null)
                    {
                        OnTimerEnd();
                    }
                    Debug.Log("call stop mTime is "+mTime);
                    yield break;
                }
            }
        }
    }
}
