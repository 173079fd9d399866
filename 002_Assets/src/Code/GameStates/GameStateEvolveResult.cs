/*
 * Shows the outcome of an evolution. It receives an EvolveResultData holding the new card and the
 * two cards that were used, publishes it to the DataStoreEvolveResult store, and binds the result
 * screen to it. The nested class turns the three cards into display strings and old/new stat
 * pairs, computed again on each read. The side menu has only a back entry, and a card reaching its
 * maximum evolve level opens the rating dialog.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using ZENLANIX.State;
using ZENLANIX.Net;
using ZENLANIX.UI;

public class GameStateEvolveResult : GameState
{
    #region Properties
    public const string StateName = "evolveResult";
    public const string DataStore_EvolveResult = "DataStoreEvolveResult";
    public override string id
    {
        get { return GameStateEvolveResult.StateName; }
    }
    /// <summary>
    /// View model read by EvolveResultDataLink. Every property checks its cards for null and falls
    /// back to an empty string or 0, so a partly filled instance still displays.
    /// </summary>
    public class EvolveResultData
    {
        public DeckItemVO newCard;
        public DeckItemVO fatherCard;
        public DeckItemVO motherCard;
        
        public EvolveResultData()
        {
            
        }

        /// <summary>
        /// Argument order is the new card, then the father (the evolve screen's base card), then
        /// the mother (its second card).
        /// </summary>
        public EvolveResultData(DeckItemVO newData,DeckItemVO fatherData,DeckItemVO motherData)
        {
            newCard = newData;
            fatherCard = fatherData;
            motherCard = motherData;
        }

        public string fatherCardLv
        {
            get
            {
                if (fatherCard != null)
                {
                    return "" + fatherCard.level;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Shows 10% when the father card is at max level and 5% below it, the same rule the evolve
        /// screen uses for its exp label.
        /// </summary>
        public string fatherCardExp
        {
            get
            {
                if (fatherCard != null)
                {
                    if(fatherCard.level == fatherCard.maxLevel)
                    {
                        return "10%";
                    }
                    return "5%";
                }
                return string.Empty;
            }
        }
        public string fatherCardHp
        {
            get
            {
                if(fatherCard != null)
                {
                    return "+ " + fatherCard.getBonusHP();
                }
                return string.Empty;
            }
        }

        public string fatherCardAtk
        {
            get
            {
                if(fatherCard != null)
                {
                    return "+ " + fatherCard.getBonusATK();
                }
                return string.Empty;
            }
        }

        public string motherCardLv
        {
            get
            {
                if (motherCard != null)
                {
                    return "" + motherCard.level;
                }
                return string.Empty;
            }
        }

        public string motherCardExp
        {
            get
            {
                if (motherCard != null)
                {
                    if (motherCard.level == motherCard.maxLevel)
                    {
                        return "10%";
                    }
                    return "5%";
                }
                return string.Empty;
            }
        }
        public string motherCardHp
        {
            get
            {
                if (motherCard != null)
                {
                    return "+ " + motherCard.getBonusHP();
                }
                return string.Empty;
            }
        }

        public string motherCardAtk
        {
            get
            {
                if (motherCard != null)
                {
                    return "+ " + motherCard.getBonusATK();
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Father card's base HP, shown next to newHp as the before value.
        /// </summary>
        public int oldHp
        {
            get
            {
                if(fatherCard != null)
                {
                    return fatherCard.baseHP;
                }
                return 0;
            }
        }

        /// <summary>
        /// Subtracts both cards' bonus HP from the new card's base HP. Example: baseHP 500 with a
        /// father bonus of 30 and a mother bonus of 20 gives 450. Returns 0 unless all three cards
        /// are present.
        /// </summary>
        public int newHp
        {
            get
            {
                if(newCard != null && fatherCard != null && motherCard != null)
                {
                    return newCard.baseHP - fatherCard.getBonusHP() - motherCard.getBonusHP();
                }
                return 0;
            }
        }

        /// <summary>
        /// Same rule as newHp applied to ATK: the new card's baseATK minus both cards' bonus ATK,
        /// or 0 if any card is missing.
        /// </summary>
        public int newAtk
        {
            get
            {
                if(newCard != null && fatherCard != null && motherCard != null)
                {
                    return newCard.baseATK - fatherCard.getBonusATK() - motherCard.getBonusATK();
                }
                return 0;
            }
        }

        public int oldAtk
        {
            get
            {
                if(fatherCard != null)
                {
                    return fatherCard.baseATK;
                }
                return 0;
            }
        }

        public int oldEvolveLevel
        {
            get
            {
                if(fatherCard != null)
                {
                    return fatherCard.evolveLevel;
                }
                return 0;
            }
        }

        public int newEvolveLevel
        {
            get
            {
                if(newCard != null)
                {
                    return newCard.evolveLevel;
                }
                return 0;
            }
        }
    }

    /// <summary>
    /// Backing field kept across visits. OnEnter replaces it only when it receives an
    /// EvolveResultData; otherwise the earlier result stays.
    /// </summary>
    private EvolveResultData resultData_;
    /// <summary>
    /// Setting the property also writes the value to DataStoreEvolveResult, so the store must be
    /// registered first, as OnEnter does.
    /// </summary>
    public EvolveResultData resultData
    {
        get
        {
            return resultData_;
        }
        set
        {
            resultData_ = value;
            GameState.GetDataStore(DataStore_EvolveResult).SetValue(string.Empty, resultData_);
        }
    }
    #endregion
    #region Datastore
    void RegisterDataStore()
    {
        CreateDataStoreClass<EvolveResultData>(DataStore_EvolveResult);
    }

    void UnRegisterDataStore()
    {
        DeleteDataStore(DataStore_EvolveResult);
    }
    #endregion
    public override void Initialize()
    {
    }

    public override void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// Registers the store before assigning resultData so the setter can write to it. It then links
    /// the screen, sets the menu and background, pushes the screen, and last checks whether to ask
    /// for a rating.
    /// </summary>
    protected override void OnEnter(object data)
    {
        base.OnEnter(data);
        RegisterDataStore();
        UIScreen uiScreen = CreateScreen(StateName);
        if(data is EvolveResultData)
        {
            resultData = data as EvolveResultData;
        }
        EvolveResultDataLink link = EvolveResultDataLink.Link(uiScreen, DataStore_EvolveResult, string.Empty);
        SetMenuAndBg();
        PushScreen(uiScreen, 10);

        ShowAppIRater();
    }

    protected override void OnLeave()
    {
        ClearScreens();
        UnRegisterDataStore();
    }

    public override void OnUpdate()
    {

    }

    /// <summary>
    /// Sets the menu and background again each time OnContinued runs.
    /// </summary>
    protected override void OnContinued(string prevID)
    {
        SetMenuAndBg();
    }

    /// <summary>
    /// The back entry passes the string GotoEvolveCard and a null callback, whereas the upgrade
    /// screens' menus pass an empty string and a callback.
    /// </summary>
    void SetMenuAndBg()
    {
        GameStateMenu.MenuData menuData = new GameStateMenu.MenuData();
        menuData.AddMenuItem("back", "sidebar.common.back", "GotoEvolveCard", null);
        menuData.bShowBuyGems = false;
        GameState.ActiveState("menu", menuData);
        GameState.ActiveState("Background", "Art/Common/background/common_bg");
    }

    /// <summary>
    /// No network ids are handled here; every id returns false.
    /// </summary>
    public override bool OnNetEvent(string id, JToken data)
    {
        switch (id)
        {
            default:
                return false;
        }
    }

    /// <summary>
    /// Opens the AppIRater state's dialog only when the new card's evolveLevel equals its
    /// maxEvolveLevel; with no result or no new card, nothing happens.
    /// </summary>
    void ShowAppIRater()
    {
        if(resultData != null && resultData.newCard != null && resultData.newCard.evolveLevel == resultData.newCard.maxEvolveLevel)
        {
            GameStateRate appIRater = GetState("AppIRater") as GameStateRate;
            appIRater.OpenAppIRaterDlg();
        }
    }
}
