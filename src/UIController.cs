/*
 * Builds and runs every menu and in-game overlay: the title, settings, credits, game-over and
 * game-complete screens, and the score, multiplier and message readouts. Start creates each widget
 * once, sorts text into two colour groups and the icons into a third list, and then hides each
 * screen through its setter. After that, other components drive the UI only through the public
 * setters and methods, which switch visibility and refresh text. Button handlers call back into
 * GameController, Prefs, the purchase component and the menu AudioSource, and timed effects run as
 * coroutines. Update pulses the action labels and treats Escape as the home button.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIController : MonoBehaviour {
    /// <summary>
    /// Screen-fraction insets for the corner icons. The home button uses only the Y value, as its
    /// gap from the bottom edge.
    /// </summary>
    private const float kBUTTON_OFFSET_X = 0.02f;
    private const float kBUTTON_OFFSET_Y = 0.02f;
    /// <summary>
    /// Resting size of the multiplier text. ScaleMultiplier also eases back towards this value
    /// after each change.
    /// </summary>
    private const float kMULTIPLIER_TEXT_SCALE = 0.8f;
    
    /// <summary>
    /// Title-font text manager that the UIText helper adds instances to. Inside this class the name
    /// UIText also denotes that helper method, but `new UIText(...)` in Start still resolves to the
    /// type.
    /// </summary>
    private UIText m_UIText;
    private UIText m_TitleFont;
    private UIText m_DebugText;

    // Common buttons
    private UIButton    m_InfoButton;

    private UIButton    m_SettingsButton;

    private UIButton    m_HomeButton;

    private UIButton    m_AchievementsButton;

    private UIButton    m_LeaderboardsButton;

    private UIButton    m_HelpButton;

    // Title Screen
    
    private UIButton    m_PlayButton;

    /// <summary>
    /// This label sits over m_PlayButton and is recoloured every frame by Update.
    /// </summary>
    private UITextInstance m_PlayText;

    private UISprite    m_Logo;
    
    // Game Over Screen
    private UITextInstance m_GameOverText;
    // Score
    private UIVerticalLayout m_ScoreLayout;
    private UIButton m_ScoreTitleButton;
    private UIButton m_ScoreBodyButton;
    UITextInstance m_ScoreTitleText;
    UITextInstance m_ScoreBodyText;
    // High Score
    private UIVerticalLayout m_HighScoreLayout;
    private UIButton m_HighScoreTitleButton;
    private UIButton m_HighScoreBodyButton;
    UITextInstance m_HighScoreTitleText;
    UITextInstance m_HighScoreBodyText;
    // Games played
    UITextInstance m_GamesPlayedTitle;
    UITextInstance m_GamesPlayedBody;
    // Time played
    UITextInstance m_TimePlayedTitle;
    UITextInstance m_TimePlayedBody;
    // Retry
    private UIButton    m_GameOverRetryButton;
    private UITextInstance m_GameOverRetryText;
    // Continue
    private UIButton m_GameOverContinueButton;
    private UITextInstance m_GameOverContinueText;
    /// <summary>
    /// Lock icon drawn over the continue button. The RetryOrContinue layout shows it only while
    /// Prefs.AllowContinue is false, and ColorB sets its colour.
    /// </summary>
    private UIButton m_ContinueLockButton;
    // Play again
    private UIButton m_GameOverPlayAgainButton;
    private UITextInstance m_GameOverPlayAgainText;
    
    // Game Complete Screen

    private UITextInstance m_GameCompleteText;

    // Game Screen
    
    private UITextInstance m_ScoreText;
    
    private UITextInstance m_MultiplierText;
    
    private UITextInstance m_LevelMessageText;

    private UITextInstance  m_UIMessageText;

    UITextInstance m_NewHighScoreText;
    
    // Settings
    private UISprite m_IPhone;

    private UISlider m_SensSlider;

    private UITextInstance m_SensTitle;

    private UITextInstance m_LowText;

    private UITextInstance m_HighText;

    private UIButton m_LowButton;

    private UIButton m_HighButton;

    private UIHorizontalLayout m_SensLayout;
    
    // Info screen
    
    private UITextInstance[] m_CreditsText;
    
    /// <summary>
    /// Lines alternate heading and value: even indices are headings and odd indices are the entries
    /// under them. Start uses this parity for spacing, and m_CreditColours uses it for colour.
    /// </summary>
    private string[] m_Credits = {
        "Game design and programming:",
        "Alex Doe",
        "Music and audio design:",
        "Sample Sound Studio",
        "Special Thanks:",
        "Anna, Beth and Clara",
        "For feedback and support go to:",
        "getsatisfaction.com/brirorio"
    };
    
    /// <summary>
    /// One entry per credit line is read, 0 for the ColorA group and 1 for the ColorB group. The
    /// Start loop indexes this array by credit position, so it must be at least as long as
    /// m_Credits.
    /// </summary>
    private int[] m_CreditColours = {
	0,1,0,1,0,1,0,1,0
    };
    
    // Themes
    
    private List<UITextInstance> m_AllTextA;
    
    /// <summary>
    /// Texts recoloured by the ColorB setter. Start fills it with the section titles, the LOW/HIGH
    /// labels, the multiplier and the odd-indexed credit lines.
    /// </summary>
    private List<UITextInstance> m_AllTextB;
    
    /// <summary>
    /// Every corner icon made in Start. IconColor writes its value to all of them.
    /// </summary>
    private List<UIButton> m_AllIcons;

    public string Palette  {
        get;
        set;
    }
	
    private Color _ColorA;
    
    /// <summary>
    /// The setter stores the colour and pushes it to each text in m_AllTextA at that moment, so it
    /// must not run before Start has created the lists. Update also reads this value every frame to
    /// tint the pulsing action labels.
    /// </summary>
    public Color ColorA
    {
	    get {return _ColorA;}
        set
        {
            _ColorA = value;
            foreach (UITextInstance i in m_AllTextA)
            {
                i.color = value;
            }
        }
    }
	
	private Color _ColorB;

    /// <summary>
    /// Besides the m_AllTextB texts, this also recolours the continue lock and the sensitivity
    /// slider, so both must already exist when it is set.
    /// </summary>
    public Color ColorB
    {
	    get {return _ColorB;}
        set
        {
            _ColorB = value;
            foreach (UITextInstance i in m_AllTextB)
            {
                i.color = value;
            }
            m_ContinueLockButton.color = value;
            m_SensSlider.color = value;
        }
    }
    
    /// <summary>
    /// Write-only: the colour is applied to the icons and not stored, so there is nothing to read
    /// back.
    /// </summary>
    public Color IconColor
    {
        set
        {
            foreach (UIButton i in m_AllIcons)
            {
                i.color = value;
            }
        }
    }
    
    // End themes
    
    private UIButton m_BackButton;
    
    private AudioSource m_Audio;
    
    /// <summary>
    /// Phase angle in radians for the label pulse in Update, kept within 0 to 2π.
    /// </summary>
    private float m_Timer = 0;
    
    GameController m_GameController;
	Prefs m_Prefs;
    
    InAppPurchase m_IAP;

    /// <summary>
    /// Makes a blank-textured button, centred on its own origin and stretched by the given factors.
    /// Start uses these as backing and touch areas, and parents text labels to them.
    /// </summary>
    UIButton EmptyButton(float scaleX = 1.0f, float scaleY = 1.0f)
    {
        UIButton button = UIButton.create("emptyUp.png", "emptyDown.png", 0, 0);
	    button.centerize();
        button.scale = new Vector3(scaleX, scaleY, 1.0f);
        return button;
    }
    
    /// <summary>
    /// Adds a centre-aligned title-font label. It sets the parent before positioning, so top and
    /// left are offsets from the centre after the parent is applied. A null parent leaves the label
    /// free.
    /// </summary>
    UITextInstance UIText(string text, float scale = 1.0f, float top = 0.0f, float left = 0.0f, UIButton parent = null)
    {
        UITextInstance result = m_UIText.addTextInstance(text, 0, 0, scale);
        result.alignMode = UITextAlignMode.CENTER;
        result.parentUIObject = parent;
        result.positionFromCenter(top, left);
        return result;
    }
    
    /// <summary>
    /// Same as UIText but uses the debug font manager. Most small labels and button captions come
    /// from here.
    /// </summary>
    UITextInstance DebugText(string text, float scale = 1.0f, float top = 0.0f, float left = 0.0f, UIButton parent = null)
    {
	    UITextInstance result = m_DebugText.addTextInstance(text, 0, 0, scale);
        result.alignMode = UITextAlignMode.CENTER;
        result.parentUIObject = parent;
        result.positionFromCenter(top, left);
        return result;
    }

    /// <summary>
    /// Formats seconds as total hours, then two-digit minutes and seconds. For example, 3725
    /// becomes "1:02:05". Hours are not wrapped at 24, so 90000 becomes "25:00:00".
    /// </summary>
    string FormatTime(float t)
    {
        System.TimeSpan ts = System.TimeSpan.FromSeconds(t);
        return string.Format("{0}:{1:00}:{2:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
    }

    /// <summary>
    /// Shared offset: the horizontal inset of the games-played row on normal devices, and the
    /// vertical centre offset of the retry, continue and play-again buttons.
    /// </summary>
    const float YPOS = 0.28f;

    /// <summary>
    /// Builds the whole UI in one pass. Each Show*, Buttons or Restart setter call here comes only
    /// after every widget that setter touches exists, because the setters dereference those fields
    /// directly.
    /// </summary>
    void Start()
    {
        Palette = "cult";

        // Scene lookups done once. The handlers below use these cached components, except where
        // they look objects up again by name.
        m_GameController = Globals.Find("GameControllerObject").GetComponent<GameController>();

	    m_Prefs = Globals.Find("PrefsObject").GetComponent<Prefs>();
	
        m_IAP = Globals.Find("IAP").GetComponent<InAppPurchase>();
	
        // Text

        m_UIText = new UIText("UI/title_font", "title_font.png");
        // Second font, used for captions, titles, credits and the multiplier.
        m_DebugText = new UIText("UI/debug_font", "debug_font.png");

        m_AllIcons = new List<UIButton>();
        m_AllTextA = new List<UITextInstance>();
        m_AllTextB = new List<UITextInstance>();

        // Settings button
        
        m_SettingsButton = UIButton.create("setting.png", "setting.png", 0, 0);
        // The settings and help icons share the bottom-right corner. The Buttons setter never
        // shows both in the same mode.
        m_SettingsButton.positionFromBottomRight(kBUTTON_OFFSET_X, kBUTTON_OFFSET_Y);
        m_SettingsButton.onTouchUpInside += SettingsButtonPressed;
        // Enlarges the touchable area around the small icon by 15 on each edge, both normally and
        // while highlighted.
        m_SettingsButton.normalTouchOffsets = new UIEdgeOffsets(15);
        m_SettingsButton.highlightedTouchOffsets = new UIEdgeOffsets(15);
        m_AllIcons.Add(m_SettingsButton);
        
        // Home button
        
        m_HomeButton = UIButton.create("home.png", "home.png", 0, 0);
        m_HomeButton.centerize();
        m_HomeButton.positionFromBottom(kBUTTON_OFFSET_Y, 0);
        m_HomeButton.onTouchUpInside += HomeButtonPressed;
        m_HomeButton.normalTouchOffsets = new UIEdgeOffsets(15);
        m_HomeButton.highlightedTouchOffsets = new UIEdgeOffsets(15);
        m_AllIcons.Add(m_HomeButton);
        
        // Info button
        
        m_InfoButton = UIButton.create("info.png", "info.png", 0, 0);
        m_InfoButton.positionFromBottomLeft(kBUTTON_OFFSET_X, kBUTTON_OFFSET_Y);
        m_InfoButton.onTouchUpInside += InfoButtonPressed;
        m_InfoButton.normalTouchOffsets = new UIEdgeOffsets(15);
        m_InfoButton.highlightedTouchOffsets = new UIEdgeOffsets(15);
        m_AllIcons.Add(m_InfoButton);
        
        // Achievements button
        
        m_AchievementsButton = UIButton.create("trophy.png", "trophy.png", 0, 0);
        m_AchievementsButton.positionFromTopLeft(kBUTTON_OFFSET_X, kBUTTON_OFFSET_Y);
        m_AchievementsButton.onTouchUpInside += AchievementsButtonPressed;
        m_AchievementsButton.normalTouchOffsets = new UIEdgeOffsets(15);
        m_AchievementsButton.highlightedTouchOffsets = new UIEdgeOffsets(15);
        m_AllIcons.Add(m_AchievementsButton);
        
        // Leaderboard button
        
        m_LeaderboardsButton = UIButton.create("chart.png", "chart.png", 0, 0);
        m_LeaderboardsButton.positionFromTopRight(kBUTTON_OFFSET_X, kBUTTON_OFFSET_Y);
        m_LeaderboardsButton.onTouchUpInside += LeaderboardsButtonPressed;
        m_LeaderboardsButton.normalTouchOffsets = new UIEdgeOffsets(15);
        m_LeaderboardsButton.highlightedTouchOffsets = new UIEdgeOffsets(15);
        m_AllIcons.Add(m_LeaderboardsButton);
        
        // Help button
        
        m_HelpButton = UIButton.create("help.png", "help.png", 0, 0);
        m_HelpButton.positionFromBottomRight(kBUTTON_OFFSET_X, kBUTTON_OFFSET_Y);
        m_HelpButton.onTouchUpInside += HelpButtonPressed;
        m_HelpButton.normalTouchOffsets = new UIEdgeOffsets(15);
        m_HelpButton.highlightedTouchOffsets = new UIEdgeOffsets(15);
        m_AllIcons.Add(m_HelpButton);
        
        // Must follow the creation of all six common icons, since the Buttons setter sets the
        // visibility of every one of them.
        Buttons = ButtonMode.Title;
        
        // Title screen
        
        m_Logo = UI.firstToolkit.addSprite("logo.png", 0, 0);
        m_Logo.centerize();
        m_Logo.positionFromCenter(-0.05f, 0.01f);

        // Invisible-looking hit area for PLAY, scaled 2 by 2.5 after EmptyButton's default 1 by 1.
        // Its label is not parented to it, so the label is placed separately just above it, at
        // 0.32 against 0.37.
        m_PlayButton = EmptyButton();
        m_PlayButton.centerize();
        m_PlayButton.positionFromCenter(0.37f, 0.0f);
        m_PlayButton.scale = new Vector3(2.0f, 2.5f, 1.0f);
        m_PlayButton.onTouchUpInside += StartButtonPressed;
        
        m_PlayText = UIText("PLAY", 1.0f, 0.32f, 0, null);
        
        // Game over items

        m_GameOverText = UIText("GAME  OVER", 1.2f, -0.35f, -0.01f, null);
        m_GameOverText.hidden = true;
        
        m_AllTextA.Add(m_GameOverText);

        // Score

        m_ScoreLayout = new UIVerticalLayout(0);
        m_ScoreLayout.alignMode = UIVerticalLayout.UIContainerAlignMode.Center;

        // Low-resolution devices get a taller title backing, 3.5 against 1.75, to change how tall
        // the score title row is in the vertical layout.
        if (m_GameController.IsLowResDevice)
        {
            m_ScoreTitleButton = EmptyButton(2.0f, 3.5f);
        }
        else
        {
            m_ScoreTitleButton = EmptyButton(2.0f, 1.75f);
        }
        m_ScoreBodyButton = EmptyButton(2.5f, 2.5f);

        // The captions are parented to their backing buttons, so the layout positions the buttons
        // and the text moves with them.
        m_ScoreTitleText = DebugText("Score", 0.75f, 0, 0, m_ScoreTitleButton);
        m_ScoreBodyText = UIText(string.Empty, 2.0f, 0, 0, m_ScoreBodyButton);

        // Stacks title over body. The two score columns are then placed symmetrically at -0.18 and
        // +0.18 from centre.
        m_ScoreLayout.addChild(m_ScoreTitleButton, m_ScoreBodyButton);
        m_ScoreLayout.positionFromCenter(-0.25f, -0.18f);
		
        // Highscore
		
        m_HighScoreLayout = new UIVerticalLayout(0);
        m_HighScoreLayout.alignMode = UIVerticalLayout.UIContainerAlignMode.Center;

        if (m_GameController.IsLowResDevice)
        {
            m_HighScoreTitleButton = EmptyButton(2.0f, 3.5f);
        }
        else
        {
            m_HighScoreTitleButton = EmptyButton(2.0f, 1.75f);
        }
        m_HighScoreBodyButton = EmptyButton(2.5f, 2.5f);

        m_HighScoreTitleText = DebugText("High", 0.75f, 0, 0, m_HighScoreTitleButton);
        m_HighScoreBodyText = UIText(string.Empty, 2.0f, 0, 0, m_HighScoreBodyButton);

        m_HighScoreLayout.addChild(m_HighScoreTitleButton, m_HighScoreBodyButton);
        m_HighScoreLayout.positionFromCenter(-0.25f, 0.18f);
        
        // The stat rows use pixel alignment: titles are left-aligned from the bottom-left, and
        // values are right-aligned from the bottom-right, with each value row 0.01 higher than its
        // title.
        m_GamesPlayedTitle = DebugText("Games played:", 0.6f, 0.0f, 0.0f, null);
        m_GamesPlayedTitle.alignMode = UITextAlignMode.PIXEL;
        if (m_GameController.IsLowResDevice)
        {
            m_GamesPlayedTitle.positionFromBottomLeft(0.42f, 0.25f);
        }
        else
        {
            m_GamesPlayedTitle.positionFromBottomLeft(0.42f, YPOS);
        }
        
        m_GamesPlayedBody = UIText("000", 0.6f, 0.0f, 0.0f, null);
        m_GamesPlayedBody.alignMode = UITextAlignMode.PIXEL_RIGHT;
        if (m_GameController.IsLowResDevice)
        {
            m_GamesPlayedBody.positionFromBottomRight(0.43f, 0.25f);
        }
        else
        {
            m_GamesPlayedBody.positionFromBottomRight(0.43f, YPOS);
        }

        m_TimePlayedTitle = DebugText("Total time played:", 0.6f, 0.0f, 0.0f, null);
        m_TimePlayedTitle.alignMode = UITextAlignMode.PIXEL;
        m_TimePlayedTitle.positionFromBottomLeft(0.32f, 0.2f);

        m_TimePlayedBody = UIText("0'00:00", 0.6f, 0.0f, 0.0f, null);
        m_TimePlayedBody.alignMode = UITextAlignMode.PIXEL_RIGHT;
        m_TimePlayedBody.positionFromBottomRight(0.33f, 0.2f);

        // Titles take ColorB and values take ColorA. The game-over heading joined the ColorA group
        // earlier.
        m_AllTextB.Add(m_ScoreTitleText);
        m_AllTextB.Add(m_HighScoreTitleText);
        m_AllTextB.Add(m_GamesPlayedTitle);
        m_AllTextB.Add(m_TimePlayedTitle);
        
        m_AllTextA.Add(m_ScoreBodyText);
        m_AllTextA.Add(m_HighScoreBodyText);
        m_AllTextA.Add(m_GamesPlayedBody);
        m_AllTextA.Add(m_TimePlayedBody);

        // Hides all score widgets until a game ends. The setter also stops every coroutine on this
        // component, which is harmless here since none have started.
        ShowGameOver = false;

	// Retry
        m_GameOverRetryButton = EmptyButton(2.0f, 2.5f);
        m_GameOverRetryButton.onTouchUpInside += StartButtonPressed;
        m_GameOverRetryText = DebugText("RESTART", 0.7f, 0, 0, m_GameOverRetryButton);

        // Continue
        m_GameOverContinueButton = EmptyButton(3.0f, 2.5f);
        m_GameOverContinueButton.onTouchUpInside += ContinueButtonPressed;

        // Created on the first toolkit directly rather than through EmptyButton, and given no
        // touch handler, so taps fall through to whatever sits beneath it.
        m_ContinueLockButton = UIButton.create(UI.firstToolkit, "lock.png", "lock.png", 0, 0);

        m_GameOverContinueText = DebugText("CONTINUE", 0.7f, 0, 0, m_GameOverContinueButton);

	// Play again
        m_GameOverPlayAgainButton = EmptyButton(2.5f, 2.5f);
        m_GameOverPlayAgainButton.onTouchUpInside += StartButtonPressed;
        m_GameOverPlayAgainText = DebugText("PLAY AGAIN", 0.7f, 0, 0, m_GameOverPlayAgainButton);
        
        // Hides all three restart choices. Must run after the retry, continue and play-again
        // widgets and their captions exist.
        Restart = RestartMode.None;
        
        // Game Complete screen

        m_GameCompleteText = UIText("GAME  OVER", 1.0f, -0.35f, 0, null);
        m_GameCompleteText.hidden = true;
        
        // Game screen

        m_ScoreText = m_UIText.addTextInstance("00000000", 0, 0, 0.75f);
        m_ScoreText.alignMode = UITextAlignMode.PIXEL_RIGHT;
        m_ScoreText.positionFromTopRight(0.02f, 0.02f);
        m_ScoreText.hidden = true;

        m_AllTextA.Add(m_ScoreText);
        
        // Sits under the score at the same right inset, is centre-aligned, and starts at
        // kMULTIPLIER_TEXT_SCALE so ScaleMultiplier can ease back to that size.
        m_MultiplierText = m_DebugText.addTextInstance("1x", 0, 0, kMULTIPLIER_TEXT_SCALE);
        m_MultiplierText.alignMode = UITextAlignMode.CENTER;
        m_MultiplierText.positionFromTopRight(0.1f, 0.02f);
        m_MultiplierText.hidden = true;
        
        m_AllTextB.Add(m_MultiplierText);
        
        m_LevelMessageText = m_UIText.addTextInstance("level intro message", 0, 0);
        m_LevelMessageText.alignMode = UITextAlignMode.CENTER;
        m_LevelMessageText.positionFromCenter(0.2f, 0);
        m_LevelMessageText.hidden = true;

        m_AllTextA.Add(m_LevelMessageText);

        m_UIMessageText = m_DebugText.addTextInstance("ui message", 0, 0, 0.8f);
        m_UIMessageText.alignMode = UITextAlignMode.CENTER;
        m_UIMessageText.positionFromCenter(-0.25f, 0);
        m_UIMessageText.hidden = true;

        m_AllTextA.Add(m_UIMessageText);

        m_NewHighScoreText = UIText("New High Score!", 1.0f, -0.25f, 0, null);
        m_NewHighScoreText.hidden = true;
	
        // Settings items

        m_IPhone = UI.firstToolkit.addSprite("tilt_left.png", 0, 0, 1);
        // Six-frame tilt demonstration with 0.5 between frames. The blank frames separate the
        // left/right pair from the up/down pair.
        m_IPhone.addSpriteAnimation("anim", 0.5f, 
        "emptyUp.png",
        "tilt_left.png",
        "tilt_right.png",
        "emptyUp.png",
        "tilt_up.png",
        "tilt_down.png"
        );
        m_IPhone.positionFromCenter(0.3f, 0);
        m_IPhone.hidden = true;
        
        // The slider reports changes through OnSliderChanged, which saves the value and applies it
        // to input immediately.
        m_SensSlider = UISlider.create("circle.png", "line.png", 0, 0);
        m_SensSlider.onChange += OnSliderChanged;
        m_SensSlider.centerize();
        
        m_SensTitle = m_DebugText.addTextInstance("Tilt Sensitivity", 0, 0, 1);
        m_SensTitle.positionFromCenter(-0.2f, 0);
        m_SensTitle.alignMode = UITextAlignMode.CENTER;
        
        m_LowButton = UIButton.create("emptyUp.png", "emptyDown.png", 0, 0);
        m_HighButton = UIButton.create("emptyUp.png", "emptyDown.png", 0, 0);
        
        m_LowText = m_DebugText.addTextInstance("LOW", 0, 0, 0.8f);
        m_LowText.parentUIObject = m_LowButton;
        // On low-resolution devices the LOW and HIGH captions are pushed further outward from
        // their buttons, -0.5 instead of -0.2.
        if (m_GameController.IsLowResDevice)
        {
            m_LowText.positionFromTopLeft(0.0f, -0.5f);
        }
        else
        {
            m_LowText.positionFromTopLeft(0.0f, -0.2f);
        }
        
        m_HighText = m_DebugText.addTextInstance("HIGH", 0, 0, 0.8f);
        m_HighText.parentUIObject = m_HighButton;
        if (m_GameController.IsLowResDevice)
        {
            m_HighText.positionFromTopRight(0.0f, -0.5f);
        }
        else
        {
            m_HighText.positionFromTopRight(0.0f, -0.2f);
        }
        
        m_AllTextB.Add(m_LowText);
        m_AllTextB.Add(m_HighText);
        
        // Lays out LOW button, slider and HIGH button in one row. It is sized to its content
        // before being centred, so centring uses the real width.
        m_SensLayout = new UIHorizontalLayout(0);
        m_SensLayout.alignMode = UIHorizontalLayout.UIContainerAlignMode.Center;
        m_SensLayout.addChild(m_LowButton, m_SensSlider, m_HighButton);
	m_SensLayout.matchSizeToContentSize();
        m_SensLayout.positionFromCenter(0, 0);
        
        // Hides the settings widgets made above. This must come after all of them exist.
        ShowSettings = false;

        // Info text

        m_CreditsText = new UITextInstance[m_Credits.Length];
        // Centres the block by starting half the line count times the step above 0.08. With 8
        // lines, the first line sits at 0.08 - 4 × 0.12 = -0.40.
        float above = 0.12f;
        float currentTop = 0.08f - (m_Credits.Length / 2) * above;
        for (int i = 0; i < m_Credits.Length; i++)
        {
            m_CreditsText[i] = m_DebugText.addTextInstance(m_Credits[i], 0, 0, 0.6f);
            m_CreditsText[i].alignMode = UITextAlignMode.CENTER;
            m_CreditsText[i].positionFromCenter(currentTop, 0);
            currentTop += above;
            
            // After each heading, the step shrinks by 0.04, so a heading and its entry are 0.08
            // apart and groups are 0.12 apart. Headings land at -0.40, -0.20, 0.00 and 0.20, and
            // entries at -0.32, -0.12, 0.08 and 0.28.
            if ((i & 0x01) == 0)
            {
                currentTop -= 0.04f;
            }

            // Puts each credit line into the ColorA or ColorB group according to m_CreditColours.
            if (m_CreditColours[i] == 0)
            {
                m_AllTextA.Add(m_CreditsText[i]);
            }
            else
            {
                m_AllTextB.Add(m_CreditsText[i]);
            }
        }

        ShowInfo = false;

        // Assigned last, so no handler that plays the click sound may fire before Start has
        // finished.
        m_Audio = Globals.Find("Menu").GetComponent<AudioSource>();
    }
    
    /// <summary>
    /// Starts a fresh game (false means not a continue), plays the click and hides the title. The
    /// retry and play-again buttons also use this handler.
    /// </summary>
    void StartButtonPressed(UIButton sender)
    {
        GameObject gameController = GameObject.Find("GameControllerObject");
        gameController.GetComponent<GameController>().OnStartGamePressed(false);
        m_Audio.Play();
        ShowTitle = false;
    }
    
    /// <summary>
    /// Three outcomes: if continue is unlocked, the game restarts in continue mode. On the first
    /// locked tap an explanatory alert is shown. On every later locked tap the purchase starts
    /// directly.
    /// </summary>
    void ContinueButtonPressed(UIButton sender)
    {
        bool unlocked = m_Prefs.AllowContinue;
        if (unlocked)
        {
            GameObject gameController = GameObject.Find("GameControllerObject");
            gameController.GetComponent<GameController>().OnStartGamePressed(true);
            m_Audio.Play();
	}
	else
        {
            // The flag is set as soon as the alert is shown, whichever button is chosen, so the
            // alert appears at most once per saved Prefs state.
            if (!m_Prefs.SeenContinueLockPrompt)
            {
                string title = "Continue Mode is Locked!";
                string message = "Select 'Buy Now' to make a one-time purchase to unlock this feature.";
                string yes = "Buy now";
                string no = "Cancel";

                Native.Alert(title, message, yes, no, OnAlertButtonPressed);
                m_Prefs.SeenContinueLockPrompt = true;
            }
            else
            {
                m_IAP.Buy("com.brirorio.ztatiq.unlock_continue", IAPResult);
            }
        }
    }
    
    /// <summary>
    /// The alert's accept button leads to the same purchase as a repeat tap. Declining only logs an
    /// analytics event.
    /// </summary>
    void OnAlertButtonPressed(bool accept)
    {
        if (accept)
        {
            m_IAP.Buy("com.brirorio.ztatiq.unlock_continue", IAPResult);            
        }
        else
        {
            FlurryHelper.LogEvent("purchase", "type", "unlock_continue_decline");
        }
    }

    /// <summary>
    /// Purchase callback. Success saves the unlock and logs the outcome; failure only logs.
    /// </summary>
    void IAPResult(bool succeeded)
    {
        if (succeeded)
        {
            m_Prefs.AllowContinue = true;
            // Re-applying RetryOrContinue re-reads AllowContinue, which is now true, so the lock
            // icon disappears at once.
            Restart = RestartMode.RetryOrContinue;
            Native.Alert("Success!", "Thank you for your purchase.\nContinue mode is now unlocked.", null);
            FlurryHelper.LogEvent("purchase", "type", "unlock_continue_success");
        }
        else
	{
            FlurryHelper.LogEvent("purchase", "type", "unlock_continue_failure");
        }
    }
    
    /// <summary>
    /// Restore callback. Only a successful restore shuts the purchase component down, and only when
    /// its alert is dismissed.
    /// </summary>
    void IAPRestoreResult(bool succeeded)
    {
        UnityEngine.Debug.Log("IAP restore: " + succeeded);
        if (succeeded)
        {
            Native.Alert("Success!", "All purchases successfully restored.", OnIAPRestoreAlertDismiss);
        }
        else
        {
            Native.Alert("Error", "Unable to restore purchases.", null);
        }
    }

    void OnIAPRestoreAlertDismiss()
    {
        m_IAP.Shutdown();
    }
    
    /// <summary>
    /// Quits only when the quit button (true) is pressed. Cancel leaves the title screen as it was.
    /// </summary>
    void OnQuitDialogDismiss(bool result)
    {
        if (result)
        {
            Application.Quit();
        }
    }
    
    void RestoreButtonPressed(UIButton sender)
    {
        m_IAP.Restore(IAPRestoreResult);
    }

    /// <summary>
    /// On the title screen this asks whether to quit. From every other mode it hides all screens
    /// except the title, restores the title icons and clears the restart choices. The sender is not
    /// used, so Update can call this with null for Escape.
    /// </summary>
    void HomeButtonPressed(UIButton sender)
    {
        if (Buttons == ButtonMode.Title)
        {
            Native.Alert("Quit Ztatiq", "Are you sure you want to quit?", "Quit", "Cancel", OnQuitDialogDismiss);
            m_Audio.Play();
        }
        else
        {
            ShowTitle = true;
            ShowSettings = false;
            ShowGameOver = false;
            ShowGameComplete = false;
            ShowInfo = false;
            Buttons = ButtonMode.Title;
            Restart = RestartMode.None;
            m_Audio.Play();
        }
    }
    
    /// <summary>
    /// Does nothing while the tutorial is running. Otherwise it hides the title and result screens,
    /// shows the sensitivity controls, and loads the saved sensitivity into the slider.
    /// </summary>
    void SettingsButtonPressed(UIButton sender)
    {
        if (m_GameController.IsTutorial() == true)
        {
            // force user to tutorial
            return;
        }

        ShowSettings = true;
        ShowTitle = false;
        ShowGameOver = false;
        ShowGameComplete = false;
        Buttons = ButtonMode.Settings;
        Restart = RestartMode.None;
        // Looks Prefs up by object name instead of using the cached m_Prefs. The slider then shows
        // the stored value on every visit.
        m_SensSlider.value = GameObject.Find("PrefsObject").GetComponent<Prefs>().Sensitivity;
        m_Audio.Play();
		
        FlurryHelper.LogEvent("page_view", "id", "settings");
    }
    
    /// <summary>
    /// Shows the credits in place of the title. It clears neither settings nor game-over widgets,
    /// because the Buttons modes only offer the info icon on the title screen.
    /// </summary>
    void InfoButtonPressed(UIButton sender)
    {
        ShowTitle = false;
        ShowInfo = true;
        Buttons = ButtonMode.Info;
        m_Audio.Play();
		
        FlurryHelper.LogEvent("page_view", "id", "info");
    }
    
    /// <summary>
    /// Hands off to the platform achievements screen, plays the click and logs a page view.
    /// </summary>
    void AchievementsButtonPressed(UIButton sender)
    {
        GameSocial.ShowAchievementsUI();
        m_Audio.Play();
		
        FlurryHelper.LogEvent("page_view", "id", "achievements");
    }
    
    /// <summary>
    /// Same pattern as achievements, for the leaderboards screen.
    /// </summary>
    void LeaderboardsButtonPressed(UIButton sender)
    {
        GameSocial.ShowLeaderboardsUI();        
        m_Audio.Play();

        FlurryHelper.LogEvent("page_view", "id", "leaderboards");
    }
    
    /// <summary>
    /// Opens the support page in the external browser and logs the visit. It does not play the
    /// click sound.
    /// </summary>
    void HelpButtonPressed(UIButton sender)
    {
        Application.OpenURL("http://c.getsatisfaction.com/brirorio/categories/brirorio_ztatiq/recent");

        FlurryHelper.LogEvent("page_view", "id", "help");
    }
    
    /// <summary>
    /// Writes every slider change both to saved preferences and to the live input controller, so
    /// the new sensitivity applies without a restart.
    /// </summary>
    private void OnSliderChanged(UISlider sender, float val)
    {
        GameObject.Find("PrefsObject").GetComponent<Prefs>().Sensitivity = val;
        GameObject.Find("InputControllerObject").GetComponent<InputController>().InputSensitivity = val;
    }

    /// <summary>
    /// Write-only layout switch for the game-over action buttons. Every case sets all of them, so
    /// the result does not depend on the previous mode. PlayAgain falls through to the default
    /// branch.
    /// </summary>
    public RestartMode Restart
    {
        set
        {
            switch (value)
            {
                case RestartMode.None:
                    m_GameOverContinueButton.hidden = true;
                    m_GameOverContinueText.hidden = true;
                    m_ContinueLockButton.hidden = true;
                    m_GameOverRetryText.hidden = true;
                    m_GameOverRetryButton.hidden = true;
                    m_GameOverPlayAgainText.hidden = true;
                    m_GameOverPlayAgainButton.hidden = true;
                    break;
                
                case RestartMode.Retry:
                    m_GameOverContinueButton.hidden = true;
                    m_GameOverContinueText.hidden = true;
                    m_ContinueLockButton.hidden = true;
                    m_GameOverRetryButton.positionFromCenter(YPOS, 0);
                    m_GameOverRetryButton.hidden = false;
                    m_GameOverRetryText.hidden = false;
                    m_GameOverRetryText.positionCenter();
                    m_GameOverPlayAgainText.hidden = true;
                    m_GameOverPlayAgainButton.hidden = true;
                    break;
                
                case RestartMode.RetryOrContinue:
                    m_GameOverContinueButton.hidden = false;
                    m_GameOverContinueButton.positionFromCenter(YPOS, 0.15f);
                    // The lock shows only while continue is still locked. The continue button
                    // itself stays live, so a locked tap reaches the purchase flow.
                    m_ContinueLockButton.hidden = m_Prefs.AllowContinue;
                    m_ContinueLockButton.positionFromCenter(0.345f, 0.15f);
                    m_GameOverContinueText.positionCenter();
                    m_GameOverContinueText.hidden = false;
                    m_GameOverRetryText.positionCenter();
                    m_GameOverRetryText.hidden = false;
                    m_GameOverRetryButton.positionFromCenter(YPOS, -0.17f);
                    m_GameOverRetryButton.hidden = false;
                    m_GameOverPlayAgainText.hidden = true;
                    m_GameOverPlayAgainButton.hidden = true;
                    break;
                
                default:
                    m_GameOverContinueButton.hidden = true;
                    m_GameOverContinueText.hidden = true;
                    m_ContinueLockButton.hidden = true;
                    m_GameOverRetryButton.hidden = true;
                    m_GameOverRetryText.hidden = true;
                    m_GameOverPlayAgainButton.hidden = false;
                    m_GameOverPlayAgainButton.positionFromCenter(YPOS, 0);
                    m_GameOverPlayAgainText.hidden = false;
                    m_GameOverPlayAgainText.positionCenter();
                    break;
            }
        }
    }
    
    private ButtonMode m_ButtonMode;
    
    /// <summary>
    /// Stores the mode and shows or hides each corner icon for it. The leaderboard and achievement
    /// icons also depend on m_ShowGameCenterButtons. Modes with no case of their own, such as Game,
    /// hide every icon.
    /// </summary>
    public ButtonMode Buttons
    {
        get
        {
            return m_ButtonMode;
        }
        set
        {
            m_ButtonMode = value;
            // A local fixed at false, so the home icon is always shown in the Info, Settings and
            // GameOver modes.
            bool isTVOut = false;

            switch (value)
            {
                case ButtonMode.Title:
                    m_HomeButton.hidden = true;
                    m_InfoButton.hidden = false;
                    m_SettingsButton.hidden = false;
                    m_LeaderboardsButton.hidden = !m_ShowGameCenterButtons;
                    m_AchievementsButton.hidden = !m_ShowGameCenterButtons;
                    m_HelpButton.hidden = true;
                break;
                case ButtonMode.Info:
                    m_HomeButton.hidden = isTVOut;
                    m_SettingsButton.hidden = true;
                    m_InfoButton.hidden = true;
                    m_LeaderboardsButton.hidden = true;
                    m_AchievementsButton.hidden = true;
                    m_HelpButton.hidden = false;
                break;
                case ButtonMode.Settings:
                    m_HomeButton.hidden = isTVOut;
                    m_SettingsButton.hidden = true;
                    m_InfoButton.hidden = true;
                    m_LeaderboardsButton.hidden = true;
                    m_AchievementsButton.hidden = true;
                    m_HelpButton.hidden = true;
                break;
                case ButtonMode.GameOver:
                    m_HomeButton.hidden = isTVOut;
                    m_SettingsButton.hidden = false;
                    m_InfoButton.hidden = true;
                    m_LeaderboardsButton.hidden = !m_ShowGameCenterButtons;
                    m_AchievementsButton.hidden = !m_ShowGameCenterButtons;
                    m_HelpButton.hidden = true;
                break;
                default:
                    m_HomeButton.hidden = true;
                    m_SettingsButton.hidden = true;
                    m_InfoButton.hidden = true;
                    m_LeaderboardsButton.hidden = true;
                    m_AchievementsButton.hidden = true;
                    m_HelpButton.hidden = true;
                break;
            }
        }
    }
    
    /// <summary>
    /// Write-only: toggles the logo, PLAY button and PLAY label together.
    /// </summary>
    public bool ShowTitle
    {
        set
        {
            m_PlayButton.hidden = !value;
            m_Logo.hidden = !value;
            m_PlayText.hidden = !value;
        }
    }
    
    /// <summary>
    /// Toggles the layout and each of its parts separately, without relying on the layout to hide
    /// its children.
    /// </summary>
    public bool ShowSettings
    {
        set
        {
            m_SensLayout.hidden = !value;
            m_SensTitle.hidden = !value;
            m_LowButton.hidden = !value;
            m_HighButton.hidden = !value;
            m_LowText.hidden = !value;
            m_HighText.hidden = !value;
        }
    }
    
    /// <summary>
    /// Requires Start to have filled m_CreditsText; before that the array is null.
    /// </summary>
    public bool ShowInfo
    {
        set
        {
            foreach (UITextInstance i in m_CreditsText)
            {
                i.hidden = !value;
            }
        }
    }

    /// <summary>
    /// Stops every coroutine on this component, including message timers and tutorial flashes,
    /// whichever way it is set. When shown, it first fills in the score, high score, game count and
    /// play time, so the text is current before it appears.
    /// </summary>
    public bool ShowGameOver
    {
        set
        {
            StopAllCoroutines();

            if (value)
            {
                m_ScoreBodyText.text = m_GameController.Score.ToString();
                m_HighScoreBodyText.text = m_Prefs.HighScore.ToString();
                m_GamesPlayedBody.text = m_Prefs.GamesPlayed.ToString();
                m_TimePlayedBody.text = FormatTime(m_Prefs.TimePlayed);
            }

            m_GameOverText.hidden = !value;
            m_ScoreTitleText.hidden = !value;
            m_ScoreTitleButton.hidden = !value;
            m_ScoreBodyText.hidden = !value;
            m_ScoreBodyButton.hidden = !value;
            m_HighScoreTitleText.hidden = !value;
            m_HighScoreTitleButton.hidden = !value;
            m_HighScoreBodyText.hidden = !value;
            m_HighScoreBodyButton.hidden = !value;
            m_GamesPlayedTitle.hidden = !value;
            m_GamesPlayedBody.hidden = !value;
            m_TimePlayedTitle.hidden = !value;
            m_TimePlayedBody.hidden = !value;
        }
    }
    
    /// <summary>
    /// Fills the same stats as ShowGameOver but uses its own heading. It toggles only the texts,
    /// not their backing buttons, and stops no coroutines.
    /// </summary>
    public bool ShowGameComplete
    {
        set
        {
            if (value)
            {
                m_ScoreBodyText.text = m_GameController.Score.ToString();
                m_HighScoreBodyText.text = m_Prefs.HighScore.ToString();
                m_GamesPlayedBody.text = m_Prefs.GamesPlayed.ToString();
                m_TimePlayedBody.text = FormatTime(m_Prefs.TimePlayed);
            }
            
            m_GameCompleteText.hidden = !value;
            m_ScoreTitleText.hidden = !value;
            m_ScoreBodyText.hidden = !value;
            m_HighScoreTitleText.hidden = !value;
            m_HighScoreBodyText.hidden = !value;
            m_GamesPlayedTitle.hidden = !value;
            m_GamesPlayedBody.hidden = !value;
            m_TimePlayedTitle.hidden = !value;
            m_TimePlayedBody.hidden = !value;
        }
    }
    
    /// <summary>
    /// Shows or hides the score and multiplier. It always hides the new-high-score banner. Hiding
    /// also stops the named multiplier and banner coroutines, so none of them can show text again
    /// afterwards.
    /// </summary>
    public bool ShowGameUI
    {
        set
        {
            m_ScoreText.hidden = !value;
            m_MultiplierText.hidden = !value;
            m_NewHighScoreText.hidden = true;
            
            if (value == false)
            {
                StopCoroutine("FlashMultiplier");
                StopCoroutine("ScaleMultiplier");
                StopCoroutine("FlashNewHighScore");
            }
        }
    }
    
    public bool ShowMultiplier
    {
        set
        {
            m_MultiplierText.hidden = !value;
        }
    }
    
    /// <summary>
    /// Write-only. Replaces the padded placeholder with the plain number, so 42 shows as "42".
    /// </summary>
    public int Score
    {
        set
        {
            m_ScoreText.text = string.Format("{0}", value);
        }
    }
    
    /// <summary>
    /// Blinks the multiplier every 0.25 s. It does not stop an existing blink first, so callers
    /// rely on Multiplier or FlashMultiplierFast to clear it.
    /// </summary>
    public void FlashMultiplierSlow()
    {
        StartCoroutine("FlashMultiplier", 0.25f);
    }
    
    /// <summary>
    /// Replaces any running blink with one twice as fast, every 0.125 s.
    /// </summary>
    public void FlashMultiplierFast()
    {
        StopCoroutine("FlashMultiplier");
        StartCoroutine("FlashMultiplier", 0.125f);
    }

    /// <summary>
    /// Five on/off cycles of 0.25 s each, 2.5 s in all, ending hidden. It is started by name so
    /// ShowGameUI can stop it.
    /// </summary>
    System.Collections.IEnumerator FlashNewHighScore()
    {
        for (int i = 0; i < 5; i++)
        {
            m_NewHighScoreText.hidden = false;
            yield return new WaitForSeconds(0.25f);
            m_NewHighScoreText.hidden = true;
            yield return new WaitForSeconds(0.25f);
        }
        yield return null;
    }
    
    /// <summary>
    /// Endless blink that alternates the multiplier's visibility each interval. It ends only
    /// through StopCoroutine("FlashMultiplier") or StopAllCoroutines.
    /// </summary>
    System.Collections.IEnumerator FlashMultiplier(float time)
    {
        bool hide = false;
        while (true)
        {
            m_MultiplierText.hidden = hide;
            yield return new WaitForSeconds(time);
            hide = !hide;
        }
    }
    
    /// <summary>
    /// Pops the multiplier in large and eases it back. Each step covers 12 × deltaTime of the
    /// remaining gap. At 60 fps that is a fifth, so 3.0 becomes 3.0 + (0.8 − 3.0) × 0.2 = 2.56 on
    /// the first step.
    /// </summary>
    System.Collections.IEnumerator ScaleMultiplier()
    {
        float scale = 3.0f;
        float targetScale = kMULTIPLIER_TEXT_SCALE;
        
        m_MultiplierText.hidden = false;
        
        while (scale != targetScale)
        {
            scale += (targetScale - scale) * 12.0f * Time.deltaTime;
            m_MultiplierText.textScale = scale;
            yield return new WaitForSeconds(Time.deltaTime);
        }
        yield return null;
    }
    
    /// <summary>
    /// Shows the value with an "x" prefix, cancels any blink or running pop so they cannot fight
    /// over scale and visibility, then restarts the pop from scale 3.
    /// </summary>
    public int Multiplier
    {
        set
        {
            m_MultiplierText.text = "x" + value;
            StopCoroutine("FlashMultiplier");
            StopCoroutine("ScaleMultiplier");
            StartCoroutine("ScaleMultiplier");
        }
    }
    
    public string DebugString0
    {
        set
        {
        }
    }
    
    public string DebugString1
    {
        set
        {
        }
    }
    
    /// <summary>
    /// Shows the text for the given seconds. The coroutine is not named, so overlapping calls each
    /// hide the text when their own time runs out. Only StopAllCoroutines, through ShowGameOver,
    /// cancels them early.
    /// </summary>
    public void ShowUIMessage(string msg, float time)
    {
        StartCoroutine(ShowUIMessageImpl(msg, time));
    }
    
    private System.Collections.IEnumerator ShowUIMessageImpl(string msg, float time)
    {
        // '&' in message strings stands for a line break.
        msg = msg.Replace('&', '\n');
        m_UIMessageText.text = msg;
        m_UIMessageText.hidden = false;
        yield return new WaitForSeconds(time);
        m_UIMessageText.hidden = true;
    }
    
    /// <summary>
    /// Same timing rules as ShowUIMessage, but uses the larger title-font label placed below
    /// centre.
    /// </summary>
    public void ShowLevelMessage(string msg, float time)
    {
        StartCoroutine(ShowLevelMessageImpl(msg, time));
    }
    
    private System.Collections.IEnumerator ShowLevelMessageImpl(string msg, float time)
    {
        msg = msg.Replace('&', '\n');
        m_LevelMessageText.text = msg;
        m_LevelMessageText.hidden = false;
        yield return new WaitForSeconds(time);
        m_LevelMessageText.hidden = true;
    }
    
    /// <summary>
    /// Every frame it pulses the action labels and checks for Escape. ColorA is multiplied into
    /// them each frame, so any colour set on those labels elsewhere is overwritten.
    /// </summary>
    void Update()
    {
        // Advances the phase at 5 radians per second, one full cycle in about 1.26 s. The loop
        // keeps it at or below 2π even after a long frame.
        m_Timer += Time.deltaTime * 5;
        while (m_Timer > Mathf.PI * 2)
        {
            m_Timer -= Mathf.PI * 2;
        }
        
        // The two factors run in opposite phase between 0.45 and 1.05. For example, at phase π/2 a
        // is 1.05 and b is 0.45. Multiplying a Color by a float scales alpha too, so the labels
        // fade as well as dim.
        float a = Mathf.Sin(m_Timer) * 0.3f + 0.75f;
        float b = Mathf.Sin(m_Timer + Mathf.PI) * 0.3f + 0.75f;
        
        Color aColor = ColorA * a;
        Color bColor = ColorA * b;
        
        m_PlayText.color = aColor;
        m_GameOverRetryText.color = aColor;
        m_GameOverContinueText.color = bColor;
        m_GameOverPlayAgainText.color = aColor;

        // Escape, the back key on Android, acts like the home icon: it asks to quit on the title
        // screen and returns to the title elsewhere.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            HomeButtonPressed(null);
        }
    }

    private bool m_ShowGameCenterButtons;
    /// <summary>
    /// Stores the flag, then re-assigns the current mode so the leaderboard and achievement icons
    /// update immediately.
    /// </summary>
    public bool ShowGameCenterButtons
    {
        set
        {
            m_ShowGameCenterButtons = value;
            Buttons = Buttons;
        }
    }

    /// <summary>
    /// Waits 0.5 s, shows the tilt animation, and hides it again 5 s later.
    /// </summary>
    public void StartTutorialTiltAnimation()
    {
        StartCoroutine("TutorialTiltAnimationImpl");
    }
    
    private System.Collections.IEnumerator TutorialTiltAnimationImpl()
    {
        yield return new WaitForSeconds(0.5f);
        m_IPhone.hidden = false;
        m_IPhone.playSpriteAnimation("anim", 2);
        yield return new WaitForSeconds(5f);
        m_IPhone.hidden = true;
    }
    
    /// <summary>
    /// Eight blinks of 0.25 s on and 0.25 s off, 4 s in all. It ends with the settings icon hidden
    /// until Buttons is next set.
    /// </summary>
    public void StartTutorialFlashSettings()
    {
        StartCoroutine("TutorialFlashSettingsImpl");
    }
    
    private System.Collections.IEnumerator TutorialFlashSettingsImpl()
    {
        for (int i = 0; i < 8; i++)
        {
            m_SettingsButton.hidden = false;
            yield return new WaitForSeconds(0.25f);
            m_SettingsButton.hidden = true;
            yield return new WaitForSeconds(0.25f);
        }
    }
    
    /// <summary>
    /// Starts the banner blink by name, matching the StopCoroutine call in ShowGameUI.
    /// </summary>
    public void ShowNewHighScore()
    {
        StartCoroutine("FlashNewHighScore");
    }

    /// <summary>
    /// Each value selects which corner icons Buttons shows. Game has no case of its own and hides
    /// them all.
    /// </summary>
    public enum ButtonMode
    {
        Title,
        Settings,
        Info,
        Game,
        GameOver
    }
    
    /// <summary>
    /// Each value selects the game-over action row. PlayAgain is handled by the default branch of
    /// the Restart setter.
    /// </summary>
    public enum RestartMode
    {
        None,
        Retry,
        RetryOrContinue,
        PlayAgain,
    }
}
