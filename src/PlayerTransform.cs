/*
 * Drives the player's on-screen marker: a glowing rectangle outline drawn as a Vectrosity line,
 * four corner particle glows, and a guide that outlines the safe areas of the closest plate.
 * CreatePlayer must run first, because it builds the lines, finds the scene objects and spawns the
 * glows that every later call uses. Each frame, Update advances a beat-synced pulse, and then
 * SetTilt, AutoUpdatePosition or UpdatePosition places the marker and redraws it through
 * UpdateLightning and UpdateLightningColours. In autoplay, UpdateGuide also picks a safe area and
 * hands it to UpdateAutoplay, which sets the target that AutoUpdatePosition steers toward.
 * Coroutines play a spin-in animation and a growing end-game glow.
 */
using UnityEngine;
using System.Collections;

public partial class PlayerTransform : MonoBehaviour
{
    /// <summary>
    /// Root z during play; UpdatePosition switches to kPLAYER_Z_POS_GAME_OVER once the game
    /// controller reports game over.
    /// </summary>
    public const float kPLAYER_Z_POS = 20.0F;
    public const float kPLAYER_Z_POS_GAME_OVER = 15.0F;

    /// <summary>
    /// Multipliers that turn pitch and yaw into x and y offsets in GetPlayerTranslate, and that
    /// AutoUpdatePosition divides by to recover them.
    /// </summary>
    public const float kPLAYER_X_EXTENT = 10.0F;
    public const float kPLAYER_Y_EXTENT = 10.0F;

    /// <summary>
    /// Half-size offsets used only for where the corner glows first spawn; UpdateLightning moves
    /// them to the quad corners afterwards.
    /// </summary>
    public const float kPLAYER_X_SIZE = 1.35F;
    public const float kPLAYER_Y_SIZE = 1.35F;

    /// <summary>
    /// Used as the amplitude of the beat size pulse in Update, not in any collision test in this
    /// class.
    /// </summary>
    public const float kPLAYER_COLLISION_TOLERANCE = 0.35F;

    public const float kPLAYER_LINE_THICKNESS = 0.3F;

    public const float MAX_ANGLE = 1.0995574f;
    public const float HALF_ANGLE = 0.5497787F;

    public const float GATE_SCALE = 2.5F;

    /// <summary>
    /// Distance past which the guide is fully hidden; compared in UpdateGuide with how far the
    /// closest plate is beyond the player.
    /// </summary>
    private static float m_GuideMaxZ;
    public static float GuideMaxZBeats
    {
        set
        {
            m_GuideMaxZ = Globals.BeatFractionToDistance(value);
        }
    }

    /// <summary>
    /// Distance over which guide alpha ramps from 0 up to 1 as the plate approaches.
    /// </summary>
    private static float m_GuideFadeZ;
    public static float GuideFadeZBeats
    {
        set
        {
            m_GuideFadeZ = Globals.BeatFractionToDistance(value);
        }
    }

    public static float GuideThickness
    {
        get;
        set;
    }

    public static float PlayerLaserThickness
    {
        get;
        set;
    }

    /// <summary>
    /// With HALF_ANGLE = 0.5497787 and extents of 10, this returns about (5.4978, 5.4978, 0),
    /// because both negative angles flip back to positive offsets.
    /// </summary>
    public static Vector3 GridSize
    {
        get
        {
            return GetPlayerTranslate(-HALF_ANGLE,-HALF_ANGLE,0.0F);
        }
    }

    /// <summary>
    /// Write-only switch; UpdateGuide shows the guide renderer only when this is true and the guide
    /// has safe areas and nonzero alpha.
    /// </summary>
    private bool m_EnableGuide = false;
    public bool EnableGuide
    {
        set
        {
            m_EnableGuide = value;
        }
    }

    public GameObject CornerGlowPrefab;
    public GameObject GlowTrailPrefab;

    private Transform m_Transform;
    private PlateManager m_PlateManager;

    private MeshRenderer m_GuideRenderer;

