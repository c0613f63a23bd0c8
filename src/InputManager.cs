/*
 * Turns touches into two virtual thumbsticks. A touch that begins on the left half of the screen
 * drives movement, and one on the right half drives attack; each side is locked to one finger
 * index until that finger lifts. Touch callbacks store start and current positions in static
 * fields, both normalized and in screen pixels, and place the stick graphics on the canvas.
 * MoveInput and AttackInput read the screen positions, cast each through Camera.main onto the
 * world plane y = 0 and return the XZ difference. The result is a world-space drag vector, not a
 * unit direction, and Freeze forces both to zero.
 */
using UnityEngine;
/// <summary>
/// Controls the input of the people
/// </summary>
public class InputManager : MonoBehaviour {
	[SerializeField] private GameObject leftThumb;
	[SerializeField] private GameObject leftOrigin;
	[SerializeField] private GameObject rightThumb;
	[SerializeField] private GameObject rightOrigin;
	[SerializeField] private Transform canvasOrigin;
	[SerializeField] private Transform canvasRight;
	[SerializeField] private Transform canvasTop;


	//the inputs
	private static Vector2 moveStart;
	private static Vector2 curMove;
	private static Vector2 attackStart;
	private static Vector2 curAttack;

	/// <summary>
	/// Largest distance, in the world units of the thumb transforms, that a thumb graphic may sit
	/// from its origin graphic.
	/// </summary>
	private const float thumbUiRadius = 50;

	/// <summary>
	/// -1 means the side is free; any other value is the EasyTouch finger index that owns it.
	/// </summary>
	int moveIndex = -1;
	int attackIndex = -1;

	private static InputManager inputManager;
	private float rightThumbAngle;
	private Vector3 rightThumbVector;
	private float leftThumbAngle;
	private Vector3 leftThumbVector;

	/// <summary>Singleton.</summary>
	/// <returns>The manager.</returns>
	public static InputManager Instance() {
		return inputManager;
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
		// Clears the normalized and screen values while unsubscribed, so a touch still held when
		// disabled cannot leave stale stick input; finger indices are cleared only by Reset.
		curAttack = attackStart = moveStart = curMove = Vector2.zero;
		moveStart_screen = curMove_screen = attackStart_screen = curAttack_screen = Vector3.zero;
	}
	private void OnDestroy() {
		EasyTouch.On_TouchStart -= OnTouchStart;
		EasyTouch.On_Swipe -= OnTouchMove;
		EasyTouch.On_TouchUp -= OnTouchEnd;
	}
	#endregion

	void Awake() {
		inputManager = this;
	}

	// Use this for initialization
	void Start () {
		Reset();
	}

	/// <summary>
	/// Resets the inputs
	/// </summary>
	public void Reset() {
		// Clears finger ownership but leaves curAttack and the screen-space fields unchanged.
		attackStart = moveStart = curMove = Vector2.zero;
		moveIndex = attackIndex = -1;
	}


	#region screen input
	private static Vector3 moveStart_screen;
	private static Vector3 attackStart_screen;
	private static Vector3 curMove_screen;
	private static Vector3 curAttack_screen;
	private void OnTouchStart( Gesture g ) {
		Vector2 normalized = g.NormalizedPosition();
		// A second finger on a side that is already owned is ignored, so each side follows its
		// first finger only. A touch at exactly x = 0.5 counts as attack.
		if ( normalized.x < 0.5f && moveIndex == -1 ) { //move
			moveStart_screen = curMove_screen = g.position;
			moveStart = curMove = normalized;
			moveIndex = g.fingerIndex;
			leftOrigin.SetActive( true );
			leftThumb.SetActive( true );
			SetScreenPos( leftOrigin.transform, moveStart );
			SetScreenPos( leftThumb.transform, curMove, leftOrigin.transform, thumbUiRadius );
		} else if ( normalized.x >= 0.5f && attackIndex == -1 ) { //attack
			attackStart_screen = curAttack_screen = g.position;
			attackStart = curAttack = normalized;
			attackIndex = g.fingerIndex;
			rightOrigin.SetActive( true );
			rightThumb.SetActive( true );
			SetScreenPos( rightOrigin.transform, attackStart );
			SetScreenPos( rightThumb.transform, curAttack, rightOrigin.transform, thumbUiRadius );
		}
	}

	private void OnTouchMove( Gesture g ) {
		Vector2 normalized = g.NormalizedPosition();
		// Move is checked before attack, and fingers that own neither side change nothing.
		if ( g.fingerIndex == moveIndex ) { //move
			curMove_screen = g.position;
			curMove = normalized;
			SetScreenPos( leftThumb.transform, curMove, leftOrigin.transform, thumbUiRadius );
		} else if ( g.fingerIndex == attackIndex ) { //attack
			curAttack_screen = g.position;
			curAttack = normalized;
			SetScreenPos( rightThumb.transform, curAttack, rightOrigin.transform, thumbUiRadius );
		}
	}

