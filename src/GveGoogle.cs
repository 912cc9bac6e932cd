/*
 * Signs in to Google Play Games and keeps a server auth code that the login layer reads back as
 * the access token. Init must run first: it activates the platform, stores it in gPlay, runs a
 * silent sign-in and then reports init done. Init, StartLogin and RefreshAccessToken each sign in
 * and then pass the result to GetAndCacheServerAuthCode. That method writes cachedAccessToken and
 * answers the caller's callback. Logout signs out and clears the same cache.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Mk.Common;
using Mk.Common.Server;
using Photon;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Json = Mk.Common.Json;

// http://stackoverflow.com/questions/21332921/unity3d-google-play-game-services-authentication-fails-on-techtools-nexus7-but

public class GveGoogle {
  
  /// <summary>
  /// Shared by the outer class and the nested MkGoogle, whose log calls resolve to this field.
  /// </summary>
  static readonly MkLog log = new MkLog( typeof( GveGoogle ) );
  const bool Verbose = true;
  
  const bool UseServerAuthCode = true;
  const bool RequireGPlusScopeForEmail = false;
  
  const bool DelayBeforeGetAccessToken = true;
  const bool DoubleCallGetAccessToken = true;
  const int  DelayGATMs = 4000;
  const bool DbgTestGetServerAuthCode = false;

  /// <summary>
  /// One instance, reached through Singleton; the private constructor stops others from being made.
  /// </summary>
  public class MkGoogle : MkLoginAuthority {
		public static readonly MkGoogle Singleton = new MkGoogle();
    const bool CacheAccessToken = true;
    
    GooglePlayGames.PlayGamesPlatform gPlay;
    /// <summary>
    /// Holds the server auth code, not an OAuth access token. It is set only on Success or
    /// SuccessCached and set to null on every failure path and on Logout.
    /// </summary>
    string cachedAccessToken;
    string cachedEmail;
    
    MkGoogle() {
    }
    
		/// <summary>
		/// Init builds a default client configuration, installs it and activates the platform
		/// before any other member touches gPlay. Logout and RefreshAccessToken dereference gPlay,
		/// so calling them before Init throws.
		/// </summary>
		public override void Init( bool isActive ) {
      
      log.Debug( "MkGoogle.Init calling PlayGamesPlatform.Activate" );
      
      PlayGamesClientConfiguration.Builder b = new PlayGamesClientConfiguration.Builder();
      var config = b.Build();
      PlayGamesPlatform.InitializeInstance( config );

      // recommended for debugging:
      PlayGamesPlatform.DebugLogEnabled = true;
      // Activate the Google Play Games platform
      PlayGamesPlatform.Activate();

      // The cast below depends on Activate having made Play Games the active social platform;
      // otherwise initialisation stops here with an exception.
      if (! (Social.Active is PlayGamesPlatform))
        throw new InvalidOperationException( "Social.Active is not PlayGamesPlatform" );
      gPlay = (PlayGamesPlatform) Social.Active;

      log.Debug( "MkGoogle.Init starting silent Authenticate" );
      
      // The silent sign-in shows no UI. OnInitDone runs after the auth-code step has finished,
      // whether the sign-in or the code fetch succeeded or failed.
      gPlay.Authenticate( success => {
        log.Info( "MkGoogle.Init UseServerAuthCode silent Authenticate done, success ", success );
        GetAndCacheServerAuthCode( success, authCodeSuccess => base.OnInitDone() );
      }, /*silent*/true );
    }
    
    /// <summary>
    /// Reports through onResult whether a usable server auth code is now cached. If sign-in failed
    /// it clears the cache and reports false without calling gPlay.
    /// </summary>
    void GetAndCacheServerAuthCode( bool authorizationSuccess, MkLogin.MkLoginOnResult onResult ) {
      
      if (authorizationSuccess) {
        
        try {
          // gPlay NB this can hang for ~60 sec with ManagedStartBackgroundTask when device is waiting
          // for repair:  http://stackoverflow.com/questions/44085963/startbackgroundtask-is-skipped-when-device-is-sent-to-background/
          
          gPlay.GetServerAuthCode( (statusCode, authCode) => {
            log.Info( "GACSAC status " , statusCode );
            
            // A cached code from the service counts as success, just like a freshly issued one.
            if (statusCode == CommonStatusCodes.Success ||
               statusCode == CommonStatusCodes.SuccessCached) {
              
              cachedAccessToken = authCode;
              onResult( true );
            

            } else if (statusCode == CommonStatusCodes.InternalError) {
              
              // Serious sign-in failure. This is habitually occuring on some handsets (such as Sony X Performance and HTC M8).
              // We try calling GetServerAuthCode in background thread after a short delay,
              // because we still want to call the OnResult callback.
              log.Warn( "GACSAC InternalError, scheduling deferred retry" );
              // An InternalError gets one retry on a new thread after a 200 ms pause. If the retry
              // gives any other status or throws, the cache is cleared and false is reported;
              // there is no further retry.
              new System.Threading.Thread( () => {
                // NB: Use System exception catch-all since this actually happens on background thread, unlike the outer block!
                try {
                  System.Threading.Thread.Sleep( 200 );
                  log.Info( "GACSAC InternalError retry (background thread)..." );
                  gPlay.GetServerAuthCode( (retryStatusCode, retryAuthCode) => {
                    log.Info( "GACSAC InternalError retry status ", retryStatusCode );
                    if (retryStatusCode == CommonStatusCodes.Success ||
                       retryStatusCode == CommonStatusCodes.SuccessCached) {
                      // Nominal case when device is responsive
                      cachedAccessToken = retryAuthCode;
                      onResult( true );
                      
                    } else {
                      // Failed again on retry.
                      cachedAccessToken = null;
                      log.Error( "GACSAC retry status ", retryStatusCode, " ac ", retryAuthCode );
                      onResult( false );
                    }
                  });
                  
                } catch (Exception ex1) {
                  cachedAccessToken = null;
                  log.Error( "GACSAC retry threw ", ex1 );
                  onResult( false );
                }
              }).Start();
              
            } else {
              cachedAccessToken = null;
              log.Error( "GACSAC status ", statusCode, " ac ", authCode  );
              onResult( false );
            }
          });
          
        } catch (Exception ex) {
          cachedAccessToken = null;
          log.Error( "GACSAC threw ", ex );
          onResult( false );
        }
        
      } else {
        cachedAccessToken = null;
        onResult( false );
      }
    }

    void UpdateAccessTokenCache( bool success ) {
      
      throw new InvalidOperationException( "MkGoogle.UpdateAccessTokenCache called with UseServerAuthCode?" );
    }
    
    /// <summary>
    /// The authority prefix for this login provider.
    /// </summary>
    public override string GetAuthority() { return "G:"; }
    
    /// <summary>
    /// Returns null until an auth-code fetch succeeds, and again after any failed fetch or a
    /// logout.
    /// </summary>
    public override string GetAccessToken() {
      return cachedAccessToken;
    }
    
    /// <summary>
    /// Unlike Init, this goes through Social.localUser without the silent flag. It uses the Play
    /// Games platform because Init made it Social.Active.
    /// </summary>
    public override void StartLogin( MkLogin.MkLoginOnResult onResult ) {
      
      log.Info( "MkGoogle.StartLogin > Social.localUser.Authenticate" );
      
      Social.localUser.Authenticate( success => {
        log.Info( "MkGoogle.StartLogin UseServerAuthCode, Authenticate success ", success );
        GetAndCacheServerAuthCode( success, onResult );
      } );
    }


		public override void Logout( MkLogin.MkLoginOnDone onDone ) {
			log.Debug( "MkGoogle.Logout > gPlay.SignOut" );
			gPlay.SignOut();
      
      // Passing false clears cachedAccessToken and calls onDone at once, on this call stack.
      GetAndCacheServerAuthCode( false, authCodeSuccess => onDone() );
		}

		
    /// <summary>
    /// Same flow as StartLogin. The debug log reads gPlay, so Init must already have run.
    /// </summary>
    public override void RefreshAccessToken( MkLogin.MkLoginOnResult onResult ) {
      log.Debug( "MkGoogle.RefreshAccessToken IsAuthenticated ", gPlay.IsAuthenticated() );
      Social.localUser.Authenticate( success => {
        log.Info( "MkGoogle.RefreshAccessToken UseServerAuthCode, Authenticate success ", success );
        GetAndCacheServerAuthCode( success, onResult );
      });
    }
    
    public override string GetEmail() {
      return cachedEmail;
    }
	}
}
