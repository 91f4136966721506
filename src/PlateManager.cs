/*
 * Keeps a fixed pool of ten plate objects that scroll toward the player along negative z, turning
 * each into the next item of the current sequence once it passes the recycle depth. SpawnPlate
 * reads items from the sequence taken from the sequence manager and places each at m_SpawnZ.
 * m_SpawnZ moves back by each item's interval, and Update moves it toward the player every frame
 * so new plates line up behind the last. Update moves, rotates, animates, fades and culls plates,
 * and runs TestCollision once per spawn as a plate crosses kPLATE_TEST_POS. RemovePlates,
 * SpawnEndObject and SpawnGameCompletePlate reuse plates at or behind z 0 for end-of-level
 * objects.
 */
using UnityEngine;

public class PlateManager : MonoBehaviour
{
    public bool RespawnPlates { get; set; }         // true = spawn new sequence; false = move plates off screen and hide them
    /// <summary>
    /// When false, SpawnPlate drops items flagged Animate 1000 units below their position, so they
    /// scroll past out of view.
    /// </summary>
    public bool AllowAnimatedPlates { get; set; }

    private const int kNUM_PLATES               = 10;       // max number on screen at any time
    private const float kPLATE_FADE_DIST        = 5.0f;
    private const float kINV_PLATE_FADE_DIST    = 1.0f / kPLATE_FADE_DIST;
    private const float kPLATE_TEST_POS         = 20.0f;    // z position to test for player collision
    private const float kZCULL_DISTANCE         = 70.0f;    // distance to show
    /// <summary>
    /// Parking depth for hidden plates; once a plate is at or below it, Update neither respawns nor
    /// re-parks it, and it just keeps drifting out of view.
    /// </summary>
    private const float kLEVEL_END_Z            = -100.0f;
    /// <summary>
    /// Shapes the 0–1 progress of Rotate and Translate items between their start and end depths.
    /// </summary>
    public AnimationCurve m_AnimationCurve;

    private SequenceManager m_SequenceManager;
    private Sequence m_CurrentSequence;
    /// <summary>
    /// Index of the next item to spawn from m_CurrentSequence; wraps to 0 when a new sequence is
    /// fetched.
    /// </summary>
    private int m_CurrentSequenceItem;
    /// <summary>
    /// Beats spawned since the last quantized sequence boundary, used to push the next sequence
    /// onto a whole beat.
    /// </summary>
    private float m_BeatCount;
    /// <summary>
    /// Z position for the next spawned plate; each spawn pushes it further back.
    /// </summary>
    private float m_SpawnZ;
    /// <summary>
    /// Depth span just past kPLATE_TEST_POS over which plates fade out; it also sets the recycle
    /// depth in Update.
    /// </summary>
    private float m_FadeDist;
    private float m_InvFadeDist;

    private GameController m_GameController;
    private Materials m_Materials;
    private GameObject m_Player;
    private GameObject m_SuperZtatiqPlate;
    private GameObject m_EndPlate;
    /// <summary>
    /// One shared item that every end-object plate points at, refilled by SetLevel.
    /// </summary>
    private SequenceItem m_EndItem;

    public class Plate
    {
        public GameObject GO { get; set; }
        public Transform XForm { get; set; }
        public MeshFilter Filter { get; set; }
        public MeshRenderer Render { get; set; }

        public float SpeedScale { get; set; }
        public SequenceItem Item { get; set; }
        public bool Tested { get; set; }

        /// <summary>
        /// Accumulates Time.deltaTime for the plate's whole life; SpawnPlate does not reset it, so
        /// RotateConstant angles and Animate frames carry on across items.
        /// </summary>
        public float Timer { get; set; }
        public bool IsZtatiq { get; set; }
        public bool IsEndObject { get; set; }

        /// <summary>
        /// Non-null only while the plate is fading, holding the transparent material array shown on
        /// it.
        /// </summary>
        public TransparentMaterialArray TransMats { get; set; }
    }

