/*
 * Leagues in declared order, Iron at 0 through Platinum at 4.
 */
namespace Mk.Common {
    public enum MkLeague { Iron, Bronze, Silver, Gold, Platinum }
}
