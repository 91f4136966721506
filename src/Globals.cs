using UnityEngine;
using System.Diagnostics;

public class Globals 
{
	public enum Interval
	{
		ThirtySecondNote = 0,
		SixteenthNote,
		EighthNote,
		QuarterNote,
		HalfNote,
		WholeNote,
		ThirtySecondNoteTriplet,
		SixteenthNoteTriplet,
		EighthNoteTriplet,
		QuarterNoteTripet,
		Overlap,
	}

	// fractions of a beat
	static float[] m_IntervalToFraction = new float[] {	0.125f, 0.25f, 0.5f, 1.0f, 2.0f, 4.0f,
														0.0833333335f, 0.166666667f, 0.333333334f, 0.66666667f, -0.001f};

	public static float LineThickness = 0.35f;

	public static bool DisableCollisions { get; set; }

	public static bool AutoPlay { get; set; }

	public const bool DebugSpeedOverride = false;
	public const float DebugSpeedFactor = 0.85f;

	public const bool PostFX = false;

	private static float m_GlobalGameSpeed;

	public static float GlobalGameSpeed 
	{ 
		get{ return m_GlobalGameSpeed; } 
		set{ m_GlobalGameSpeed = value; } 
	}

	private static float m_MusicBPM;

	public static float MusicBPM 
	{
		get{ return m_MusicBPM; } 
		set{ m_MusicBPM = value; } 
	}

	[ Conditional("UNITY_EDITOR") ]
	public static void Assert(bool condition, string message)
	{
		#if( UNITY_EDITOR )
		if( !condition )
		{
			UnityEngine.Debug.LogError(message);
			UnityEngine.Debug.Break();
		}
		#endif
	}

	public static float SecondsPerBeat()
	{
		return ( 60.0f / MusicBPM ); 
	}

	public static float IntervalToDistance(Interval i)
	{
		float beatDist = SecondsPerBeat() * GlobalGameSpeed;
		return ( m_IntervalToFraction[(int)i] * beatDist );
	}

	public static float BeatFractionToDistance(float frac)
	{
		float beatDist = SecondsPerBeat() * GlobalGameSpeed;
		return beatDist * frac;
	}

	public static float IntervalToFraction(Interval i)
	{
		return ( m_IntervalToFraction[(int)i] );
	}

	public static GameObject Find(string objName)
	{
		GameObject g = GameObject.Find(objName);
		if(g == null)
		{
			g = GameObject.Find("NullObject");
		}

		return g;
	}
}
