/*
 * Twin-stick input that works in normalized screen coordinates: left-half touches drive movement
 * and right-half touches drive attack, each side owned by one finger index. Drags are clamped to
 * 0.088 from the touch start. Stick images are placed through the canvas camera and return to
 * fixed idle positions at half opacity on release. Releasing a dragged attack stick stores its
 * final offset in fireInput, which Fire hands out once. Freeze affects only MoveInput2 and
 * AttackInput2.
 */
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Controls the input of the people
/// </summary>
public class InputManager2 : MonoBehaviour {
	[SerializeField] private Image leftThumbImage;

	[SerializeField] private Image leftOrigin;
	[SerializeField] private Image rightThumbImage;
	[SerializeField] private Image rightOrigin;
	[SerializeField] private Canvas uiCanvas;


	//the inputs
	private static Vector2 moveStart;
	private static Vector2 curMove;
	private static Vector2 attackStart;
	private static Vector2 curAttack;
	/// <summary>
	/// Pending fire offset; it stays until Fire consumes it or Reset or OnDisable clears it.
	/// </summary>
	public static Vector2 fireInput;

	int moveIndex = -1;
	int attackIndex = -1;

	private static InputManager2 inputManager2;

	/// <summary>Singleton.</summary>
	/// <returns>The manager.</returns>
	public static InputManager2 Instance() {
		return inputManager2;
	}

	#region events
	private void OnEnable() {
		EasyTouch.On_TouchStart += OnTouchStart;
		EasyTouch.On_Swipe += OnTouchMove;
		EasyTouch.On_TouchUp += OnTouchEnd;
	}
	private void OnDisable() {
		EasyTouch.On_TouchStart -= OnTouchStart;
		EasyTouch.On_Swipe -= OnTouchMove;
		EasyTouch.On_TouchUp -= OnTouchEnd;
		// Clearing fireInput here drops any fire that Fire had not yet consumed.
		fireInput = curAttack = attackStart = moveStart = curMove = Vector2.zero;
	}
	private void OnDestroy() {
		EasyTouch.On_TouchStart -= OnTouchStart;
		EasyTouch.On_Swipe -= OnTouchMove;
		EasyTouch.On_TouchUp -= OnTouchEnd;
	}
	#endregion

	void Awake() {
		inputManager2 = this;
	}

	// Use this for initialization
	void Start () {
		Reset();
	}

	/// <summary>
	/// Resets the inputs
	/// </summary>
	public void Reset() {
		fireInput = attackStart = moveStart = curMove = Vector2.zero;
		// Idle layout: fixed positions at half opacity, with the right stick mirroring the left
		// one on x.
		leftThumbImage.transform.position = new Vector3( 225, -130, 0 );
		leftOrigin.transform.position = new Vector3( 160, -130, 0 );

		leftThumbImage.color = new Color( 1, 1, 1, .5f );

		rightThumbImage.transform.position = new Vector3( -225, -130, 0 );
		rightOrigin.transform.position = new Vector3( -160, -130, 0 );
		rightThumbImage.color = new Color( 1, 1, 1, .5f );
		moveIndex = attackIndex = -1;
	}

	private void OnTouchStart( Gesture g ) {
		Vector2 normalized = g.NormalizedPosition();
		// The first finger on each side wins; later touches on a side that is already owned are
		// ignored.
		if ( normalized.x < 0.5f && moveIndex == -1 ) { //move
			moveStart = curMove = normalized;
			moveIndex = g.fingerIndex;
			leftThumbImage.color = Color.white;
			// Normalized positions are scaled by the canvas pixel rect and converted through the
			// canvas's world camera, keeping the image's current z.
			leftOrigin.transform.position = uiCanvas.worldCamera.ScreenToWorldPoint( new Vector3( moveStart.x * uiCanvas.pixelRect.width, moveStart.y * uiCanvas.pixelRect.height, leftThumbImage.transform.position.z ) );
			leftThumbImage.transform.position = uiCanvas.worldCamera.ScreenToWorldPoint( new Vector3( curMove.x * uiCanvas.pixelRect.width, curMove.y * uiCanvas.pixelRect.height, leftThumbImage.transform.position.z ) );
		} else if ( normalized.x >= 0.5f && attackIndex == -1 ) { //attack
			attackStart = curAttack = normalized;
			attackIndex = g.fingerIndex;
			rightThumbImage.color = Color.white;
			rightOrigin.transform.position = uiCanvas.worldCamera.ScreenToWorldPoint( new Vector3( attackStart.x * uiCanvas.pixelRect.width, attackStart.y * uiCanvas.pixelRect.height, leftThumbImage.transform.position.z ) );
			rightThumbImage.transform.position = uiCanvas.worldCamera.ScreenToWorldPoint( new Vector3( curAttack.x * uiCanvas.pixelRect.width, curAttack.y * uiCanvas.pixelRect.height, leftThumbImage.transform.position.z ) );
		}
	}

