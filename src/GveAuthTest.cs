/*
 * Simulates a login authority with a delay. Init, login, logout and refresh each start a new
 * thread, sleep FakeLatency milliseconds, then signal completion or success. As a result,
 * callbacks arrive on background threads and not on the Unity main thread. The authority and token
 * are null, and GetEmail throws.
 */
using System.Threading;
using Mk.Common;
using Mk.Common.Server;
using UnityEngine;
using System;

public class GveAuthTest : MkLoginAuthority
{
	// Enable test authority for debug.
	public const bool EnableTestAuthority = false;
	private const bool AutoLogin = true;  // Auto connect.

	// To catch login confirm and spinners.
	private const int FakeLatency = 2000;

	/// <summary>
	/// The private constructor leaves this field as the only instance.
	/// </summary>
	public static readonly GveAuthTest Singleton = new GveAuthTest();

	private static readonly MkLog log = new MkLog(typeof(GveAuthTest));

	private GveAuthTest() : base()
	{
	}

	public override void Init(bool isActive)
	{
		new Thread(new ThreadStart(() =>
		{
			// This blocks only the new thread, for 2000 ms.
			Thread.Sleep(FakeLatency);
			OnInitDone();
		})).Start();
	}

	public override string GetAuthority()
	{
		return null;
	}

	public override string GetAccessToken()
	{
		return null;
	}

	public override void StartLogin(MkLogin.MkLoginOnResult onResult)
	{
		new Thread(new ThreadStart(() =>
		{
			Thread.Sleep(FakeLatency);
			// Login always succeeds, with no credentials checked.
			onResult.Invoke(true);
		})).Start();
	}

	public override void Logout(MkLogin.MkLoginOnDone onDone)
	{
		new Thread(new ThreadStart(() =>
		{
			Thread.Sleep(FakeLatency);
			onDone.Invoke();
		})).Start();
	}

	public override void RefreshAccessToken(MkLogin.MkLoginOnResult onResult)
	{
		new Thread(new ThreadStart(() =>
		{
			Thread.Sleep(FakeLatency);
			onResult(true);
		})).Start();
	}

	public override string GetEmail()
	{
		// This throws on every call.
		throw new System.InvalidOperationException("Test only");
	}
}