    private Plate[] m_Plates;

    void Awake()
    {
        m_SequenceManager = GameObject.Find("SequenceManagerObject").GetComponent<SequenceManager>();
        m_GameController = GameObject.Find("GameControllerObject").GetComponent<GameController>();
        m_Materials = GameObject.Find("MaterialManagerObject").GetComponent<Materials>();

        m_SuperZtatiqPlate = GameObject.Find("end");

        // Plates are created once here and reused for every later spawn.
        m_Plates = new Plate[kNUM_PLATES];
        for ( int i = 0; i < kNUM_PLATES; i++ )
        {
            Plate p = m_Plates[i] = new Plate();
            p.GO = new GameObject( string.Format( "Plate{0}", i ) );
            p.Filter = p.GO.AddComponent<MeshFilter>();
            p.Render = p.GO.AddComponent<MeshRenderer>();
            p.XForm = p.GO.transform;
        }

        RespawnPlates = true;
        AllowAnimatedPlates = false;

        m_Player = GameObject.Find( "Player" );

        m_EndItem = new SequenceItem();
    }

    void Start()
    {
        // If no sequence has been set by now, SpawnPlate parks every plate hidden at kLEVEL_END_Z.
        SpawnAllPlates( 0.0f );
    }

    public void SetLevel( int level )
    {
        m_EndPlate = m_SequenceManager.Descriptors[level].EndObject;
        m_EndItem.GO = m_EndPlate;
        m_EndItem.Loader = m_EndPlate.GetComponent<TMXLoader>();

        m_FadeDist = Globals.BeatFractionToDistance(m_SequenceManager.Descriptors[level].PlateFadeBeats);
        // Cached so Update can multiply instead of divide when computing fade alpha.
        m_InvFadeDist = 1.0f / m_FadeDist;
        m_CurrentSequence = m_SequenceManager.GetSequence();
        // A level change restarts spawning at the first item of a freshly fetched sequence.
        m_CurrentSequenceItem = 0;
    }

    /// <summary>
    /// When set, the next SpawnPlate whose item has a ztatiq variant uses it and clears the flag,
    /// so one request yields one ztatiq plate.
    /// </summary>
    public bool RequestStatic { get; set;}

    public void SpawnAllPlates( float beatsFromPlayer )
    {
        m_SpawnZ = kPLATE_TEST_POS + Globals.BeatFractionToDistance( beatsFromPlayer );
        // Resetting the beat count makes quantizing measure from this respawn.
        m_BeatCount = 0.0f;

        for ( int i = 0; i < kNUM_PLATES; i++ )
        {
            // Pool order matters: each call pushes m_SpawnZ back, so plate i sits behind plate
            // i-1.
            SpawnPlate( i );
        }
    }

    public bool AllPlatesBehindPlayer()
    {
        for ( int i = 0; i < kNUM_PLATES; i++ )
        {
            // End objects are ignored, so they may still lie ahead while this returns true.
            if ( m_Plates[i].XForm.position.z > 0 && !m_Plates[i].IsEndObject )
            {
                return false;
            }
        }

        return true;
    }

