using Mk.Common;
using Xunit;

public class MkUIStringTests {
    [Fact]
    public void CatalogueFindsByTagAndFormats() {
        var ok = MkUIString.Create("TestOK");
        var win = MkUIString.Create("TestWinPvPWithUnits", "Win {0:d} games with {1:s}");
        Assert.Equal("TestOK", ok.V);
        Assert.Same(win, MkUIString.FindByTag("TestWinPvPWithUnits"));
        Assert.Null(MkUIString.FindByTag("TestNoSuchTag"));
        Assert.Equal("Win 3 games with Knight, Archer", win.Format(3, "Knight, Archer"));
        Assert.Equal("+5", MkUIString.Create("TestPlusN", "+{0:d}").Format(5L));
    }
}
