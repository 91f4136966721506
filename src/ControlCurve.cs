/*
 * Gives each new ControlCurve a default linear curve mapping 0 to 0 and 1 to 1.
 */
using UnityEngine;

[System.Serializable]
public partial class ControlCurve : MonoBehaviour {
	public ControlCurve(){
		controlCurve = 	AnimationCurve.Linear(0,0, 1,1);
	}
}
