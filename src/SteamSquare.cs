using System;
using UnityEngine;
using Steamworks;
using System.IO;

public class SteamSquare {
    static CGameID m_GameID;
    static bool requestedStats;
    static bool statsValid;
    static bool dirty;
    static float storeCooldown;

    // callback objects, remember in case we get GC'd
    static Callback<UserStatsReceived_t> m_UserStatsReceived;
    static Callback<UserStatsStored_t> m_UserStatsStored;

    public static void Init() {
        // In the demo the callbacks are never created, so no stats arrive.
        if( World.Demo ) {
            return;
        }

        m_GameID = new CGameID(SteamUtils.GetAppID());
        m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
    }

    static void OnUserStatsReceived(UserStatsReceived_t pCallback) {
        if (!SteamManager.Initialized)
            return;

        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)m_GameID != pCallback.m_nGameID)
            return;

        if (EResult.k_EResultOK == pCallback.m_eResult) {
            bool ret;
            foreach (string achname in Achievements.achNames) {
                if(SteamUserStats.GetAchievement(achname, out ret)) {
                    if (ret) {
                        Achievements.Ach ach = Achievements.achs[achname];
                        ach.achieved = true;
                        // Achievements Steam already has are marked steamSet so Update does not
                        // set them again.
                        ach.steamSet = true;
                    }
                } else {
                    Debug.LogWarning("GetAchievement failed for name " + achname);
                }
            }
            // Only an OK result sets statsValid, and Update pushes nothing to Steam until then.
            statsValid = true;

            Debug.Log("OnUserStatsRecieved finished successfully");
        } else {
            Debug.LogWarning("OnUserStatsReceived non-ok result: " + pCallback.m_eResult.ToString());
            requestedStats = false; // ask again on the next update
        }
    }

    static void OnUserStatsStored(UserStatsStored_t pCallback) {
        if (!SteamManager.Initialized)
            return;

        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)m_GameID != pCallback.m_nGameID)
            return;

        if (EResult.k_EResultOK != pCallback.m_eResult) {
            // was unsuccessful, tell the things to mark as `needs to be saved again`
            dirty = true;
            Debug.LogWarning("OnUserStatsStored non-ok result: " + pCallback.m_eResult.ToString());
        }
    }

    public static void Update() {
        if( World.Demo ) {
            return;
        }
        if (!SteamManager.Initialized)
            return;

        // get/request current stats
        if (!requestedStats) {
            // A false return means the request was not sent, so requestedStats stays false and the
            // request is retried on the next Update.
            requestedStats = SteamUserStats.RequestCurrentStats();
        }

        // wait for stats to come back before storing anything or setting our local achievements
        if (!statsValid)
            return;

        // change set achievements
        foreach (string achname in Achievements.achNames) {
            Achievements.Ach ach = Achievements.achs[achname];
            if (ach.achieved && !ach.steamSet) {
                if (SteamUserStats.SetAchievement(achname)) {
                    ach.steamSet = true;
                    // Set only after SetAchievement succeeds. A failed achievement stays unset and
                    // is tried again each Update.
                    dirty = true;
                } else {
                    Debug.LogWarning("SetAchievement failed for name " + achname);
                }
            }
        }

        // store all changes if any
        storeCooldown -= Time.deltaTime;
        // storeCooldown starts at 0, so the first store can run at once. A failed store leaves
        // dirty true and waits 120 seconds; a successful one waits 5.
        if (storeCooldown <= 0f && dirty) {
            if (SteamUserStats.StoreStats()) {
                dirty = false;
                storeCooldown = 5f; // restrain store calls to no more than once per 5 sec
            } else {
                storeCooldown = 120f; // retry in 2 minutes if this one failed
            }
        }
    }

    public static void ClearAllAchievements() {
        if( World.Demo ) {
            return;
        }
        if (!SteamManager.Initialized)
            return;

        // clear it in Steam, mark as dirty so it is stored in Steam again
        foreach (string achname in Achievements.achNames) {
            if (!SteamUserStats.ClearAchievement(achname)) {
                Debug.LogWarning("ClearAchievement failed for name " + achname);
            }
        }
        // also clear local achievements, just to make sure
        Achievements.ClearAll();
        // Forces a store so the cleared state reaches Steam on a later Update.
        dirty = true;
    }
}
