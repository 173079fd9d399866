/*
 * Holds the settings for a confirmation dialog: texts, which buttons show, a price, and a callback
 * that takes a bool.
 */
using System.Runtime.InteropServices;



public class ConfirmDialogeData 
{
    /// <summary>
    /// Bit flags, so values combine: Both is 17 and All is 273.
    /// </summary>
    public enum ButtonFlag
    {
        None = 0,
        OK = 1,
        Cancel = 1 << 4,
        Buy = 1 << 8,

        Both = OK | Cancel,
        All = OK | Cancel | Buy
    }

    public string title;
    public string description;
    public ButtonFlag buttonFlag;
    public ButtonFlag popFlag = ButtonFlag.All;
    public ConfirmCallBack confirmCallBack;
    public bool showBackground;
    public int prices;
    public bool locked;

    public ConfirmDialogeData()
    { }

    /// <summary>
    /// The Optional attributes let callers omit title and buttonFlag, which then default to "" and
    /// Both. The constructor sets neither popFlag nor locked, so popFlag stays All.
    /// </summary>
    public ConfirmDialogeData(string description, 
        [Optional, DefaultParameterValue("")] string title,
        [Optional, DefaultParameterValue(ButtonFlag.Both)] ButtonFlag buttonFlag,
		ConfirmCallBack callBack = null ,bool showBg = false, int price = 0)
    {
        this.description = description;
        this.title = title;
        this.buttonFlag = buttonFlag;
        this.confirmCallBack = callBack;
        this.showBackground = showBg;
        this.prices = price;
    }
    public delegate void ConfirmCallBack(bool ok);

    /// <summary>
    /// True when flag shares any bit with popFlag. With popFlag set to OK, ShouldPop(Cancel)
    /// computes 16 &amp; 1 = 0 and returns false; with the default All it returns true.
    /// </summary>
    public bool ShouldPop(ButtonFlag flag)
    {
        return (flag & popFlag) > 0;
    }
}