    /// <summary>
    /// While set, Visible leaves the outline laser alone and UpdatePosition pins the marker's z
    /// just in front of this object. CreatePlayer clears it.
    /// </summary>
    private GameObject m_OverrideZObject;

    private Vectrosity.VectorLine m_LaserLines;
    private int m_LaserCounter;
    private Material m_LaserMaterial;

    private Color[] m_LaserColors;
    private float m_GuideMaxDist;

    /// <summary>
    /// Each safe area takes 10 points, so this buffer holds the outlines of nine areas.
    /// </summary>
    private const int kNUM_LINE_POINTS = 90;
    private const float kMAX_GUIDE_ALPHA = 1.0F;

    private Vectrosity.VectorLine m_PlayerLaser;
    private Material m_PlayerLaserMaterial;

    private GameObject[] m_CornerGlow;
    private Transform[] m_CornerGlowTransform;
    private ParticleAnimator[] m_CornerGlowAnimator;

    public Color ColorA
    {
        get;
        set;
    }
    public Color ColorB
    {
        get;
        set;
    }
    public bool Visible
    {
        private get
        {
            return false;
        }
        set
        {
            // With an override object present, only the corner glows follow the visibility flag;
            // the laser keeps its current state.
            if(m_OverrideZObject == null)
            {
                m_PlayerLaser.active = value;
            }

            for(int i = 0;i < 4;i++)
            {
                m_CornerGlow[i].SetActive(value);
            }
        }
    }
    private GameController m_GameController;

    private bool m_AnimateFlag;

    private Vector2 m_AutoplayTarget;
    /// <summary>
    /// Layout is (centre x, centre y, half width, half height) in world space, as built in
    /// UpdateGuide.
    /// </summary>
    private Vector4 m_AutoplayBounds;
    private Vector3 m_AutoplayNoise;
    /// <summary>
    /// Marks that no safe area was chosen; its x of 255 fails the x &lt; 200 test in
    /// AutoUpdatePosition, so the marker then holds its position.
    /// </summary>
    private Vector4 m_NoBounds = new Vector4(255, 255, 0, 0);

    public void SetOverrideZObject(GameObject go)
    {
        m_OverrideZObject = go;
    }

