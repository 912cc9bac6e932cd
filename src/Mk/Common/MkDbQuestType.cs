/*
 * Quest types numbered in blocks of a hundred; each member after a block start takes the next
 * number.
 */
namespace Mk.Common {
    /** Quest types; the hundreds give the category (see MkDbQuest.GetCategory). */
    public enum MkDbQuestType {
        NA = 0,
        TutorialBasic = 100,
        TutorialAbilities,
        TutorialWin1Game,
        Unlock1Skills,
        UnlockHero,
        /// <summary>
        /// Play1Game is 300, so its hundreds give 3, Daily; the four after it are 301 to 304.
        /// </summary>
        Play1Game = 300,
        Play1GameNUnits,
        Play1GameWithUnits,
        Win1GameWithUnits,
        Win1GameNUnits,
        Play5Games = 400,
        Play5GamesNUnits,
        Play1GameWithUnits2X,
        Win5Games,
        Win5GamesNUnits,
        Unlock2Skills,
        Unlock5Skills,
        /// <summary>
        /// EventMeetup is 500, so this block falls in Event (5), running to 506.
        /// </summary>
        EventMeetup = 500,
        Play5GamesMeetup,
        Play5GamesNUnitsMeetup,
        Play5GamesWAllyX2_2_5_10_20_Horde,
        Play5GamesWAllyX2_2_3_4_5_Meetup,
        Win5GamesMeetup,
        Win5GamesNUnitsMeetup,
        WatchVideo_SkillTreeBasics = 600
    }
}