    //  RemovePlates hides all plates in front of the player
    public void RemovePlates( float beatsFromPlayer, bool spawnEndObjects = true )
    {
        float zPos = kPLATE_TEST_POS + Globals.BeatFractionToDistance( beatsFromPlayer );

        //  Find furthest back
        float furthestBack = -1.0f;
        int furthestBackIndex = -1;

        for ( int i = 0; i < kNUM_PLATES; i++ )
        {
            Vector3 pos = m_Plates[i].XForm.position;

            // Plates beyond the cut-off depth, or drifted past the level end, go to z 0, which
            // marks them as free for the end-object pass below.
            if ( pos.z > zPos || pos.z < kLEVEL_END_Z )
            {
                pos.z = 0.0f;
                m_Plates[i].XForm.position = pos;
            }
            else if ( pos.z > furthestBack )
            {
                furthestBack = pos.z;
                furthestBackIndex = i;
            }
        }

        if ( furthestBackIndex != -1 )
        {
            // End objects then start an eighth note behind that plate; if no plate remains in
            // range they start at the cut-off depth.
            m_SpawnZ = m_Plates[furthestBackIndex].XForm.position.z + Globals.IntervalToDistance(Globals.Interval.EighthNote);
        }
        else
        {
            m_SpawnZ = kPLATE_TEST_POS + Globals.BeatFractionToDistance( beatsFromPlayer );
        }

        if ( spawnEndObjects == true )
        {
            for ( int i = 0; i < kNUM_PLATES; i++ )
            {
                // This also takes plates already behind the player; each SpawnEndObject call moves
                // m_SpawnZ back an eighth note, so they line up one after another.
                if ( m_Plates[i].XForm.position.z <= 0.0f )
                {
                    SpawnEndObject( i );
                }
            }
        }
    }

    /// <summary>
    /// Returns the nearest plate still at or beyond the test depth that is ztatiq or has at least
    /// one safe area; null if none qualifies, and plates beyond z 5000 are never chosen.
    /// </summary>
    public Plate GetClosestPlate()
    {
        int i;
        float minValue = 5000.0f;
        Plate p = null;

        for ( i = 0; i < kNUM_PLATES; i++ )
        {
            Plate q = m_Plates[i];

            float z = q.XForm.position.z;

            if ( z >= kPLATE_TEST_POS && z < minValue )
            {
                if (q.IsZtatiq || q.Item.Loader.NumSafeAreas > 0)
                {
                    minValue = z;
                    p = q;
                }
            }
        }

        return p;
    }

