using System;
using UnityEngine;

/// <summary>
/// The shrinking play zone. Its circles ("rings") come from ServerSideSettings: zoneRadii gives
/// ring k its radius, each ring's centre lies inside the ring before it. The play zone starts as
/// ring 0; for each step k it waits zoneStartTimes[k] with ring k + 1 shown as the safe zone, then
/// shrinks onto it over zoneShrinkTimes[k]. Outside the play zone players take zoneDamages[k] of
/// health per second. A step past the end of a shorter array reuses that array's last entry, and
/// once the last ring is reached the zone stays there. The master starts the zone when the match
/// starts and sends every client the same seed and start time; in the tutorial it starts locally
/// round the tutorial's zone start once the tutorial asks for it.
/// </summary>
public class PlayAreaWall : Photon.PunBehaviour
{
	public static bool playZoneActive;
	public static bool safeZoneActive;
	public static Vector3 playZoneCenter;
	public static Vector3 safeZoneCenter;
	public static float playZoneRadius;
	public static float safeZoneRadius;

	/// <summary>
	/// Health lost per second outside the play zone in the current step.
	/// </summary>
	private static float playZoneDamage;

	/// <summary>
	/// Scaled to the zones; both meshes are one unit in radius. They must not be this object,
	/// which keeps running while they are hidden.
	/// </summary>
	[SerializeField]
	private Transform playZoneWall;
	[SerializeField]
	private Transform safeZoneMarker;

	/// <summary>
	/// Inside the play zone the wall sound rises from nothing at this distance from the wall to
	/// full volume at the wall.
	/// </summary>
	[SerializeField]
	private float wallSoundDistance = 10f;

	/// <summary>
	/// In AR only what lies within this radius (times the player's visibility multiplier) of the
	/// camera's centre is shown; the centre follows its target at arCullSpeed.
	/// </summary>
	[SerializeField]
	private float arVisibleRadius = 15f;
	[SerializeField]
	private float arCullSpeed = 5f;

	private static PlayAreaWall instance;

	private bool zoneRequested;
	private bool zoneStarted;
	private double zoneStartTime;

	private Vector3[] ringCenters;
	private float[] ringRadii;
	private float[] waitTimes;
	private float[] shrinkTimes;
	private float[] damages;

	private Vector3 arCullCenter;
	private Vector3 arCullTargetCenter;
	private float arCullRadius;
	private float arCullTargetRadius;

	public static PlayAreaWall Instance()
	{
		return instance;
	}

