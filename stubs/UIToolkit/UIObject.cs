// Stand-in for UIToolkit's elements: UIObject (the base), UITextInstance, UISprite, UIButton and
// UISlider. Each keeps its state (text, hidden, colour, scale, the place it was put) so that the
// example and the tests can see the screen, press a button and move a slider. Nothing is drawn.
// Positions are kept as fractions of the screen from its top-left corner, y growing downward.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UIObject
{
    // Every element made since the last Reset, in creation order (layout containers are not listed).
    public static List<UIObject> All = new List<UIObject>();

    public static void Reset()
    {
        All.Clear();
        UI.firstToolkit = null;
    }

    private enum Anchor { Pixels, Center, TopLeft, TopRight, BottomLeft, BottomRight, Bottom }

    private Anchor m_Anchor = Anchor.Pixels;
    private float m_A, m_B; // vertical, then horizontal offset (pixels for Anchor.Pixels, else fractions)
    private bool m_Hidden;

    public readonly UIToolkit manager;
    public Color color = Color.white;
    public Vector3 scale = Vector3.one;
    public UIObject parentUIObject;      // positions are taken relative to it
    public bool centered;                // centerize() was called
    internal UIAbstractContainer container;

    protected UIObject(UIToolkit manager, bool listed = true)
    {
        this.manager = manager;
        if (listed)
            All.Add(this);
    }

    public virtual bool hidden
    {
        get { return m_Hidden; }
        set { m_Hidden = value; }
    }

    // Not hidden, and no container holding it is hidden.
    public bool Visible
    {
        get { return !hidden && (container == null || container.Visible); }
    }

    // What the element shows: a text's text, a sprite's file name.
    public abstract string Label { get; }

    // Nominal size as a fraction of the screen (no texture is read to know the real one).
    internal virtual Vector2 Size
    {
        get { return new Vector2(0.05f * scale.x, 0.05f * scale.y); }
    }

    public void centerize() { centered = true; }

    internal void PlaceAtPixels(float x, float y) { Place(Anchor.Pixels, y, x); }

    public void positionCenter() { Place(Anchor.Center, 0, 0); }
    public void positionFromCenter(float topPercent, float leftPercent) { Place(Anchor.Center, topPercent, leftPercent); }
    public void positionFromTopLeft(float topPercent, float leftPercent) { Place(Anchor.TopLeft, topPercent, leftPercent); }
    public void positionFromTopRight(float topPercent, float rightPercent) { Place(Anchor.TopRight, topPercent, rightPercent); }
    public void positionFromBottomLeft(float bottomPercent, float leftPercent) { Place(Anchor.BottomLeft, bottomPercent, leftPercent); }
    public void positionFromBottomRight(float bottomPercent, float rightPercent) { Place(Anchor.BottomRight, bottomPercent, rightPercent); }
    public void positionFromBottom(float bottomPercent, float leftPercent) { Place(Anchor.Bottom, bottomPercent, leftPercent); }

    private void Place(Anchor anchor, float a, float b)
    {
        m_Anchor = anchor;
        m_A = a;
        m_B = b;
    }

    // Where the element is: x, y as fractions of the screen from the top-left, y downward. An element
    // in a layout is where the layout puts it; one with a parent is placed in its parent's frame
    // (a point: the parent's position), else in the screen's frame.
    public Vector2 ScreenPosition
    {
        get
        {
            if (container != null)
                return container.PositionOf(this);

            float left = 0, right = 1, top = 0, bottom = 1;
            if (parentUIObject != null)
            {
                Vector2 p = parentUIObject.ScreenPosition;
                left = right = p.x;
                top = bottom = p.y;
            }
            float cx = (left + right) / 2, cy = (top + bottom) / 2;
            switch (m_Anchor)
            {
                case Anchor.Center: return new Vector2(cx + m_B, cy + m_A);
                case Anchor.TopLeft: return new Vector2(left + m_B, top + m_A);
                case Anchor.TopRight: return new Vector2(right - m_B, top + m_A);
                case Anchor.BottomLeft: return new Vector2(left + m_B, bottom - m_A);
                case Anchor.BottomRight: return new Vector2(right - m_B, bottom - m_A);
                case Anchor.Bottom: return new Vector2(cx + m_B, bottom - m_A);
                default: return new Vector2(left + m_B / Screen.width, top + m_A / Screen.height);
            }
        }
    }
}

