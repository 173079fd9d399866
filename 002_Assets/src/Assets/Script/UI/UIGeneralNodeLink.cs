/*
 * Data link that pushes a data-store value into the UINode on the same GameObject; Link attaches
 * or reuses the component, sets its store and path, and syncs at once.
 */
using ZENLANIX;
using ZENLANIX.DS;
using UnityEngine;
using ZENLANIX.UI;

namespace ZENLANIX.UI
{
	public class UIGeneralNodeLink:UIDataLink
	{
		private UINode node_;
		private Function<object> fun_;
		
		public override void OnDataChanged (object data)
		{
			if(node_ == null) {
				node_ = gameObject.GetComponent<UINode>();
			}
			
			if(node_ == null) {
				return;
			}
			node_.SetData(data);
			// When a function is given, its result overwrites the path value, so the node ends up
			// showing the function's result.
			if(fun_!=null){
				node_.SetData(fun_());
			}
		}
		
		public static UIGeneralNodeLink Link(UINode go, string dsID, string path, Function<object> fun = null){
			UIGeneralNodeLink view = go.GetComponent<UIGeneralNodeLink>();
			if(view == null) {
				view = go.gameObject.AddComponent<UIGeneralNodeLink>();
			}
			
			view.dataStoreID = dsID;
			view.dataPath = path;
			view.fun_ = fun;
			view.Sync ();
			
			return view;
		}
	}
	
}
