/*
 * Keeps three timed missions in a singleton component that survives scene loads, stores them as
 * JSON in PlayerPrefs, and turns gameplay events into mission progress. Awake publishes the
 * instance, Start loads each slot or rolls a new one through RandomMission, and NextEndTime chains
 * each slot's expiry forward in 23-hour steps. Gameplay code reports equips, hits and kills, and
 * ProgressMissions applies them to started, unfinished missions with a matching goal.
 * Mission.SetTimer and Mission.Claim save through Instance(), so they rely on Awake having run
 * first. DoNotifications schedules one alert for the soonest future mission end.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine;

public class MissionsManager : MonoBehaviour
{
    private static MissionsManager missionsManager;
    private const int version = 0;
    public static bool earnedFreePrize = false;
    private int numCompletedMissions;
    private static int testGoal = 0;

    /// <summary>
    /// Scene object that PromptNotifications switches on; it must be assigned in the inspector.
    /// </summary>
    [SerializeField] private GameObject notificationPrompt;

    /// <summary>
    /// Candidate goals for RandomMission, which picks an entry by weight and draws the goal amount
    /// from its global or per-run range; SetReward also reads maxGlobalGoal from here. WIN_HARD and
    /// WIN_PRO entries are skipped until enough trophies are unlocked.
    /// </summary>
    MissionConstraint[] missionConstraints = new MissionConstraint[]
    {
        // Killing Goals
        new MissionConstraint(MissionGoal.KILLS, false, 5, 15, 2, 4, 1),
        new MissionConstraint(MissionGoal.PISTOL_KILLS, false, 2, 5, 1, 1, 1),
        new MissionConstraint(MissionGoal.SMG_KILLS, false, 3, 10, 1, 3, 1),
        new MissionConstraint(MissionGoal.SHOTGUN_KILLS, false, 3, 10, 1, 3, 1),
        new MissionConstraint(MissionGoal.RIFLE_KILLS, false, 3, 10, 1, 3, 1),
        new MissionConstraint(MissionGoal.GRENADE_KILLS, true, 1, 3, 0, 0, 1),

        // Healing Goals
        new MissionConstraint(MissionGoal.HEALS, false, 2, 6, 1, 2, 1),

        // Winning Goals
        new MissionConstraint(MissionGoal.WIN_ONLINE, true, 1, 3, 0, 0, 1),
        new MissionConstraint(MissionGoal.WIN_EASY, true, 1, 5, 0, 0, 1),
        new MissionConstraint(MissionGoal.WIN_MEDIUM, true, 1, 4, 0, 0, 1),
        new MissionConstraint(MissionGoal.WIN_HARD, true, 1, 4, 0, 0, 1),
        new MissionConstraint(MissionGoal.WIN_PRO, true, 1, 3, 0, 0, 1),
        new MissionConstraint(MissionGoal.GEAR_SCORE, true, 50, 65, 0, 0, 1),
        new MissionConstraint(MissionGoal.XP, true, 200, 400, 0, 0, 1),

        // Equipping Goals
        new MissionConstraint(MissionGoal.EQUIP_RARE, false, 5,15, 1, 2, 1),
        new MissionConstraint(MissionGoal.EQUIP_SMG, false, 3,9, 1, 2, 1),
        new MissionConstraint(MissionGoal.EQUIP_SHOTGUN, false, 3,9, 1, 2, 1),
        new MissionConstraint(MissionGoal.EQUIP_RIFLE, false, 3,9, 1, 2, 1),

        // Purchase Goals
        new MissionConstraint(MissionGoal.COINS, true, 100,500, 4, 10, 1),
        new MissionConstraint(MissionGoal.EQUIP_HEAD, true, 3,6, 1, 2, 1),
        new MissionConstraint(MissionGoal.EQUIP_FACE, true, 3,6, 1, 2, 1),
        new MissionConstraint(MissionGoal.EQUIP_CHEST, true, 3,6, 1, 2, 1),
        new MissionConstraint(MissionGoal.EQUIP_LEGS, true, 3,6, 1, 2, 1),
        new MissionConstraint(MissionGoal.EQUIP_FEET, true, 3,6, 1, 2, 1),
        new MissionConstraint(MissionGoal.EQUIP_BACKPACK, true, 3,6, 1, 2, 1),
        new MissionConstraint(MissionGoal.EQUIP_HEALTH, false, 3,6, 1, 2, 1),
        new MissionConstraint(MissionGoal.EQUIP_GRENADE, false, 3,6, 1, 2, 1),
        new MissionConstraint(MissionGoal.OPEN_LOOT, true, 2,4, 0, 0, 1)
    };

    /// <summary>
    /// The index is the slot number, and the same index names the PlayerPrefs keys activeMission{i}
    /// and lastMissionEndTime{i}.
    /// </summary>
    Mission[] activeMissions = new Mission[3];

    /// <summary>
    /// Item ids already counted this run, so equipping the same item again adds no progress;
    /// ResetTracking empties it.
    /// </summary>
    private List<int> equippedIds = new List<int>();
    /// <summary>
    /// Maps "UserId:aiPhotonViewId" to the goal of the latest hit on that target, so a later kill
    /// credits that weapon type.
    /// </summary>
    private Dictionary<string, MissionGoal> hitPlayers = new Dictionary<string, MissionGoal>();

    /// <summary>
    /// Marshal writes this class with JsonUtility, and endDate carries _endDate as a file time so
    /// the expiry survives storage.
    /// </summary>
    public class Mission
    {
        public int slot;
        public MissionGoal goal;
        public MissionScope scope;
        public int goalAmount;
        public int goalProgress;
        public bool started;
        public bool claimed;
        public long endDate;
        public DateTime _endDate;
        public bool isRewardGems;
        public int rewardValue;
        public int acceptValue;

        public Mission(int slot, MissionGoal goal, MissionScope scope, int goalAmount, int goalProgress = 0)
        {
            this.slot = slot;
            this.goal = goal;
            this.scope = scope;
            this.goalAmount = goalAmount;
            this.goalProgress = goalProgress;
            started = false;
            claimed = false;
            acceptValue = Util.WeightedChoice(new float[]{2.0f, 4.0f, 0.5f, 0.25f}, new int []{ 3, 5, 7, 9 });
        }

        /// <summary>
        /// NextEndTime both returns and stores the slot's next chained expiry; every mission is
        /// then saved through the singleton.
        /// </summary>
        public void SetTimer()
        {
            _endDate = NextEndTime(slot);
            Instance().SaveMissions();
        }

        /// <summary>
        /// ProgressMissions ignores missions whose started flag is false; the flag is saved and
        /// restored with the mission.
        /// </summary>
        public void Start()
        {
            if (!started)
            {
                started = true;
            }
        }

        /// <summary>
        /// SetupRun calls this at the start of a run: only match-scoped missions that are not yet
        /// complete lose their progress, so a finished match mission stays finished.
        /// </summary>
        public void Reset()
        {
            if (scope == MissionScope.MATCH && !IsCompleted())
            {
                goalProgress = 0;
            }
        }

        /// <summary>
        /// The reward starts at 30 non-gem units and only GLOBAL missions can change it. For the
        /// listed kill and win goals, an amount equal to the table's maxGlobalGoal gives 3 gems.
        /// Any other global mission gets 1 gem with a one-in-five chance, because Range(0, 5)
        /// returns 0 to 4. Otherwise it keeps 30.
        /// </summary>
        public void SetReward(MissionConstraint[] missionConstraints)
        {
            isRewardGems = false;
            rewardValue = 30;
            if (scope != MissionScope.GLOBAL)
            {
                return;
            }
            switch (goal)
            {
                case MissionGoal.KILLS:
                case MissionGoal.PISTOL_KILLS:
                case MissionGoal.SMG_KILLS:
                case MissionGoal.SHOTGUN_KILLS:
                case MissionGoal.RIFLE_KILLS:
                case MissionGoal.GRENADE_KILLS:
                case MissionGoal.WIN_ONLINE:
                case MissionGoal.WIN_HARD:
                case MissionGoal.WIN_PRO:
                    // Stops at the first table entry with this goal, so only that entry's
                    // maxGlobalGoal is compared.
                    foreach (var constraint in missionConstraints)
                    {
                        if (constraint.goal == goal)
                        {
                            if (goalAmount == constraint.maxGlobalGoal)
                            {
                                isRewardGems = true;
                            }
                            break;
                        }
                    }
                    break;
            }
            if (!isRewardGems)
            {
                if (UnityEngine.Random.Range(0, 5) == 0)
                {
                    isRewardGems = true;
                    rewardValue = 1;
                    return;
                }
            }
            if (isRewardGems)
            {
                rewardValue = 3;
            }
        }

        /// <summary>
        /// Clamps at goalAmount: with goalAmount 5 and progress 4, adding 3 gives 7, which is
        /// stored as 5.
        /// </summary>
        public void Progress(int amount)
        {
            goalProgress += amount;
            if (goalProgress >= goalAmount)
            {
                goalProgress = goalAmount;
            }
        }

        public bool IsCompleted()
        {
            return goalProgress >= goalAmount;
        }

        public bool TimeIsUp()
        {
            // Uses UnbiasedTime, the same clock NextEndTime used to set _endDate.
            return UnbiasedTime.Instance.Now() > _endDate;
        }

        /// <summary>
        /// Returns true only on the first call, so the caller grants the reward once. The claimed
        /// flag is saved at once, so later calls return false, even after a restart.
        /// </summary>
        public bool Claim()
        {
            bool give = !claimed;
            claimed = true;
            Instance().SaveMissions();
            return give;
        }

        /// <summary>
        /// Copies _endDate into endDate before serializing, so the stored JSON holds the current
        /// expiry.
        /// </summary>
        public string Marshal()
        {
            endDate = _endDate.ToFileTime();
            return JsonUtility.ToJson(this);
        }

        /// <summary>
        /// Returns null when JsonUtility yields null; otherwise it rebuilds _endDate from the
        /// stored file time.
        /// </summary>
        public static Mission UnMarshal(string jsonStr)
        {
            Mission mission = JsonUtility.FromJson<Mission>(jsonStr);
            if (mission != null)
            {
                mission._endDate = DateTime.FromFileTime(mission.endDate);
            }
            return mission;
        }

        /// <summary>
        /// Maps the goal to a localizer key and passes the amount as its argument. Goals left out
        /// of the switch keep an empty key, which gives empty text.
        /// </summary>
        public string Stringify(bool current = true)
        {
            string localeCode = "";
            switch (goal)
            {
                case MissionGoal.KILLS:
                    localeCode = "gr_227";
                    break;
                case MissionGoal.PISTOL_KILLS:
                    localeCode = "gr_228";
                    break;
                case MissionGoal.SMG_KILLS:
                    localeCode = "gr_231";
                    break;
                case MissionGoal.SHOTGUN_KILLS:
                    localeCode = "gr_229";
                    break;
                case MissionGoal.RIFLE_KILLS:
                    localeCode = "gr_230";
                    break;
                case MissionGoal.GRENADE_KILLS:
                    localeCode = "gr_232";
                    break;
                case MissionGoal.HEALS:
                    localeCode = "gr_233";
                    break;
                case MissionGoal.WIN_ONLINE:
                    localeCode = "gr_234";
                    break;
                case MissionGoal.WIN_EASY:
                    localeCode = "gr_235";
                    break;
                case MissionGoal.WIN_MEDIUM:
                    localeCode = "gr_236";
                    break;
                case MissionGoal.WIN_HARD:
                    localeCode = "gr_237";
                    break;
                case MissionGoal.WIN_PRO:
                    localeCode = "gr_238";
                    break;
                case MissionGoal.GEAR_SCORE:
                    localeCode = "gr_239";
                    break;
                case MissionGoal.XP:
                    localeCode = "gr_240";
                    break;
                case MissionGoal.EQUIP_RARE:
                    localeCode = "gr_241";
                    break;
                case MissionGoal.EQUIP_PISTOL:
                    localeCode = "gr_228";
                    break;
                case MissionGoal.EQUIP_SMG:
                    localeCode = "gr_242";
                    break;
                case MissionGoal.EQUIP_SHOTGUN:
                    localeCode = "gr_243";
                    break;
                case MissionGoal.EQUIP_RIFLE:
                    localeCode = "gr_244";
                    break;
                case MissionGoal.COINS:
                    localeCode = "gr_245";
                    break;
                case MissionGoal.EQUIP_HEAD:
                    localeCode = "gr_246";
                    break;
                case MissionGoal.EQUIP_FACE:
                    localeCode = "gr_247";
                    break;
                case MissionGoal.EQUIP_CHEST:
                    localeCode = "gr_248";
                    break;
                case MissionGoal.EQUIP_LEGS:
                    localeCode = "gr_249";
                    break;
                case MissionGoal.EQUIP_FEET:
                    localeCode = "gr_250";
                    break;
                case MissionGoal.EQUIP_BACKPACK:
                    localeCode = "gr_251";
                    break;
                case MissionGoal.EQUIP_HEALTH:
                    localeCode = "gr_252";
                    break;
                case MissionGoal.EQUIP_GRENADE:
                    localeCode = "gr_253";
                    break;
                case MissionGoal.OPEN_LOOT:
                    localeCode = "gr_254";
                    break;
                case MissionGoal.PLAY_TUTORIAL:
                    localeCode = "gr_260";
                    break;
            }

            string str = string.Empty;
            if (!String.IsNullOrEmpty(localeCode))
            {
                // In English, counted goals with an amount above 1 use the key with a "p" suffix:
                // 5 kills turns gr_227 into gr_227p.
                if (Localizer.CurrentSystemLanguage() == SystemLanguage.English)
                {
                    switch (goal)
                    {
                        case MissionGoal.KILLS:
                        case MissionGoal.PISTOL_KILLS:
                        case MissionGoal.SMG_KILLS:
                        case MissionGoal.SHOTGUN_KILLS:
                        case MissionGoal.RIFLE_KILLS:
                        case MissionGoal.GRENADE_KILLS:
                        case MissionGoal.HEALS:
                        case MissionGoal.WIN_ONLINE:
                        case MissionGoal.WIN_EASY:
                        case MissionGoal.WIN_MEDIUM:
                        case MissionGoal.WIN_HARD:
                        case MissionGoal.WIN_PRO:
                        case MissionGoal.EQUIP_RARE:
                        case MissionGoal.EQUIP_PISTOL:
                        case MissionGoal.EQUIP_SMG:
                        case MissionGoal.EQUIP_SHOTGUN:
                        case MissionGoal.EQUIP_RIFLE:
                        case MissionGoal.COINS:
                        case MissionGoal.EQUIP_BACKPACK:
                        case MissionGoal.EQUIP_HEALTH:
                        case MissionGoal.EQUIP_GRENADE:
                        case MissionGoal.OPEN_LOOT:
                            if (goalAmount > 1)
                            {
                                localeCode = string.Format("{0}p", localeCode);
                            }
                            break;
                    }
                }
                str = Localizer.String(localeCode, false, goalAmount.ToString());
            }
            // Match-scoped text is nested into the gr_255 string by replacing its _nest_
            // placeholder; if that string is empty, the plain text is returned.
            if (scope == MissionScope.MATCH)
            {
                var matchStr = Localizer.String("gr_255", false, "_nest_");
                if(!String.IsNullOrEmpty(matchStr))
                {
                    str = matchStr.Replace("_nest_", str);
                }
            }

            return str;
        }
    }

    /// <summary>
    /// Sets the shared instance before any Start runs, so Instance() works in other components'
    /// Start; a later instance replaces it.
    /// </summary>
    private void Awake()
    {
        missionsManager = this;
    }

    private void Start()
    {
        DateTime now = UnbiasedTime.Instance.Now();
        // Seeds each slot's chain once: slot 0 at now minus 17 hours, slot 1 minus 11, slot 2
        // minus 5. NextEndTime adds 23 hours, so the first expiries land 6, 12 and 18 hours from
        // now.
        for (int i = 0; i < activeMissions.Length; i++)
        {
            var prefsKey = string.Format("lastMissionEndTime{0}", i);
            if (!PlayerPrefs.HasKey(prefsKey))
            {
                PlayerPrefs.SetString(prefsKey, now.AddHours(-6 * (2 - i) - 5).ToFileTime().ToString());
            }
        }


        // Keeps the manager and its missions alive across scene loads.
        DontDestroyOnLoad(base.gameObject);

        if (PlayerPrefs.HasKey("numCompletedMissions"))
        {
            numCompletedMissions = PlayerPrefs.GetInt("numCompletedMissions");
        }
        else
        {
            numCompletedMissions = 0;
        }

        // Restores each slot from its saved JSON. A slot whose JSON is missing or yields null gets
        // a new random mission that is timed and started at once.
        for (int i = 0; i < activeMissions.Length; i++)
        {
            Mission mission = null;
            if (PlayerPrefs.HasKey("activeMission" + i.ToString()))
            {
                mission = Mission.UnMarshal(PlayerPrefs.GetString("activeMission" + i.ToString()));
            }

            if (mission == null)
            {
                // SetTimer's save cannot write this slot's key yet, because activeMissions[i] is
                // still null. The key first appears at the save after the loop, so RandomMission
                // still sees a first-time slot.
                mission = RandomMission(i, 0);
                mission.SetTimer();
                mission.Start();
            }
            activeMissions[i] = mission;
        }
        // Persists every slot, including new ones, before notifications read their end times.
        SaveMissions();

        // On launch, notifications are rescheduled only after the player has accepted them.
        if (PlayerPrefs.GetInt("notificationsAccepted", 0) == 1)
        {
            DoNotifications();
        }
    }

    public static MissionsManager Instance()
    {
        return missionsManager;
    }

    /// <summary>
    /// Returns null for an out-of-range slot instead of throwing.
    /// </summary>
    public Mission GetActiveMission(int num)
    {
        if (num < 0 || num >= activeMissions.Length)
        {
            return null;
        }
        return activeMissions[num];
    }

    /// <summary>
    /// Saves on pause so progress made since the last save is kept if the app is not resumed.
    /// </summary>
    private void OnApplicationPause(bool pausing)
    {
        if (pausing)
        {
            SaveMissions();
        }
    }

    private void OnApplicationQuit()
    {
        SaveMissions();
    }

    /// <summary>
    /// Puts a new random mission and expiry into the slot. Notifications are rescheduled whenever
    /// the notificationsAccepted key exists, whatever its value.
    /// </summary>
    public Mission ReplaceMission(int slot)
    {
        if (slot < 0 || slot >= activeMissions.Length)
        {
            return null;
        }
        // The old mission still occupies this slot during RandomMission's duplicate check, so its
        // goal is avoided too.
        activeMissions[slot] = RandomMission(slot, 0);
        activeMissions[slot].SetTimer();
        if (PlayerPrefs.HasKey("notificationsAccepted"))
        {
            Instance().DoNotifications();
        }
        SaveMissions();
        return activeMissions[slot];
    }

    /// <summary>
    /// Writes the completion count and each non-null mission under activeMission{i}, skips empty
    /// output, then flushes PlayerPrefs.
    /// </summary>
    public void SaveMissions()
    {
        PlayerPrefs.SetInt("numCompletedMissions", numCompletedMissions);
        for (int i = 0; i < activeMissions.Length; i++)
        {
            if (activeMissions[i] == null)
            {
                continue;
            }
            string marshalled = activeMissions[i].Marshal();
            if (string.IsNullOrEmpty(marshalled))
            {
                continue;
            }
            PlayerPrefs.SetString("activeMission" + i.ToString(), marshalled);
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// A slot with no saved mission gets a fixed first mission. Slot 0 is the tutorial, or one rare
    /// equip once the tutorial is done; slot 1 is opening one loot; slot 2 is 3 kills for 1 gem.
    /// These skip SetReward and the duplicate check.
    /// </summary>
    public Mission RandomMission(int slot, int recursion)
    {
        Mission mission;
        if (slot == 0 && !PlayerPrefs.HasKey("activeMission" + slot.ToString()))
        {
            if (!GameController.HasDoneTutorial())
            {
                mission = new Mission(slot, MissionGoal.PLAY_TUTORIAL, MissionScope.GLOBAL, 1);
            }
            else
            {
                mission = new Mission(slot, MissionGoal.EQUIP_RARE, MissionScope.GLOBAL, 1);
            }
            mission.isRewardGems = false;
            mission.rewardValue = 30;
            mission.goalAmount = 1;
            return mission;
        }
        if (slot == 1 && !PlayerPrefs.HasKey("activeMission" + slot.ToString()))
        {
            mission = new Mission(slot, MissionGoal.OPEN_LOOT, MissionScope.GLOBAL, 1);
            mission.isRewardGems = false;
            mission.rewardValue = 30;
            mission.goalAmount = 1;
            return mission;
        }
        if (slot == 2 && !PlayerPrefs.HasKey("activeMission" + slot.ToString()))
        {
            mission = new Mission(slot, MissionGoal.KILLS, MissionScope.GLOBAL, 1);
            mission.isRewardGems = true;
            mission.rewardValue = 1;
            mission.goalAmount = 3;
            return mission;
        }

        // Weighted pick over the filtered table: roll runs from 0 to the total weight minus 1, and
        // the first entry whose running total exceeds it wins. With weights 2, 1, 3, a roll of 2
        // passes the first entry (total 2) and picks the second (total 3).
        int totalWeight = 0;

        List<MissionConstraint> filteredConstraints = new List<MissionConstraint>();
        foreach (var constraint in missionConstraints)
        {
            if (constraint.goal == MissionGoal.WIN_HARD && TrophiesManager.trophyUnlocked < 1)
            {
                continue;
            }

            if (constraint.goal == MissionGoal.WIN_PRO && TrophiesManager.trophyUnlocked < 4)
            {
                continue;
            }

            filteredConstraints.Add(constraint);
        }
        foreach (var constraint in filteredConstraints)
        {
            totalWeight += constraint.weight;
        }

        int roll = UnityEngine.Random.Range(0, totalWeight);

        totalWeight = 0;
        // Preset to the last entry so a choice exists even if the loop never breaks.
        var chosen = filteredConstraints[filteredConstraints.Count - 1];
        foreach (var constraint in filteredConstraints)
        {
            totalWeight += constraint.weight;
            if (roll < totalWeight)
            {
                chosen = constraint;
                break;
            }
        }

        // Global-only entries get scope 0; others get 0 or 1 with equal odds, since Range(0, 2)
        // returns 0 or 1.
        int scopeInt;
        if (chosen.globalScopeOnly)
        {
            scopeInt = 0;
        }
        else
        {
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                scopeInt = 0;
            }
            else
            {
                scopeInt = 1;
            }
        }

        // Integer Range excludes its upper bound, so the +1 makes the table maximum reachable; the
        // limits are the global or per-run ones, depending on scope.
        mission = new Mission(slot, chosen.goal, (MissionScope)scopeInt, UnityEngine.Random.Range(((MissionScope)scopeInt == MissionScope.GLOBAL) ? chosen.minGlobalGoal : chosen.minRunGoal, ((MissionScope)scopeInt == MissionScope.GLOBAL) ? chosen.maxGlobalGoal + 1 : chosen.maxRunGoal + 1));

		// A single-unit goal is always made GLOBAL.
		if (mission.goalAmount == 1)
		{
			mission.scope = MissionScope.GLOBAL;
		}
        // Rerolls while the goal matches any active mission, up to 10 times; after that, a
        // duplicate goal is kept.
        if (recursion < 10)
        {
            foreach (var other in activeMissions)
            {
                if (other == null)
                {
                    continue;
                }
                if (other.goal == mission.goal)
                {
                    return RandomMission(slot, recursion + 1);
                }
            }
        }
        // The reward depends on the final goal and amount, so it is set only after rerolling ends.
        mission.SetReward(this.missionConstraints);
        return mission;
    }

    /// <summary>
    /// Clears unfinished match progress and per-run equip and hit tracking; every slot must be
    /// filled, since Reset is called on each.
    /// </summary>
    public void SetupRun()
    {
        foreach (Mission mission in activeMissions)
        {
            mission.Reset();
        }
        ResetTracking();
    }

    /// <summary>
    /// Ignores zero or negative amounts, and ignores everything except PLAY_TUTORIAL during a
    /// tutorial match. Progress stays in memory until the next save.
    /// </summary>
    public void ProgressMissions(MissionGoal goalType, int amount = 1)
    {
        if (amount <= 0)
        {
            return;
        }
        if (MatchManager.Instance() != null && MatchManager.isInTutorial && goalType != MissionGoal.PLAY_TUTORIAL)
        {
            return;
        }
        List<Mission> progressedMissions = new List<Mission>();      
        foreach (Mission mission in activeMissions)
        {
            if (!mission.started)
            {
                continue;
            }
            if (mission.goal != goalType)
            {
                continue;
            }
            if (mission.IsCompleted())
            {
                continue;
            }
            mission.Progress(amount);
            progressedMissions.Add(mission);
            // Completed missions are skipped above, so each completion raises numCompletedMissions
            // only once.
            if (mission.IsCompleted())
            {
                numCompletedMissions++;
            }
        }
    }

    /// <summary>
    /// Starts from the slot's stored expiry, or from now plus 6 hours times (slot + 1) if none
    /// parses. It steps forward 23 hours until the time is after now: a stored end 50 hours ago
    /// becomes 27 ago, then 4 ago, then 19 ahead.
    /// </summary>
    private static DateTime NextEndTime(int slot)
    {
        DateTime now = UnbiasedTime.Instance.Now();
        DateTime end = now.AddHours(6 * (slot + 1));
        var prefsKey = string.Format("lastMissionEndTime{0}", slot);
        if (PlayerPrefs.HasKey(prefsKey))
        {
            long fileTime;
            if (long.TryParse(PlayerPrefs.GetString(prefsKey), out fileTime))
            {
                end = DateTime.FromFileTime(fileTime);
            }
        }
        var newEnd = end.AddHours(23);
        var updated = UnbiasedTime.Instance.Now();
        while (newEnd <= updated)
        { 
            newEnd = newEnd.AddHours(23);
        }
        // Storing the result extends the same chain, so the next call moves this slot's expiry on
        // by 23 hours.
        PlayerPrefs.SetString(prefsKey, newEnd.ToFileTime().ToString());
        return newEnd;
    }

    /// <summary>
    /// SetupRun calls this at the start of each run to drop per-run records.
    /// </summary>
    public void ResetTracking()
    {
        equippedIds.Clear();
        hitPlayers.Clear();
    }

    /// <summary>
    /// Counts each item id once per run; a rare item also advances EQUIP_RARE before its own type
    /// goal.
    /// </summary>
    public void EquippedItem(MissionGoal type, Rarity rarity, int id)
    {
        if (equippedIds.Contains(id))
        {
            return;
        }
        equippedIds.Add(id);
        if (rarity == Rarity.RARE)
        {
            ProgressMissions(MissionGoal.EQUIP_RARE, 1);
        }
        ProgressMissions(type, 1);
    }

    /// <summary>
    /// A null player is ignored, and a later hit on the same target overwrites the stored goal.
    /// </summary>
    public void HitPlayer(PhotonPlayer player, int aiPhotonViewId, MissionGoal type)
    {
        if (player == null)
        {
            return;
        }
        var key = string.Format("{0}:{1}", player.UserId, aiPhotonViewId);
        hitPlayers[key] = type;
    }

    /// <summary>
    /// Only targets with a recorded hit count, crediting the stored weapon goal plus general KILLS;
    /// the hit entry stays until ResetTracking.
    /// </summary>
    public void KilledPlayer(PhotonPlayer player, int aiPhotonViewId)
    {
        if (player == null)
        {
            return;
        }
        var key = string.Format("{0}:{1}", player.UserId, aiPhotonViewId);
        if (hitPlayers.TryGetValue(key, out MissionGoal goal))
        {
            ProgressMissions(goal, 1);
            ProgressMissions(MissionGoal.KILLS, 1);
        }
    }

    public void PromptNotifications()
    {
        notificationPrompt.SetActive(true);
    }

    /// <summary>
    /// Storing the flag lets Start reschedule notifications on later launches.
    /// </summary>
    public void AcceptNotifications()
    {
        PlayerPrefs.SetInt("notificationsAccepted", 1);
        DoNotifications();
    }

    /// <summary>
    /// Registers, clears every pending notification, adds return notifications, then schedules one
    /// alert for the soonest mission expiry still in the future.
    /// </summary>
    public void DoNotifications()
    {
        Notifications.RegisterForNotifications();
        Notifications.CancelAllNotifications();
        Notifications.SetUpReturnNotifications();

        if (activeMissions != null)
        {
            DateTime now = UnbiasedTime.Instance.Now();
            // now marks "none found" until a future end replaces it. For example, ends 6 and 12
            // hours ahead give an alert in 360 minutes; the int cast drops fractional minutes.
            DateTime soonest = now;

            foreach (Mission mission in activeMissions)
            {
                if (mission._endDate > now)
                {
                    if (soonest == now || mission._endDate < soonest)
                    {
                        soonest = mission._endDate;
                    }
                }
            }
            if (soonest != now)
            {
                Notifications.SetLocalNotification("You have a new mission available!", (int)((soonest.Subtract(now)).TotalMinutes), true);
            }
        }
    }
}
