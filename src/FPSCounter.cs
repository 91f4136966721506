using UnityEngine;

/// <summary>
/// Measures the average frame rate over a stretch of play (the tutorial uses it to choose 30Hz).
/// </summary>
public class FPSCounter : MonoBehaviour {
	private bool m_Measuring;
	private int m_Frames;
	private float m_Time;
	
	void Update() {
		if (m_Measuring) {
			m_Frames++;
			m_Time += Time.deltaTime;
		}
	}
	
	public void BeginFPSMeasurement() {
		m_Measuring = true;
		m_Frames = 0;
		m_Time = 0.0f;
	}
	
	/// <summary>
	/// Frames a second since BeginFPSMeasurement; 0 when no time has passed.
	/// </summary>
	public float EndFPSMeasurement() {
		m_Measuring = false;
		return m_Time > 0.0f ? m_Frames / m_Time : 0.0f;
	}
}
