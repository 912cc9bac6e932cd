using Xunit;
using static PlayerSession;

/** Start-up and account jobs, run from the Player. */
public class JobsStartTests : PlayerSession.Test {
    private const string Login = "GameController/CanvasStartGame/PanelLogin/";

    [Fact]
    public void SignInWithFacebookThenChooseScreenName() {
        Boot("job-signin-" + System.Guid.NewGuid().ToString("N").Substring(0, 8));
        Play("click " + Login + "PanelSelectLogin/PanelSignInWithFacebook");
        WaitFor(() => Text(Login + "InputFieldScreenName") != null);
        Play("type " + Login + "InputFieldScreenName Morgana", "click " + Login + "TextButtonOK");
        WaitFor(() => Mk.Common.MkLogin.ReadClientMe()?.Name == "Morgana");
    }
}