    /// <summary>
    /// Must run before SetTilt, UpdatePosition or AutoUpdatePosition, since it creates both lines,
    /// the glow arrays and the cached scene lookups they read.
    /// </summary>
    public void CreatePlayer()
    {
        m_OverrideZObject = null;

        m_LaserMaterial = Resources.Load("Laser") as Material;
        m_LaserLines = new Vectrosity.VectorLine("Guide",new Vector3[kNUM_LINE_POINTS],m_LaserMaterial,GuideThickness,Vectrosity.LineType.Discrete);
        m_LaserLines.joins = Vectrosity.Joins.Weld;

        m_PlateManager = Globals.Find("PlateManagerObject").GetComponent<PlateManager>();
        m_GuideRenderer = Globals.Find("Vector Guide").GetComponent<MeshRenderer>();
        EnableGuide = false;

        m_PlayerLaserMaterial = Resources.Load("player_laser") as Material;
        m_PlayerLaser = new Vectrosity.VectorLine("Player",new Vector3[8],m_PlayerLaserMaterial,PlayerLaserThickness,Vectrosity.LineType.Discrete);
        m_PlayerLaser.joins = Vectrosity.Joins.None;

        GameObject childPlayer = Globals.Find("Vector Player");

        gameObject.transform.position = Vector3.zero;
        // The child is set to world z -20 while the root is at the origin, so after parenting its
        // local z is -20. Moving the root to z 20 then puts the child at world z 0.
        childPlayer.transform.position = new Vector3(0.0F,0.0F,-kPLAYER_Z_POS);
        childPlayer.transform.parent = gameObject.transform;

        m_CornerGlow = new GameObject[4];
        m_CornerGlowTransform = new Transform[4];
        m_CornerGlowAnimator = new ParticleAnimator[4];

        m_Transform = gameObject.transform;

        m_Transform.localPosition = GetPlayerTranslate(0.0F,0.0F,kPLAYER_Z_POS);

        Quaternion quaternion = Quaternion.identity;

        // Glows spawn at world z 20.5 around the root, so their local z becomes 0.5. Indices 0 to
        // 3 are bottom-left, top-left, top-right and bottom-right, the order UpdateLightning
        // writes.
        Vector3 vecZ = Vector3.zero;
        vecZ.z = kPLAYER_Z_POS + 0.5F;
        vecZ.x = 0.0F - kPLAYER_X_SIZE;
        vecZ.y = 0.0F - kPLAYER_Y_SIZE;
        m_CornerGlow[0] = Object.Instantiate(CornerGlowPrefab,vecZ,quaternion) as GameObject;
        m_CornerGlow[0].transform.parent = gameObject.transform;
        m_CornerGlowAnimator[0] = m_CornerGlow[0].GetComponent<ParticleAnimator>();
        m_CornerGlowTransform[0] = m_CornerGlow[0].transform;

        vecZ.x = 0.0F - kPLAYER_X_SIZE;
        vecZ.y = 0.0F + kPLAYER_Y_SIZE;
        m_CornerGlow[1] = Object.Instantiate(CornerGlowPrefab,vecZ,quaternion) as GameObject;
        m_CornerGlow[1].transform.parent = gameObject.transform;
        m_CornerGlowAnimator[1] = m_CornerGlow[1].GetComponent<ParticleAnimator>();
        m_CornerGlowTransform[1] = m_CornerGlow[1].transform;

        vecZ.x = 0.0F + kPLAYER_X_SIZE;
        vecZ.y = 0.0F + kPLAYER_Y_SIZE;
        m_CornerGlow[2] = Object.Instantiate(CornerGlowPrefab,vecZ,quaternion) as GameObject;
        m_CornerGlow[2].transform.parent = gameObject.transform;
        m_CornerGlowAnimator[2] = m_CornerGlow[2].GetComponent<ParticleAnimator>();
        m_CornerGlowTransform[2] = m_CornerGlow[2].transform;

        vecZ.x = 0.0F + kPLAYER_X_SIZE;
        vecZ.y = 0.0F - kPLAYER_Y_SIZE;
        m_CornerGlow[3] = Object.Instantiate(CornerGlowPrefab,vecZ,quaternion) as GameObject;
        m_CornerGlow[3].transform.parent = gameObject.transform;
        m_CornerGlowAnimator[3] = m_CornerGlow[3].GetComponent<ParticleAnimator>();
        m_CornerGlowTransform[3] = m_CornerGlow[3].transform;

        // Draws the first outline with no guide update. m_SizePulse is still 0 here, so the quad
        // is drawn at scale 1.
        SetTilt(0.0F,0.0F,false);

        m_AnimateFlag = false;

        m_GameController = Globals.Find("GameControllerObject").GetComponent<GameController>();
    }

    public float PulseTimer = 0.0F;
    private float m_ColorPulse = 0.0F;
    private float m_SizePulse = 0.0F;
    /// <summary>
    /// Keeps PulseTimer inside one beat. The cosine of the beat fraction gives the colour pulse,
    /// and the cosine of half that angle gives the size pulse.
    /// </summary>
    void Update()
    {
        PulseTimer += Time.deltaTime;
        while(PulseTimer > Globals.SecondsPerBeat())
        {
            PulseTimer -= Globals.SecondsPerBeat();
        }

        m_ColorPulse = PulseTimer / Globals.SecondsPerBeat();
        m_SizePulse = m_ColorPulse;
        // Maps the beat fraction to a 0.6–1.0 brightness: 1.0 at the start of the beat, 0.6 at the
        // middle, and back to 1.0 at the end.
        m_ColorPulse = Mathf.Cos(Mathf.PI * 2.0F * m_ColorPulse);
        m_ColorPulse = 0.2F * m_ColorPulse + 0.8F;

        m_SizePulse = Mathf.Cos(Mathf.PI * m_SizePulse);
        // Falls from 0.35 at the start of the beat to 0 at its end; at a fraction of 0.5 it is 0.5
        // × 0.35 = 0.175.
        m_SizePulse = (0.5F * m_SizePulse + 0.5F) * kPLAYER_COLLISION_TOLERANCE;
    }

