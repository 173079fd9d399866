/*
 * Tracks a counter that regenerates over time and shows it on an optional label, countdown timer
 * and progress bar. InitUI supplies the widgets and says whether a countdown may appear. InitData
 * records the stored value, the cap, the timestamp the stored value refers to and the seconds per
 * recovered unit. Every frame SetRealTimeData derives the live value and the seconds to the next
 * unit and pushes them to all widgets. Update then chooses whether the number label or the
 * countdown is visible, showing the number for 3 seconds after each start or gained unit.
 */
using UnityEngine;
using FC.DS;
using ZENLANIX;
using ZENLANIX.UI;

public class ABP : MonoBehaviour
{
    private UILabel commonLabel;     
    private UITimer countDownLabel;
    UIProgressBar progressBar;

    private int curValue;
    private int maxValue;
    private int recoverTime;
    private int recoverSpeed;

    private bool showRemainTime = false;
    private bool showCountDown;
    /// <summary>
    /// Real time at which the current 3-second number display began; InitData and the unit-gained
    /// branch in Update restart it.
    /// </summary>
    private float beginShowRemainTime = -1;

    private int curRealTimeValue = -1;
    private int countDownTime = -1;

    public void InitUI(UILabel common, UITimer countDown, UIProgressBar progress, bool show)
    {
        commonLabel = common;
        countDownLabel = countDown;
        progressBar = progress;
        showCountDown = show;
    }

    public void InitData(int cur, int max, int recover, int speed)
    {
        curValue = cur;
        maxValue = max;
        recoverTime = recover;
        recoverSpeed = speed;

        //display the abp numbers for 3 seconds, then switch to count down
        beginShowRemainTime = UnityEngine.Time.realtimeSinceStartup;
        showRemainTime = false;

        SetRealTimeData();
    }

    void updateCountDownTimeShow()
    {
        // Once 3 seconds have passed, the flag stays true until Update or InitData clears it.
        float stayTime = 3;
        if (!showRemainTime)
        {
            float timeFromBegin = UnityEngine.Time.realtimeSinceStartup - beginShowRemainTime;
            if (timeFromBegin >= stayTime)
            {
                showRemainTime = true;
            }
        }
    }

    void updateUI()
    {     
        string abpStr = curRealTimeValue.ToString() + '/' + maxValue.ToString();

        if(commonLabel != null)
        {
            commonLabel.SetData(abpStr);
        }

        if (countDownLabel != null)
        {
            countDownLabel.SetTimerText(countDownTime);
        }

        if(progressBar != null)
        {
            progressBar.SetProgress((float)curRealTimeValue / (float)maxValue);
        }
    }

    void Update()
    {
        SetRealTimeData();

        // While GameStateFTE.IsInFte is set, the countdown is forced hidden and label switching is
        // skipped.
        if (GameStateFTE.IsInFte)
        {
            if (countDownLabel != null)
            {
                countDownLabel.gameObject.SetActive(false);
            }
            return;
        }

        if(!showCountDown)
        {
            return;
        }

        if (curRealTimeValue < maxValue)
        {
            updateCountDownTimeShow();

            if (showRemainTime)
            {
                // countDownTime equals recoverSpeed exactly when the elapsed time is a whole
                // multiple of recoverSpeed, that is, on the tick a unit was just gained; the
                // 3-second number display restarts then.
                if (countDownTime == recoverSpeed)
                {
                    beginShowRemainTime = UnityEngine.Time.realtimeSinceStartup;
                    showRemainTime = false;

                    if (countDownLabel != null)
                    {
                        countDownLabel.gameObject.SetActive(false);
                    }
                    commonLabel.gameObject.SetActive(true);
                }
                else
                {
                    if (countDownLabel != null)
                    {
                        countDownLabel.gameObject.SetActive(true);
                    }
                    commonLabel.gameObject.SetActive(false);
                }
            }
            else
            {
                if(countDownLabel != null)
                {
                    countDownLabel.gameObject.SetActive(false);
                }
                commonLabel.gameObject.SetActive(true);
            }
        }
        else
        {
            if (countDownLabel != null)
            {
                countDownLabel.gameObject.SetActive(false);
            }
            commonLabel.gameObject.SetActive(true);
            // beginShowRemainTime is not restarted here, so when the value later drops below the
            // cap the 3-second window has usually already passed and the countdown can appear on
            // the next frame.
            showRemainTime = false;
        }
    }

    private void SetRealTimeData()
    {
        if (GameStateFTE.IsInFte)
        {
            // Recovery is ignored here and the stored value is used as is, though the countdown
            // below is still computed.
            curRealTimeValue = curValue;
        }
        else
        {
            // Integer division gives whole units gained since recoverTime. Example: cur 5,
            // recoverTime 100, speed 60, now 250 gives 5 + 150/60 = 7, then clamped to
            // 0..maxValue.
            curRealTimeValue = curValue + (ZENLANIX.Time.Now - recoverTime) / recoverSpeed;
            curRealTimeValue = Mathf.Clamp(curRealTimeValue, 0, maxValue);
        }

        // Seconds left to the next unit. In the same example, 60 - 150 % 60 = 30.
        countDownTime = recoverSpeed - (ZENLANIX.Time.Now - recoverTime) % recoverSpeed;
        updateUI();
    }
}
