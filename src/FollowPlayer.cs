/*
 * Moves this camera rig after the assigned player each frame, easing toward the player's camera
 * offset, and keeps the audio listener above the player. In AR mode, Awake also resets the rig's
 * local pose and twists it by the AR angle.
 */
using UnityEngine;

public class FollowPlayer : MonoBehaviour
{
	NetworkedPlayer player;
	Vector3 offset;
	Vector3 playersOffset;

	static FollowPlayer followPlayer;
	public static FollowPlayer Instance()
	{
		return followPlayer;
	}

	void Awake()
	{
		followPlayer = this;
        if (GameController.arMode)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.Euler(0.0f, 45.0f - GameController.arTwistAngle, 0.0f);
        }
	}

    public void SetPlayer(NetworkedPlayer newPlayer)
    {
    	player = newPlayer;
		// Snaps only horizontally and clears the eased offset, so easing starts again from the
		// player itself.
		transform.position = new Vector3(player.transform.position.x, transform.position.y, player.transform.position.z);
		offset = playersOffset = Vector3.zero;

		SetUpAudioListener();
    }

    void SetUpAudioListener()
	{
		Plane p = new Plane(Vector3.up, Vector3.zero);
		float distance;
		// Casts the screen-centre ray onto the ground plane at y = 0, and places the listener 2
		// units short of that hit along the camera's forward.
		p.Raycast(Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2.0f, Screen.height / 2.0f, 0.0f)), out distance);
		Vector3 lPos = Camera.main.transform.position + Camera.main.transform.forward * (distance - 2.0f);
		PersistentAudioListener.Move(lPos);
		listenerOffset = lPos - transform.position;
	}
	Vector3 listenerOffset = Vector3.zero;
	void LateUpdate()
	{
		if(player == null){
            return;
        }
		Vector3 targetOffset = player.CameraOffset();
		// The step speed is half the squared gap, so large gaps close fast and small ones settle
		// slowly: a 2-unit gap moves at 2 units per second.
		offset = Vector3.MoveTowards(offset, targetOffset, Time.deltaTime * (targetOffset - offset).sqrMagnitude * 0.5f);
		transform.position = new Vector3(player.transform.position.x, player.transform.position.y, player.transform.position.z) + offset;
        if (GameController.arMode)
        {
	        PlayAreaWall.Instance().UpdateArCulling(transform.position, player.visibilityMultiplier, false);
        }
        PersistentAudioListener.Move(player.transform.position + Vector3.up * 2.0f);
    }
}
