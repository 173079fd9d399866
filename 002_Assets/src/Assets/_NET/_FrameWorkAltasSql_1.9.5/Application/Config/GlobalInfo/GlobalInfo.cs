/*
 * Static read-only accessors over the "globalinfo" JSON data store, which is fetched again from
 * the facade's data store manager on every property read. The beginner-offer getters read fixed
 * positions in the beginoffer.reward array by index, so they depend on the order the server lays
 * out those rewards. Each getter returns 0, or an empty string for facebookId, when the store is
 * missing. Two helpers turn a count of seconds into hour and minute text.
 */
using FC.DS;

public static class GlobalInfoUtil
{
    public static DataStoreJson globalInfoDS
    {
        get
        {
            // The cast yields null when the store is absent or is not a JSON store, and every
            // getter below checks for that before reading.
            return ZENLANIX.Facade.Instance.dataStoreManager.GetDataStore("globalinfo") as DataStoreJson;
        }
    }

    public static bool haveBeginOffer
    {
        get
        {
            if (globalInfoDS != null)
            {
                Newtonsoft.Json.Linq.JToken beginOffer = (globalInfoDS.GetValue("beginoffer")) as Newtonsoft.Json.Linq.JToken;
                // An empty JSON array serializes as "[]" and means no offer; any other token,
                // including an object, counts as an offer.
                if ("[]"==beginOffer.ToString())
                {
                    return false;
                }
                return true;
            }
            return false;
        }
    }
    public static int endTime
    {
        get
        {
            if (globalInfoDS != null)
            {
                return globalInfoDS.GetValue<int>("beginoffer.endTime");
            }
            return 0;
        }
    }

    public static int beginnerOfferAP
    {
        get{
            if (globalInfoDS != null)
            {
                return globalInfoDS.GetValue<int>("beginoffer.reward[0].count");
            }
            return 0;
        }
    }

    public static int beginnerOfferBP
    {
        get{
            if (globalInfoDS != null)
            {
                return globalInfoDS.GetValue<int>("beginoffer.reward[1].count");
            }
            return 0;
        }
    }

    public static int beginnerOfferTicket
    {
        get{
            if (globalInfoDS != null)
            {
                return globalInfoDS.GetValue<int>("beginoffer.reward[2].count");
            }
            return 0;
        }
    }

    public static int beginnerOfferCardCount
    {
        get{
            if (globalInfoDS != null)
            {
                return globalInfoDS.GetValue<int>("beginoffer.reward[3].count");
            }
            return 0;
        }
    }

    public static int beginnerOfferCardID
    {
        get{
            if (globalInfoDS != null)
            {
                return globalInfoDS.GetValue<int>("beginoffer.reward[3].extra.id");
            }
            return 0;
        }
    }

    public static int beginnerOfferGems
    {
        get{
            if (globalInfoDS != null)
            {
                return globalInfoDS.GetValue<int>("beginoffer.reward[4].count");
            }
            return 0;
        }
    }

    public static string facebookId
    {
        get{
            if (globalInfoDS != null)
            {
                return globalInfoDS.GetValue<string>("facebookId");
            }
            return string.Empty;
        }
    }

    /// <summary> xh-xm </summary>
    public static string ts2HM(long ts)
    {
        // Example: ts = 3725 gives h = 1 with 125 left, then m = 2, formatted as "1h 02m"; the
        // leftover seconds are dropped.
        long h = ts / (60 * 60);
        ts = ts % (60 * 60);
        long m = ts / (60);
        
        return string.Format("{0}h {1:00}m", h,m);
    }

    /// <summary> 12H34M56S </summary>
    public static string ts2HSMWithUnit(long ts, string sp="", bool fixzero = true)
    {
        long h = ts / (60 * 60);
        ts = ts % (60 * 60);
        long m = ts / (60);
        ts = ts % 60;
        // With fixzero, minutes and seconds are padded to two digits: 3725 with sp " " gives "1H
        // 02M 05S", and without it "1H 2M 5S". Hours are never padded.
        if (fixzero)
        {
            return string.Format("{0}H{3}{1:00}M{4}{2:00}S", h, m, ts, sp, sp);    
        }
        return string.Format("{0}H{3}{1}M{4}{2}S", h, m, ts, sp, sp);
    }

	//Get Life Time Spent
	public static int lifeTimeSpent
	{
		get{
			int watSpent = 0;
			if (globalInfoDS != null)
			{
				string temp = globalInfoDS.GetValue<string>("lifeTimeSpent");
				// A missing or non-numeric value leaves watSpent at 0, because TryParse sets its
				// out value to 0 on failure.
				int.TryParse(temp, out watSpent);
			}
			return watSpent;
		}
	}
}
