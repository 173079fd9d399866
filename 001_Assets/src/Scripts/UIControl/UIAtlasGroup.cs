/*
 * Holds a serialized list of named UISpriteAtlas components and shows one sprite picked by an
 * atlas name plus a sprite name. Both names are stored. Changing either one finds the current
 * atlas entry, then looks for the sprite name in that atlas's spriteList. The result goes through
 * the sprite setter, which flags the change and resizes unless the size is kept. AddAtlas and
 * DelAtlas keep the selection on an existing atlas where one remains, and SetData accepts an
 * "atlas.sprite" path.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZENLANIX.UI
{
    public class UISpriteAtlasGroup : UISprite
    {
        /// <summary>
        /// Serializable pair; this name is the key used by atlasName and SetData and is separate
        /// from any names inside the referenced atlas.
        /// </summary>
        [System.Serializable]
        public class AtlasInfo
        {
            public string name;
            public UISpriteAtlas atlas;
        }

        [SerializeField, HideInInspector] // Setting
        private string atlasName_;

        [SerializeField, HideInInspector] // Setting
        private string spriteName_;

        [SerializeField, HideInInspector] // Setting
        private List<AtlasInfo> atlasList_ = new List<AtlasInfo>();

        public List<AtlasInfo> atlasList
        {
            get { return atlasList_; }
        }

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
                        if (!keepSize_)
                        {
                            MakePixelPerfect();
                        }
                    }
            }
        }

        /// <summary>
        /// Resolves the current atlas by name on every read and returns null when no entry carries
        /// atlasName_.
        /// </summary>
        public UISpriteAtlas atlas
        {
            get 
            {
                AtlasInfo node = atlasList_.Find( (x) => { return x.name == atlasName_; });
                if ( node != null )
                {
                    return node.atlas;
                }
                return null;
            }
        }

        public string spriteName
        {
            get { return spriteName_; }
            // The name is stored even when nothing matches, so a later atlasName change can
            // resolve it in the new atlas. If the selected atlas lacks the name, the sprite is
            // cleared. If no atlas entry is selected, the shown sprite stays as it was.
            set 
            {
                spriteName_ = value;
                AtlasInfo node = atlasList_.Find( (x) => { return x.name == atlasName_; });
                if ( node != null)
                {
                    UISpriteAtlas.AtlasSprite s = node.atlas.spriteList.Find((x) => { return x.name == value;});
                    if ( s != null )
                    {
                        sprite = s.sprite;
                    }
                    else
                    {
                        sprite = null;
                    }
                }
            }
        }

        public string atlasName
        {
            get { return atlasName_; }
            set 
            {
                // Only names in the list are accepted; an unknown name clears the selection and
                // the shown sprite but keeps spriteName_. Assigning spriteName_ to itself looks
                // the same sprite name up in the newly chosen atlas, e.g. switching from atlas "a"
                // to "b" keeps showing "icon" if "b" has it.
                AtlasInfo node = atlasList_.Find( (x) => { return x.name == value; });
                if ( node != null )
                {
                    atlasName_ = value;
                    spriteName = spriteName_;
                }
                else 
                {
                    atlasName_ = string.Empty;
                    sprite = null;
                }
            }
        }

        public void AddAtlas(string name, UISpriteAtlas atlas)
        {
            // Re-adding a name replaces that entry's atlas reference in place.
            AtlasInfo node = atlasList_.Find( (x) => { return x.name == name; });
            if ( node == null )
            {
                node = new AtlasInfo();
                node.name = name;
                atlasList_.Add(node);
            }
            node.name = name;
            node.atlas = atlas;

            // When no atlas is selected yet, the new one is selected directly. It then shows the
            // sprite that the atlas component itself currently has selected, not the sprite name
            // previously stored here.
            if ( string.IsNullOrEmpty(atlasName_))
            {
                atlasName_ = name;
                spriteName = atlas.spriteName;
            }
        }

        public void DelAtlas(string name)
        {
            atlasList_.RemoveAll((x) => { return x.name == name;});
            // Removing the selected atlas falls back to the first remaining entry through
            // atlasName, which keeps the stored sprite name; with none left, both names and the
            // sprite are cleared.
            if ( atlasName_ == name )
            {
                if ( atlasList_.Count > 0 )
                {
                    atlasName = atlasList_[0].name;
                }
                else
                {
                    atlasName_ = string.Empty;
                    spriteName_ = string.Empty;
                    sprite = null;
                }
            }
        }

        public override void SetData(object data)
        {
            Debug.Log("UISpriteAtlasGroup  set sprite path: " + data);
            if ( data == null )
            {
                return;
            }
            string spritePath = data.ToString();
            // The path must split on '.' into exactly two parts, e.g. "icons.star" selects atlas
            // "icons" then sprite "star", while "star" or "a.b.c" changes nothing.
            string[] names = spritePath.Split('.');
            if ( names != null && names.Length == 2 )
            {
                // The atlas is set first so that the following sprite name is looked up in the new
                // atlas.
                atlasName = names[0];
                spriteName = names[1];
            }
        }
    }

}