	void Awake()
	{
		instance = this;
		ClearZone();
		arCullRadius = arCullTargetRadius = arVisibleRadius;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			ClearZone();
		}
	}

	/// <summary>
	/// No zone: everywhere counts as inside and nothing takes damage.
	/// </summary>
	private static void ClearZone()
	{
		playZoneActive = safeZoneActive = false;
		playZoneCenter = safeZoneCenter = Vector3.zero;
		playZoneRadius = safeZoneRadius = 0f;
		playZoneDamage = 0f;
	}

	void Update()
	{
		if (zoneStarted)
		{
			ApplyZone((float)(PhotonNetwork.time - zoneStartTime));
		}
		else
		{
			TryStartZone();
		}

		ShowRing(playZoneWall, playZoneActive, playZoneCenter, playZoneRadius);
		ShowRing(safeZoneMarker, safeZoneActive, safeZoneCenter, safeZoneRadius);

		arCullCenter = Vector3.Lerp(arCullCenter, arCullTargetCenter, arCullSpeed * Time.deltaTime);
		arCullRadius = Mathf.Lerp(arCullRadius, arCullTargetRadius, arCullSpeed * Time.deltaTime);
	}

	private void TryStartZone()
	{
		if (MatchManager.isInTutorial)
		{
			TutorialManager tutorial = TutorialManager.Current();
			if (tutorial != null && tutorial.ShouldDoPlayZone())
			{
				BeginZone(UnityEngine.Random.Range(0, int.MaxValue), PhotonNetwork.time, tutorial.zoneStartPosition != null ? tutorial.zoneStartPosition.position : ArenaCenter());
			}
			return;
		}

		if (!zoneRequested && PhotonNetwork.isMasterClient && MatchManager.Instance() != null && MatchManager.Instance().MatchStarted())
		{
			zoneRequested = true;
			photonView.RPC("StartZone", PhotonTargets.AllBuffered, UnityEngine.Random.Range(0, int.MaxValue), PhotonNetwork.time);
		}
	}

	[PunRPC]
	protected void StartZone(int seed, double startTime)
	{
		BeginZone(seed, startTime, ArenaCenter());
	}

	private static Vector3 ArenaCenter()
	{
		return Arena.Current() != null ? Arena.Current().NormalizedPositionToWorldPosition(new Vector2(0.5f, 0.5f)) : Vector3.zero;
	}

	/// <summary>
	/// The ring centres come from the seed alone, so every client that gets the same seed lays out
	/// the same rings.
	/// </summary>
	private void BeginZone(int seed, double startTime, Vector3 firstCenter)
	{
		ServerSideSettings.Settings settings = ServerSideSettings.CurrentSettings();
		if (settings.zoneRadii == null || settings.zoneRadii.Length == 0)
		{
			return;
		}

		ringRadii = (float[])settings.zoneRadii.Clone();
		waitTimes = settings.zoneStartTimes;
		shrinkTimes = settings.zoneShrinkTimes;
		damages = settings.zoneDamages;

		ringCenters = new Vector3[ringRadii.Length];
		ringCenters[0] = firstCenter;
		System.Random random = new System.Random(seed);
		for (int i = 1; i < ringCenters.Length; i++)
		{
			// Any offset up to the difference of the radii keeps the new ring inside the old one.
			float slack = Mathf.Max(0f, ringRadii[i - 1] - ringRadii[i]);
			float angle = (float)(random.NextDouble() * 2.0 * Math.PI);
			float distance = slack * (float)Math.Sqrt(random.NextDouble());
			ringCenters[i] = ringCenters[i - 1] + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * distance;
		}

		zoneStartTime = startTime;
		zoneStarted = true;
		ApplyZone((float)(PhotonNetwork.time - zoneStartTime));
	}

	private void ApplyZone(float elapsed)
	{
		int last = ringRadii.Length - 1;
		float t = elapsed;

		for (int k = 0; k < last; k++)
		{
			float damage = Entry(damages, k);

			float wait = Entry(waitTimes, k);
			if (t < wait)
			{
				SetZone(ringCenters[k], ringRadii[k], damage, k + 1);
				return;
			}
			t -= wait;

			float shrink = Entry(shrinkTimes, k);
			if (t < shrink)
			{
				float f = t / shrink;
				SetZone(Vector3.Lerp(ringCenters[k], ringCenters[k + 1], f), Mathf.Lerp(ringRadii[k], ringRadii[k + 1], f), damage, k + 1);
				return;
			}
			t -= shrink;
		}

		SetZone(ringCenters[last], ringRadii[last], Entry(damages, last), -1);
	}

	private static float Entry(float[] values, int index)
	{
		if (values == null || values.Length == 0)
		{
			return 0f;
		}
		return values[Mathf.Min(index, values.Length - 1)];
	}

	/// <summary>
	/// A safeRing below 0 means there is no next ring, so no safe zone.
	/// </summary>
	private void SetZone(Vector3 center, float radius, float damage, int safeRing)
	{
		playZoneActive = true;
		playZoneCenter = center;
		playZoneRadius = radius;
		playZoneDamage = damage;

		safeZoneActive = safeRing >= 0;
		if (safeZoneActive)
		{
			safeZoneCenter = ringCenters[safeRing];
			safeZoneRadius = ringRadii[safeRing];
		}
	}

	private static void ShowRing(Transform ring, bool active, Vector3 center, float radius)
	{
		if (ring == null)
		{
			return;
		}
		if (ring.gameObject.activeSelf != active)
		{
			ring.gameObject.SetActive(active);
		}
		if (active)
		{
			ring.position = new Vector3(center.x, ring.position.y, center.z);
			ring.localScale = new Vector3(radius, ring.localScale.y, radius);
		}
	}

	private static float FlatDistance(Vector3 a, Vector3 b)
	{
		a.y = b.y = 0f;
		return Vector3.Distance(a, b);
	}

	/// <summary>
	/// With safeZoneOnly the safe zone is used while there is one, otherwise the play zone. Before
	/// the zone starts everything is inside.
	/// </summary>
	public static bool IsInArea(Vector3 position, bool safeZoneOnly)
	{
		if (safeZoneOnly && safeZoneActive)
		{
			return FlatDistance(position, safeZoneCenter) <= safeZoneRadius;
		}
		return !playZoneActive || FlatDistance(position, playZoneCenter) <= playZoneRadius;
	}

	/// <summary>
	/// A position already inside comes back unchanged; one outside is pulled in along the line to
	/// the centre to one unit inside the edge, at its own height.
	/// </summary>
	public static Vector3 ClosestInside(Vector3 position, bool safeZoneOnly)
	{
		if (IsInArea(position, safeZoneOnly))
		{
			return position;
		}

		bool useSafe = safeZoneOnly && safeZoneActive;
		Vector3 center = useSafe ? safeZoneCenter : playZoneCenter;
		float radius = useSafe ? safeZoneRadius : playZoneRadius;

		Vector3 offset = position - center;
		offset.y = 0f;
		Vector3 inside = center + offset.normalized * Mathf.Max(0f, radius - 1f);
		inside.y = position.y;
		return inside;
	}

	/// <summary>
	/// Outside the play zone: the step's damage per second and full volume. Inside: no damage, and
	/// a volume that grows as the wall gets near.
	/// </summary>
	public static void DamageAndVolume(Vector3 position, out float damagePerSec, out float volume01)
	{
		damagePerSec = 0f;
		volume01 = 0f;
		if (!playZoneActive)
		{
			return;
		}

		float outside = FlatDistance(position, playZoneCenter) - playZoneRadius;
		if (outside > 0f)
		{
			damagePerSec = playZoneDamage;
			volume01 = 1f;
		}
		else if (instance != null)
		{
			volume01 = Mathf.InverseLerp(instance.wallSoundDistance, 0f, -outside);
		}
	}

	/// <summary>
	/// Outside AR everything is shown; in AR only what is within the visible circle.
	/// </summary>
	public bool ArCullTest(Vector3 position)
	{
		if (!GameController.arMode)
		{
			return true;
		}
		return FlatDistance(position, arCullCenter) <= arCullRadius;
	}

	public void UpdateArCulling(Vector3 center, float visibilityMultiplier, bool immediate)
	{
		arCullTargetCenter = center;
		arCullTargetRadius = arVisibleRadius * visibilityMultiplier;
		if (immediate)
		{
			arCullCenter = arCullTargetCenter;
			arCullRadius = arCullTargetRadius;
		}
	}
}