	public void OnTouchEnd( Gesture g ) {
		Vector2 normalized = g.NormalizedPosition();
		// Releasing one side zeroes only that side's positions and hides its graphics, so the
		// other stick keeps working.
		if ( g.fingerIndex == moveIndex ) { //move
			moveIndex = -1;
			moveStart = curMove = Vector2.zero;
			moveStart_screen = curMove_screen = Vector3.zero;
			leftOrigin.SetActive( false );
			leftThumb.SetActive( false );
		} else if ( g.fingerIndex == attackIndex ) { //attack
			attackIndex = -1;
			attackStart = curAttack = Vector2.zero;
			attackStart_screen = curAttack_screen = Vector3.zero;
			rightOrigin.SetActive( false );
			rightThumb.SetActive( false );
		}
	}
	#endregion

	public static Vector2 MoveInput() {
		if ( freeze ) {
			return Vector2.zero;
		}
		// Both points are projected onto a horizontal plane through the world origin, so the
		// offset follows world X and Z even under a tilted camera. For example, if the start touch
		// hits (1,0,2) and the current touch hits (3,0,5), the result is (2,3). With no touch,
		// both screen points are zero, the rays coincide and the result is zero.
		Plane pieSlicePlane = new Plane( Vector3.up, Vector3.zero );
		if ( GameController.arMode ) {
			// In AR mode the camera's local position is converted by ArCoreCameraScaler before the
			// rays are built, then converted back with InverseTransformPoint after both rays are
			// cast.
			Camera.main.transform.localPosition = ArCoreCameraScaler.TransformPoint( Camera.main.transform.localPosition );
		}
		Vector3 rayOgHitPoint;
		Vector3 rayCurHitPoint;
		float rayDistance;
		Ray ray = Camera.main.ScreenPointToRay( moveStart_screen );
		pieSlicePlane.Raycast( ray, out rayDistance );
		rayOgHitPoint = ray.GetPoint( rayDistance );
		ray = Camera.main.ScreenPointToRay( curMove_screen );
		pieSlicePlane.Raycast( ray, out rayDistance );
		rayCurHitPoint = ray.GetPoint( rayDistance );
		if ( GameController.arMode ) {
			Camera.main.transform.localPosition = ArCoreCameraScaler.InverseTransformPoint( Camera.main.transform.localPosition );
		}
		return new Vector2( rayCurHitPoint.x - rayOgHitPoint.x, rayCurHitPoint.z - rayOgHitPoint.z );

	}
	public static Vector2 AttackInput() {
		if ( freeze ) {
			return Vector2.zero;
		}
		// Same projection as MoveInput, using the attack start and current screen points.
		Plane pieSlicePlane = new Plane( Vector3.up, Vector3.zero );
		if ( GameController.arMode ) {
			Camera.main.transform.localPosition = ArCoreCameraScaler.TransformPoint( Camera.main.transform.localPosition );
		}
		Vector3 rayOgHitPoint;
		Vector3 rayCurHitPoint;
		float rayDistance;
		Ray ray = Camera.main.ScreenPointToRay( attackStart_screen );
		pieSlicePlane.Raycast( ray, out rayDistance );
		rayOgHitPoint = ray.GetPoint( rayDistance );
		ray = Camera.main.ScreenPointToRay( curAttack_screen );
		pieSlicePlane.Raycast( ray, out rayDistance );
		rayCurHitPoint = ray.GetPoint( rayDistance );
		if ( GameController.arMode ) {
			Camera.main.transform.localPosition = ArCoreCameraScaler.InverseTransformPoint( Camera.main.transform.localPosition );
		}
		return new Vector2( rayCurHitPoint.x - rayOgHitPoint.x, rayCurHitPoint.z - rayOgHitPoint.z );
	}



	/// <summary>
	/// Static, so one Freeze call affects every caller; only MoveInput and AttackInput check it.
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


	private Vector3 constraintVector;
	private void SetScreenPos( Transform t, Vector2 pos, Transform constraintTransform = null, float constraintRadius = 0 ) {
		// Maps the normalized pos between three anchors: origin, plus the origin-to-right vector
		// scaled by x, plus the origin-to-top vector scaled by y. For example, (0.5, 0.25) lands
		// halfway along the right vector and a quarter of the way along the top vector.
		t.localPosition = canvasOrigin.localPosition + ( canvasRight.localPosition - canvasOrigin.localPosition ) * pos.x + ( canvasTop.localPosition - canvasOrigin.localPosition ) * pos.y;
		if ( constraintTransform != null ) {
			// The clamp works in world positions: a thumb 80 units from its origin is pulled back
			// along the same direction to exactly constraintRadius. Without a constraint
			// transform, no clamping happens.
			constraintVector = t.position - constraintTransform.position;
			if ( constraintVector.magnitude > constraintRadius ) {
				t.position = constraintTransform.position + constraintVector.normalized * constraintRadius; ;
			}
		}
	}
}
