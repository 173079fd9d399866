/*
 * Calls ApplyUpdate on its panel every fifth frame, from Update, once the parent has been set.
 */
using UnityEngine;

public class LevelTimerDataLink : MonoBehaviour {

    QuestInfoPanelDataLink mLink;
    int mCount = 0;
    public QuestInfoPanelDataLink parent
    {
        set 
        {
            mLink = value;
        }
    }

    void Update()
    {
        mCount++;
        if (mCount % 5 == 0)
        {
            if (mLink != null)
            {
                mLink.ApplyUpdate();
            }
        }
    }
}
