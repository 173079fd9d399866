/*
 * Modal state for picking a country. Initialize parses the config/CountryList text asset as JSON
 * into the CountryList data store. OnEnter builds a clickable mask and the CountrySelect screen,
 * whose ID_List rows are DataLinkCountryItem bindings. A selectCountry action stores the item in
 * the static currentSelect and pops the state, and GetCountryName looks up names by code in the
 * same store.
 */
using UnityEngine;
using System.Collections.Generic;
using ZENLANIX.UI;
using ZENLANIX.State;
using ZENLANIX.Net;
using ZENLANIX;

class GameStateCountryList : GameState
{
    public const string StateName = "CountryList";
    public const string DataStoreCountryList = "CountryList";
	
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
    public override string id { get { return StateName;}}
    public override bool HidePrevious {get{return false;}}

    public override void Initialize ()
    {
        CreateDataStoreClass< List<CountryItem> >(DataStoreCountryList);
        // This empty list is replaced at once by the parsed one.
        List<CountryItem> countryList = new List<CountryItem>();
        
        TextAsset textAsset = Assets.Load<TextAsset>("config/CountryList");
        countryList = JSON.ParseObject< List<CountryItem> >(textAsset.text);
        
        DataStore ds = GetDataStore(DataStoreCountryList);
        ds.SetValue(string.Empty, countryList);
    }
    
    protected override void OnEnter(object data)
    {
        UIScreen screenCountryList = CreateScreen("CountrySelect");
        
        UINode scrollNode = screenCountryList.GetUINode("ID_List");
        UICustomListLink screenLink 
            = UICustomListLink.Link<DataLinkCountryItem>(
                scrollNode, DataStoreCountryList, string.Empty);
        screenLink.actions.On<CountryItem>(
            "selectCountry", OnSelect);

        UIScreen screenMask = CreateScreen("ScreenMask");
        screenMask.click = true;
        // Clicking the mask outside the list pops the state and leaves currentSelect unchanged.
        UIEventListener.Get(screenMask.gameObject).onClick = OnClose;

        // The mask is pushed before the list screen, both in the any group.
        PushScreen(screenMask, UINode.Group.any);
        PushScreen(screenCountryList, UINode.Group.any);
    }
    
    protected override void OnLeave()
    {
        ClearScreensCreated();
    }
    
    private void OnSelect(CountryItem item)
    {
        currentSelect = item;
        PopState();
    }

    private void OnClose(GameObject obj)
    {
        PopState();
    }

    public static string GetCountryName(string code)
    {
        DataStore ds = GetDataStore(DataStoreCountryList);
        List<CountryItem> countryList = ds.GetValue<List<CountryItem>>(string.Empty);
        // Takes the first item whose code matches exactly, and returns an empty string for an
        // unknown code. It relies on Initialize having stored the list.
        CountryItem item = countryList.Find(x=> x.code == code) ;
        if(null != item)
            return item.name;
        
        return string.Empty;
    }
}
