/*
 * Root UI node that sizes itself from the camera and screen. Assigning cam clamps the screen
 * height into 640..720 and derives the width from the camera's aspect. It also stores in the
 * static PixelDensity the ratio of real pixels to UI units, which UIScrollGrid uses to scale
 * drags. Each LateUpdate refreshes the node tree.
 */
using UnityEngine;

namespace ZENLANIX.UI
{
	[ExecuteInEditMode]
	public class UIScreen : UINode
	{
		public static float PixelDensity = 1f;
		public const float MinHeight = 640;
		public const float MaxHeight = 720;
		
		private Camera camera_;
		
		[ExposeProperty("Screen Resolution",0,UI_TYPE.UI_VECTOR2)]
		public override Vector2 size
		{
			get
			{
				return base.size;
			}
			set	
			{
				base.size = value;
			}
		}

		public Camera cam
        {
            get
            {
                return camera_;
            }
            set
            {
                camera_ = value;
                Vector2 screenSize;
				// Example: Screen.height 1080 and aspect 16/9 give size 1280x720 and PixelDensity
				// 1.5.
				screenSize.y = Mathf.Clamp(Screen.height,MinHeight,MaxHeight);
				// cam returns camera_, which is set just above, so it must be assigned before this
				// line.
				screenSize.x = screenSize.y * (cam.aspect);
				PixelDensity =  Screen.height / screenSize.y;
				size = screenSize;
            }
        }
        public override bool UpdateTree()
        {
            return true;
        }
        public override void Awake()
        {
            base.Awake();
            // Clipping is switched off for this root node.
            clip_ = false;
        }
		public override void LateUpdate()
		{
            UpdateNode(false);
	    }

        void OnDrawGizmosSelected()
        {
            DrawGizmosBorder(UnityEngine.Color.white);
        }
        void OnDrawGizmos()
        {
            DrawGizmosForSelect();

            DrawGizmosBorder(UnityEngine.Color.gray);
        }
	}
}
