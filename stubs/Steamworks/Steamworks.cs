// Stands in for Steamworks.NET and its SteamManager sample class: a signed-in user of a sign-in/achievement
// service, with achievements kept in memory for the run and callbacks answered at once.
using System.Collections.Generic;

public class SteamManager
{
    public static bool Initialized { get; } = true;
}

namespace Steamworks
{
    public enum EResult { k_EResultOK = 1, k_EResultFail = 2 }

    public struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint id) { m_AppId = id; }
    }

    public struct CGameID
    {
        readonly ulong m_GameID;
        public CGameID(AppId_t app) { m_GameID = app.m_AppId; }
        public static explicit operator ulong(CGameID id) => id.m_GameID;
    }

    public struct UserStatsReceived_t { public ulong m_nGameID; public EResult m_eResult; }
    public struct UserStatsStored_t { public ulong m_nGameID; public EResult m_eResult; }

    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);
        static readonly List<DispatchDelegate> handlers = new List<DispatchDelegate>();
        public static Callback<T> Create(DispatchDelegate func)
        {
            handlers.Add(func);
            return new Callback<T>();
        }
        internal static void Dispatch(T param)
        {
            foreach (DispatchDelegate h in handlers.ToArray()) h(param);
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID() => new AppId_t(480);
    }

    public static class SteamUserStats
    {
        static readonly Dictionary<string, bool> achievements = new Dictionary<string, bool>();
        static ulong GameID => (ulong)new CGameID(SteamUtils.GetAppID());

        public static bool RequestCurrentStats()
        {
            // The received callback runs at once, inside this call, whereas Steamworks.NET
            // delivers it later from SteamAPI.RunCallbacks.
            Callback<UserStatsReceived_t>.Dispatch(new UserStatsReceived_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK });
            return true;
        }
        public static bool GetAchievement(string name, out bool achieved)
        {
            // Gives true even for a name never set, with achieved false, whereas Steamworks
            // returns false for an achievement it doesn't know.
            achieved = achievements.TryGetValue(name, out bool a) && a;
            return true;
        }
        public static bool SetAchievement(string name) { achievements[name] = true; return true; }
        public static bool ClearAchievement(string name) { achievements[name] = false; return true; }
        public static bool StoreStats()
        {
            Callback<UserStatsStored_t>.Dispatch(new UserStatsStored_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK });
            return true;
        }
    }
}
