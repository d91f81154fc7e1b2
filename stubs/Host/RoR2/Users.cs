// Stand-in for the game's RoR2 users (not the real library): local users, network users, profiles and loadouts.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    // Which variant of each skill slot and which skin the player picked, per body.
    public class Loadout
    {
        public class BodyLoadoutManager
        {
            private readonly Dictionary<BodyIndex, uint[]> skillVariants = new Dictionary<BodyIndex, uint[]>();
            private readonly Dictionary<BodyIndex, uint> skins = new Dictionary<BodyIndex, uint>();

            public uint GetSkillVariant(BodyIndex bodyIndex, int skillSlot)
            {
                return skillVariants.TryGetValue(bodyIndex, out uint[] variants) && skillSlot >= 0 && skillSlot < variants.Length ? variants[skillSlot] : 0u;
            }

            public void SetSkillVariant(BodyIndex bodyIndex, int skillSlot, uint skillVariant)
            {
                if (skillSlot < 0) return;
                if (!skillVariants.TryGetValue(bodyIndex, out uint[] variants)) variants = Array.Empty<uint>();
                if (variants.Length <= skillSlot) Array.Resize(ref variants, skillSlot + 1);
                variants[skillSlot] = skillVariant;
                skillVariants[bodyIndex] = variants;
            }

            public uint GetSkinIndex(BodyIndex bodyIndex)
            {
                return skins.TryGetValue(bodyIndex, out uint skin) ? skin : 0u;
            }

            public void SetSkinIndex(BodyIndex bodyIndex, uint skinIndex)
            {
                skins[bodyIndex] = skinIndex;
            }

            public void Copy(BodyLoadoutManager dest)
            {
                dest.skillVariants.Clear();
                foreach (KeyValuePair<BodyIndex, uint[]> pair in skillVariants) dest.skillVariants[pair.Key] = (uint[])pair.Value.Clone();
                dest.skins.Clear();
                foreach (KeyValuePair<BodyIndex, uint> pair in skins) dest.skins[pair.Key] = pair.Value;
            }
        }

        public readonly BodyLoadoutManager bodyLoadoutManager = new BodyLoadoutManager();

        public void Copy(Loadout dest)
        {
            bodyLoadoutManager.Copy(dest.bodyLoadoutManager);
        }
    }

    public class UserProfile
    {
        public static event Action<UserProfile> onLoadoutChangedGlobal;

        public string name = "Player";
        public readonly Loadout loadout = new Loadout();
        public readonly List<string> achievements = new List<string>();
        public readonly List<UnlockableDef> unlockables = new List<UnlockableDef>();

        public void CopyLoadout(Loadout dest)
        {
            loadout.Copy(dest);
        }

        public void SetLoadout(Loadout newLoadout)
        {
            newLoadout.Copy(loadout);
            onLoadoutChangedGlobal?.Invoke(this);
        }
    }

    public class NetworkLoadout : MonoBehaviour
    {
        public readonly Loadout loadout = new Loadout();

        public void CopyLoadout(Loadout dest)
        {
            loadout.Copy(dest);
        }
    }

    public class NetworkUser : NetworkBehaviour
    {
        private static readonly List<NetworkUser> instancesList = new List<NetworkUser>();
        public static readonly ReadOnlyCollection<NetworkUser> readOnlyInstancesList = instancesList.AsReadOnly();

        // The network users of this machine's local users.
        public static ReadOnlyCollection<NetworkUser> readOnlyLocalPlayersList => instancesList.Where(u => u.localUser != null).ToList().AsReadOnly();

        public static event Action<NetworkUser> onLoadoutChangedGlobal;

        public LocalUser localUser;
        public CharacterMaster master;
        public BodyIndex bodyIndexPreference = BodyIndex.None;

        public NetworkLoadout networkLoadout => GetComponent<NetworkLoadout>();

        public CharacterBody GetCurrentBody()
        {
            return master != null ? master.GetBody() : null;
        }

        private void OnEnable()
        {
            instancesList.Add(this);
        }

        private void OnDisable()
        {
            instancesList.Remove(this);
        }

        // Copies the local user's profile loadout to the networked one and tells the listeners.
        public void PullLoadoutFromProfile()
        {
            NetworkLoadout target = networkLoadout;
            if (localUser == null || target == null) return;
            localUser.userProfile.CopyLoadout(target.loadout);
            onLoadoutChangedGlobal?.Invoke(this);
        }
    }

    public class LocalUser
    {
        public UserProfile userProfile = new UserProfile();
        public NetworkUser currentNetworkUser;
        public CameraRigController cameraRigController;
        public Rewired.Player inputPlayer = new Rewired.Player();

        public CharacterBody cachedBody => currentNetworkUser != null ? currentNetworkUser.GetCurrentBody() : null;
    }

    public static class LocalUserManager
    {
        private static readonly List<LocalUser> localUsers = new List<LocalUser>();
        public static readonly ReadOnlyCollection<LocalUser> readOnlyLocalUsersList = localUsers.AsReadOnly();

        public static LocalUser GetFirstLocalUser()
        {
            return localUsers.Count > 0 ? localUsers[0] : null;
        }

        public static LocalUser AddUser(UserProfile profile)
        {
            LocalUser user = new LocalUser { userProfile = profile ?? new UserProfile() };
            localUsers.Add(user);
            UserAchievementManager.AddUser(user);
            return user;
        }
    }
}
