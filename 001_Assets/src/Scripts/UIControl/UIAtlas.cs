/*
 * Keeps a serialized list of name-to-sprite pairs and shows one of them, chosen by name, through
 * the inherited sprite drawing. Selecting a name looks up its pair and assigns that sprite through
 * the sprite setter. The setter flags the change and resizes the widget unless its size is kept.
 * AddSprite and DelSprite edit the list and pick a new sprite when none is shown or when the shown
 * one is removed. SetData selects a sprite using the text form of whatever it receives.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZENLANIX.UI
{
    /// <summary>
    /// UI sprite atlas widget.
    /// </summary>
    public class UISpriteAtlas : UISprite
    {
        /// <summary>
        /// Serializable pair so the list is stored with the component; names are matched with ==,
        /// which is exact and case-sensitive.
        /// </summary>
        [System.Serializable]
        public class AtlasSprite
        {
            public string name;
            public Sprite sprite;
        }

        [SerializeField, HideInInspector] // Setting
        private string spriteName_;

        [SerializeField, HideInInspector] // Setting
        private List<AtlasSprite> atlas_ = new List<AtlasSprite>();

        /// <summary>
        /// Returns the live list itself, so callers that change it directly skip the reselection
        /// done by AddSprite and DelSprite.
        /// </summary>
        public List<AtlasSprite> spriteList
        {
            get { return atlas_; }
        }
        /// <summary>
        /// Assigning the same sprite again does nothing; otherwise the drawn frame sprite follows,
        /// the sprite flag is raised for the next render, and the widget takes the sprite's pixel
        /// size unless keepSize_ is set.
        /// </summary>
        public override Sprite sprite
        {
            get 
            { 
                return sprite_;
             }
            set 
            {
                    if (sprite_ != value)
                    {
                        sprite_ = value;
                        frameSprite_ = sprite_;
                        SetChanged(FlagSprite);
                        if( !keepSize_ )
                        {
                            MakePixelPerfect();
                        }
                    }
            }
        }

        public string spriteName
        {
            get { return spriteName_; }
            set 
            {
                // An unknown name is ignored, so the sprite and spriteName_ keep their previous
                // values; with duplicate names the first match would win.
                AtlasSprite node = atlas_.Find( (x) => { return x.name == value; });
                if ( node != null )
                {
                    sprite = node.sprite;
                    spriteName_ = node.name;
                }
            }
        }

        public void AddSprite(string name, Sprite s)
        {
            // Adding an existing name replaces its sprite in place and keeps its list position.
            AtlasSprite node = atlas_.Find( (x) => { return x.name == name ; } );
            if ( node == null )
            {
                node = new AtlasSprite();
                atlas_.Add(node);
            }
            node.name = name;
            node.sprite = s;

            // The first sprite added while nothing is shown becomes the shown one; later additions
            // leave the current choice alone.
            if ( sprite_ == null )
            {
                spriteName = name;
            }

        }

        public void DelSprite(string name)
        {
            atlas_.RemoveAll((x) => { return x.name == name;});
            // Only removing the shown name forces a new choice: the first remaining entry, or an
            // empty name and no sprite when the list is empty.
            if ( spriteName_ == name )
            {
                if ( atlas_.Count > 0 )
                {
                    spriteName = atlas_[0].name;
                }
                else 
                {
                    spriteName_ = string.Empty;
                    sprite = null;
                }
            }
        }

        /// <summary>
        /// null is ignored; any other object becomes a name via ToString, e.g. the int 3 selects
        /// the entry named "3".
        /// </summary>
        public override void SetData(object data)
        {
            if ( data != null )
            {
                spriteName = data.ToString();
            }
        }
    }
}
