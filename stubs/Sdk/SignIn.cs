// Stands in for the accounts of the sign-in SDKs (Facebook, Google Play Games): the account is the
// one named by the environment variable USER, and its token is made from that name.
using System;

namespace Sdk {
    internal static class SignIn {
        /** The account id of this machine's user, or null when USER is not set. */
        public static string User {
            get {
                string user = Environment.GetEnvironmentVariable("USER");
                return string.IsNullOrEmpty(user) ? null : user;
            }
        }

        /** The token an authority gives the account: the same account always gets the same token. */
        public static string Token(string authority, string user) {
            return authority + "." + user;
        }
    }
}
