/*
 * Quest categories numbered from 0; News onward take the next numbers, 7 to 11.
 */
namespace Mk.Common {
    public enum MkDbQuestCategory {
        Challenge = 0,
        Tutorial = 1,
        Learn = 2,
        Daily = 3,
        Weekly = 4,
        Event = 5,
        Videos = 6,
        News,
        DailyAuto,
        Achievement,
        Promo,
        Season
    }
}
