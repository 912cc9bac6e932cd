/*
 * Provides a singleton login authority nested in an otherwise empty class. Its state is
 * keyChainAccountID: GetAccessToken returns it, StartLogin reports success when it is set, and
 * Logout clears it. Login and logout run their work as queued Unity main-thread actions, and
 * refresh simply reruns login.
 */
using Mk.Common;
using Mk.Common.Server;
using UnityEngine;

public class GveApple
{
	private const bool Verbose = true;
	private const bool AutoLogin = true;  // Auto connect.

	private static readonly MkLog log = new MkLog(typeof(GveApple));

	public GveApple() {}

	public class MkApple : MkLoginAuthority
	{
		private const string KeyChainApplicationKey = "com.warlordstrike.warlordstrike";

		// Make sure the received identity token is long enough.
		// Undersized strings just aren't as interesting, and trigger errors.
		private const int MinKeyChainAccountIDLength = 16;

		private string keyChainAccountID;

		public static readonly MkApple Singleton = new MkApple();

		private MkApple() {}

		public override void Init(bool isActive)
		{
			try
			{
				// The finally block signals init done even if the check throws, so callers waiting
				// on init are not left hanging.
				CheckSigninWithKeyChain(true);
			}
			finally
			{
				OnInitDone();
			}
		}

		public override string GetAuthority()
		{
			// This fixed prefix identifies the authority.
			return "A:";
		}

		public override string GetAccessToken()
		{
			return keyChainAccountID;
		}

		public override void StartLogin(MkLogin.MkLoginOnResult onResult)
		{
			log.Debug("MkApple.StartLogin");
			GveGameController.QueueUnityMainThreadActionStatic(
				new MkLogin.MkUnityQueuedAction(() =>
			{
				try
				{
					CheckSigninWithKeyChain(true);
				}
				finally
				{
					// The callback runs even when the check throws, and it reports true only if an
					// account id is present.
					onResult(keyChainAccountID != null);
				}
			}));
		}

		private void CheckSigninWithKeyChain(bool enableNewSignIn)
		{
			log.Error("CSWKC bad platform ", Application.platform);
		}

		public override void Logout(MkLogin.MkLoginOnDone onDone)
		{
			log.Debug("MkApple.Logout");
			GveGameController.QueueUnityMainThreadActionStatic(
				new MkLogin.MkUnityQueuedAction(() =>
			{
				// After this, GetAccessToken returns null until a later sign-in sets the id again.
				keyChainAccountID = null;
				onDone();
			}));
		}

		public override void RefreshAccessToken(MkLogin.MkLoginOnResult onResult)
		{
			log.Error("MkApple.RefreshAccessToken??");
			// Good enough.
			StartLogin(onResult);
		}
	}

	public static void DbgDeleteICloudKeyChainAuthorizationToken()
	{
	}
}
