/*
 * Static accessors for login identity values kept in PlayerPrefs under keys equal to the property
 * names; string getters return an empty string when nothing is stored.
 */
using ValnoVia.Sys;
using UnityEngine;

public class KID
{
	public static string naid
	{
		get
		{
			return PlayerPrefs.GetString("naid", string.Empty);
		}
		set
		{
			PlayerPrefs.SetString("naid", value);
		}
	}

	public static string uid
	{
		get
		{
			return PlayerPrefs.GetString("uid", string.Empty);
		}
		set
		{
			PlayerPrefs.SetString("uid", value);
		}
	}

	public static string access_token
	{
		get
		{
			return PlayerPrefs.GetString("access_token", string.Empty);
		}
		set
		{
			PlayerPrefs.SetString("access_token", value);
		}
	}

	public static string privetor_mail
	{
		get
		{
			return PlayerPrefs.GetString("privetor_mail", string.Empty);
		}
		set
		{
			PlayerPrefs.SetString("privetor_mail", value);
		}
	}

	public static bool isBindPrivetorId
	{
		get
		{
			// Stored as an int; only 1 reads as true.
			return PlayerPrefs.GetInt("isBindPrivetorId", 0) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("isBindPrivetorId", value ? 1 : 0);
		}
	}

	/// <summary>
	/// Held in memory only, so it is lost when the app exits.
	/// </summary>
	public static string temp_login_kmail { get; set; }
}