    /// <summary>
    /// Scales x and y by (z + 25) / 25 and flattens z; for example, z = 25 doubles x and y.
    /// </summary>
    public static Vector3 FakeProject(Vector3 v)
    {
        Vector3 outV = v;

        float dist = 25.0F / (outV.z + 25.0F);
        float invDist = 1.0F / dist;

        outV.x *= invDist;
        outV.y *= invDist;
        outV.z = 0.0F;

        return outV;
    }
    /// <summary>
    /// Yaw drives x and pitch drives y, both negated; pitch 0.1 and yaw -0.2 give (2, -1, z).
    /// </summary>
    public static Vector3 GetPlayerTranslate(float pitch,float yaw,float z)
    {
        return new Vector3(
            -yaw * kPLAYER_X_EXTENT,
            -pitch * kPLAYER_Y_EXTENT,
            z
        );
    }

    public static Quaternion GetPlayerRotation(float pitch,float yaw)
    {
        return Quaternion.Euler(pitch * Mathf.Rad2Deg,yaw * Mathf.Rad2Deg,0.0F);
    }

    /// <summary>
    /// Offsets segments v0→v1 and v1→v2 sideways in the XY plane by thickness and returns where the
    /// two offset lines cross, which gives the outer corner of a thick joint.
    /// </summary>
    private static Vector3 IntersectSegments(Vector3 v0,Vector3 v1,Vector3 v2,float thickness)
    {
        Vector3 tan0 = v0 - v1;
        Vector3 tan1 = v1 - v2;
        tan0.Normalize();
        tan1.Normalize();

        // Rotates each unit tangent a quarter turn, (x, y) to (y, -x), to get its side normal.
        float oldY = tan0.y;
        tan0.y = -tan0.x;
        tan0.x = oldY;

        oldY = tan1.y;
        tan1.y = -tan1.x;
        tan1.x = oldY;

        Vector3 outEdge0 = v0 - tan0 * thickness;
        Vector3 inEdge0 = v1 - tan0 * thickness;

        Vector3 outEdge1 = v1 - tan1 * thickness;
        Vector3 inEdge1 = v2 - tan1 * thickness;

        Vector3 tan01Pos = inEdge0;
        Vector3 tan01 = outEdge0 - inEdge0;

        Vector3 tan11Pos = inEdge1;
        Vector3 tan11 = outEdge1 - inEdge1;

        // 2D cross products solve inEdge0 + an·tan01 = inEdge1 + b·tan11 for an; only x and y
        // enter the solve, and z follows along from tan01Pos.
        float denominator = tan01.x  * tan11.y - tan01.y * tan11.x;
        Vector3 distance = tan11Pos - tan01Pos;

        float u = distance.x * tan11.y - distance.y * tan11.x;
        float an = u / denominator;
        Vector3 intersection = tan01Pos + an * tan01;

        return intersection;
    }
    /// <summary>
    /// Root placement follows the full pitch and yaw, but the outline quad gets pitch scaled by
    /// -0.05 and yaw by 0.5, and grows by the current size pulse.
    /// </summary>
    public void SetTilt(float pitch,float yaw,bool updateGuide = true)
    {
        m_Transform.localPosition = GetPlayerTranslate(pitch,yaw,kPLAYER_Z_POS);

        Vector3 P1,P2,P3,P4;
        CreatePlayerQuad(-pitch * 0.05F,yaw * 0.5F,1.0F + m_SizePulse,out P1,out P2,out P3,out P4);

        if(updateGuide)
        {
            UpdateGuide();
        }

        this.UpdateLightning(P1,P2,P3,P4);
        
        this.UpdateLightningColours();
    }

