using System.Collections.Generic;
using UnityEngine;

namespace PowerUps
{
	/// <summary>
	/// One pooled shot. Cast finds what the shot hits along its forward axis within range: it
	/// passes through the shooter, teammates and players not alive, and stops at the first other
	/// player or obstacle. The authority's shot sends the hit player's owner the HitCheck RPC;
	/// every copy draws the tracer, then returns to the pool.
	/// </summary>
	public class BulletTracer : MonoBehaviour
	{
		[HideInInspector]
		public NetworkedPlayer shooter;
		[HideInInspector]
		public float range;
		[HideInInspector]
		public float damage;
		[HideInInspector]
		public bool silenced;
		[HideInInspector]
		public Gun.GunDescriptor gunDescriptor;

		/// <summary>
		/// Layers a shot can hit; none set means Default, Players and Obstacles.
		/// </summary>
		[SerializeField]
		private LayerMask castMask;
		/// <summary>
		/// Pooled effect placed where a shot stops on an obstacle; optional.
		/// </summary>
		[SerializeField]
		private ImpactEffect impactPrefab;
		/// <summary>
		/// Seconds the tracer stays drawn before it returns to the pool.
		/// </summary>
		[SerializeField]
		private float lifetime = 0.05f;

		private LineRenderer line;
		private Vector3 endPoint;

		/// <summary>
		/// Clears what the previous use of this pooled tracer left.
		/// </summary>
		public void Init()
		{
			if (line == null)
			{
				line = GetComponent<LineRenderer>();
			}
			if (line != null)
			{
				line.enabled = false;
			}
			endPoint = transform.position;
			if (castMask.value == 0)
			{
				castMask = LayerMask.GetMask("Default", "Players", "Obstacles");
			}
		}

		/// <summary>
		/// Fires the shot. Hits are gathered into buffer, sorted nearest first into sorted (both
		/// are shared by all tracers of a FireEffect). A shot without damage (the pool warm-up)
		/// hurts nobody.
		/// </summary>
		public void Cast(bool isAuthority, RaycastHit[] buffer, List<RaycastHit> sorted)
		{
			Vector3 origin = transform.position;
			Vector3 direction = transform.forward;
			endPoint = origin + direction * range;

			int count = Physics.RaycastNonAlloc(origin, direction, buffer, range, castMask, QueryTriggerInteraction.Ignore);
			sorted.Clear();
			for (int i = 0; i < count; i++)
			{
				sorted.Add(buffer[i]);
			}
			sorted.Sort(delegate(RaycastHit h1, RaycastHit h2)
			{
				return h1.distance.CompareTo(h2.distance);
			});

			ColliderDictionaryManager cdm = ColliderDictionaryManager.Instance;
			foreach (RaycastHit hit in sorted)
			{
				NetworkedPlayer player = null;
				if (cdm != null && cdm.TryGet<NetworkedPlayer>(hit.collider, out player) && player != null)
				{
					if (player == shooter || !player.IsAlive() || (shooter != null && shooter.IsTeammate(player)))
					{
						continue;
					}
					endPoint = hit.point;
					if (isAuthority && damage > 0f)
					{
						HitPlayer(player, hit.point, direction);
					}
					break;
				}

				endPoint = hit.point;
				HologramEnemy hologram = hit.collider.GetComponentInParent<HologramEnemy>();
				if (hologram != null)
				{
					hologram.Hit();
				}
				else if (impactPrefab != null && damage > 0f)
				{
					GameObject impact = ObjectPoolManager.CreatePooled(impactPrefab.gameObject, hit.point, Quaternion.LookRotation(hit.normal));
					impact.GetComponent<ImpactEffect>().Impact(PlayAreaWall.Instance() == null || PlayAreaWall.Instance().ArCullTest(hit.point));
				}
				break;
			}

			// A silenced shot leaves no visible trail.
			if (line != null && !silenced)
			{
				line.positionCount = 2;
				line.SetPosition(0, origin);
				line.SetPosition(1, endPoint);
				line.enabled = true;
			}

			ObjectPoolManager.DestroyPooled(gameObject, lifetime);
		}

		/// <summary>
		/// Sends the hit to the player's owner (the master client for bots), as grenades do, and
		/// records it for the local player's weapon kill missions.
		/// </summary>
		private void HitPlayer(NetworkedPlayer player, Vector3 point, Vector3 direction)
		{
			PhotonPlayer owner = (player.photonView.owner == null) ? PhotonNetwork.masterClient : player.photonView.owner;
			if (shooter != null && shooter == NetworkedPlayer.myPlayer && gunDescriptor != null && MissionsManager.Instance() != null)
			{
				switch (gunDescriptor.type)
				{
					case Gun.Type.PISTOL:
						MissionsManager.Instance().HitPlayer(owner, player.AiPhotonViewId(), MissionGoal.PISTOL_KILLS);
						break;
					case Gun.Type.SMG:
						MissionsManager.Instance().HitPlayer(owner, player.AiPhotonViewId(), MissionGoal.SMG_KILLS);
						break;
					case Gun.Type.SHOTGUN:
						MissionsManager.Instance().HitPlayer(owner, player.AiPhotonViewId(), MissionGoal.SHOTGUN_KILLS);
						break;
					case Gun.Type.RIFLE:
						MissionsManager.Instance().HitPlayer(owner, player.AiPhotonViewId(), MissionGoal.RIFLE_KILLS);
						break;
				}
			}
			int shooterId = shooter != null ? shooter.photonView.viewID : -1;
			int shooterAiId = shooter != null ? shooter.AiPhotonViewId() : -1;
			player.photonView.RPC("HitCheck", owner, damage, point, direction, shooterId, shooterAiId, 0.0, PhotonNetwork.time);
		}
	}
}
