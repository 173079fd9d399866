/*
 * Sets up the versus scene: InitVersus takes the scene's left and right mount points, its camera
 * and the store's root object, and must run before InitFigures places a figure on each side.
 * PlayVSAnimation then signals the start of battle.
 */
using ZENLANIX;
using FC.DS;
using ZENLANIX.Scene;
using ZENLANIX.UI;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleVersusController : UIDataLink
{
    public static float timeFactor = 1.0f;
    public static float smoothTime = 0.3f;

    public const string EventOnEnterBattle = "EventOnEnterBattle";

    public const string CoroutineTag = "Versus";

    private SceneController scene_;
    private Camera camera_;
    private DataStoreJson dataStore_;
    private JObject data_;

    private GameObject leftRoot;
    private GameObject rightRoot;

    private float originRotL;
    private float originRotR;

    private float destRotL;
    private float destRotR;

    private BattleFigure leftFigure_;
    private BattleFigure rightFigure_;

    public void InitVersus(SceneController sc, DataStoreJson ds)
    {
        scene_ = sc;

        dataStore_ = ds;

        // Root object is read with an empty path; mount points named left and right must exist.
        data_ = ds.GetValue(string.Empty) as JObject;

        leftRoot = sc.GetMountPoint("left");
        rightRoot = sc.GetMountPoint("right");

        camera_ = sc.camera;
	}

    /// <summary>
    /// Loads one model and instantiates it twice, scaled 2x and 2 units forward in each root; both
    /// figures link with empty store and path, so they bind no data.
    /// </summary>
    public void InitFigures()
	{	
		var figure = ZENLANIX.Assets.Load("Art/Card/model/figure001") as GameObject;
		var go = Instantiate(figure) as GameObject;
		ZENLANIX.Util.Parent(leftRoot, go);
        go.transform.localScale = Vector3.one * 2.0f;
		go.transform.localPosition = Vector3.forward * 2.0f;
		leftFigure_ = BattleFigure.Link(go, string.Empty, string.Empty, camera_, 1.0f, 1.0f, true, false);

        go = Instantiate(figure) as GameObject;
		ZENLANIX.Util.Parent(rightRoot, go);
        go.transform.localScale = Vector3.one * 2.0f;
		go.transform.localPosition = Vector3.forward * 2.0f;
		rightFigure_ = BattleFigure.Link(go, string.Empty, string.Empty, camera_, 1.0f, 1.0f, true, false);
    }

    /// <summary>
    /// Waits one frame before emitting EventOnEnterBattle.
    /// </summary>
    public IEnumerator PlayVSAnimation()
    {
        yield return null;
        actions.Emit(EventOnEnterBattle);
    }
}