    /// <summary>
    /// Finds the closest plate, fades the guide by its distance, chooses one safe area for
    /// autoplay, and rebuilds the outlines of all the plate's safe areas.
    /// </summary>
    private void UpdateGuide()
    {
        PlateManager.Plate pp = m_PlateManager.GetClosestPlate();

        float alpha = 0.0F;
        int n = 0;

        TMXLoader tmx = null;
        if(pp != null)
        {
            // Plates flagged IsZtatiq read their safe areas from a separate loader.
            if(pp.IsZtatiq){
                tmx = pp.Item.Loader_ztatiq;
            }
            else{
                tmx = pp.Item.Loader;
            }
            n = tmx.NumSafeAreas;
        }

        Vector3 one = Vector3.zero;
        Vector3 two = Vector3.zero;
        Vector3 three = Vector3.zero;
        Vector3 four = Vector3.zero;

        const float kZ_OFFSET = 1.0F;
        one.z = kPLAYER_Z_POS + kZ_OFFSET;
        two.z = kPLAYER_Z_POS + kZ_OFFSET;
        three.z = kPLAYER_Z_POS + kZ_OFFSET;
        four.z = kPLAYER_Z_POS + kZ_OFFSET;

        float cursorX = m_Transform.position.x;
        float cursorY = m_Transform.position.y;

        if(pp != null)
        {
            if(n > 0)
            {
                // Example: with a fade distance of 10, a plate 4 units beyond the player gets
                // alpha 0.6, one 10 or more beyond gets 0, and one behind the player clamps to 1.
                float dist = pp.XForm.position.z - kPLAYER_Z_POS;
                    
                alpha = 1.0F;
                if(dist > m_GuideMaxZ){
                    alpha = 0.0F;
                }
                else
                {
                    float fadeAlpha = Mathf.Clamp01((m_GuideFadeZ - dist) / m_GuideFadeZ);
                    alpha = kMAX_GUIDE_ALPHA * fadeAlpha;
                }
            }

            // Only x and y of the plate are added, so the safe areas' half extents in z and w are
            // kept as they are.
            Vector4 targetPos = new Vector4(pp.XForm.position.x,pp.XForm.position.y,0.0F,0.0F);

            int i;

            // The start value means an area is chosen by distance only if its centre is within 100
            // units of the cursor (squared distance below 10000).
            float minDist = 10000.0F;
            int idx = -1;
            Vector4 bestBounding = Vector4.zero;
            for(i = 0;i < n;i++)
            {
                Vector4 area = tmx.SafeAreas[i];
                area += targetPos;

                float dX = cursorX - area.x;
                float dY = cursorY - area.y;
                float dist2 = dX * dX + dY * dY;

                // 優先ゾーン有り
                if(tmx.SafeAreaIsZtatiq[i])
                {
                    // The break makes the first flagged area win even over nearer ones that come
                    // later.
                    idx = i;
                    bestBounding = area;
                    break;
                }

                if(dist2 < minDist)
                {
                    minDist = dist2;
                    idx = i;
                    bestBounding = area;
                }
            }
            if(idx != -1)
            {
                // 見つかった
                UpdateAutoplay(bestBounding);
            }
            else
            {
                UpdateAutoplay(m_NoBounds);
                // 見つからなかった
            }

            // Each area is written as five point pairs (top, right, bottom, left, then top again),
            // which the Discrete line draws as separate segments.
            for(i = 0;i < n;i++)
            {
                Vector4 area = tmx.SafeAreas[i];
                area += targetPos;

                one.x = area.x - area.z;
                one.y = area.y + area.w;

                two.x = area.x + area.z;
                two.y = area.y + area.w;

                three.x = area.x - area.z;
                three.y = area.y - area.w;

                four.x = area.x + area.z;
                four.y = area.y - area.w;

                m_LaserLines.points3[i * 10 + 0] = one;
                m_LaserLines.points3[i * 10 + 1] = two;
                m_LaserLines.points3[i * 10 + 2] = two;
                m_LaserLines.points3[i * 10 + 3] = four;
                m_LaserLines.points3[i * 10 + 4] = four;
                m_LaserLines.points3[i * 10 + 5] = three;
                m_LaserLines.points3[i * 10 + 6] = three;
                m_LaserLines.points3[i * 10 + 7] = one;
                m_LaserLines.points3[i * 10 + 8] = one;
                m_LaserLines.points3[i * 10 + 9] = two;  
            
            }

            m_LaserLines.drawStart = 0;
            // Limits drawing to the points written for this plate, so leftover points from a plate
            // with more areas are not drawn.
            m_LaserLines.drawEnd = n * 10 - 1;
            m_LaserLines.Draw3D();

            Color fadeColorB = ColorB;

            fadeColorB.a = alpha;

            // Colour comes from ColorB, with the distance fade replacing its alpha.
            m_LaserLines.SetColor(fadeColorB);

            if(n > 0 && alpha > 0.0f)
            {
                m_GuideRenderer.enabled = m_EnableGuide;
            }
            else
            {
                m_GuideRenderer.enabled = false;
            }
        }
        else
        {
            m_GuideRenderer.enabled = false;
        }
    }

