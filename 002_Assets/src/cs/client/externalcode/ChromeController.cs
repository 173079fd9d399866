/*
 * Places the three leader figures in the loaded homepage scene. InitChrome builds a scaled root
 * turned toward the scene camera. It then adds one child per leader at a fixed local position and
 * binds each child to the matching leaders[i] entry of the given store through BattleFigure.Link.
 */
using ZENLANIX;
using FC.DS;
using ZENLANIX.Net;
using ZENLANIX.Scene;
using ZENLANIX.State;
using ZENLANIX.UI;
using UnityEngine;
using System.Collections.Generic;

public class ChromeController : UIDataLink
{
    public static float timeFactor = 1;
    public static float smoothTime = 0.3f;
    private SceneController scene_ = null;
    private Camera camera_ = null;
    /// <summary>
    /// Positions are local to the root. They are copied into LeaderPosList when InitChrome runs, so
    /// later changes don't move figures already placed.
    /// </summary>
    public static Vector3 Leader1_Pos = new Vector3(1.1f, 0, 0);
    public static Vector3 Leader2_Pos = new Vector3(0.48f, 0, -1);
    public static Vector3 Leader3_Pos = new Vector3(0.48f, 0, 1);

    // scope for call back
    private DataStore dataStore_ = null;
    private GameObject originRoot = null;
    private float originRot = 90;

    private List<Vector3> LeaderPosList = new List<Vector3>();

    public void InitChrome(SceneController sc, DataStore ds)
    {
        scene_ = sc;
        dataStore_ = ds;
        camera_ = sc.camera;

        originRoot = new GameObject("root");
        // The root first looks at the camera, then its pitch is set to 0 and 90 degrees is added
        // to its yaw, so it stays level and turned sideways to the camera.
        originRoot.transform.LookAt(camera_.transform.position);
        Vector3 originRootAngle = originRoot.transform.localEulerAngles;
        originRootAngle.x = 0;
        originRootAngle.y = originRot + originRootAngle.y;
        originRoot.transform.localEulerAngles = originRootAngle;
        Util.Parent(sc.gameObject, originRoot);
        Vector3 originScale = new Vector3(1.3f, 1.3f, 1.3f);
        originRoot.transform.localScale = originScale;

        Vector3 offset = Vector3.right * 2;

        LeaderPosList.Add(Leader1_Pos);
        LeaderPosList.Add(Leader2_Pos);
        LeaderPosList.Add(Leader3_Pos);

        int i = 0;
        // Index i drives both the position and the data path, so member0 uses Leader1_Pos and
        // leaders[0].
        for (i = 0; i < 3; i++)
        {
            GameObject member = new GameObject("member" + i);
            Util.Parent(originRoot, member);
            member.transform.localPosition = LeaderPosList[i];
            BattleFigure.Link(member, dataStore_.id, "leaders[" + i + "]", camera_, 1.0f, 1.0f, true, false);
        }
    }

}
