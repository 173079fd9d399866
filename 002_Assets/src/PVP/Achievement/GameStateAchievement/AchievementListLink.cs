/*
 * Creates an AchievementItemDataLink for each row at path "items[index]", gives it this list's
 * actions and sets itself as the row's mParent. Updateview asks UIAutoFitList to reposition the
 * children after a row resizes.
 */
using ZENLANIX.UI;
using FC.DS;
using ZENLANIX.State;
using ZENLANIX;

public class AchievementListLink : UIGeneralListLink
{
    public override void LinkListItem(UINode go, int index)
    {
        AchievementItemDataLink link = AchievementItemDataLink.Link(go, dataStoreID, dataPath + "[" + index + "]");
        link.actions = actions;

		link.mParent = this;
        link.Sync();
    }
    
    public static AchievementListLink Link(UINode go, string dsID, string path)
    {
        AchievementListLink link = go.GetComponent<AchievementListLink>();

        if (link == null)
        {
            link = go.gameObject.AddComponent<AchievementListLink>();
        }

        link.dataStoreID = dsID;
        link.dataPath = path;
        link.Sync();

        return link;
    }
	
	public void Updateview()
	{
		UIAutoFitList list = GetComponent<UIAutoFitList>();
		if ( list != null )
		{ 
			list.UpdateChildPosition();
		}
	}
}