    /// <summary>
    /// Chooses the marker's position by game state: in front of the override object, a fixed
    /// game-over spot, or the centre during normal play. During the tutorial, x, y and z are left
    /// as they are.
    /// </summary>
    public void UpdatePosition()
    {
        this.UpdateLightningColours();

        Vector3 loc = m_Transform.localPosition;

        if(m_OverrideZObject != null)
        {
            // Keeps the marker 0.25 units nearer than the override object.
            loc.z = m_OverrideZObject.transform.position.z - 0.25F;
            if(m_GameController.IsGameEnding())
            {
                this.UpdateLightningGameOver();
            }
        }
        else if(m_GameController.IsGameOver())
        {
            loc.x = 0.0F;
            loc.y = 4.5F;
            loc.z = kPLAYER_Z_POS_GAME_OVER;
        }
        else if(!m_GameController.IsTutorial())
        {
            loc.x = 0.0F;
            loc.y = 0.0F;
            loc.z = kPLAYER_Z_POS;
        }

        m_Transform.localPosition = loc;

        // This path always hides the guide; only UpdateGuide turns it back on.
        m_GuideRenderer.enabled = false;
    }

    /// <summary>
    /// Writes the four corners into the outline line and the corner glow positions, ignoring
    /// whatever z the corners came with.
    /// </summary>
    private void UpdateLightning(Vector3 bottomLeft,Vector3 topLeft,Vector3 topRight,Vector3 bottomRight)
    {
        bottomLeft.z = kPLAYER_Z_POS;
        topLeft.z = kPLAYER_Z_POS;
        topRight.z = kPLAYER_Z_POS;
        bottomRight.z = kPLAYER_Z_POS;

        // Four separate segments, bottom, right, top and left, close the rectangle under the
        // Discrete line type.
        m_PlayerLaser.points3[0] = bottomLeft;
        m_PlayerLaser.points3[1] = bottomRight;
        m_PlayerLaser.points3[2] = bottomRight;
        m_PlayerLaser.points3[3] = topRight;
        m_PlayerLaser.points3[4] = topRight;
        m_PlayerLaser.points3[5] = topLeft;
        m_PlayerLaser.points3[6] = topLeft;
        m_PlayerLaser.points3[7] = bottomLeft;

        m_PlayerLaser.Draw3D();

        // The glows are children of the root, so they sit 0.02 units in front of its origin.
        bottomLeft.z = -2.0F / 100.0F;
        topLeft.z = -2.0F / 100.0F;
        topRight.z = -2.0F / 100.0F;
        bottomRight.z = -2.0F / 100.0F;

        m_CornerGlowTransform[0].localPosition = bottomLeft;
        m_CornerGlowTransform[1].localPosition = topLeft;
        m_CornerGlowTransform[2].localPosition = topRight;
        m_CornerGlowTransform[3].localPosition = bottomRight;
    }
    private void UpdateLightningColours()
    {
        int i;

        // Multiplying a Color by a float also scales its alpha, so the outline's opacity pulses
        // along with its brightness.
        Color color = ColorB * m_ColorPulse;
        m_PlayerLaser.SetColor(color);

        for(i = 0;i < 4;i++)
        {
            // Keeps each key's alpha and replaces its RGB with ColorA. The array is assigned back
            // so the animator picks up the change.
            Color[] colors = m_CornerGlowAnimator[i].colorAnimation;
            for(int j = 0;j < 5;j++)
            {
                color = colors[j];
                color.r = ColorA.r;
                color.g = ColorA.g;
                color.b = ColorA.b;
                colors[j] = color;
            }

            m_CornerGlowAnimator[i].colorAnimation = colors; 
        }
    }
    private void UpdateLightningGameOver()
    {
    }

