/*
 * Shows one battle figure built from linked data and keeps it turned toward a camera around the
 * vertical axis only. Link attaches or reuses the component and sets its scales and flags before
 * syncing. OnDataChanged rebuilds the figure and picks the normal or giant scale, while Update
 * turns it each frame.
 */
using UnityEngine;
using ZENLANIX;
using Newtonsoft.Json.Linq;

public class BattleFigure : DataLinkFigureBase
{
    private Camera camera_;
    private GameObject figureMesh_;
    private MeshRenderer figureRender_;
    private float normalScale, giantScale;
    private bool flip;
    private bool withBase = true;

    public Camera camera
    {
        get { return camera_; }
        set { camera_ = value; }
    }

    /// <summary>
    /// A figure hidden by SetAlive(false) is not rebuilt, so data changes for a dead unit leave it
    /// as it is.
    /// </summary>
    public override void OnDataChanged(object data)
    {
        if (data == null)
        {
            return;
        }
        if (figureObj_ == null || figureObj_.activeSelf)
        {
            GenerateFigure(data, this.gameObject, 0, 1.0f, 0, false, withBase,flip);
            if (isGiant_ == 0)
                this.gameObject.transform.localScale = Vector3.one * normalScale;
            else
                this.gameObject.transform.localScale = Vector3.one * giantScale;
        }

    }

    public void SetAlive(bool alive)
    {
        figureObj_.SetActive(alive);
    }

    public void Update()
    {
        if (camera_ == null)
        {
            return;
        }
        // LookAt also tilts toward the camera, so clearing x and z keeps the figure upright and
        // turning only around y.
        this.gameObject.transform.LookAt(camera_.transform.position);
        Vector3 euler = this.gameObject.transform.localEulerAngles;
        euler.x = 0;
        euler.z = 0;
        this.gameObject.transform.localEulerAngles = euler;
    }

    public static BattleFigure Link(GameObject go, string dsID, string path, Camera cam, float fNormalScale = 1.0f,float fGiantScale = 1.0f,bool bWithBase = true, bool flip = false)
    {
        BattleFigure comp = go.GetComponent<BattleFigure>();
        if (comp == null)
        {
            comp = go.gameObject.AddComponent<BattleFigure>();
        }
        comp.dataStoreID = dsID;
        comp.dataPath = path;
        comp.camera = cam;

        comp.normalScale = fNormalScale;
        comp.giantScale = fGiantScale;

        comp.withBase = bWithBase;
        comp.flip = flip;

        // The fields are set first, so the sync and any rebuild it leads to use these scales and
        // flags.
        comp.Sync();

        return comp;
    }

}
