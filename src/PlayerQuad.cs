using UnityEngine;

public partial class PlayerTransform : MonoBehaviour
{
	/// <summary>
	/// The corners of the player's square, half sizes kPLAYER_X_SIZE and kPLAYER_Y_SIZE times
	/// scale, turned by GetPlayerRotation(pitch, yaw), in the player's local space.
	/// </summary>
	public static void CreatePlayerQuad(float pitch, float yaw, float scale,
		out Vector3 bottomLeft, out Vector3 topLeft, out Vector3 topRight, out Vector3 bottomRight)
	{
		Quaternion rotation = GetPlayerRotation(pitch, yaw);
		float x = kPLAYER_X_SIZE * scale;
		float y = kPLAYER_Y_SIZE * scale;
		
		bottomLeft = rotation * new Vector3(-x, -y, 0.0F);
		topLeft = rotation * new Vector3(-x, y, 0.0F);
		topRight = rotation * new Vector3(x, y, 0.0F);
		bottomRight = rotation * new Vector3(x, -y, 0.0F);
	}
}