    void Update()
    {
        int i, numToSpawn = 0;
        // Respawn indices are collected and spawned after the loop, once m_SpawnZ has been moved
        // for this frame.
        int[] toSpawn = { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };

        for ( i = 0; i < kNUM_PLATES; i++ )
        {
            Plate p = m_Plates[i];

            p.Timer += Time.deltaTime;

            Vector3 pos = p.XForm.position;

            if ( ( p.Item.Flags & (int)SequenceItem.Flag.RotateConstant ) != 0 )
            {
                // Euler angles are in degrees, so RotateParams.z is degrees per second: after 2 s
                // at 90, the plate is at 180°.
                float zPos = p.Timer * p.Item.RotateParams.z;
                p.XForm.rotation = Quaternion.Euler( 0.0f, 0.0f, zPos );
            }
            else if ( ( p.Item.Flags & (int)SequenceItem.Flag.Rotate ) != 0 )
            {
                float start = p.Item.RotateParams.z + kPLATE_TEST_POS;
                float end = p.Item.RotateParams.w + kPLATE_TEST_POS;
                // Progress runs from start depth to end depth: with z 30 and w 0, start is 50 and
                // end is 20, so a plate at 35 gives (35-50)/(20-50) = 0.5 before the curve.
                float value = (pos.z - start) / (end - start);
                value = Mathf.Clamp01( value );
                value = m_AnimationCurve.Evaluate( value );
                float zPos = p.Item.RotateParams.x + ( p.Item.RotateParams.y - p.Item.RotateParams.x ) * value;
                p.XForm.rotation = Quaternion.Euler( 0.0f, 0.0f, zPos );
            }

            if ( ( p.Item.Flags & (int)SequenceItem.Flag.Animate ) != 0 )
            {
                // Alternates meshes every AnimationSpeed seconds: Timer 0.7 with speed 0.25 gives
                // mode 2, which is even, so RenderMesh is shown.
                int mode = (int)(p.Timer / p.Item.AnimationSpeed);
                if ( (mode & 0x01) == 0 )
                {
                    p.Filter.mesh = p.Item.RenderMesh;
                }
                else
                {
                    p.Filter.mesh = p.Item.RenderMesh_alt;
                }
            }

            bool endGame = m_GameController.IsGameEnding();

            // With a fade distance of 5, plates are recycled below z 15; while the game ends, or
            // for the super plate, they stay until z 0.
            float cullDist = kPLATE_TEST_POS - m_FadeDist;
            if ( endGame == true || p.Item.GO == m_SuperZtatiqPlate )
            {
                cullDist = 0.0f;
            }

            // SpeedScale lets a plate move faster or slower than the global speed.
            pos.z -= Globals.GlobalGameSpeed * p.SpeedScale * Time.smoothDeltaTime;

            if ( ( p.Item.Flags & (int)SequenceItem.Flag.Translate ) != 0 ) 
            {
                // Uses the same depth-to-progress mapping as Rotate, sliding x and y from
                // TranslateParams.xy grid cells toward Offset grid cells.
                float start = p.Item.TranslateParams.z + kPLATE_TEST_POS;
                float end = p.Item.TranslateParams.w + kPLATE_TEST_POS;
                float value = (pos.z - start) / (end - start);
                value = Mathf.Clamp01( value );
                value = m_AnimationCurve.Evaluate( value );

                Vector3 gs = PlayerTransform.GridSize;

                Vector2 startPos = new Vector2(p.Item.TranslateParams.x * gs.x, p.Item.TranslateParams.y * gs.y );
                Vector2 endPos = new Vector2( p.Item.Offset.x * gs.x, p.Item.Offset.y * gs.y );

                Vector2 finalPos = Vector2.Lerp( startPos, endPos, value );
                pos.x = finalPos.x;
                pos.y = finalPos.y;
            }

            if ( pos.z < cullDist && pos.z > kLEVEL_END_Z )
            {
                if ( RespawnPlates == true )
                {
                    // Bounds the pending list, so extra plates wait for a later frame.
                    if ( numToSpawn < toSpawn.Length )
                    {
                        toSpawn[numToSpawn] = i;
                        numToSpawn++;
                    }
                }
                else
                {
                    pos.z = kLEVEL_END_Z;       // move behind the level end
                    p.XForm.position = pos;
                    p.Render.enabled = false;
                }
            }
            else
            {
                p.XForm.position = pos;

                // Plates are drawn only between z 0 and kZCULL_DISTANCE.
                if ( pos.z > kZCULL_DISTANCE || pos.z < 0.0f )
                {
                    p.Render.enabled = false;
                }
                else
                {
                    p.Render.enabled = true;
                }

                // Tested makes the collision check run only once per spawn, on the first frame the
                // plate is past the test depth.
                if ( pos.z < kPLATE_TEST_POS && p.Tested == false )
                {
                    TestCollision( p );
                    p.Tested = true;
                }

                if ( pos.z < kPLATE_TEST_POS && pos.z > ( kPLATE_TEST_POS - m_FadeDist ) && endGame == false )
                {
                    // Alpha falls linearly across the fade span: with fade distance 5, a plate at
                    // 17.5 gives 1 + (17.5-20)/5 = 0.5.
                    float fadeVal = 1.0f + (pos.z - kPLATE_TEST_POS) * m_InvFadeDist;

                    fadeVal = Mathf.Clamp01( fadeVal );

                    // A transparent array is fetched only once per fade; SpawnPlate clears
                    // TransMats and restores the standard materials on respawn.
                    if ( p.TransMats == null )
                    {
                        p.TransMats = m_Materials.GetTransparentMaterialArray();
                        p.Render.sharedMaterials = p.TransMats.Array;
                    }

                    p.TransMats.Alpha = fadeVal;
                }
                else if (endGame == true)
                {
                    p.Render.sharedMaterials = m_Materials.StandardMaterials;
                }
            }
        }

        // m_SpawnZ moves at the global speed only, keeping pace with plates whose SpeedScale is 1.
        m_SpawnZ -= Globals.GlobalGameSpeed * Time.smoothDeltaTime;

        if ( numToSpawn > 0 )
        {
            for ( i = 0; i < numToSpawn; i++ )
            {
                SpawnPlate( toSpawn[i] );
            }
        }
    }