public class UITextInstance : UIObject
{
    public readonly UIText font;
    public string text;
    public float textScale;
    public UITextAlignMode alignMode = UITextAlignMode.PIXEL;

    internal UITextInstance(UIText font, string text, float scale) : base(font.manager)
    {
        this.font = font;
        this.text = text;
        textScale = scale;
    }

    public override string Label { get { return text; } }
}

public class UISprite : UIObject
{
    public class SpriteAnimation
    {
        public string name;
        public float frameTime;
        public string[] frames;
    }

    public readonly string spriteFile;
    public readonly Dictionary<string, SpriteAnimation> animations = new Dictionary<string, SpriteAnimation>();
    public SpriteAnimation playingAnimation;
    public int playingLoopCount;

    internal UISprite(UIToolkit manager, string file) : base(manager)
    {
        spriteFile = file;
    }

    public override string Label { get { return spriteFile; } }

    public SpriteAnimation addSpriteAnimation(string name, float animationFrameDuration, params string[] filenames)
    {
        SpriteAnimation anim = new SpriteAnimation { name = name, frameTime = animationFrameDuration, frames = filenames };
        animations[name] = anim;
        return anim;
    }

    // Remembers which animation plays and how many times; no frames are shown.
    public void playSpriteAnimation(string name, int loopCount)
    {
        playingAnimation = animations[name];
        playingLoopCount = loopCount;
    }
}

public class UIButton : UISprite
{
    public readonly string highlightedFile;
    public UIEdgeOffsets normalTouchOffsets;
    public UIEdgeOffsets highlightedTouchOffsets;
    public event Action<UIButton> onTouchUpInside;

    private UIButton(UIToolkit manager, string filename, string highlightedFilename) : base(manager, filename)
    {
        highlightedFile = highlightedFilename;
    }

    public static UIButton create(string filename, string highlightedFilename, int xPos, int yPos)
    {
        return create(UI.firstToolkit, filename, highlightedFilename, xPos, yPos);
    }

    public static UIButton create(UIToolkit manager, string filename, string highlightedFilename, int xPos, int yPos)
    {
        UIButton button = new UIButton(manager, filename, highlightedFilename);
        button.PlaceAtPixels(xPos, yPos);
        return button;
    }

    // A finger lifted inside the button.
    public void Press()
    {
        if (onTouchUpInside != null)
            onTouchUpInside(this);
    }
}

public class UISlider : UISprite
{
    public readonly string trackFile;
    private float m_Value;
    public event Action<UISlider, float> onChange;

    private UISlider(UIToolkit manager, string knobFilename, string trackFilename) : base(manager, knobFilename)
    {
        trackFile = trackFilename;
    }

    public static UISlider create(string knobFilename, string trackFilename, int xPos, int yPos)
    {
        UISlider slider = new UISlider(UI.firstToolkit, knobFilename, trackFilename);
        slider.PlaceAtPixels(xPos, yPos);
        return slider;
    }

    public override string Label { get { return "slider"; } }

    // The track is wider than a button.
    internal override Vector2 Size
    {
        get { return new Vector2(0.3f * scale.x, 0.05f * scale.y); }
    }

    // From 0 (left end) to 1 (right end). Setting it does not raise onChange; a drag does.
    public float value
    {
        get { return m_Value; }
        set { m_Value = Mathf.Clamp01(value); }
    }

    // The finger drags the knob to that value.
    public void Slide(float newValue)
    {
        value = newValue;
        if (onChange != null)
            onChange(this, m_Value);
    }
}
