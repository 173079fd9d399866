/*
 * Scales a widget uniformly so it either fits inside or covers the screen, once at Start or when
 * Applay is called. Without a widget nothing happens.
 */
using UnityEngine;

/// <summary>
/// AspectFit takes the smaller screen-to-widget ratio so the whole widget shows. AspectFull takes
/// the larger one so the screen is covered.
/// </summary>
public enum Aspect
{
    AspectFit,
    AspectFull
}

namespace ZENLANIX.UI
{
    public class UITextureAdapter : MonoBehaviour
    {
        public UIWidget widget;
        public Vector2 scaleRation = new Vector2();
        public Aspect aspect = Aspect.AspectFull;

        private void Start()
        {
            this.Applay();
        }

        private void Update()
        {
        }

        public void Applay()
        {
            if (widget == null)
            {
                return;
            }
            this.CalcFix();
        }

        protected void CalcFix()
        {
            Vector2 screenSize = UIManager.ScreenSize + Vector2.one;

            // The effective size is the fixed size plus the screen-proportional part, times the
            // current scale.
            Vector2 widgetSize = widget.size;
            widgetSize.x += widget.unifiedSize.x * screenSize.x;
            widgetSize.y += widget.unifiedSize.y * screenSize.y;
            widgetSize.x *= widget.scaleSize.x;
            widgetSize.y *= widget.scaleSize.y;

            // For a screen of 1000x2000 (after the +1) and a 500x500 widget at scale 1, the ratios
            // are (2,4). Fit picks 2 and Full picks 4. Multiplying by the old scale cancels the
            // scale already folded into widgetSize, so calling Applay again gives the same result.
            this.scaleRation = new Vector2(screenSize.x / widgetSize.x, screenSize.y / widgetSize.y);
            switch (aspect)
            {
                case Aspect.AspectFit:
                    {
                        this.scaleRation.x = this.scaleRation.y = Mathf.Min(this.scaleRation.x, this.scaleRation.y);
                        break;
                    }
                case Aspect.AspectFull:
                    {
                        this.scaleRation.x = this.scaleRation.y = Mathf.Max(this.scaleRation.x, this.scaleRation.y);
                        break;
                    }
            }
            this.scaleRation.x *= widget.scaleSize.x;
            this.scaleRation.y *= widget.scaleSize.y;
            widget.scaleSize = this.scaleRation;
        }
    }
}
