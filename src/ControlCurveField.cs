using UnityEngine;

public partial class ControlCurve : MonoBehaviour {
	// The curve an inspector would set; InputController.m_InputResponse and
	// PlateManager.m_AnimationCurve take it.
	public AnimationCurve controlCurve;
}
