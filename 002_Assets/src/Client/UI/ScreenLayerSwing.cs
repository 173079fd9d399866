/*
 * Gives child layers a parallax swing driven by the device accelerometer. Start records each
 * child's rest position, skipping the child named "Main Camera". Each Update turns recent changes
 * in acceleration into a decaying offset clamped to [-1, 1], then moves every layer from its rest
 * position by that offset scaled per layer.
 */
using UnityEngine;

public class ScreenLayerSwing : MonoBehaviour {

    /// <summary>
    /// Indexed by layer order after the camera is skipped; with margin 1.2, an offset of 1 moves
    /// layer 0 by 1.2 × 0.3 = 0.36 units.
    /// </summary>
    public float[] layerScales = new float[] { 0.3f, 0, 0.1f, 0.1f, 0, 0};

    public Vector2 margin = new Vector2(1.2f, 1.2f);

    private Vector2 offsetPos = Vector2.zero;
	public Vector2 offsetSensitive = new Vector2(10, 8);

    private Vector2 frameAcc = Vector2.zero;
    public bool InvertAcc = false;

    private const int MaxHistory = 10;
    int currHistoryIndex = 0;
    Vector3[] frameAccHistory = new Vector3[MaxHistory];

    class LayerData
    {
        public GameObject obj;
        public Vector3 pos;
    }

    LayerData[] layers;


    void Start () {
        int childrenCound = this.gameObject.transform.GetChildCount();
        if( childrenCound > 0 )
            layers = new LayerData[childrenCound];
        int idx = 0;
        for(int i = 0; i<childrenCound; ++i)
        {
            GameObject obj = this.gameObject.transform.GetChild(i).gameObject;
            if( obj.name ==  "Main Camera" )
                continue;

            layers[idx] = new LayerData();
            layers[idx].obj = obj;
            layers[idx].pos = obj.transform.localPosition;
            idx++;
        }

        for (int i = 0; i < MaxHistory; i++)
        {
            frameAccHistory[i] = Vector3.zero;
        }
    }

    void Update () {

		// The offset decays by 5% per frame, so it drifts back toward rest once acceleration stops
		// changing.
		this.offsetPos = this.offsetPos * 0.95f;

        //only smooth acc data
        frameAccHistory[++currHistoryIndex % MaxHistory] = Input.acceleration;
        int half = 5;
        Vector3 backAcc = Vector3.zero;
        for (int i = 0; i < half; i++)
        {
            backAcc += frameAccHistory[(currHistoryIndex + MaxHistory - i) % MaxHistory];
        }

        backAcc /= (float)half;

        // Slots current+1 to current+5 hold the five oldest samples in the ring, so backAcc −
        // frontAcc measures how acceleration changed over about five frames and is zero while it
        // holds steady.
        Vector3 frontAcc = Vector3.zero;
        for (int i = 0; i < half; i++)
        {
            frontAcc += frameAccHistory[(currHistoryIndex + i + 1) % MaxHistory];
        }

        frontAcc /= (float)half;

        Vector3 newFrameAcc = backAcc - frontAcc;

        //inverse reality
        if (InvertAcc)
        {
            this.frameAcc.x = newFrameAcc.y;
            this.frameAcc.y = -newFrameAcc.x;
        }
        else
        {
            this.frameAcc.x = newFrameAcc.x;
            this.frameAcc.y = -newFrameAcc.y;
        }
        
        this.frameAcc.Scale(offsetSensitive);

		this.offsetPos = this.offsetPos + this.frameAcc * Time.deltaTime;

		this.offsetPos.x = Mathf.Clamp (this.offsetPos.x, -1, 1);
		this.offsetPos.y = Mathf.Clamp (this.offsetPos.y, -1, 1);

        UpdateLayers();
    }

    private void UpdateLayers()
    {
        for (int i = 0; i < layers.Length; ++i)
        {
            // Slots stay null when the camera child was skipped, because idx then ends short of
            // the child count.
            if (layers[i] != null)
            {
                Vector3 vOffset = Vector3.zero;
                vOffset.x = this.offsetPos.x * this.layerScales[i] * this.margin.x;
                vOffset.y = this.offsetPos.y * this.layerScales[i] * this.margin.y;
                layers[i].obj.transform.localPosition = layers[i].pos + vOffset;
            }
        }
    }
}
