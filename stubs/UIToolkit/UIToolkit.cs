// Stand-in for the UIToolkit plug-in's managers and fonts: UI (the screen settings), UIToolkit (the
// component that owns the sprites), UIText (a font that makes text instances), UITextAlignMode and
// UIEdgeOffsets. Nothing is drawn and no texture or font file is read.
using UnityEngine;

public class UI : MonoBehaviour
{
    // The first UIToolkit component that woke up; elements made without a toolkit belong to it.
    public static UIToolkit firstToolkit;

    // Screens narrower than this count as low resolution (GameController.IsLowResDevice).
    public int maxWidthOrHeightForSD = 960;
}

public class UIToolkit : MonoBehaviour
{
    void Awake()
    {
        if (UI.firstToolkit == null)
            UI.firstToolkit = this;
    }

    public UISprite addSprite(string filename, int xPos, int yPos, int depth = 0)
    {
        UISprite sprite = new UISprite(this, filename);
        sprite.PlaceAtPixels(xPos, yPos);
        return sprite;
    }
}

public enum UITextAlignMode
{
    PIXEL,
    PIXEL_RIGHT,
    CENTER
}

// Extra touch area around a button, in pixels, on each side.
public class UIEdgeOffsets
{
    public int top, left, bottom, right;

    public UIEdgeOffsets(int all)
    {
        top = left = bottom = right = all;
    }
}

public class UIText
{
    public readonly UIToolkit manager;
    public readonly string fontFile;
    public readonly string textureFile;

    public UIText(string fontFile, string textureFile)
    {
        manager = UI.firstToolkit;
        this.fontFile = fontFile;
        this.textureFile = textureFile;
    }

    // xPos and yPos are pixels from the top-left of the screen (or of the parent, once one is set).
    public UITextInstance addTextInstance(string text, float xPos, float yPos, float scale = 1.0f)
    {
        UITextInstance instance = new UITextInstance(this, text, scale);
        instance.PlaceAtPixels(xPos, yPos);
        return instance;
    }
}