    private void TestCollision( Plate p )
    {
        if (Globals.DisableCollisions)
        {
            return;
        }

        TMXLoader tmx = null;
        if (p.IsZtatiq)
        {
            // Ztatiq plates are tested against the ztatiq variant's safe areas.
            tmx = p.Item.Loader_ztatiq;
        }
        else
        {
            tmx = p.Item.Loader;
        }

        if (tmx.NumSafeAreas == 0)
        {
            // With no safe areas, no pass or collision event fires at all.
            return;
        }

        int i;
        bool safe = false;
        float Top, Bottom, Left, Right;
        Vector3 playerPos = m_Player.transform.position;

        // The player box is the player's size on each side from the centre, shrunk by the
        // collision tolerance, so it is 1.0 each way; it has to lie wholly inside a safe area to
        // count as a pass.
        Top = playerPos.y + PlayerTransform.kPLAYER_Y_SIZE - PlayerTransform.kPLAYER_COLLISION_TOLERANCE;
        Bottom = playerPos.y - PlayerTransform.kPLAYER_Y_SIZE + PlayerTransform.kPLAYER_COLLISION_TOLERANCE;
        Left = playerPos.x - PlayerTransform.kPLAYER_X_SIZE + PlayerTransform.kPLAYER_COLLISION_TOLERANCE;
        Right = playerPos.x + PlayerTransform.kPLAYER_X_SIZE - PlayerTransform.kPLAYER_COLLISION_TOLERANCE;

        // Safe areas are offset by the plate's x and y; their z and w are kept as half-extents.
        Vector4 parentPos = new Vector4( p.XForm.position.x, p.XForm.position.y, 0.0f, 0.0f );

        for ( i = 0; i < tmx.NumSafeAreas; i++ )
        {
            Vector4 v = tmx.SafeAreas[i];
            v += parentPos;
            // Each safe area is a rectangle centred at x, y with half-width z and half-height w;
            // the whole player box must lie inside it.
            if (Left >= v.x - v.z && Right <= v.x + v.z &&
                Top <= v.y + v.w && Bottom >= v.y - v.w)
            {
                safe = true;
                // On ztatiq plates or in the tutorial, the matched area decides capture or miss.
                if (p.IsZtatiq || m_GameController.IsTutorial())
                {
                    if (tmx.SafeAreaIsZtatiq[i])
                    {
                        m_GameController.OnCaptureZtatiq();
                    }
                    else
                    {
                        m_GameController.OnMissZtatiq();
                    }
                }
                // The first area that contains the player decides the result.
                break;
            }
        }

        if ( safe == false )
        {
            m_GameController.OnPlayerCollision( p.GO );
        }
        else
        {
            m_GameController.OnPassPlate();
        }
    }

    public GameObject SpawnGameCompletePlate()
    {
        // Returns null when no plate is behind the player.
        GameObject rv = null;

        for ( int i = 0; i < kNUM_PLATES; i++ )
        {
            Plate p = m_Plates[i];
            if ( p.XForm.position.z < 0.0f )
            {
                SequenceItem si = new SequenceItem();
                // Setting the item's object to the super plate makes Update keep this plate until
                // z 0 rather than recycling it early.
                si.GO = m_SuperZtatiqPlate;
                si.Loader = m_SuperZtatiqPlate.GetComponent<TMXLoader>();
                si.Speed = 1.0f;

                p.Filter.mesh = m_SuperZtatiqPlate.GetComponent<MeshFilter>().mesh;
                p.Render.sharedMaterials = m_Materials.StandardMaterials;
                p.IsZtatiq = false;
                p.Tested = false;
                p.SpeedScale = 1.0f;
                p.Item = si;

                p.XForm.position = new Vector3( 0.0f, 0.0f, m_SpawnZ );

                rv = p.GO;

                break;
            }
        }

        return rv;
    }