    /// <summary>
    /// StopAllCoroutines also ends a running EndGameAnimation, and an interrupted spin keeps
    /// whatever scale and rotation it had reached.
    /// </summary>
    public void PlayZtatiqAnimation()
    {
        this.StopAllCoroutines();
        this.StartCoroutine(this.ZtatiqAnimation());
    }
	
	/// <summary>
	/// Each call spins the other way. The angle shrinks by 20% per step from 180 degrees (about 55
	/// steps to fall below 0.001), while the scale closes 10% of its gap to 1 (0.2, then 0.28, and
	/// so on).
	/// </summary>
	private IEnumerator ZtatiqAnimation()
    {
        m_AnimateFlag = !m_AnimateFlag;

        float rot = 180.0F;
        float scale = 0.2F;

        while(rot > 0.001F)
        {
            rot -= rot * 0.2F;
            scale -= (scale - 1.0F) * 0.1F;

            m_Transform.localScale = new Vector3(scale,scale,scale);
            m_Transform.localRotation = Quaternion.Euler(0.0F,0.0F,m_AnimateFlag ? rot : -rot);

            // Waits roughly one frame's duration between steps.
            yield return new WaitForSeconds(Time.deltaTime);
        }

        yield return null;
    }

    private void UpdateAutoplay(Vector4 bounds)
    {
        if(Globals.AutoPlay)
        {
            // Because a new target is drawn only when the bounds change, the marker keeps aiming
            // at the same jittered point while the same area stays chosen.
            if(m_AutoplayBounds != bounds)
            {
                // 前のバウンドと同じじゃなければ

                m_AutoplayBounds = bounds;

                // Target lies within ±10% of the area's half extents around its centre.
                m_AutoplayTarget.x = m_AutoplayBounds.x + Random.Range(-m_AutoplayBounds.z * 0.1F,m_AutoplayBounds.z * 0.1F);
                m_AutoplayTarget.y = m_AutoplayBounds.y + Random.Range(-m_AutoplayBounds.w * 0.1F,m_AutoplayBounds.w * 0.1F);

                // A random direction with length between 1 and 3, used in AutoUpdatePosition to
                // bend the path more when the target is far away.
                m_AutoplayNoise = Random.onUnitSphere;
                m_AutoplayNoise *= Random.Range(1.0F,3.0F);
            }
        }
    }

