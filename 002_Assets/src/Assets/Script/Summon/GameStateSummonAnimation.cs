/*
 * Plays the reveal animation for a summon result. It stores the reply in the shared gacha-result
 * store, loads the "summon" scene and, once that scene starts, reveals the returned assets one by
 * one. Each reveal plays the Gacha_FX animation in two halves around linking a BattleFigure to
 * "assets[i].extra" of that store. A click while the effect runs speeds up the game clock, and the
 * loop and OnLeave set it back to 1. After the last asset, a result with several assets goes to
 * the result state and a single asset opens its card profile.
 */
using System;
using System.Collections.Generic;
using ZENLANIX.UI;
using ZENLANIX.State;
using FC.DS;
using ZENLANIX.Net;
using ZENLANIX.Scene;
using ZENLANIX;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Time = UnityEngine.Time;
using Object = System.Object;
using System.Collections;

public class GameStateSummonAnimation : GameState
{

    public const string StateName = "summonAnimation";

    public override string id
    {
        get
        {
            return StateName;
        }
    }

    public override void Initialize()
    {
    }

    bool isEffect = false;

    JObject data_;

    SceneController m_sc = null;

    protected override void OnEnter(object data)
    {
        isEffect = false;
        var screen = CreateScreen("SummonAni");
        UINode node = screen.GetUINode("Click");
        UIEventListener.Get(node.gameObject).onClick = OnClick;
        JObject target = data as JObject;

        {
            data_ = target;
        }

        DataStore ds = GetDataStore(GameStateSummonResult.DataStore_GachaResult);
        // BattleFigure.Link later reads assets[i].extra from this store, so the reply is written
        // before the scene coroutine starts.
        ds.SetValue(string.Empty, data);

        PushScreen(screen, 10);

        Coroutines.Run(LoadScene("summon", OnSceneStart));
    }

    protected override void OnShow()
    {
        SetMenuAndBackground();
    }

    void SetMenuAndBackground()
    {
        
        DisableState("Background");
        DisableState("menu");
    }

    protected override void OnLeave()
    {
        // Resets a clock left at 10 by a skip click when the state is left mid-animation.
        Time.timeScale = 1f;
        PopScreen(10);
        UnloadScene("summon");
    }

    void OnSceneStart(SceneController sc)
    {
        m_sc = sc;
        isEffect = true;
        Coroutines.Run(PlayerGachaAnim(sc));
    }

    private IEnumerator PlayerGachaAnim(SceneController sc)
    {
        // Waits one frame before reading data_ and the scene mount point.
        yield return null;
        if (null == data_)
        {
            yield break;
        }
        JArray figureList = (data_ as JToken).SelectToken("assets") as JArray;
        if (null == figureList || figureList.Count == 0)
        {
            yield break;
        }
        GameObject mountPoint = sc.GetMountPoint("FigureAnim");
        BattleFigure figure = null;
        for (int i = 0; i < figureList.Count; i++)
        {
            SoundHelper.PlaySFX("SFX/Summon/Reveal", 1);
            yield return Coroutines.Run(sc.PlayAnimation("Gacha_FX", 0f, null, 0.5f));

            // The figure hidden at the end of the previous pass is shown again before the next
            // Link call.
            if (null != figure)
            {
                figure.gameObject.SetActive(true);
            }
            figure = BattleFigure.Link(mountPoint, GameStateSummonResult.DataStore_GachaResult, "assets[" + i + "].extra", sc.camera, 1.78f, 1f, true, false);
            yield return Coroutines.Run(sc.PlayAnimation("Gacha_FX", 0.5f, null, 1.0f));

            // Restores normal speed after each reveal, so a skip click only shortens the current
            // reveal.
            Time.timeScale = 1;
            yield return new WaitForSeconds(0.5f);

            // Every figure but the last is hidden; the last stays visible until the state changes.
            if (null != figure && i != figureList.Count - 1)
            {
                figure.gameObject.SetActive(false);
            }

        }
        yield return new WaitForSeconds(0.1f);
        Time.timeScale = 1;
        isEffect = false;

        if (figureList.Count > 1)
        {
            GotoState(GameStateSummonResult.StateName, data_);
        }
        else
        {
            // With one asset, its extra object is parsed into a DeckItemVO for the profile.
            GameStateCardProfile.ShowCardProfile_Goto(new CardProfileData() { item= JSON.ParseObject<DeckItemVO>(figureList[0][(object)"extra"].ToString()), isAnimationEnable=true });
        }
    }

    void OnClick(GameObject obj)
    {
        // Clicks only count while the coroutine is revealing.
        if (!isEffect)
            return;

        Time.timeScale = 10.0f;//跳过动画
    }
}
