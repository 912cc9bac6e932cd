namespace Mk.Common {
    public enum MkDropCarryState {
        OnGround,
        Carried,
        /** Dropped by a carrier, waiting where it fell. */
        Secured,
        /** Brought home; it goes to the team's stash. */
        Returned,
    }
}
