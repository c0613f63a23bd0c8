/*
 * Moves a pooled coin object from a slightly jittered start point toward an end point with
 * SmoothDamp. When it arrives it plays the normal or premium coin sound, returns itself to the
 * pool and runs the completion callback.
 */
using UnityEngine;

public class CoinDinger : MonoBehaviour
{
    private float timeToGo;

    private Vector3 startPoint;
    private Vector3 endPoint;

    public bool isPremium = false;
    private System.Action onComplete;

    public void Go(Vector3 startPoint, Vector3 endPoint, System.Action onComplete)
    {
        // The start point is jittered by up to ±0.2 on x and y.
        this.startPoint = startPoint + new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(-0.2f, 0.2f), 0);
        this.endPoint = endPoint;
        transform.position = this.startPoint;
        timeToGo = 0.5f;
        this.onComplete = onComplete;
    }

    private Vector3 vel; //used in smoothdamp

    private void Update()
    {
        // The coin counts as arrived within 0.01 units of the end point.
        if (Vector3.Distance(transform.position, endPoint) > 0.01f)
        {
            // timeToGo is the smoothing time and drops every frame, so the coin speeds up as it
            // goes. After 0.5 s it is at or below zero, and Unity's SmoothDamp treats that as its
            // smallest allowed smoothing time.
            transform.position = Vector3.SmoothDamp(transform.position, endPoint, ref vel, timeToGo);
            timeToGo -= Time.deltaTime;
        }
        else
        {
            SoundManager.PlaySound2D(isPremium ? GameSound.Menu_PremiumCoinEarn : GameSound.Menu_CoinEarn, 1.0F);
            ObjectPoolManager.DestroyPooled(gameObject);
            onComplete?.Invoke();

        }
    }

}
