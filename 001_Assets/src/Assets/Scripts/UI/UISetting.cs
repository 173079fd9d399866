/*
 * Holds named fonts and colors that UI nodes look up by name. Adding a name already present leaves
 * the existing entry untouched, and removing deletes every entry with that name. Lookups return
 * the first match or null, while GetColor falls back to white.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZENLANIX.UI
{
    public class UISetting : MonoBehaviour
    {
        [System.Serializable]
        public class UIFont
        {
            public string name;
            public Font font;
        }

        [System.Serializable]
        public class UIColor
        {
            public string name;
            public Color color;
        }

        /// <summary>
        /// These lists are public, so entries added to them directly can repeat a name; lookups
        /// then use the first.
        /// </summary>
        public List<UIFont> fonts = new List<UIFont>();
        public List<UIColor> colors = new List<UIColor>();

        /// <summary>
        /// Names already listed are ignored, so the first font registered under a name stays.
        /// </summary>
        public void AddFont(string name, Font font)
        {
            UIFont uif = fonts.Find(x => x.name == name);
            if (uif != null)
            {
                return;
            }
            uif = new UIFont();
            uif.name = name;
            uif.font = font;
            fonts.Add(uif);
        }

        public void DelFont(string name)
        {
            fonts.RemoveAll((x) => {return x.name == name;});
        }

        public UIFont GetUIFont(string name)
        {
            UIFont uif = fonts.Find(x => x.name == name);
            if (uif != null)
            {
                return uif;
            }
            return null;
        }

        public void AddColor(string name, Color color)
        {
            UIColor uic = colors.Find(x => x.name == name);
            if (uic != null)
            {
                return;
            }
            uic = new UIColor();
            uic.name = name;
            uic.color = color;
            colors.Add(uic);
        }

        public void DelColor(string name)
        {
            colors.RemoveAll((x) => {return x.name == name;});
        }

        public UIColor GetUIColor(string name)
        {
            UIColor uic = colors.Find(x => x.name == name);
            if (uic != null)
            {
                return uic;
            }
            return null;
        }

        /// <summary>
        /// Use GetUIColor when a missing name must be told apart from a color that is white.
        /// </summary>
        public Color GetColor(string name)
        {
            UIColor uic = GetUIColor(name);
            if (uic != null)
            {
                return uic.color;
            }
            return Color.white;
        }
    }
}
