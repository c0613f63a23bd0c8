/*
 * Drives one bot player as a state machine. Entering a State through EnterState attaches coroutine
 * jobs that steer the bot: wandering, fighting, retreating, fleeing, looting, healing and more.
 * Those jobs assign a new state when their conditions are met. Outside events reach the bot
 * through Hit, TeammateHit, TeammateAttacking, Die and Berzerk, which can also switch states. The
 * target, the target pickup, the return state and the hit and shoot times are fields shared by
 * every job, so a job started in one state often reads values written by another. SetTarget is the
 * only writer of the target field; it throttles changes and reports new targets to the Photon
 * master client.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public class AIController : SimpleFSM
{
    /// <summary>
    /// The bot this controller steers. Nearly every method and job returns early or skips its work
    /// when this is null.
    /// </summary>
    [SerializeField] private AIPlayer aiPlayer;
    /// <summary>
    /// Layers scanned by the player overlap spheres in WatchForTargets, WarpathTargets, AntiPosse
    /// and Flee.
    /// </summary>
    [SerializeField] private LayerMask targetMask;
    /// <summary>
    /// Layers scanned by LookForPickups when searching for pickups within 10 units.
    /// </summary>
    [SerializeField] private LayerMask pickupsMask;
    [SerializeField] private Text debugText;

    /// <summary>
    /// Current enemy. Several scan loops declare a local also named target that shadows this field,
    /// but only SetTarget writes the field itself.
    /// </summary>
    [HideInInspector] public NetworkedPlayer target;
    [HideInInspector] public Vector2 fireDirection = Vector2.zero;
    /// <summary>
    /// Pickup picked by LookForPickups and walked to and collected by Loot.
    /// </summary>
    [HideInInspector] public WorldPickup targetPickup;

    /// <summary>
    /// EnterState chooses which jobs to start by comparing the entered State with these instances
    /// by reference.
    /// </summary>
    protected State idleState = new State("idle");
    protected State wanderState = new State("wander");
    protected State attackState = new State("attacking");
    protected State retreatState = new State("retreating");
    protected State fleeState = new State("fleeing");
    protected State lootState = new State("looting");
    protected State deadState = new State("dead");
    protected State healState = new State("healing");
    protected State lootGunState = new State("looting gun");
    protected State centerState = new State("centering");
    protected State postLootState = new State("post looting");
    protected State pushState = new State("pushing");
    protected State berzerkState = new State("berzerking");
    protected State warpathState = new State("warpath");



    /// <summary>
    /// Time of the last enemy hit, also reset on entering attack or push. KeepPreferredDistance and
    /// CloseDistance read more than 5 seconds since this, together with no recent shooting, as a
    /// lull and then circle the target.
    /// </summary>
    private float lastHit;
    /// <summary>
    /// Time.time of the last accepted target change. Non-forced SetTarget calls within 3 seconds of
    /// it are dropped.
    /// </summary>
    private float lastTargetChange;
    /// <summary>
    /// Distance KeepPreferredDistance tries to hold from the target. It is rerolled between 3 and 8
    /// on each accepted target change.
    /// </summary>
    private float preferredDistance;
    /// <summary>
    /// Ring buffer holding the last 10 hit times. Hit counts how many fall within
    /// definitionOfRecent to detect sustained fire.
    /// </summary>
    private float[] recentHitTimes = new float[10];
    /// <summary>
    /// Next slot of recentHitTimes to overwrite; it wraps back to 0 after slot 9.
    /// </summary>
    private int hitTimeIndex;
    private bool doesFlee;
    private bool doesRetreat;
    /// <summary>
    /// Window in seconds used to call a hit recent, rolled between 1.5 and 3 in OnEnable.
    /// </summary>
    private float definitionOfRecent;
    /// <summary>
    /// Fraction of maxHealth below which fleeing is considered, rolled between 0.3 and 0.6 in
    /// OnEnable.
    /// </summary>
    private float fleeThreshold;
    /// <summary>
    /// Last time the bot was seen firing, refreshed by the once-per-second checks in the attack and
    /// push states.
    /// </summary>
    private float lastShootTime;

    /// <summary>
    /// State that Heal, Loot and postLootState go back to. It is set just before switching into the
    /// heal or a loot state.
    /// </summary>
    private State returnState;

    /// <summary>
    /// Passed to the wander loop node queries. OnEnable sets it with a coin flip, since
    /// Random.Range(0, 2) returns 0 or 1.
    /// </summary>
    private bool conservativeZonePlayer;
    /// <summary>
    /// Value between 0 and 1 passed to IsPickupWorthwhile when judging non-gun pickups.
    /// </summary>
    private float lootiness;

    /// <summary>
    /// Fleeing is allowed only once Time.time reaches this. While it lies in the future, the
    /// branches that would flee retreat instead. Flee pushes it 1–3 or 3–5 seconds ahead when it
    /// ends.
    /// </summary>
    private float nextFlee;

    /// <summary>
    /// Fixed-size result buffers so the overlap scans allocate nothing. Each holds at most 10
    /// colliders, so players or pickups beyond the tenth hit are not seen.
    /// </summary>
    private Collider[] colliderArray_antiPosse = new Collider[10];
    private Collider[] colliderArray_lookForPickups = new Collider[10];
    private Collider[] colliderArray_flee = new Collider[10];
    private Collider[] colliderArray_watchForTargets = new Collider[10];

    /// <summary>
    /// Last target announced through ReportTarget, so the same target is not reported twice in a
    /// row. It is cleared whenever the target is cleared.
    /// </summary>
    private NetworkedPlayer lastReportedTarget;

    public AIController()
    {
        
    }

    /// <summary>
    /// Clears the jobs attached to the current state, if there is one.
    /// </summary>
    public void KillAllJobs()
    {
        if (state != null)
        {
            state.ClearJobs();
        }
    }

    /// <summary>
    /// Changes the target under a throttle. force bypasses the 3-second rule, and report controls
    /// whether an accepted change is sent to the master client.
    /// </summary>
    private void SetTarget(NetworkedPlayer target, bool force = false, bool report = true)
    {
        // Setting the same target again is a full no-op; even ZeroSmoothedTarget is skipped.
        if (this.target == target)
        {
            return;
        }

        // Clearing is never throttled and also forgets the last reported target, so the next
        // target will be reported again.
        if (target == null)
        {
            this.target = null;
            lastReportedTarget = null;
        }
        else if (force || Time.time > lastTargetChange + 3)
        {
            // Example: with the last change at 10.0, a non-forced call at 12.0 is dropped and one
            // at 13.5 takes effect. Forced callers such as the scans and warpath skip this wait.
            this.target = target;
            lastTargetChange = Time.time;
            this.preferredDistance = UnityEngine.Random.Range(3f, 8f);
            // Reports only when asked to, when the target differs from the last one reported, and
            // when both players have photon views. The RPC carries the two view IDs to the master
            // client.
            if (report && target != lastReportedTarget && aiPlayer != null && aiPlayer.photonView != null && target != null && target.photonView != null)
            {
                MatchManager.Instance().photonView.RPC("ReportTarget",PhotonNetwork.masterClient, aiPlayer.photonView.viewID, target.photonView.viewID);
                lastReportedTarget = target;
            }
        }

        // Runs for cleared, accepted and throttled calls alike, so even a rejected change resets
        // the bot's smoothed target.
        if (aiPlayer != null)
        {
            aiPlayer.ZeroSmoothedTarget();
        }
    }

    private void ClearTarget()
    {
        SetTarget(null);
    }

    /// <summary>
    /// Each enable restarts the bot in idle and rerolls its personality values, so separate bots
    /// react at different health levels and hit rates.
    /// </summary>
    private void OnEnable()
    {
        state = idleState;
        doesRetreat = true;
        doesFlee = true;
        definitionOfRecent = UnityEngine.Random.Range(1.5f, 3);
        fleeThreshold = UnityEngine.Random.Range(0.3f, 0.6f);
        conservativeZonePlayer = UnityEngine.Random.Range(0, 2) != 0;
        lootiness = UnityEngine.Random.value;
    }

    /// <summary>
    /// Records an incoming hit and may move the bot into retreat, flee or attack. A null hitter is
    /// accepted and is still recorded.
    /// </summary>
    public void Hit(NetworkedPlayer hitter)
    {
        if (aiPlayer == null)
        {
            return;
        }

        // Friendly fire is ignored completely: it is not recorded and lastHit is not updated.
        if (hitter != null && aiPlayer.IsTeammate(hitter))
        {
            return;
        }

        // Overwrites the oldest entry, so the buffer always holds the 10 most recent hit times.
        recentHitTimes[hitTimeIndex] = Time.time;
        hitTimeIndex = (hitTimeIndex + 1) % recentHitTimes.Length;

        // In the flee, heal, push and loot-gun states a hit is only recorded, and the state runs
        // its own course.
        if (state != fleeState && state != healState && state != pushState && state != lootGunState)
        {
            // Non-forced and unreported, so a bot switched to another target within the last 3
            // seconds keeps that target.
            SetTarget(hitter, false, false);

            // Example: maxHealth 100, fleeThreshold 0.5, health 40, hit by a player with 85
            // health. Then 40 < 50 and 85 >= 80, so this branch runs.
            if (doesFlee && aiPlayer.health < fleeThreshold * aiPlayer.maxHealth && hitter != null && hitter.health >= aiPlayer.health * 2)
            {
                // Retreats while the flee cooldown runs or when the bot already has a gun. It
                // flees only when unarmed with the cooldown over.
                if (Time.time < nextFlee || !aiPlayer.NeedsGun())
                {
                    state = retreatState;
                }
                else
                {
                    state = fleeState;
                }
            }
            else if (doesRetreat && state != retreatState)
            {
                // Counts buffered hits within definitionOfRecent of now.
                int count = 0;
                for (int i = 0; i < recentHitTimes.Length; i++)
                {
                    if (Time.time - recentHitTimes[i] <= definitionOfRecent)
                    {
                        count++;
                    }
                }

                // Example: definitionOfRecent 2, hits at 10.0, 10.6, 11.1 and 11.9, checked at
                // 11.9, gives a count of 4. An unarmed bot flees, one above 40% health attacks,
                // and any other retreats.
                if (count >= 4)
                {
                    if (aiPlayer.NeedsGun())
                    {
                        state = fleeState;
                    }
                    else if (aiPlayer.health > 0.4f * aiPlayer.maxHealth)
                    {
                        if (state != attackState)
                        {
                            state = attackState;
                        }
                    }
                    else
                    {
                        state = retreatState;
                    }
                }
            }
        }

        // Updated for every non-teammate hit, whatever state the bot is in.
        lastHit = Time.time;
    }

    /// <summary>
    /// Joins a teammate's fight against the player who hit it. This happens only if that player is
    /// within 20 units and is closer than the current target, or there is no target.
    /// </summary>
    public void TeammateHit(NetworkedPlayer hitter)
    {
        if (aiPlayer == null)
        {
            return;
        }

        if (hitter == null || aiPlayer.IsTeammate(hitter))
        {
            return;
        }

        if (state != fleeState && state != healState && state != pushState && state != lootGunState)
        {
            if (Vector3.Distance(transform.position,hitter.transform.position) > 20)
            {
                return;
            }

            // Compares squared distances, which ranks the same as real distances without square
            // roots.
            if (target == null || Vector3.SqrMagnitude(transform.position - target.transform.position) > Vector3.SqrMagnitude(transform.position - hitter.transform.position))
            {
                Debug.LogFormat("{0} HELPING TEAMMATE AGAINST ATTACKER {1}!", this.aiPlayer.name, hitter.name);
                SetTarget(hitter, false, false);
                state = pushState;
            }
        }
    }

    /// <summary>
    /// Same rule as TeammateHit, but the enemy is the one a teammate is attacking.
    /// </summary>
    public void TeammateAttacking(NetworkedPlayer attackTarget)
    {
        if (aiPlayer == null)
        {
            return;
        }

        if (attackTarget == null || aiPlayer.IsTeammate(attackTarget))
        {
            return;
        }

        if (state != fleeState && state != healState && state != pushState && state != lootGunState)
        {
            if (Vector3.Distance(transform.position, attackTarget.transform.position) > 20)
            {
                return;
            }

            if (target == null || Vector3.SqrMagnitude(transform.position - target.transform.position) > Vector3.SqrMagnitude(transform.position - attackTarget.transform.position))
            {
                Debug.LogFormat("{0} HELPING TEAMMATE AGAINST TARGET {1}!", this.aiPlayer.name, attackTarget.name);
                SetTarget(attackTarget, false, false);
                state = pushState;
            }
        }
    }

    /// <summary>
    /// The dead state starts only the movement failsafe and clears the target.
    /// </summary>
    public void Die()
    {
        state = deadState;
    }

    /// <summary>
    /// A spectated bot goes on the warpath. Most state entries check this first and redirect.
    /// </summary>
    public bool ShouldWarpath()
    {
        if (this.aiPlayer != null && this.aiPlayer.spectated)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs on each state entry. It redirects to dead if the bot has died, adds the movement
    /// failsafe, and then starts the jobs for the entered state. Several entries switch state again
    /// straight away.
    /// </summary>
    protected override void EnterState(State stateEntered)
    {
        if (aiPlayer == null)
        {
            return;
        }

        // A dead bot may enter no state except dead.
        if (stateEntered != this.deadState && aiPlayer.isDead)
        {
            state = deadState;
            return;
        }

        //start a job to check if we've moved since last judder
        state.AddJob(new Job(this.MovementFailsafe(), true));

        // Idle only waits: once per second it moves a living bot into wander.
        if (stateEntered == this.idleState)
        {
            ClearTarget();

            state.AddJob(new Job(this.DoPeriodically(1f, 1f, () =>
            {
                if (aiPlayer != null && aiPlayer.IsAlive())
                {
                    state = this.wanderState;
                }
            }),true));
        }
		else if (stateEntered == this.wanderState)
		{
			// Wandering starts with no target. A target comes only from WatchForTargets, which
			// then picks the next state.
			ClearTarget();

            if (ShouldWarpath())
            {
                state = warpathState;
                return;
            }

            //start a job to wander
            state.AddJob(new Job(this.Wander(), true));

			//start a job to look for enemies
			state.AddJob(new Job(this.WatchForTargets(() =>
			{
				// Runs after WatchForTargets has just set the target, so target is not null here.
				// When low on health, unarmed and facing a player with twice its health, the bot
				// flees if allowed. During the cooldown it retreats only below 40% health and
				// otherwise keeps wandering.
				if (aiPlayer != null && ((aiPlayer.health < fleeThreshold * aiPlayer.maxHealth && target.health >= aiPlayer.health * 2) && doesFlee && aiPlayer.NeedsGun()))
				{
					if (Time.time < nextFlee)
					{
						if (aiPlayer != null && aiPlayer.health < 0.4f * aiPlayer.maxHealth)
						{
							state = retreatState;
						}
					}
					else
					{
						state = fleeState;
					}
				}
				else if ((aiPlayer != null && aiPlayer.health >= 0.4f* aiPlayer.maxHealth) || !this.doesRetreat)
				{
					state = attackState;
				}
				else
				{
					state = retreatState;
				}
            }), true));

			//start a job to look for weapons
			state.AddJob(new Job(this.LookForPickups(aiPlayer != null && aiPlayer.NeedsGun()), true));

			//start a task to stay in the play zone
			state.AddJob(new Job(this.KeepInPlayZone(), true));

			//start a job to check for healing
			state.AddJob(new Job(this.HealIfNecessary(), true));

            //start a job to stay from convoying
            state.AddJob(new Job(this.TeamSeparation(), true));
        }
        else if (stateEntered == this.attackState)
        {
            if (ShouldWarpath())
            {
                state =warpathState;
                return;
            }

            // In solo games a bot with no real people nearby retreats instead of fighting.
            if (MatchManager.Instance().gameType == GameType.SOLO && aiPlayer != null && (!aiPlayer.nearRealPeople))
            {
                state = retreatState;
            }
            else
            {
                // Resetting both times to now keeps the 5-second lull rule in
                // KeepPreferredDistance from firing right after the fight starts.
                lastHit = Time.time;
                lastShootTime = Time.time;
                //start a job to run away from any posses
                state.AddJob(new Job(this.AntiPosse(), true));

                //start a job to stay away from convoying
                state.AddJob(new Job(this.TeamSeparation(), true));

                //start a job to stay at a certain distance from the main target
                state.AddJob(new Job(this.KeepPreferredDistance(), true));

                //if it seems the bot hasn't been attacked in a certain time and there are no targets nearby, go back to wandering
                state.AddJob(new Job(this.DoPeriodically(1.0f, 1.0f, () =>
                {
                    // Each second: a missing or dead target, or one more than 13 units away, ends
                    // the attack. Otherwise firing refreshes lastShootTime.
                    if (this != null && aiPlayer != null)
                    {
                        if (target == null || target.isDead || Vector3.Distance(transform.position, target.transform.position) > 13)
                        {
                            state = this.wanderState;
                        }
                        else if (aiPlayer.IsFiring())
                        {
                            lastShootTime = Time.time;
                        }
                    }
                }), true));

                //if NO gun stuff, start a job to flee or seek gun
                if (aiPlayer != null && aiPlayer.NeedsGun())
                {
                    // An unarmed attacker does not stay: it retreats during the flee cooldown and
                    // flees otherwise.
                    if (Time.time < nextFlee)
                    {
                        state = retreatState;
                    }
                    else
                    {
                        state = fleeState;
                    }
                }

                //have a chance to sometimes short-peace and change to push
                if (GameController.difficulty >= Difficulty.HARD)
                {
                    // Only HARD and harder difficulties may switch from attack or retreat into
                    // push.
                    state.AddJob(new Job(PushIfNecessary(), true));
                }
            }
        }
        else if (stateEntered == pushState)
        {
            if (ShouldWarpath())
            {
                state = warpathState;
                return;
            }

            // Resets the lull timers for the same reason as in attack.
            lastHit = Time.time;
            lastShootTime = Time.time;

            //start a job to run away from any posses
            state.AddJob(new Job(this.AntiPosse(), true));

            //start a job to stay away from convoying
            state.AddJob(new Job(this.TeamSeparation(), true));

            //start a job to stay at a certain distance from the main target
            state.AddJob(new Job(this.CloseDistance(), true));

            //if it seems the bot hasn't been attacked in a certain time and there are no targets nearby, go back to wandering
            state.AddJob(new Job(this.DoPeriodically(1.0f, 1.0f, () =>
            {
                // Unlike attack, push has no distance limit. It ends only when the target is gone
                // or dead.
                if (this != null && aiPlayer != null)
                {
                    if (target == null || target.isDead)
                    {
                        state = this.wanderState;
                    }
                    else if (aiPlayer.IsFiring())
                    {
                        lastShootTime = Time.time;
                    }
                }
            }), true));
        }
		else if (stateEntered == this.retreatState)
		{
            if (ShouldWarpath())
            {
                state = warpathState;
                return;
            }

			//start a job to keep away from main target
			state.AddJob(new Job(this.KeepAwayFromTarget(), true));

			//start a job to check for a sneaky attack and change back to attack state
			state.AddJob(new Job(this.DoPeriodically(2.0f, 5.0f, () =>
			{
				// Every 2–5 seconds a coin flip returns the bot to wander, or to attack if it
				// still has a target.
				if (UnityEngine.Random.Range(0, 2) == 0)
				{
					state = this.wanderState;
				}
				else 
				{
					if (target != null)
					{
						this.state = this.attackState;
					}
					else
					{
						this.state = this.wanderState;
					}
				}
                }), true));

            //start a job for healing
            state.AddJob(new Job(this.HealIfNecessary(), true));

            //as long as i don't have a gun, look for nearby guns
            if (aiPlayer != null && aiPlayer.NeedsGun())
            {
                state.AddJob(new Job(this.LookForPickups(true), true));
            }

			//start a job for fleeing after a while without a gun
			state.AddJob(new Job(this.WaitThenDo(UnityEngine.Random.Range(2.0f, 5.0f), () =>
			{
				// Still unarmed after 2–5 seconds of retreating, the bot flees even if the flee
				// cooldown has not run out.
				if (aiPlayer != null && aiPlayer.NeedsGun())
				{
					state = this.fleeState;
				}
			}), true));

            //if we may flee again and have no gun, flee
            if (Time.time >= nextFlee && aiPlayer != null && aiPlayer.NeedsGun())
            {
                // An unarmed bot with the cooldown over flees at once instead of retreating.
                state = fleeState;
            }
            //have a chance to sometimes short-peace and change to push
            if (GameController.difficulty >= Difficulty.HARD)
            {
                state.AddJob(new Job(this.PushIfNecessary(), true));
            }

            //start a job to stay from convoying
            state.AddJob(new Job(this.TeamSeparation(), true));
		}
		else if (stateEntered == this.fleeState)
		{
            if (ShouldWarpath())
            {
                state = warpathState;
                return;
            }

            // Fleeing drops the target so no job chases it. Flee scans for threats on its own.
            ClearTarget();

			//start a job to run away from gunner, stop if not near gunner
			state.AddJob(new Job(this.Flee(), true));

			//as long as i don't have a gun, look for nearby guns
			if (aiPlayer != null && aiPlayer.NeedsGun())
			{
				state.AddJob(new Job(this.LookForPickups(true), true));
			}

            //start a job to stay from convoying
            state.AddJob(new Job(this.TeamSeparation(), true));
        }
		else if (stateEntered == this.lootState)
		{
			// A loot job killed during its pickup waits leaves the flag set, so each loot starts clear.
			pickingUp = false;

			//start a job to go to target (and maybe refine path to target)
			state.AddJob(new Job(this.Loot(), true));

			//start a job to look for enemies
			state.AddJob(new Job(this.WatchForTargets(() =>
			{
				if (!pickingUp) //If you are picking up something then we don't care
				{
					// Same flee test as in wander, but during the cooldown this state retreats
					// whatever the health.
					if (aiPlayer != null && ((aiPlayer.health < fleeThreshold * aiPlayer.maxHealth && target.health >= aiPlayer.health * 2) && doesFlee && aiPlayer.NeedsGun()))
					{
						if (Time.time < nextFlee)
						{
							state = retreatState;
						}
						else
						{
							state = fleeState;
						}
					}
					else if ((aiPlayer != null && aiPlayer.health >= 0.75f * aiPlayer.maxHealth) || !doesRetreat)
					{
						state = attackState;
					}
					else
					{
						state = retreatState;
					}
				}
            }), true));

            //start a job to stay from convoying
            state.AddJob(new Job(this.TeamSeparation(), true));
        }
		else if (stateEntered == this.healState)
		{
			//start a job to go stand in place and use health
			state.AddJob(new Job(this.Heal(), true));
		}
		else if (stateEntered == lootGunState)
		{
			//Here we don't need a careful look for enemies. Just grab the gun man!

			state.AddJob(new Job(this.Loot(), true));

            //start a job to stay from convoying
            state.AddJob(new Job(this.TeamSeparation(), true));
        }
		else if (stateEntered == postLootState)
		{
			//after loot, return to last main state (with delay)

            if (ShouldWarpath())
            {
                state = warpathState;
                return;
            }

            //start a delay job to return to last state
            float delayTime = 2f;
			// Pause before returning to returnState: 2.5 s on EASY, 2 s on MEDIUM, 1 s on HARD,
			// 0.2 s on PRO, and 2 s for any other value.
			switch (GameController.difficulty)
			{
				case Difficulty.EASY:
					delayTime = 2.5f;
					break;
				case Difficulty.MEDIUM:
					delayTime = 2f;
					break;
				case Difficulty.HARD:
					delayTime = 1f;
					break;
				case Difficulty.PRO:
					delayTime = 0.2f;
					break;
			}
			state.AddJob(new Job(this.WaitThenDo(delayTime, () =>
			{
				// returnState was stored by LookForPickups or HealIfNecessary before the loot
				// began.
				state = returnState;
            }), true));
			
			//start a job to switch to a random other state (attack or retreat) when a target shows up
			state.AddJob(new Job(this.WatchForTargets(() =>
			{
				if (aiPlayer != null)
				{
					// If a target appears during the pause, a coin flip picks attack or retreat,
					// with no health check.
					if (UnityEngine.Random.Range(0, 2) == 0)
					{
						state = this.attackState;
					}
					else
					{
						state = this.retreatState;
					}
				}
            }), true));
		}
		else if (stateEntered == this.centerState)
		{
            if (ShouldWarpath())
            {
                state = warpathState;
                return;
            }

            //start a job to seek the center of the map
            state.AddJob(new Job(this.Center(), true));

			//start a job to look for enemies
			state.AddJob(new Job(this.WatchForTargets(() =>
			{
				// Same as wander's reaction, except the bot always retreats during the flee
				// cooldown.
				if ((aiPlayer != null && (aiPlayer.health < fleeThreshold * aiPlayer.maxHealth && target.health >= aiPlayer.health * 2) && doesFlee && aiPlayer.NeedsGun()))
				{
					if (Time.time < nextFlee)
					{
						state = retreatState;
					}
					else
					{
						state = fleeState;
					}
				}
				else if (aiPlayer != null && aiPlayer.health >= 0.4f * aiPlayer.maxHealth || !doesRetreat)
				{
					state = attackState;
				}
				else
				{
					state = retreatState;
				}
            }), true));

            //start a job for healing
            state.AddJob(new Job(this.HealIfNecessary(), true));
        }
        else if (stateEntered == berzerkState)
		{
            if (ShouldWarpath())
            {
                state = warpathState;
                return;
            }
            // Berzerk runs only its charge and the teammate spacing. It has no target scan, so it
            // keeps the target it entered with.
            state.AddJob(new Job(this.GoBerzerk(), true));

            //start a job to stay from convoying
            state.AddJob(new Job(this.TeamSeparation(), true));
        }
        else if (stateEntered == warpathState)
        {
            if (aiPlayer != null)
            {
                // Forced so the throttle cannot delay it, and unreported.
                SetTarget(aiPlayer.GetNearestEnemy(), true, false);
            }

            // Warpath combines target switching, crowd handling, range keeping, healing, gun
            // seeking when unarmed, and a loot check after each kill.
            state.AddJob(new Job(this.WarpathTargets(), true));
            state.AddJob(new Job(this.AntiPosse(), true));
            state.AddJob(new Job(this.TeamSeparation(), true));
            state.AddJob(new Job(this.KeepPreferredDistance(), true));
            state.AddJob(new Job(this.HealIfNecessary(), true));

            if (aiPlayer != null && aiPlayer.NeedsGun())
            {
                state.AddJob(new Job(this.LookForPickups(true), true));
            }

            state.AddJob(new Job(this.LootAfterKill(), true));
        }
        else if (stateEntered == this.deadState)
        {
            // Clearing the target also clears lastReportedTarget.
            ClearTarget();
        }
    }

    protected override void ExitState(State stateExited)
    {
        base.ExitState(stateExited);
    }

    /// <summary>
    /// Only attack, retreat or push can turn berzerk, and never on EASY.
    /// </summary>
    public void Berzerk()
    {
        if (state == attackState || state == retreatState || state == pushState)
        {
            if (GameController.difficulty > Difficulty.EASY)
            {
                state = berzerkState;
            }
        }
    }

    /// <summary>
    /// Watches for the target going from alive to missing or dead, then runs one pickup scan to
    /// loot the area.
    /// </summary>
    private IEnumerator LootAfterKill()
    {
        bool hadTarget = false;
        while (true)
        {
            // A target counts only while it is non-null and alive.
            bool hasTarget = target != null && target.IsAlive();

            //when our target has just gone down, look around for its loot
            if (!hasTarget && hasTarget != hadTarget)
            {
                // Example: the target dies at t = 20. At most 0.5 s later the change is seen, at
                // about 21 a single non-gun pickup scan is added, and polling resumes after one
                // more second.
                yield return new WaitForSeconds(1);
                state.AddJob(new Job(this.LookForPickups(false,true), true));
                yield return new WaitForSeconds(1);
            }

            // Stored after every poll, so one death triggers one scan.
            hadTarget = hasTarget;
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Keeps a warpath target: when there is none it takes the nearest enemy, and otherwise it
    /// switches to the closest living non-teammate within 10 units, every 2–5 seconds.
    /// </summary>
    private IEnumerator WarpathTargets()
    {
        ColliderDictionaryManager cbd = ColliderDictionaryManager.Instance;
        while (true)
        {
            //without a target, grab the nearest enemy; otherwise switch to the closest one around
            if (target == null && aiPlayer != null)
            {
                SetTarget(aiPlayer.GetNearestEnemy(), true, false);
            }
            else
            {
                NetworkedPlayer potentialTarget = null;
                float closestSoFar = float.PositiveInfinity;
                int count = Physics.OverlapSphereNonAlloc(transform.position, 10, colliderArray_watchForTargets, targetMask); //deal with trigger vol colliders by explicitly saying it only collides with non-trigger volumes
                if (count > colliderArray_watchForTargets.Length)
                {
                    count = colliderArray_watchForTargets.Length;
                }
                for (int i = 0; i < count; i++)
                {
                    NetworkedPlayer target;
                    if (cbd.TryGet<NetworkedPlayer>(colliderArray_watchForTargets[i], out target))
                    {
                        // Skips self, dead players and teammates.
                        if (target == null || target == aiPlayer || !target.IsAlive() || target.isDead || target.IsTeammate(aiPlayer))
                        {
                            continue;
                        }

                        float refreshedDistToTarget = Vector3.SqrMagnitude(target.transform.position - transform.position);
                        if (refreshedDistToTarget < closestSoFar)
                        {
                            potentialTarget = target;
                            closestSoFar = refreshedDistToTarget;
                        }
                    }
                }

                // If nobody is in range, the current target is kept.
                if (potentialTarget != null)
                {
                    SetTarget(potentialTarget, true, false);
                }
            }

            yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 5f));
        }
    }

    /// <summary>
    /// Throws a grenade if one is used, charges the target captured on entry, and returns to wander
    /// once the target changes or stops being alive.
    /// </summary>
    private IEnumerator GoBerzerk()
    {
        NetworkedPlayer berzerkTarget = target;

        //throw a grenade first
        if (aiPlayer != null && aiPlayer.UseGrenade())
        {
            yield return new WaitForSeconds(2);
        }

        state.AddJob(new Job(this.BerzerkDistance(), true));

        // Checked every frame. A null captured target ends berzerk at once.
        while (berzerkTarget != null && (berzerkTarget == target && berzerkTarget.IsAlive()))
        {
            yield return new WaitForEndOfFrame();
        }

        //end berzerk state
        state = wanderState;
    }

    /// <summary>
    /// Every 1–2 seconds, switches to push once the target's health is at most 0.3 and the bot's is
    /// at least 0.5 while armed. Both are raw health values, not fractions of maxHealth. The job
    /// ends after the switch.
    /// </summary>
    private IEnumerator PushIfNecessary()
    {
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 2f));

            if (target != null && target.health <= 0.3f && aiPlayer != null && aiPlayer.health >= 0.5f && !aiPlayer.NeedsGun())
            {
                state = pushState;
                yield break;
            }
        }
    }

    /// <summary>
    /// Polls ShouldHeal at a difficulty-dependent pace: 2–6 s on EASY and MEDIUM, 1–3 s on HARD, 1
    /// s on PRO. When healing is needed it saves the current state, moves to heal, and ends.
    /// </summary>
    private IEnumerator HealIfNecessary()
    {
        while (true)
        {
            switch (GameController.difficulty)
            {
                case Difficulty.EASY:
                case Difficulty.MEDIUM:
                    yield return new WaitForSeconds(UnityEngine.Random.Range(2.0f, 6.0f));
                    break;
                case Difficulty.HARD:
                    yield return new WaitForSeconds(UnityEngine.Random.Range(1.0f, 3.0f));
                    break;
                case Difficulty.PRO:
                    yield return new WaitForSeconds(1.0f);
                    break;
            }

            if (aiPlayer != null && aiPlayer.ShouldHeal())
            {
                returnState = state;
                state = healState;
                yield break;
            }
        }
    }

    /// <summary>
    /// Re-sends the play zone centre as the destination every 2–5 seconds, until a state change
    /// ends the job.
    /// </summary>
    private IEnumerator Center()
    {
        while (true)
        {
            if (aiPlayer != null)
            {
                aiPlayer.SetDestination(PlayAreaWall.playZoneCenter);
            }

            yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 5f));
        }
    }

    /// <summary>
    /// Stops in place, waits 0.5 s, uses health, waits 1 s, then returns to the state saved by
    /// HealIfNecessary.
    /// </summary>
    private IEnumerator Heal()
    {
        if (aiPlayer != null)
        {
            aiPlayer.SetDestination(transform.position);
        }

        yield return new WaitForSeconds(0.5f);

        if (aiPlayer != null)
        {
            aiPlayer.UseHealth();
        }

        yield return new WaitForSeconds(1);

        state = returnState;
    }

    /// <summary>
    /// Keeps AI teammates from bunching. The teammate list is fetched once when the job starts; if
    /// it is null, the job ends at once.
    /// </summary>
    private IEnumerator TeamSeparation()
    {
        List<AIPlayer> teammates = MatchManager.Instance().AITeammates(aiPlayer);

        if (teammates != null)
        {
            while (true)
            {
                if (aiPlayer != null && aiPlayer.photonView != null)
                {
                    foreach (var teammate in teammates)
                    {
                        if (teammate == null || teammate.photonView == null || !teammate.IsAlive())
                        {
                            continue;
                        }

                        // Only living teammates within 3 units matter.
                        if (Vector3.Distance(aiPlayer.transform.position, teammate.transform.position) > 3)
                        {
                            continue;
                        }

                        // Tie-break by view ID: of two close bots, only the one with the lower ID
                        // sets its stutter step multiplier to 0. Nothing here sets it back.
                        if (teammate.photonView.viewID > aiPlayer.photonView.viewID)
                        {
                            aiPlayer.stutterStepMultiplier = 0;
                        }
                    }
                }

                yield return new WaitForSeconds(0.1f);
            }
        }
    }

    /// <summary>
    /// Every 3–5 seconds while the target lives, looks within 2 units for another enemy much closer
    /// than the current target.
    /// </summary>
    private IEnumerator AntiPosse()
    {
        ColliderDictionaryManager cbd = ColliderDictionaryManager.Instance;
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(3.0f, 5.0f));

            if (this == null || aiPlayer == null)
            {
                yield break;
            }

            //check whether we're antipossing and we need to ignore targets
            if (target != null && target.IsAlive())
            {
                // This scan ignores trigger colliders and uses its own buffer.
                int count = Physics.OverlapSphereNonAlloc(transform.position, 2, colliderArray_antiPosse, targetMask, QueryTriggerInteraction.Ignore);
                if (count > colliderArray_antiPosse.Length)
                {
                    count = colliderArray_antiPosse.Length;
                }
                for (int i = 0; i < count; i++)
                {
                    NetworkedPlayer target;
                    if (cbd.TryGet<NetworkedPlayer>(colliderArray_antiPosse[i], out target))
                    {
                        // Example: target 6 units away, another player 1.5 away; 1.5 < 0.5 × 6 =
                        // 3, so the nearer player becomes the candidate.
                        if (target != null && target != aiPlayer && target.IsAlive() && Vector3.Distance(transform.position,target.transform.position) < 0.5f*Vector3.Distance(transform.position,this.target.transform.position))
                        {
                            if (aiPlayer != null && aiPlayer.IsTeammate(target))
                            {
                                continue;
                            }

                            // Non-forced and reported, so the 3-second throttle can drop this
                            // change. The loop stops after the first candidate either way.
                            SetTarget(target);
                            //we'll consider them a target, but we won't stop fleeing from other folks
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks to targetPickup, plays the pickup animation, asks the master client to pick it up,
    /// then moves to post-loot.
    /// </summary>
    private IEnumerator Loot()
    {
        // A missing or hidden pickup, or one outside the play area, sends the bot straight back to
        // returnState.
        if (targetPickup == null || targetPickup.IsHidden() || !PlayAreaWall.IsInArea(targetPickup.transform.position, false))
        {
            targetPickup = null;
            state = returnState;
            yield break;
        }

        if (aiPlayer != null)
        {
            aiPlayer.SetDestination(targetPickup.transform.position);
        }
        else
        {
            yield break;
        }

        //walk up to the pickup
        while (this != null && targetPickup != null && Vector3.SqrMagnitude(transform.position - targetPickup.transform.position) > 1)
        {
            // Rechecked every 0.1 s while walking. It falls back to wander if no returnState was
            // saved.
            if (targetPickup == null || targetPickup.IsHidden() || !PlayAreaWall.IsInArea(targetPickup.transform.position, false))
            {
                if (returnState != null)
                {
                    state = returnState;
                }
                else
                {
                    state = wanderState;
                }
                yield break;
            }

            yield return new WaitForSeconds(0.1f);
        }

        // After the walk, anything other than standing within 1 unit of a visible pickup ends the
        // loot in wander.
        if (this == null || targetPickup == null || targetPickup.IsHidden() || Vector3.SqrMagnitude(transform.position - targetPickup.transform.position) > 1)
        {
            state = wanderState;
            yield break;
        }

		// While set, the loot state's WatchForTargets callback does not change state.
		pickingUp = true;
		aiPlayer.SetDestination(transform.position);

		yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1f));
        // The animation RPC goes to all clients. A gun pickup gets its own animation.
        aiPlayer.photonView.RPC(targetPickup is GunPickup ? "PickupGunAnim" : "PickupOtherAnim", PhotonTargets.All);

		yield return new WaitForSeconds(0.5f);

		// The pickup itself is requested from the master client with the bot's view ID.
		if (targetPickup != null && targetPickup.photonView != null)
		{
            if (targetPickup is CratePickup)
            {
                // From a crate, an unarmed bot asks only for the first content that is a gun with
                // a type other than NONE. Otherwise the first content is taken, and an empty crate
                // yields nothing.
                bool prioritizeGun = false;
                if (aiPlayer.NeedsGun())
                {
                    foreach (WorldPickup pickup in ((CratePickup)targetPickup).contents)
                    {
                        GunPickup gunPickup = pickup as GunPickup;
                        if (gunPickup != null && gunPickup.gunDescriptor != null && gunPickup.gunDescriptor.type != Gun.Type.NONE)
                        {
                            pickup.photonView.RPC("PickUp", PhotonTargets.MasterClient, new object[]
                            {
                            aiPlayer.photonView.viewID
                            });
                            prioritizeGun = true;

                            break;
                        }
                    }
                }

                if (!prioritizeGun && ((CratePickup)targetPickup).contents.Count > 0)
                {
                    ((CratePickup)targetPickup).contents[0].photonView.RPC("PickUp", PhotonTargets.MasterClient, new object[]
                    {
                        aiPlayer.photonView.viewID
                    });
                }
            }
            else
            {
                targetPickup.photonView.RPC("PickUp", PhotonTargets.MasterClient, new object[]
                {
                    aiPlayer.photonView.viewID
                });
            }
		}

		yield return new WaitForSeconds(0.5f);

		// Post-loot waits, then returns to returnState.
		state = postLootState;
		pickingUp = false;
    }

	/// <summary>
	/// True only between reaching a pickup and finishing its collection in Loot. Entering the loot
	/// state resets it.
	/// </summary>
	private bool pickingUp = false;

    /// <summary>
    /// Scans 10 units for pickups and targets the closest acceptable one. With findGun it looks
    /// only for needed guns or crates holding one; with singleIteration it makes one pass.
    /// </summary>
    private IEnumerator LookForPickups(bool findGun = false, bool singleIteration = false)
    {
        // Makes the loop body run at least once even when singleIteration is true.
        bool runOnce = true;
        while (!singleIteration || runOnce)
        {
            runOnce = false;

            if (aiPlayer == null)
            {
                yield break;
            }

            //look for nearby weapons
            WorldPickup closestPickup = null;
            float closestSoFar = float.PositiveInfinity;
            int count = Physics.OverlapSphereNonAlloc(transform.position, 10, colliderArray_lookForPickups, pickupsMask); //deal with trigger vol colliders by explicitly saying it only collides with non-trigger volumes
            if (count > colliderArray_lookForPickups.Length)
            {
                count = colliderArray_lookForPickups.Length;
            }
            for (int i = 0; i < count; i++)
            {
                WorldPickup pickup;
                if (Arena.TryGetWorldPickupFromCollider(colliderArray_lookForPickups[i], out pickup))
                {
                    if (pickup != null)
                    {
                        // Gun mode accepts a visible gun of a needed type or a visible crate that
                        // can supply one, and skips everything else. It does not check the play
                        // area.
                        if (findGun)
                        {
                            GunPickup gunPickup = pickup as GunPickup;
                            CratePickup cratePickup = pickup as CratePickup;

                            bool foundAGun = false;
                            if (gunPickup != null)
                            {
                                if (gunPickup.IsHidden() || !aiPlayer.NeedsGunType(gunPickup.GetGunType()))
                                {
                                    continue;
                                }

                                pickup = gunPickup;
                                foundAGun = true;
                            }
                            if (cratePickup != null)
                            {
                                if (cratePickup.IsHidden() || !aiPlayer.NeedsGunFromCrate(cratePickup))
                                {
                                    continue;
                                }

                                pickup = cratePickup;
                                foundAGun = true;
                            }

                            if (!foundAGun)
                            {
                                continue;
                            }
                        }
						else if (pickup == null || pickup.IsHidden() || !aiPlayer.IsPickupWorthwhile(pickup,lootiness) || !PlayAreaWall.IsInArea(pickup.transform.position, false))
						{
							// Normal mode skips hidden pickups, ones judged not worthwhile for
							// this bot's lootiness, and ones outside the play area.
							continue;
						}

						if (pickup != null)
						{
							// Keeps the closest by squared distance.
							float refreshedDist = Vector3.SqrMagnitude(pickup.transform.position - transform.position);
							if (refreshedDist < closestSoFar)
							{
								closestPickup = pickup;
								closestSoFar = refreshedDist;
							}
						}
                    }
                }
            }

            //if we found one, say target it and change to seek state
            if (closestPickup != null)
            {
                targetPickup = closestPickup;

                if (findGun)
                {
                    // Gun loots always return to wander. Other loots return to the state that
                    // found the pickup.
                    returnState = wanderState;
                    state = lootGunState;
                }
                else
                {
                    returnState = state;
                    state = lootState;
                }
            }

            // A single-iteration scan still waits 2–3 seconds here before it ends.
            yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 3f));
        }
    }

    /// <summary>
    /// Every 1–2 seconds, sends a bot outside the play area into wander and ends.
    /// </summary>
    private IEnumerator KeepInPlayZone()
    {
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 2f));

            if (aiPlayer == null)
            {
                yield break;
            }

            if (!PlayAreaWall.IsInArea(aiPlayer.transform.position, false))
            {
                state = wanderState;
                yield break;
            }
        }
    }

    /// <summary>
    /// Runs from nearby players for 6–10 seconds at most, and only while health stays at or below
    /// fleeThreshold of maxHealth.
    /// </summary>
    private IEnumerator Flee()
    {
        // Hard time limit on the flee, even if health stays low.
        float fleeCheckEndTime = Time.time + UnityEngine.Random.Range(6f,10f);
        float lastTimeFoundNoTargets = Time.time;
        ColliderDictionaryManager cbd = ColliderDictionaryManager.Instance;

        //keep fleeing while health is low, but not forever
        while (aiPlayer != null && aiPlayer.health / aiPlayer.maxHealth <= fleeThreshold && Time.time < fleeCheckEndTime)
        {
            if (aiPlayer == null)
            {
                yield break;
            }

            //find nearby targets
            Vector3 avgFromThreat = Vector3.zero;
            int numOfPotentialEnemies = 0;
            // Scans for any living players within 10 units.
            int count = Physics.OverlapSphereNonAlloc(transform.position, 10, colliderArray_flee, targetMask); //deal with trigger vol colliders by explicitly saying it only collides with non-trigger volumes
            if (count > colliderArray_flee.Length)
            {
                count = colliderArray_flee.Length;
            }
            for (int i = 0; i < count; i++)
            {
                NetworkedPlayer target;
                if (cbd.TryGet<NetworkedPlayer>(colliderArray_flee[i], out target))
                {
                    // Teammates are not filtered here, so nearby allies also add to the escape
                    // direction.
                    if (target == null || target == aiPlayer || !target.IsAlive() || target.isDead)
                    {
                        continue;
                    }

                    //stop going after targets because we want to run away from them
                    avgFromThreat += target.transform.position - transform.position;
                    // The offsets are summed, not averaged; only the normalized direction is used,
                    // so the result is the same.
                    numOfPotentialEnemies += 1;
                }
            }

            //potential enemies, go the opposite direction
            if (numOfPotentialEnemies > 0)
            {
                NavMeshHit escapeHit;
                // Example: threats at (+4, 0, 0) and (+2, 0, +2) sum to (6, 0, 2). The normalized
                // direction is about (0.95, 0, 0.32), so the escape point is 20 units the other
                // way, clamped into the play area and snapped to the NavMesh.
                if (NavMesh.SamplePosition(FilteredPosition(transform.position - avgFromThreat.normalized*20, false), out escapeHit, float.PositiveInfinity,NavMesh.AllAreas))
                {
                    // If the nearest NavMesh point lies more than 15 units from the raw escape
                    // point, the bot runs 20 units in a random direction instead.
                    if (Vector3.Distance(transform.position - avgFromThreat.normalized * 20,escapeHit.position) > 15)
                    {
                        aiPlayer.SetDestination(FilteredPosition(transform.position + Quaternion.Euler(0, UnityEngine.Random.Range(0f,360f), 0) * avgFromThreat.normalized * 20, false));
                    }
                    else
                    {
                        aiPlayer.SetDestination(FilteredPosition(transform.position - avgFromThreat.normalized * 20, false));
                    }
                }
                else
                {
                    aiPlayer.SetDestination(FilteredPosition(transform.position - avgFromThreat.normalized * 20, false));
                }

                // Each sighting restarts the 5-second all-clear timer.
                lastTimeFoundNoTargets = Time.time;
            }
            else if (Time.time - lastTimeFoundNoTargets > 5)
            {
                //if it's been some time without finding an enemy, it's safe to return to wander
                nextFlee = Time.time + UnityEngine.Random.Range(1f, 3f);
                // After more than 5 seconds with no threats, the bot may flee again in 1–3 seconds
                // and goes back to wandering.
                state = wanderState;
            }

            yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1.5f));
        }

        //stop fleeing once we have enough health or have fled long enough
        nextFlee = Time.time + UnityEngine.Random.Range(3f, 5f);
        // Leaving the loop sets a longer 3–5 second flee cooldown.
        state = wanderState;
    }

    /// <summary>
    /// Moves a point into the play area through PlayAreaWall. safeZoneOnly is passed through
    /// unchanged.
    /// </summary>
    private Vector3 FilteredPosition(Vector3 position, bool safeZoneOnly)
    {
        return PlayAreaWall.ClosestInside(position, safeZoneOnly);
    }

    /// <summary>
    /// Every 0.5–1 s, heads for a point 15 units from the target on the bot's side, and wanders
    /// once the target is gone or dead.
    /// </summary>
    private IEnumerator KeepAwayFromTarget()
    {
        while (true)
        {
            if (this == null || aiPlayer == null)
            {
                yield break;
            }

            if (target == null || !target.IsAlive())
            {
                state = wanderState;
                yield break;
            }
            else
            {
                Vector3 awayDir = transform.position - target.transform.position;
                // When standing exactly on the target, there is no away direction, so a random one
                // is used.
                if (awayDir.magnitude == 0)
                {
                    awayDir = Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0) * Vector3.forward;
                }

                aiPlayer.SetDestination(FilteredPosition(target.transform.position + awayDir.normalized * 15, false));
            }

            yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1f));
        }
    }

    /// <summary>
    /// Runs onPeriod forever, waiting a random time between the bounds before each call, or exactly
    /// minPeriod when the bounds are equal.
    /// </summary>
    private IEnumerator DoPeriodically(float minPeriod, float maxPeriod, Action onPeriod)
    {
        while (true)
        {
            yield return new WaitForSeconds(minPeriod != maxPeriod ? UnityEngine.Random.Range(minPeriod, maxPeriod) : minPeriod);
            if (onPeriod != null)
            {
                onPeriod();
            }
        }
    }

    /// <summary>
    /// Holds the bot near preferredDistance from the target, and circles it during lulls. The job
    /// ends when the target is null.
    /// </summary>
    private IEnumerator KeepPreferredDistance()
    {
        while (true)
        {
            if (this == null || aiPlayer == null || target == null)
            {
                yield break;
            }

            // No hit for 5 seconds and no shot for 5 seconds: walk to a random point 2.5 units
            // around the target.
            if (Time.time - lastHit > 5 && Time.time > lastShootTime + 5)
            {
                //walk to check point
                aiPlayer.SetDestination(FilteredPosition(target.transform.position + Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0) * Vector3.forward * 2.5f, false));
            }
            else
            {
                Vector3 awayDir = transform.position - target.transform.position;
                float distToTarget = awayDir.magnitude;

                // Moves only outside the band from 0.7 to 1.2 times preferredDistance. Example:
                // preferred 5 gives 3.5 to 6, so a bot 7 units away steps back in to 5.
                if (distToTarget < preferredDistance * 0.7f || distToTarget > preferredDistance*1.2f)
                {
                    // Within 0.8 units the away direction is too short to trust, so a random one
                    // is used.
                    if (distToTarget <= 0.8f)
                    {
                        awayDir = Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0) * Vector3.forward;
                    }

                    // The new point is at preferredDistance along the away direction, turned up to
                    // 15 degrees either way.
                    aiPlayer.SetDestination(FilteredPosition(target.transform.position + Quaternion.Euler(0, UnityEngine.Random.Range(-15f, 15f), 0) * awayDir.normalized * preferredDistance, false));
                }
            }

            yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1f));
        }
    }

    /// <summary>
    /// Same as KeepPreferredDistance but with a fixed 2-unit range, so the bot stays close to the
    /// target.
    /// </summary>
    private IEnumerator CloseDistance()
    {
        float preferredDist = 2f;
        while (true)
        {
            if (this == null || aiPlayer == null || target == null)
            {
                yield break;
            }

            if (Time.time - lastHit > 5 && Time.time > lastShootTime + 5)
            {
                //walk to check point
                aiPlayer.SetDestination(FilteredPosition(target.transform.position + Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0) * Vector3.forward *2.5f, false));
            }
            else
            {
                Vector3 awayDir = transform.position - target.transform.position;
                float distToTarget = awayDir.magnitude;

                // The band here is 1.4 to 2.4 units.
                if (distToTarget < preferredDist * 0.7f || distToTarget > preferredDist * 1.2f)
                {
                    if (distToTarget <= 0.8f)
                    {
                        awayDir = Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0) * Vector3.forward;
                    }

                    aiPlayer.SetDestination(FilteredPosition(target.transform.position + Quaternion.Euler(0, UnityEngine.Random.Range(-15f, 15f), 0) * awayDir.normalized * preferredDist, false));
                }
            }

            yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1f));
        }
    }

    /// <summary>
    /// Every 1–2 seconds, runs to a random point 2 units from the target. It ends when the target
    /// is null.
    /// </summary>
    private IEnumerator BerzerkDistance()
    {
        while (true)
        {
            if (this == null || aiPlayer == null || target == null)
            {
                yield break;
            }

            // Unlike the range-keeping jobs, this has no band and no lull rule.
            aiPlayer.SetDestination(FilteredPosition(target.transform.position + Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0) * Vector3.forward*2, false));

            yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 2f));
        }
    }

    /// <summary>
    /// Walks the arena's wander loop from the nearest node, going forward or backward as a coin
    /// flip decides. It switches to centering if the loop runs out of nodes.
    /// </summary>
    private IEnumerator Wander()
    {
        if (aiPlayer == null)
        {
            yield break;
        }

        //basically flip a coin
        bool doesNext = UnityEngine.Random.Range(0, 2) == 0;

        // With no loop or no nearest node, the job ends and the bot has no wander destination.
        AIWanderLoop nextLoop = Arena.Current().AiWanderLoop();
        if (nextLoop == null)
        {
            yield break;
        }

        Transform nextNode = nextLoop.NearestNode(transform.position, conservativeZonePlayer);
        if (nextNode == null)
        {
            yield break;
        }

        aiPlayer.SetDestination(nextNode.position);

        while (true)
        {
            if (aiPlayer == null)
                yield break;
            
            //Check if we've arrived at the node
            if (nextNode != null && Vector3.SqrMagnitude(nextNode.position - transform.position) <= 100 && aiPlayer.navAgent != null && !aiPlayer.navAgent.isOnOffMeshLink)
            {
                //If we have, pick the next or previous node in the sequence
                if (doesNext)
                    nextNode = nextLoop.NextNode(nextNode, conservativeZonePlayer);
                else
                    nextNode = nextLoop.PreviousNode(nextNode, conservativeZonePlayer);
                //Set the destination to the next node position
                if (nextNode != null)
                    aiPlayer.SetDestination(nextNode.position);
            }

            // A null next node, on arrival or at the start of a check, moves the bot to the center
            // state.
            if (nextNode == null)
            {
                state = centerState;
                yield break;
            }

            //wait a bit and then repeat
            yield return new WaitForSeconds(UnityEngine.Random.Range(2.0f, 2.25f));
        }
    }

    /// <summary>
    /// Every 0.5–1.5 s, picks the closest living non-teammate within 10 units, forces it as target
    /// with a report, and calls onComplete. It keeps scanning after the callback.
    /// </summary>
    private IEnumerator WatchForTargets(Action onComplete)
    {
        ColliderDictionaryManager cbd = ColliderDictionaryManager.Instance;
        while (true)
        {
            if (aiPlayer == null)
            {
                yield break;
            }

            //find nearby targets
            NetworkedPlayer closestTarget = null;
            float closestSoFar = float.PositiveInfinity;
            int count = Physics.OverlapSphereNonAlloc(transform.position, 10, colliderArray_watchForTargets, targetMask); //deal with trigger vol colliders by explicitly saying it only collides with non-trigger volumes
            if (count > colliderArray_watchForTargets.Length)
            {
                count = colliderArray_watchForTargets.Length;
            }
            for (int i = 0; i < count; i++)
            {
                NetworkedPlayer target;
                if (cbd.TryGet<NetworkedPlayer>(colliderArray_watchForTargets[i], out target))
                {
                    // Skips self, dead players and teammates.
                    if (target == null || target == aiPlayer || !target.IsAlive() || target.isDead || target.IsTeammate(aiPlayer))
                    {
                        continue;
                    }

                    //keep the closest target
                    float refreshedDistToTarget = Vector3.SqrMagnitude(target.transform.position - transform.position);
                    if (refreshedDistToTarget < closestSoFar)
                    {
                        closestTarget = target;
                        closestSoFar = refreshedDistToTarget;
                    }
                }
            }

            if (closestTarget != null)
            {
                // Forced, so the throttle never stops a scan from taking its closest enemy.
                SetTarget(closestTarget, true, true);

                //if we found a target, change states
                if (onComplete != null)
                {
                    onComplete();
                }
            }

            yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1.5f));
        }
    }

    /// <summary>
    /// Waits once, then runs action if one was given.
    /// </summary>
    private IEnumerator WaitThenDo(float waitTime, Action action)
    {
        yield return new WaitForSeconds(waitTime);

        if (action != null)
        {
            action();
        }
    }

    /// <summary>
    /// Every 3 seconds, compares positions exactly. A living bot that has not moved at all retreats
    /// if it has a target and otherwise wanders.
    /// </summary>
    private IEnumerator MovementFailsafe()
    {
        Vector3 lastPosition;

        if (this == null || transform == null)
        {
            yield break;
        }

        lastPosition = transform.position;

        while (true)
        {
            yield return new WaitForSeconds(3);

            if (this == null || aiPlayer == null)
            {
                yield break;
            }

            //if we're not moving...
            if (lastPosition == transform.position && aiPlayer != null && aiPlayer.IsAlive())
            {
                //retreat from our target if we have one, else go wandering
                if (target != null)
                {
                    state = retreatState;
                }
                else
                {
                    state = this.wanderState;
                }
            }

            // The comparison always uses the position from the previous check, 3 seconds earlier.
            lastPosition = transform.position;
        }
    }
}
