/*
 * Opens the support page in the browser with the player's details packed into one URL parameter.
 * OpenSaleForce gathers ids from the login state, device data from the platform and account
 * history from the "globalinfo" data store, joins them into a key=value query string separated by
 * "&", and Base64-encodes its UTF-8 bytes before opening the URL.
 */
using ZENLANIX;
using ValnoVia.Core;
using System;
using System.Text;
using UnityEngine;
using ValnoVia.Sys;

public class KSDK
{
	public static void OpenSaleForce()
	{
		DeviceInfo di = KPlatform.getDeviceInfo();
        string forceUrl = "http://support.example/?data=";
        // Dates, spending, last purchase and country code come from the "globalinfo" store as
        // strings.
        var globalStore = Facade.Instance.dataStoreManager.GetDataStore("globalinfo");

        var naid = GameStateLogin.naid;
        var playerId = GameStateLogin.uid;
        var language = di.systemLanguage;
        var linkedAccount = PlayerInfoUtil.GetValueByKey("name");
        var dateJoined = globalStore.GetValue<string>("dateJoined");
        var lifeTimeSpent = globalStore.GetValue<string>("lifeTimeSpent");
        var release = ValnoVia.SSBuild.gameVersion;
        var shard = GameStateLogin.world;
        var lastPurchase = globalStore.GetValue<string>("lastPurchase");
        var device_id = di.mobileId;
        var lastLogin = globalStore.GetValue<string>("lastLogin");
        var countryCode = globalStore.GetValue<string>("countryCode");

        string game_id, game_short;

        // Debug builds send the development game identifiers, other builds the release ones.
        if (ValnoVia.SSBuild.isDebug)
        {
            game_id = "YOUR_DEV_GAME_ID";
            game_short = "YOUR_DEV_GAME_SHORT";

        }
        else
        {
            game_id = "YOUR_GAME_ID";
            game_short = "YOUR_GAME_SHORT";

        }
  

        // Pairs are joined with "&" and the values are inserted without escaping.
        string content = String.Format("game_id={0}&", game_id)
                        + String.Format("naid={0}&", naid)
                        + String.Format("user_id={0}&", playerId)
                        + String.Format("device_model={0}&", SystemInfo.deviceModel)
                        + String.Format("device_id={0}&", device_id)
                        + String.Format("language={0}&", language)
                        + String.Format("player_name={0}&", linkedAccount)
                        + String.Format("game_short={0}&", game_short)
                        + String.Format("game_network_name={0}&", "iphone")
                        + String.Format("game_network_id={0}&", 2)
                        + String.Format("date_joined={0}&", dateJoined)
                        + String.Format("lifetime_spend={0}&", lifeTimeSpent)
                        + String.Format("release={0}&", release)
                        + String.Format("player_id={0}&", string.Empty)
                        + String.Format("shard={0}&", shard)
                        + String.Format("os_system={0}&", di.osName)
                        + String.Format("os_version={0}&", di.osVersion)
                        + String.Format("last_purchase_date={0}&", lastPurchase)
                        + String.Format("last_login_date={0}&", lastLogin)
                        + String.Format("geo_ip={0}&", countryCode)
                        + String.Format("carrier={0}", di.carrierName);
        byte[] contentBytes = Encoding.UTF8.GetBytes(content);
        // The Base64 text becomes the whole value of the data parameter.
        string param = Convert.ToBase64String(contentBytes);

        Application.OpenURL(forceUrl+param);
	}
}
