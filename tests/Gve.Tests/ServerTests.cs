using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GameServer;
using Mk.Common;
using Mk.Common.Server;
using Xunit;

/** The client's server API (MkLogin, MkStore, Mk.Common.Server) against the server stand-in on 127.0.0.1. */
public class ServerTests : IDisposable {
    /** Signs in at once as whichever account is set. */
    private class TestAuthority : MkLoginAuthority {
        /// <summary>
        /// Returned as the access token; it is null until SignIn sets a new GUID and again after
        /// Dispose.
        /// </summary>
        public string Account;
        public override void Init(bool isActive) { OnInitDone(); }
        public override string GetAuthority() { return "T:"; }
        public override string GetAccessToken() { return Account; }
        public override void StartLogin(MkLogin.MkLoginOnResult onResult) { onResult(true); }
        public override void Logout(MkLogin.MkLoginOnDone onDone) { onDone(); }
        public override void RefreshAccessToken(MkLogin.MkLoginOnResult onResult) { onResult(true); }
    }

    private static readonly GameServerStandIn server = GameServerStandIn.Start();
    private static readonly TestAuthority authority = new TestAuthority();

    static ServerTests() {
        Environment.SetEnvironmentVariable("MK_SERVER_URL", server.Url);
        MkLogin.RegisterLoginAuthorities(new List<MkLoginAuthority> { authority });
    }

    /** Signed in to nothing else: a game that another test left signed in is ended. */
    public ServerTests() {
        // Passing null to SetEnvironmentVariable deletes USER for the process.
        Environment.SetEnvironmentVariable("MK_SERVER_URL", server.Url);
        Environment.SetEnvironmentVariable("USER", null);
        UnityEngine.PlayerLoop.Reset();
    }

    /** Signed out after each test, so the game run by another test starts signed out. */
    public void Dispose() {
        authority.Account = null;
    }

    /// <summary>
    /// The call gets done.SetResult as its completion callback; Wait(10000) blocks for up to 10
    /// seconds. If the callback fires twice, SetResult throws because the task is already complete.
    /// </summary>
    private static T Wait<T>(Action<Action<T>> call) {
        var done = new TaskCompletionSource<T>();
        call(done.SetResult);
        Assert.True(done.Task.Wait(10000), "no answer");
        return done.Task.Result;
    }

    /** Signs in as a new account and gives it a screen name. */
    private static void SignIn(string name) {
        authority.Account = Guid.NewGuid().ToString();
        // SetScreenName is only tried after Login reports OK for the new account.
        Assert.Equal(MkServerStatus.OK, Wait<MkServerStatus>(done => MkLogin.Login(false, done)));
        Assert.Equal(MkServerStatus.OK, Wait<MkServerStatus>(done => MkLogin.SetScreenName(name, done)));
    }

    /// <summary>
    /// Builds "Tester" followed by a number from MkUtil.RandomInt.
    /// </summary>
    private static string NewName() {
        return "Tester" + MkUtil.RandomInt(1000000);
    }

    [Fact]
    public void ScreenNamesFollowTheRules() {
        Assert.True(MkUser.IsValidScreenName("Ann Lee_2"));
        Assert.False(MkUser.IsValidScreenName("Al"));
        // This name is 16 characters long and is rejected.
        Assert.False(MkUser.IsValidScreenName("Sixteen chars xx"));
        Assert.False(MkUser.IsValidScreenName("Ann  Lee"));
        Assert.False(MkUser.IsValidScreenName("Ann "));
        // A trailing space is accepted only when the minimum length is ignored, while a leading
        // space fails even then.
        Assert.True(MkUser.IsValidIgnoreMinLengthScreenName("Ann "));
        Assert.False(MkUser.IsValidIgnoreMinLengthScreenName(" Ann"));
        Assert.True(MkLogin.IsRandomName(MkLogin.GetRandomName()));
        Assert.True(MkUser.IsValidScreenName(MkLogin.GetRandomName()));
    }

    [Fact]
    public void AQuestIsCompletedThenClaimed() {
        SignIn(NewName());
        // Quests are read only after Sync, and the version check shows that they arrived.
        Assert.Equal(MkServerStatus.OK, Wait<MkServerStatus>(done => MkLogin.Sync(false, done)));
        Assert.True(MkServerQuests.GetQuests().SyncInfo.IsVersionSet);
        // First throws if the synced quests hold no GiveHint quest.
        MkDbQuest quest = MkServerQuests.GetQuests().Quests.First(x => x.QuestAction == MkDbQuestAction.GiveHint);
        Assert.Equal(MkServerStatus.OK, Wait<MkServerStatus>(done => MkServerQuests.CompleteQuest(quest, done)));
        quest = MkServerQuests.GetQuests().Quests.First(x => x.QuestId == quest.QuestId);
        Assert.True(quest.IsCompleted && !quest.IsClaimed);
        int bp = MkLogin.ReadClientMe().NSilver;
        Assert.Equal(MkServerStatus.OK, Wait<MkServerStatus>(done => MkServerQuests.ClaimReward(quest, done)));
        // Every award's Quantity is added, whatever its type: with 100 silver before the claim and
        // awards of 5 and 10, the expected total is 115.
        Assert.Equal(bp + quest.Awards.Sum(x => x.Quantity), MkLogin.ReadClientMe().NSilver);
        Assert.True(MkServerQuests.GetQuests().Quests.First(x => x.QuestId == quest.QuestId).IsClaimed);
    }
}
