/*
 * Modal date picker with three scroll lists for year, month and day. Initialize fills three data
 * stores with 1900 to 2030, 1 to 12 and 1 to 31. OnEnter binds each store to its list, focuses the
 * row for the current static selection, and updates selectYear, selectMonth or selectDay whenever
 * a list's focus changes. Callers read or set the chosen date as a year-month-day string through
 * selectDate.
 */
using UnityEngine;
using System.Collections.Generic;
using ZENLANIX.UI;
using ZENLANIX.State;
using ZENLANIX.Net;
using ZENLANIX;

class GameStateDatePicker : GameState
{
    public const string StateName = "DatePicker";
    public const string DataStoreDateYear = "DataStoreDateYear";
    public const string DataStoreDateMonth = "DataStoreDateMonth";
    public const string DataStoreDateDay = "DataStoreDateDay";

    public class CountryItem
    {
        public string code;
        public string name;
        
        public CountryItem(string c, string n)
        {
            code = c;
            name = n;
        }
    }

    public static CountryItem currentSelect = null;
    
    public override string id { get { return GameStateDatePicker.StateName;}}
    
    public static int selectYear;
    public static int selectMonth;
    public static int selectDay;
    
    public static string selectDate
    {
        get
        {
            // Month and day are zero-padded to two digits: year 1995, month 3 and day 7 give
            // 1995-03-07.
            return string.Format("{0}-{1:D2}-{2:D2}", 
                                 selectYear, selectMonth, selectDay);
        }
        set
        {
            // Expects at least three dash-separated integer parts: 2001-12-05 sets year 2001,
            // month 12 and day 5. Fewer parts throw an index error, and non-numeric parts throw a
            // FormatException.
            string[] datas = value.Split(new char[]{'-'});
            GameStateDatePicker.selectYear = int.Parse(datas[0]);
            GameStateDatePicker.selectMonth = int.Parse(datas[1]);
            GameStateDatePicker.selectDay = int.Parse(datas[2]);
        }
    }

    public override bool HidePrevious {get{return false;}}

    private List<int> dsYear;
    private List<int> dsMonth;
    private List<int> dsDay;

    public override void Initialize ()
    {
        CreateDataStoreClass< List<int> >(GameStateDatePicker.DataStoreDateYear);
        CreateDataStoreClass< List<int> >(GameStateDatePicker.DataStoreDateMonth);
        CreateDataStoreClass< List<int> >(GameStateDatePicker.DataStoreDateDay);
        
        dsYear = new List<int>();
        // 131 years, where row i holds year 1900 + i, which OnEnter relies on when it sets focus.
        for (int year = 1900; year <= 2030; year++)
        {
            dsYear.Add(year);
        }
        GetDataStore(DataStoreDateYear).SetValue(string.Empty, dsYear);

        dsMonth = new List<int>();
        for (int month = 1; month <= 12; month++)
        {
            dsMonth.Add(month);
        }
        GetDataStore(DataStoreDateMonth).SetValue(string.Empty, dsMonth);
        
        dsDay = new List<int>();
        // The list always holds 31 entries whatever the month, so row i holds day i + 1.
        for (int day = 1; day <= 31; day++)
        {
            dsDay.Add(day);
        }   
        GetDataStore(DataStoreDateDay).SetValue(string.Empty, dsDay);
    }
    
    protected override void OnEnter(object data)
    {
        UIScreen screenDatePick = CreateScreen(GameStateDatePicker.StateName);
        
        UIScrollList scrollList = screenDatePick.GetUINode("ID_Year") as UIScrollList;
        scrollList.OnFocus = OnSelectYear;
        UIGeneralListLink screenLinkYear 
            = UIGeneralListLink.Link(
                scrollList, DataStoreDateYear, string.Empty);
        screenLinkYear.AddSubLink("ID_Text", string.Empty);
        // Converts the year to a row index: selectYear 1985 focuses row 85, and a selectYear still
        // at 0 gives -1.
        scrollList.focus = selectYear - 1900;

        scrollList = screenDatePick.GetUINode("ID_Month") as UIScrollList;
        scrollList.OnFocus = OnSelectMonth;
        UIGeneralListLink screenLinkMonth
            = UIGeneralListLink.Link(
                scrollList, DataStoreDateMonth, string.Empty);
        screenLinkMonth.AddSubLink("ID_Text", string.Empty);
        // Month 1 is row 0, and the same offset applies to the day list below.
        scrollList.focus = selectMonth - 1;

        scrollList = screenDatePick.GetUINode("ID_Day") as UIScrollList;
        scrollList.OnFocus = OnSelectDay;
        UIGeneralListLink screenLinkDay
            = UIGeneralListLink.Link(
                scrollList, DataStoreDateDay, string.Empty);
        screenLinkDay.AddSubLink("ID_Text", string.Empty);
        scrollList.focus = selectDay - 1;
        
        UINode closeNode = screenDatePick.GetUINode("ID_Close");
        UIEventListener.Get(closeNode.gameObject).onClick = OnClose;

        UIScreen screenMask = CreateScreen("ScreenMask");
        // Unlike in the country list, this mask gets no click handler, so only ID_Close leaves.
        screenMask.click = true;
        
        PushScreen(screenMask, UINode.Group.any);
        PushScreen(screenDatePick, UINode.Group.any);
    }
    
    protected override void OnLeave()
    {
        ClearScreensCreated();
    }
    
    /// <summary>
    /// index comes from OnFocus on the list bound to this same store, so dsYear[index] is the year
    /// that row shows.
    /// </summary>
    private void OnSelectYear(int index)
    {
        selectYear = dsYear[index];
    }

    private void OnSelectMonth(int index)
    {
        selectMonth = dsMonth[index];
    }

    private void OnSelectDay(int index)
    {
        selectDay = dsDay[index];
    }

    /// <summary>
    /// The statics keep whatever was last focused, so closing does not restore the earlier date.
    /// </summary>
    private void OnClose(GameObject obj)
    {
        PopState();
    }
}