	private void OnTouchMove( Gesture g ) {
		// Limit, in normalized screen units, on how far a stick can be dragged from its start. For
		// example, start (0.2,0.3) with the finger at (0.3,0.3) gives d = 0.1, so the offset is
		// scaled by 0.88 and curMove becomes (0.288,0.3).
		float maxDistance = 0.088f;
		Vector2 normalized = g.NormalizedPosition();
		if ( g.fingerIndex == moveIndex ) { //move
			curMove = normalized;
			float d = Vector2.Distance( moveStart, curMove );
			if ( d > maxDistance ) {
				Vector2 curToStart = curMove - moveStart;
				curToStart *= maxDistance / d;
				curMove = moveStart + curToStart;
			}
			leftThumbImage.transform.position = uiCanvas.worldCamera.ScreenToWorldPoint( new Vector3( curMove.x * uiCanvas.pixelRect.width, curMove.y * uiCanvas.pixelRect.height, leftThumbImage.transform.position.z ) );
		} else if ( g.fingerIndex == attackIndex ) { //attack
			curAttack = normalized;
			float d = Vector2.Distance( attackStart, curAttack );
			if ( d > maxDistance ) {
				Vector2 curToStart = curAttack - attackStart;
				curToStart *= maxDistance / d;
				curAttack = attackStart + curToStart;
			}

			rightThumbImage.transform.position = uiCanvas.worldCamera.ScreenToWorldPoint( new Vector3( curAttack.x * uiCanvas.pixelRect.width, curAttack.y * uiCanvas.pixelRect.height, leftThumbImage.transform.position.z ) );
		}
	}

	public void OnTouchEnd( Gesture g ) {
		Vector2 normalized = g.NormalizedPosition();
		if ( g.fingerIndex == moveIndex ) { //move
			moveIndex = -1;
			moveStart = curMove = Vector2.zero;
			leftThumbImage.transform.position = new Vector3( 225, -130, 0 );
			leftOrigin.transform.position = new Vector3( 160, -130, 0 );
			leftThumbImage.color = new Color( 1, 1, 1, .5f );
		} else if ( g.fingerIndex == attackIndex ) { //attack
			attackIndex = -1;
			// A release without movement leaves fireInput as it was; otherwise the clamped drag,
			// at most 0.088 long, becomes the pending fire. For example, start (0.7,0.4) and
			// release at (0.75,0.4) store (0.05,0).
			if ( attackStart != curAttack ) {
				fireInput = curAttack - attackStart;
			}
			attackStart = curAttack = Vector2.zero;
			rightThumbImage.transform.position = new Vector3( -225, -130, 0 );
			rightOrigin.transform.position = new Vector3( -160, -130, 0 );
			rightThumbImage.color = new Color( 1, 1, 1, .5f );
		}
	}

	public static Vector2 MoveInput() {
		// Raw clamped offset with a magnitude from 0 to 0.088; it ignores freeze.
		return curMove - moveStart;
	}
	public static Vector2 AttackInput() {
		// Direction only; a zero offset normalizes to zero. Ignores freeze.
		return ( curAttack - attackStart ).normalized;
	}

	public static Vector2 Fire() {
		// Read-once: returns the pending offset and clears it, so a second call before another
		// release returns zero.
		if ( fireInput != Vector2.zero ) {
			Vector2 val = fireInput;
			fireInput = Vector2.zero;
			return val;
		}
		return Vector2.zero;
	}

	public static Vector2 MoveInput2() {
		// Same as MoveInput and AttackInput, but they return zero while frozen.
		if ( freeze ) {
			return Vector2.zero;
		}
		return curMove - moveStart;
	}
	public static Vector2 AttackInput2() {
		if ( freeze ) {
			return Vector2.zero;
		}
		return ( curAttack - attackStart ).normalized;
	}



	/// <summary>
	/// Static, and separate from InputManager's own freeze flag.
	/// </summary>
	private static bool freeze;
	/// <summary>Freezes input.</summary>
	public static void Freeze() {
		freeze = true;
	}

	/// <summary>Unfreezes input.</summary>
	public static void Unfreeze() {
		freeze = false;
	}
}