    /// <summary>
    /// Autoplay counterpart of SetTilt. It updates the guide (which may pick a new target), eases
    /// the root toward the target, and then redraws the outline.
    /// </summary>
    public void AutoUpdatePosition()
    {
        this.UpdateGuide();

        Vector2 nowPos = Vector2.zero;
        nowPos.x = m_Transform.position.x;
        nowPos.y = m_Transform.position.y;

        Vector2 target = nowPos;
        // Real areas pass this test. m_NoBounds (x = 255) fails it, so the target stays at the
        // current position and the marker does not move.
        if(m_AutoplayBounds.x < 200.0F)
        {
            target.x = m_AutoplayTarget.x;
            target.y = m_AutoplayTarget.y;
        }

        Vector2 distVec = target - nowPos;

        Vector2 newPos = Vector2.zero;

        if(distVec.SqrMagnitude() > 0.0F)
        {
            // Noise grows with squared distance, plus ±1 of jitter. distVec was taken before this,
            // so the threshold below ignores the noise.
            target.x += m_AutoplayNoise.x * (distVec.SqrMagnitude() * 0.01F) + Random.Range(-1.0F,1.0F);
            target.y += m_AutoplayNoise.y * (distVec.SqrMagnitude() * 0.01F) + Random.Range(-1.0F,1.0F);
        }

        // Squared distance over 30 means about 5.48 units or more; far targets ease in at a fixed
        // rate, near ones at a random 2.4–4.2 rate.
        if(distVec.SqrMagnitude() > 30.0F)
        {
            newPos = Vector2.Lerp(nowPos,target,6.0F * Time.deltaTime);
        }
        else
        {
            newPos = Vector2.Lerp(nowPos,target,Random.Range(2.4F,4.2F) * Time.deltaTime);
        }

        m_Transform.position = new Vector3(newPos.x,newPos.y,kPLAYER_Z_POS);

        Vector3 P1,P2,P3,P4;
        // These invert GetPlayerTranslate, so pitch here holds the value recovered from x and yaw
        // the one from y. The quad arguments then match the ones SetTilt passes.
        float pitch = newPos.x / -kPLAYER_X_EXTENT;
        float yaw = newPos.y / -kPLAYER_Y_EXTENT;
        CreatePlayerQuad(-yaw * 0.05F,pitch * 0.5F,1.0F + m_SizePulse,out P1,out P2,out P3,out P4);

        this.UpdateLightning(P1,P2,P3,P4);
        
        this.UpdateLightningColours();
    }

    /// <summary>
    /// Started and stopped by name so StopDeathAnimation can end it.
    /// </summary>
    public void StartDeathAnimation()
    {
        this.StartCoroutine("EndGameAnimation");
    }
    /// <summary>
    /// Sets the emitters and renderers to fixed values (max size 3, zero velocities, particle size
    /// 0.01), whatever they were before the animation.
    /// </summary>
    public void StopDeathAnimation()
    {
        this.StopCoroutine("EndGameAnimation");

        for(int i = 0;i < 4;i++)
        {
            ParticleEmitter pe = m_CornerGlow[i].GetComponent<ParticleEmitter>();
            pe.maxSize = 3.0F;

            pe.worldVelocity = Vector3.zero;
            pe.rndVelocity = Vector3.zero;

            ParticleRenderer pr = m_CornerGlow[i].GetComponent<ParticleRenderer>();
            pr.maxParticleSize = 0.01F;
        }
    }
	
	/// <summary>
	/// Runs until stopped, growing every frame; after 60 frames, maxSize is up by 0.6 and the
	/// random x and y velocity by 12.
	/// </summary>
	private IEnumerator EndGameAnimation()
    {
        while(true)
        {
            for(int i = 0;i < 4;i++)
            {
                ParticleEmitter pe = m_CornerGlow[i].GetComponent<ParticleEmitter>();
                pe.maxSize += 0.01F;

                Vector3 pos = pe.worldVelocity;

                pos.z += 0.01F;
                pe.worldVelocity = pos;

                Vector3 posRnd = pe.rndVelocity;
                posRnd.x += 0.2F;
                posRnd.y += 0.2F;
                pe.rndVelocity = posRnd;

                ParticleRenderer pr = m_CornerGlow[i].GetComponent<ParticleRenderer>();
                pr.maxParticleSize += 0.0005F;
            }

            yield return new WaitForEndOfFrame();
        }
    }
}