    private void SpawnEndObject( int index )
    {
        Plate p = m_Plates[index];

        // With no end object set by SetLevel this does nothing, and m_SpawnZ does not advance.
        if ( m_EndPlate != null )
        {
            p.Filter.mesh = m_EndPlate.GetComponent<MeshFilter>().mesh;
            p.Render.sharedMaterials = m_Materials.StandardMaterials;
            p.TransMats = null;
            p.IsZtatiq = false;
            p.IsEndObject = true;
            p.Item = m_EndItem;
            p.Tested = false;
            p.SpeedScale = 1.0f;

            p.XForm.position = new Vector3( 0.0f, 0.0f, m_SpawnZ );
            p.XForm.rotation = Quaternion.Euler( 0.0f, 0.0f, 0.0f );

            m_SpawnZ += Globals.IntervalToDistance( Globals.Interval.EighthNote );
        }
    }

    private void SpawnPlate( int index )
    {
        Plate p = m_Plates[index];

        if ( m_CurrentSequence == null )
        {
            // Without a sequence the plate is parked hidden behind the level end.
            p.Render.enabled = false;
            p.XForm.position = new Vector3( 0.0f, 0.0f, kLEVEL_END_Z );
            return;
        }

        SequenceItem si = m_CurrentSequence.Items[m_CurrentSequenceItem];

        if ( RequestStatic == true && si.GO_ztatiq != null )
        {
            p.Filter.mesh = si.RenderMesh_ztatiq;
            p.IsZtatiq = true;
            RequestStatic = false;
            m_GameController.OnSpawnZtatiq();
        }
        else
        {
            p.Filter.mesh = si.RenderMesh;
            p.IsZtatiq = false;
        }

        p.Tested = false;
        p.SpeedScale = si.Speed;
        p.Item = si;
        p.IsEndObject = false;
        p.Render.sharedMaterials = m_Materials.StandardMaterials;
        p.TransMats = null;

        Vector3 gridSize = PlayerTransform.GridSize;

        Vector3 pos;

        if ( (p.Item.Flags & (int)SequenceItem.Flag.Translate) != 0 )
        {
            pos = new Vector3( si.TranslateParams.x * gridSize.x, si.TranslateParams.y * gridSize.y, m_SpawnZ );
        }
        else
        {
            pos = new Vector3( si.Offset.x * gridSize.x, si.Offset.y * gridSize.y, m_SpawnZ );
        }

        // Animated items stay in their spawn slot but are moved far below view.
        if ( (si.Flags & (int)SequenceItem.Flag.Animate) != 0 && AllowAnimatedPlates == false )
        {
            pos.y = pos.y - 1000.0f;
        }

        p.XForm.position = pos;
        if ( pos.z < 0.0f || pos.z > kZCULL_DISTANCE )
        {
            p.Render.enabled = false;
        }
        else
        {
            p.Render.enabled = true;
        }

        p.XForm.rotation = Quaternion.Euler( 0.0f, 0.0f, 0.0f );

        // The item's interval sets the gap to the next plate, in distance and in beats.
        m_SpawnZ += Globals.IntervalToDistance( si.Interval );
        m_BeatCount += Globals.IntervalToFraction( si.Interval );
        m_CurrentSequenceItem++;
        // At the end of the sequence the next one is fetched; Quantize is read from the finished
        // one first.
        if ( m_CurrentSequenceItem >= m_CurrentSequence.NumItems )
        {
            m_CurrentSequenceItem = 0;

            bool quantize = m_CurrentSequence.Quantize;
            m_CurrentSequence = m_SequenceManager.GetSequence();
            
            if ( quantize == true )
            {
                // A beat count of 3.25 leaves 0.25, so the next sequence starts 0.75 beat further
                // back, on the next whole beat.
                float remainder = m_BeatCount - Mathf.Floor( m_BeatCount );
                if (remainder > 0.0f)
                {
                    m_SpawnZ += Globals.BeatFractionToDistance(1.0f - remainder);
                }

                m_BeatCount = 0.0f;
            }
        }
    }
}
