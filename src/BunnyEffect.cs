/*
 * Flies a pooled projectile from a shooter to a target along an arc, then spawns a pooled
 * explosion and plays an optional sound. DoEffect starts the coroutine only while both players are
 * alive. Each frame the coroutine moves the projectile and follows the target while it lives,
 * until progress reaches 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BunnyEffect : MonoBehaviour
{
    [SerializeField]
    private GameObject projectile;
    [SerializeField]
    private GameObject explosion;
    [SerializeField]
    private AnimationCurve arc;
    [SerializeField]
    private AudioSource explosionSound;

    public void DoEffect(NetworkedPlayer target, NetworkedPlayer shooter)
    {
        if (target != null && shooter != null && target.IsAlive() && shooter.IsAlive())
        {
            StartCoroutine(EffectCoroutine(target, shooter));
        }
    }

    IEnumerator EffectCoroutine(NetworkedPlayer target, NetworkedPlayer shooter)
    {
        Vector3 targetPosition;
        Vector3 shooterPosition;
        Vector3 arcOffset;

        Vector3 position;
        float time;

        GameObject particle;

        float targetDistance;
        float positionDistance;

        if (target != null && shooter != null && target.IsAlive() && shooter.IsAlive())
        {
            targetPosition = target.transform.position;
            shooterPosition = shooter.transform.position;
            arcOffset = Vector3.up * 0.5f;
            position = shooterPosition;
            time = 0;

            particle = ObjectPoolManager.CreatePooled(projectile, shooterPosition + arcOffset, Quaternion.LookRotation(targetPosition - shooterPosition));
            while (time < 1f)
            {
                // If the target dies or is destroyed mid-flight, the projectile keeps heading to
                // the target's last known position.
                if (target != null && target.IsAlive())
                   {
                    targetPosition = target.transform.position;
                }

                // Progress grows by 1.2 per second, so every flight lasts about 0.83 s whatever
                // the distance.
                time += Time.deltaTime * 1.2f;
                position = Vector3.Lerp(shooterPosition, targetPosition, time);
                targetDistance = Vector3.Distance(shooterPosition, targetPosition);
                positionDistance = Vector3.Distance(shooterPosition, position);
                // Height follows the arc curve by the fraction of distance covered. For example,
                // halfway along with a curve value of 1 gives 1 * 6 + 0.5 = 6.5 units above the
                // straight line.
                arcOffset = (arc.Evaluate(positionDistance / targetDistance) * 6f + 0.5f) * Vector3.up;

                particle.transform.position = (position + arcOffset);

                yield return new WaitForEndOfFrame();
            }

            ObjectPoolManager.DestroyPooled(particle);
            // The explosion appears at the projectile's final arced position, not on the ground.
            ObjectPoolManager.CreatePooled(explosion, position + arcOffset, Quaternion.identity);

            if (explosionSound != null)
            {
                explosionSound.Play();
            }
        }
    }
}
