// Stand-in for UIToolkit's layout containers: UIVerticalLayout and UIHorizontalLayout (and their
// base). A container stacks its children around its own position, top to bottom or left to right,
// using the elements' nominal sizes, and hiding it hides them. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIAbstractContainer : UIObject
{
    public enum UIContainerAlignMode { Left, Center, Right }

    public UIContainerAlignMode alignMode = UIContainerAlignMode.Center;
    public readonly int spacing; // pixels between children
    public readonly List<UIObject> children = new List<UIObject>();
    private readonly bool m_Vertical;

    protected UIAbstractContainer(int spacing, bool vertical) : base(UI.firstToolkit, false)
    {
        this.spacing = spacing;
        m_Vertical = vertical;
    }

    public override string Label { get { return string.Empty; } }

    public override bool hidden
    {
        get { return base.hidden; }
        set
        {
            base.hidden = value;
            foreach (UIObject child in children)
                child.hidden = value;
        }
    }

    public void addChild(params UISprite[] newChildren)
    {
        foreach (UISprite child in newChildren)
        {
            child.container = this;
            children.Add(child);
        }
    }

    // The size is always worked out from the children, so there is nothing to store.
    public void matchSizeToContentSize() { }

    internal override Vector2 Size
    {
        get
        {
            float along = 0, across = 0;
            foreach (UIObject child in children)
            {
                Vector2 s = child.Size;
                along += m_Vertical ? s.y : s.x;
                across = Mathf.Max(across, m_Vertical ? s.x : s.y);
            }
            along += Gap * Mathf.Max(0, children.Count - 1);
            return m_Vertical ? new Vector2(across, along) : new Vector2(along, across);
        }
    }

    private float Gap
    {
        get { return m_Vertical ? (float)spacing / Screen.height : (float)spacing / Screen.width; }
    }

    // The child's centre: stacked in order along the container, centred across it, the whole stack
    // centred on the container's position.
    internal Vector2 PositionOf(UIObject child)
    {
        Vector2 centre = ScreenPosition;
        Vector2 size = Size;
        float start = m_Vertical ? centre.y - size.y / 2 : centre.x - size.x / 2;
        foreach (UIObject c in children)
        {
            float length = m_Vertical ? c.Size.y : c.Size.x;
            if (c == child)
            {
                float mid = start + length / 2;
                return m_Vertical ? new Vector2(centre.x, mid) : new Vector2(mid, centre.y);
            }
            start += length + Gap;
        }
        return centre;
    }
}

public class UIVerticalLayout : UIAbstractContainer
{
    public UIVerticalLayout(int spacing) : base(spacing, true) { }
}

public class UIHorizontalLayout : UIAbstractContainer
{
    public UIHorizontalLayout(int spacing) : base(spacing, false) { }
}
