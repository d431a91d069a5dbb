// Stand-in for NGUI (UIBasicSprite, UISprite, UI2DSprite, UITexture, UIAtlas, UISpriteData): sprite widgets that keep what they show; draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
    public enum Flip
    {
        Nothing,
        Horizontally,
        Vertically,
        Both,
    }

    [SerializeField] protected Flip mFlip = Flip.Nothing;

    public virtual float pixelSize
    {
        get { return 1f; }
    }
}

[Serializable]
public class UISpriteData
{
    public string name = "Sprite";
    public int x;
    public int y;
    public int width;
    public int height;
    public int borderLeft;
    public int borderRight;
    public int borderTop;
    public int borderBottom;
}

/// <summary>A texture cut into named sprites (pixel rectangles, y running down from the top).</summary>
public class UIAtlas : MonoBehaviour
{
    public Texture texture;
    public float pixelSize = 1f;
    public List<UISpriteData> spriteList = new List<UISpriteData>();

    public UISpriteData GetSprite(string name)
    {
        return spriteList.Find(s => s.name == name);
    }
}

public class UISprite : UIBasicSprite
{
    [SerializeField] protected UIAtlas mAtlas;
    [SerializeField] protected string mSpriteName = "";

    [NonSerialized] protected UISpriteData mSprite;

    public UIAtlas atlas
    {
        get { return mAtlas; }
        set { mAtlas = value; mSprite = null; MarkAsChanged(); }
    }

    public string spriteName
    {
        get { return mSpriteName; }
        set { mSpriteName = value; mSprite = null; MarkAsChanged(); }
    }

    public Texture mainTexture
    {
        get { return mAtlas != null ? mAtlas.texture : null; }
    }

    public override float pixelSize
    {
        get { return mAtlas != null ? mAtlas.pixelSize : 1f; }
    }

    /// <summary>Sizes the widget to the sprite's pixels.</summary>
    public override void MakePixelPerfect()
    {
        // The size comes from the bare sprite rectangle times pixelSize. There are no padding
        // fields, so unlike NGUI no padding is added, and the local position is not rounded to
        // whole pixels as NGUI's MakePixelPerfect does.
        UISpriteData sprite = mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
        if (sprite == null)
            return;
        width = Mathf.RoundToInt(sprite.width * pixelSize);
        height = Mathf.RoundToInt(sprite.height * pixelSize);
    }
}

public class UI2DSprite : UIBasicSprite
{
    [SerializeField] protected Sprite mSprite;

    public Sprite sprite2D
    {
        get { return mSprite; }
        set { mSprite = value; MarkAsChanged(); }
    }

    /// <summary>Sizes the widget to the sprite's rectangle.</summary>
    public override void MakePixelPerfect()
    {
        if (mSprite == null)
            return;
        Rect r = mSprite.rect;
        width = Mathf.RoundToInt(r.width);
        height = Mathf.RoundToInt(r.height);
    }
}

public class UITexture : UIBasicSprite
{
    [SerializeField] protected Texture mTexture;
    [SerializeField] protected Rect mRect = new Rect(0f, 0f, 1f, 1f);

    public Texture mainTexture
    {
        get { return mTexture; }
        set { mTexture = value; MarkAsChanged(); }
    }

    public Rect uvRect
    {
        get { return mRect; }
        set { mRect = value; MarkAsChanged(); }
    }
}
