/*
 * Each frame, turns device tilt into pitch and yaw for the player, or the mouse position when no
 * gyroscope is present. Readings are smoothed and measured against a reference captured on each
 * touch or while controls are disabled. They are then scaled by the stored sensitivity, shaped by
 * the response curve and passed to PlayerTransform.SetTilt. With controls disabled or autoplay on,
 * PlayerTransform moves itself instead.
 */
using UnityEngine;

public class InputController : MonoBehaviour 
{
	const float kLERP_FACTOR_GYRO = 0.6f;
	const float kLERP_FACTOR_ACCEL = 0.3f;

	const float kMIN_SENSITIVITY_GYRO = 0.05f;
	const float kMAX_SENSITIVITY_GYRO = 0.5f;
	const float kSENSITIVITY_RANGE_GYRO = kMAX_SENSITIVITY_GYRO - kMIN_SENSITIVITY_GYRO;

	const float kMIN_SENSITIVITY_ACCEL = 0.175f;
	const float kMAX_SENSITIVITY_ACCEL = 0.5f;
	const float kSENSITIVITY_RANGE_ACCEL = kMAX_SENSITIVITY_ACCEL - kMIN_SENSITIVITY_ACCEL;

	private float m_DefaultPitch;
	private float m_DefaultYaw;
	private Vector3 m_Acc;
	private Quaternion m_Q;

	private bool m_UseGyro;

	private PlayerTransform m_PlayerTransform;

	public float InputSensitivity
	{
		get; set;
	}

	public AnimationCurve m_InputResponse;

	public bool EnablePlayerControls
	{
		get; set;
	}

	/// <summary>
	/// Keys A and Z change the time scale by 0.02 per frame, kept within 0 to 1; this runs only on
	/// the mouse path.
	/// </summary>
	private void ProcessTimeScale()
	{
		if(Input.GetKey(KeyCode.A))
		{
			Time.timeScale += 0.02f;
			if(Time.timeScale > 1)
				Time.timeScale = 1;
		}
		if(Input.GetKey(KeyCode.Z))
		{
			Time.timeScale -= 0.02f;
			if(Time.timeScale < 0)
				Time.timeScale = 0;
		}
	}

	private Quaternion m_RotFix;
	private bool m_RotFixed;

	public GameObject GyroMotePrefab;

	void Awake()
	{
		m_UseGyro = true;

		m_UseGyro &= SystemInfo.supportsGyroscope;

		if(m_UseGyro)
			Input.gyro.enabled = true;

		Input.compensateSensors = false;

		EnablePlayerControls = false;

		m_RotFix = Quaternion.identity;

		Time.timeScale = 1.0f;
	}

	void Start () {
		m_PlayerTransform = GameObject.Find("Player").GetComponent<PlayerTransform>();
		InputSensitivity = GameObject.Find("PrefsObject").GetComponent<Prefs>().Sensitivity;
	}

