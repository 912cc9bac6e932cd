// Stands in for Unity's social API (UnityEngine.Social, UnityEngine.SocialPlatforms): the active
// platform and its local user, as a sign-in SDK (here GooglePlayGames) makes them.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms {
    public interface ILocalUser {
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform {
        ILocalUser localUser { get; }
    }
}

namespace UnityEngine {
    public static class Social {
        /** The platform a sign-in SDK has activated; none until then. */
        public static ISocialPlatform Active { get; set; }

        public static ILocalUser localUser {
            get { return Active.localUser; }
        }
    }
}
