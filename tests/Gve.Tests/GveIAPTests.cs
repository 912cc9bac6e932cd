using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Facebook.Unity;
using GameServer;
using Mk.Common;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/** The store component of the game controller: real-money gold, over the billing stand-in and the server stand-in. */
public class GveIAPTests : IDisposable {
    private static readonly GameServerStandIn server = GameServerStandIn.Start();
    /// <summary>
    /// Captured per instance before the constructor overwrites them, so Dispose can put them back.
    /// </summary>
    private readonly string priorServerUrl = Environment.GetEnvironmentVariable("MK_SERVER_URL");
    private readonly string priorUser = Environment.GetEnvironmentVariable("USER");

    /// <summary>
    /// Registered once for the class, so MkLogin.Login can sign in through Facebook.
    /// </summary>
    static GveIAPTests() {
        MkLogin.RegisterLoginAuthorities(new List<MkLoginAuthority> { GveFacebook.MkFacebook.Singleton });
    }

    public GveIAPTests() {
        Environment.SetEnvironmentVariable("MK_SERVER_URL", server.Url);
        Environment.SetEnvironmentVariable("USER", "buyer");
    }

    public void Dispose() {
        Environment.SetEnvironmentVariable("MK_SERVER_URL", priorServerUrl);
        Environment.SetEnvironmentVariable("USER", priorUser);
        PlayerLoop.Reset();
    }

    private static bool Buy(GveIAP store, MkProductIAP product) {
        var done = new TaskCompletionSource<bool>();
        // The callback yields true only for a successful answer about this product; the wait fails
        // the test if no answer comes within 10 s.
        store.Buy(product, (productId, success, reason) => done.SetResult(productId == product.ProductId && success));
        Assert.True(done.Task.Wait(10000), "no answer");
        return done.Task.Result;
    }

    /** The unpaid purchase is the buy-gold job's (JobsStoreTests); here the paid one. */
    [Fact]
    public void APaidPurchaseCreditsTheGoldAndBonus() {
        FB.Init();
        FB.LogInWithReadPermissions();
        var signedIn = new TaskCompletionSource<Mk.Common.Server.MkServerStatus>();
        MkLogin.Login(false, signedIn.SetResult);
        Assert.True(signedIn.Task.Wait(10000));
        int gold = MkLogin.ReadClientMe().NGold;
        var store = new GameObject("Controller").AddComponent<GveIAP>();
        // Uses the second gold product, which must be purchasable before it is bought.
        MkProductIAP product = MkProductIAP.AllGoldProducts[1];
        Assert.True(product.IsAvailableToPurchase);

        StoreController.TestPurchasesSucceed = true;
        Assert.True(Buy(store, product));
        // Both the gold and the bonus are credited on top of the balance read after sign-in.
        Assert.Equal(gold + product.Gold + product.Bonus, MkLogin.ReadClientMe().NGold);
    }
}