	void Update () 
	{
		Vector3 acc = Vector3.zero;
		float pitch = 0.0f;
		float yaw = 0.0f;

		if(m_UseGyro == false)
		{
			float width = Screen.width;
			float height = Screen.height;

			// Maps the cursor to -1..1 on each axis: on an 800 wide screen, x = 600 gives 0.75 * 2
			// - 1 = 0.5. A centered cursor gives (0, 0, -1), for which both angles below come out
			// as 0.
			Vector3 mousePos = Input.mousePosition;
			mousePos.x /= width;
			mousePos.y /= height;

			mousePos.x *= 2;
			mousePos.y *= 2;

			mousePos.x -= 1;
			mousePos.y -= 1;

			if(mousePos.x < -1.0f)
				mousePos.x = -1.0f;
			if(mousePos.x > 1.0f)
				mousePos.x = 1.0f;
			if(mousePos.y < -1.0f)
				mousePos.y = -1.0f;
			if(mousePos.y > 1.0f)
				mousePos.y = 1.0f;
				
			acc.y = mousePos.y;
			acc.x = mousePos.x;
			acc.z = -1.0f;

			acc.Normalize();

			m_Acc = Vector3.Lerp(m_Acc, acc, kLERP_FACTOR_GYRO);
			acc = m_Acc;

			pitch = Mathf.Atan2(-acc.z, acc.y) - Mathf.PI/2.0f;
			yaw = Mathf.Atan2(-acc.z, acc.x) - Mathf.PI/2.0f;

			ProcessTimeScale();
		}
		else if(Globals.AutoPlay == false)
		{
			Quaternion targetQ = m_RotFix * Input.gyro.attitude;
			m_Q = Quaternion.Lerp(m_Q, targetQ, kLERP_FACTOR_GYRO);
			targetQ = m_Q;

			// Euler angles arrive in 0..360 degrees. After conversion to radians the loops bring
			// each into -pi..pi, so 350 degrees becomes about -0.17 rather than 6.1.
			acc = targetQ.eulerAngles;

			acc *= Mathf.Deg2Rad;

			// clamp angle to get on [-pi, pi]
			while(acc.x > Mathf.PI)
				acc.x -= 2.0f * Mathf.PI;

			// clamp angle to get on [-pi, pi]
			while(acc.y > Mathf.PI)
				acc.y -= 2.0f * Mathf.PI;
				
			// clamp angle to get on [-pi, pi]
			while(acc.z > Mathf.PI)
				acc.z -= 2.0f * Mathf.PI;

			if(Screen.orientation == ScreenOrientation.LandscapeLeft)
			{
				yaw = -acc.x;
				pitch = -acc.y;
			}
			else
			{
				yaw = acc.x;
				pitch = acc.y;
			}
		}

		foreach(Touch touch in Input.touches)
		{
			if(touch.phase == TouchPhase.Began)
			{
				if(m_UseGyro == false)
				{
					m_DefaultPitch = pitch;
					m_DefaultYaw = yaw;
				}

				// Any new touch resets the reference, so the current tilt becomes neutral.
				RecalibrateGyroscope();
			}
		}

		if(EnablePlayerControls == false)
		{
			if(m_UseGyro == false)
			{
				m_DefaultPitch = pitch;
				m_DefaultYaw = yaw;
			}

			RecalibrateGyroscope();
			m_PlayerTransform.UpdatePosition();
		}
		else if(Globals.AutoPlay == true)
		{
			m_PlayerTransform.AutoUpdatePosition();
		}
		else
		{
			if(m_UseGyro == false)
			{
				pitch -= m_DefaultPitch;
				yaw -= m_DefaultYaw;
			}

			// Sensitivity 1 gives 0.05 and 0 gives 0.5. Each angle is then divided by pi/2 times
			// that value: with 0.5, a tilt of pi/4 becomes 1. The curve is evaluated on the
			// magnitude, the sign is restored and the result is scaled by MAX_ANGLE.
			float sensitivity = (1.0f - InputSensitivity) * kSENSITIVITY_RANGE_GYRO + kMIN_SENSITIVITY_GYRO;
			pitch = (2.0f * pitch) / (Mathf.PI * sensitivity);
			yaw = (2.0f * yaw) / (Mathf.PI * sensitivity);

			pitch = Mathf.Sign(pitch) * m_InputResponse.Evaluate(Mathf.Abs(pitch)) * PlayerTransform.MAX_ANGLE;
			yaw = Mathf.Sign(yaw) * m_InputResponse.Evaluate(Mathf.Abs(yaw)) * PlayerTransform.MAX_ANGLE;

			m_PlayerTransform.SetTilt(pitch, yaw, true);
		}
	}

	/// <summary>
	/// Storing the inverse of the current attitude makes the gyro target relative to this pose, so
	/// an unmoved device gives identity. Resetting m_Q stops the smoothing from easing in from the
	/// old orientation.
	/// </summary>
	void RecalibrateGyroscope()
	{
		m_RotFix = Quaternion.Inverse(Input.gyro.attitude);

		m_Q = Quaternion.identity;

		m_RotFixed = true;
	}

	public void RotFixHack()
	{
		m_RotFix = Quaternion.Inverse(m_RotFix);
		m_RotFixed = false;
	}

	public bool RotFixed()
	{
		return m_RotFixed;
	}
}
