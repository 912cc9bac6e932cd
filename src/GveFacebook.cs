/*
 * Adapts the Facebook Unity SDK to the game's login-authority interface. The nested singleton
 * MkFacebook initializes the SDK, starts a read-permission login, logs out, and checks the session
 * again by querying the Graph "me" endpoint. Login, logout and refresh are queued onto the Unity
 * main thread through GveGameController. Each login and refresh callback is reduced to a bool by
 * IsResultSuccess before it reaches the caller. Static helpers on the outer class read profile
 * fields from "me" and turn an SDK result into a one-line status string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Mk.Common;
using Mk.Common.Server;

public class GveFacebook
{
    private const bool Verbose = true;

    private static readonly MkLog log = new MkLog(typeof(GveFacebook));

    public class MkFacebook : MkLoginAuthority
    {
    	/// <summary>
    	/// AsReadOnly stops the shared static permission list from being changed through the
    	/// exposed IEnumerable.
    	/// </summary>
    	private static readonly IEnumerable<string> loginScope = new List<string>() { "public_profile", "email", "user_friends" }.AsReadOnly();

    	/// <summary>
    	/// This is the only instance, because the constructor is private.
    	/// </summary>
    	public static readonly MkFacebook Singleton = new MkFacebook();

    	private MkFacebook() // must use Singleton
    	{ }

    	public override void Init(bool isActive)
    	{
    		GveFacebook.log.Debug("MkFacebook.Init calling FB.Init");
    		// The SDK calls OnInitDone when initialization completes, and OnFbHideUnity when it
    		// hides or shows the game.
    		Facebook.Unity.FB.Init(this.OnInitDone, OnFbHideUnity);
    	}

    	public override string GetAuthority()
    	{
    		return "F:";
    	}

    	public override string GetAccessToken()
    	{
    		// When there is no session, this returns null without reading CurrentAccessToken.
    		return Facebook.Unity.FB.IsLoggedIn ? Facebook.Unity.AccessToken.CurrentAccessToken.TokenString : null;
    	}

    	public override void StartLogin(MkLogin.MkLoginOnResult onResult)
    	{
    		GveFacebook.log.Debug("MkFacebook.StartLogin");

    		// The login runs from the main-thread queue, and onResult is invoked only from the
    		// SDK's login callback.
    		GveGameController.QueueUnityMainThreadActionStatic(() => 
    		{
    			Facebook.Unity.FB.LogInWithReadPermissions(loginScope, (Facebook.Unity.ILoginResult result) => 
    			{
    				onResult(this.IsResultSuccess(result));
    			});
    		});
    	}

    	public override void Logout(MkLogin.MkLoginOnDone onDone)
    	{
    		GveFacebook.log.Debug("MkFacebook.Logout");

    		GveGameController.QueueUnityMainThreadActionStatic(() => 
    		{
    			Facebook.Unity.FB.LogOut();
    			// onDone runs in the same queued action right after LogOut, so the SDK is already
    			// logged out when the caller is notified.
    			onDone();
    		});
    	}

    	public override void RefreshAccessToken(MkLogin.MkLoginOnResult onResult)
    	{
    		log.Debug("MkFacebook.RefreshAccessToken IsLoggedIn ", Facebook.Unity.FB.IsLoggedIn);

    		GveGameController.QueueUnityMainThreadActionStatic(() => 
    		{
		        string apiQuery = "me";
		        // No new token is requested here; a successful "me" request while still logged in
		        // counts as a successful refresh.
		        Facebook.Unity.FB.API(
		        	apiQuery, 
		        	Facebook.Unity.HttpMethod.GET,
			        (Facebook.Unity.IGraphResult result) => 
			        {
		        		onResult(this.IsResultSuccess(result));
		        	});
    		});
    	}

    	private void OnFbHideUnity(bool isGameShown)
    	{
    		log.Error("xxx OnFbHideUnity ", isGameShown);
    	}

    	/// <summary>
    	/// Any exception raised while reading the result counts as failure, so callers always get a
    	/// bool.
    	/// </summary>
    	private bool IsResultSuccess(Facebook.Unity.IResult result)
    	{
    		try
			{
				if (!String.IsNullOrEmpty(result.Error))
				{
					GveFacebook.log.Info("MkFacebook.IsResultSuccess Error: ", result.Error);
					return false;
				}
				if (result.Cancelled)
				{
					GveFacebook.log.Info("MkFacebook.IsResultSuccess Cancelled: ", result.RawResult, "; ", result.Error);
					return false;
				}
				// A result with no error that was not cancelled still fails if the SDK has no
				// active session.
				if (!Facebook.Unity.FB.IsLoggedIn)
				{
					GveFacebook.log.Info("MkFacebook.IsResultSuccess user not logged in ", result.RawResult, "; ", result.Error);
					return false;
				}
			}
			catch (Exception e)
			{
				GveFacebook.log.Error("MF.IRS threw ", e);
				return false;
			}

			GveFacebook.log.Info("MkFacebook.IsResultSuccess success: ", result.RawResult);
			return true;
    	}
    } // class MkFacebook

    private static Facebook.Unity.FacebookDelegate<Facebook.Unity.IGraphResult> un;

    private static void FbGetMyInfo()
    {
        string queryString = "me";

        Facebook.Unity.FB.API(queryString, Facebook.Unity.HttpMethod.GET,
        (Facebook.Unity.IGraphResult graphResult) =>
        {
            // If there is no parsed dictionary, no fields are read.
            IDictionary<string, object> pars = graphResult.ResultDictionary;
            if (pars != null) 
            {
                try
                {
                	// A missing key yields null, and a value that is not a string throws an
                	// InvalidCastException, which is caught below.
                	string id = pars.ContainsKey("id") ? (string)pars["id"] : null;
                	string firstName = pars.ContainsKey("first_name") ? (string)pars["first_name"] : null;

    				string email = pars.ContainsKey("email") ? (string)pars["email"] : null;
    				long epochMs = MkUtil.ToEpochMs(Facebook.Unity.AccessToken.CurrentAccessToken.ExpirationTime);

    				log.Error("xxx FbGetMyInfo id ", id, " email ", email, " name ", firstName);
    			}
                catch (Exception e)
                {
                	log.Error("FbGetMyInfo failed to get param", e);
                }
            }

		});
	}

    private static string FbResultToString(Facebook.Unity.IResult result)
    {
        // Checks run in order: error, then cancelled, then dictionary. For example, Error "x" with
        // Cancelled true gives "Error: x".
        if (!String.IsNullOrEmpty(result.Error))
        {
            return "Error: " + result.Error;
        }
        if (result.Cancelled)
        {
            return "Cancelled: " + result.RawResult;
        }
        if (result.ResultDictionary != null)
        {
            return "Success: " + MkUtil.Join(result.ResultDictionary, ", ", true);
        }
        // A success with no dictionary falls back to the raw response text.
        return "Success: no dictionary, raw " + result.RawResult;
    }

} // GveFacebook
