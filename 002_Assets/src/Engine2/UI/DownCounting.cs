using System;
using System.Text;
using ZENLANIX.UI;
using ZENLANIX;

/// <summary>
/// Counts timeSecs down by one per elapsed second of frame time, and raises updateHandler on each
/// step and whenever timeSecs is set.
/// </summary>
public class DownCounting : UnityEngine.MonoBehaviour
{
    private float   mDelta;
    private int     mTS;

    public event EventHandler<SimpleEventArgs> updateHandler;
	
	// Use this for initialization
	void Awake ()
    {
        mDelta = 0;
        mTS = 0;
	}
	
	// Update is called once per frame
	void Update ()
    {
        if(mTS > 0)
        {
            mDelta += UnityEngine.Time.deltaTime;
            // Subtracting one instead of resetting keeps the leftover fraction. For example, 1.03
            // becomes 0.03, so the next second ends that much sooner.
            if(mDelta > 1)
            {
                --mTS;
                --mDelta;
                OnBeat();
            }
        }
    }// Update()

    public int timeSecs
    {
        get { return mTS; }
        // Negative values clamp to zero. The partial second is dropped, so the next beat comes a
        // full second later.
        set { mTS = value > 0 ? value : 0; mDelta = 0; OnBeat(); }
    }

	/// <summary>
	/// Gets the Format-Timer.
	/// </summary>
	/// <returns>The format timer.</returns>
    public string GetFormatTimer()
    {
        return ts2HMS(mTS);
    }

	/// <summary>
	/// Get high-accuracy format string with day.
	/// </summary>
	/// <returns>The format timer with day.</returns>
	public string GetFormatTimerWithDay()
	{
		return FormatDowncount(mTS, true);
	}

    private void OnBeat()
    {
        if(updateHandler != null)
        {
            updateHandler(this, new SimpleEventArgs(mTS));
        }
    }

    /// <summary>
    /// Hours are taken modulo 24. For example, 3725 gives "1:02:05" and 90000 gives "1:00:00".
    /// </summary>
    public static string ts2HMS(long ts)
    {
        long h = (ts / 3600) % 24;
        ts = ts % 3600;
        long m = ts / 60;
        long s = ts % 60;
        return string.Format("{0}:{1:00}:{2:00}", h, m, s);
    }

	/// <summary>
	/// Converts to formatted downcount text.
	/// </summary>
	/// <returns>The formatted downcount.</returns>
	/// <param name="dc">Downcount</param>
    public static string FormatDowncount(int dc, bool withSeconds = false)
    {
		// 90061 seconds gives 1 day with "01", "01" and "01". The day suffix comes from the
		// localized string.
		string dd = dc / (24 * 3600) + StringUtil.GetString("arena.listitem.downcount.day");
		string hh = _getFormatTimeString((dc / 3600) % 24);
		string mm = _getFormatTimeString((dc / 60) % 60);
		string ss = _getFormatTimeString(dc % 60);

        if ( withSeconds == true )
        {
            return dd + " " + hh + ":" + mm + ":" + ss;
        }
        
		return dd + " " + hh + ":" + mm;

    }

    private static string _getFormatTimeString(int t)
    {
        // Pads 0 to 9 to two digits, so 5 becomes "05".
        return t < 10 ? "0" + t : "" + t;
    }
}// DownCounting
