/*
 * Checks where MkLog lines go: the installed logger callback, log.txt under
 * SaveLogPersistentDataPath, and the per-level history with its suppressed part. It also checks
 * the assert helpers, which log an error and throw. Logger and path are static, so each test that
 * sets them clears them in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mk.Common;
using Xunit;

public class MkLogTests {
    private static readonly MkLog log = new MkLog(typeof(MkLogTests));

    [Fact]
    public void LineGoesToLoggerFileAndHistoryByLevel() {
        // A unique temp directory keeps this test's log.txt apart from any other run, and it is
        // deleted afterwards.
        var dir = Path.Combine(Path.GetTempPath(), "mklog-" + Guid.NewGuid());
        var lines = new List<string>();
        MkLog.SetLogger((level, s, pause) => lines.Add(level + "|" + s));
        MkLog.SaveLogPersistentDataPath = dir;
        try {
            log.Debug("drop ", 3, " at ", 1.5f);
            new MkLog("UIFrnd").Error("lost ", new InvalidOperationException("boom"));

            // The arguments are concatenated after a timestamp, a level letter and the logger's
            // name, and the float prints as 1.5.
            Assert.Matches(@"^DEBUG\|\d\d:\d\d:\d\d\.\d{3} D MkLogTests: drop 3 at 1\.5$", lines[0]);
            Assert.StartsWith("ERROR|", lines[1]);
            Assert.Contains(" E UIFrnd: lost System.InvalidOperationException: boom", lines[1]);
            string file = File.ReadAllText(Path.Combine(dir, "log.txt"));
            Assert.Contains("MkLogTests: drop 3", file);
            Assert.Contains("UIFrnd: lost", file);

            string suppressed;
            // The ERROR history must hold the error line and leave out the debug one, whether the
            // line falls in the suppressed text or the rest.
            string errors = MkLog.GetLogHistory(MkLog.Level.ERROR, out suppressed);
            Assert.Contains("UIFrnd: lost", suppressed + errors);
            Assert.DoesNotContain("MkLogTests: drop 3", suppressed + errors);
            Assert.Equal(MkLog.Level.DEBUG | MkLog.Level.ERROR, MkLog.LogHistoryLevels & (MkLog.Level.DEBUG | MkLog.Level.ERROR));
        } finally {
            MkLog.SetLogger(null);
            MkLog.SaveLogPersistentDataPath = null;
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void HistoryKeepsFirstLinesAndNewestWhenFull() {
        for (int i = 0; i < 1200; i++) {
            log.Info("roll ", i);
        }
        string suppressed;
        // After 1200 lines the history is full: suppressed is no longer empty, the newest line is
        // kept, and a line from the middle (150) is in neither part.
        string newest = MkLog.GetLogHistory((MkLog.Level)31, out suppressed);
        Assert.NotEqual(string.Empty, suppressed);
        Assert.Contains("MkLogTests: roll 1199\n", newest);
        Assert.DoesNotContain("roll 150\n", suppressed + newest);
    }

    [Fact]
    public void FailedAssertLogsErrorAndThrows() {
        var lines = new List<string>();
        MkLog.SetLogger((level, s, pause) => lines.Add(level + " " + pause + " " + s));
        try {
            log.AssertTrue(true, "never");
            log.AssertNotNull(log, "never");
            var e = Assert.Throws<InvalidOperationException>(() => log.AssertTrue(1 > 2, "NPlayers ", 3, " != 2"));
            Assert.Contains("Assert failed: NPlayers 3 != 2", e.Message);
            Assert.Throws<InvalidOperationException>(() => log.AssertNotNull(null, "No camera"));
            // Passing asserts log nothing, so only the two failures appear, each an ERROR with the
            // pause flag True.
            Assert.Equal(2, lines.Count);
            Assert.StartsWith("ERROR True ", lines[1]);
        } finally {
            MkLog.SetLogger(null);
        }
    }
}
