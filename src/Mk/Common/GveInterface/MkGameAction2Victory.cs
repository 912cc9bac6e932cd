/*
 * Announces the end of a game as a Victory action, with its trigger time and the number of the
 * winning client.
 */
namespace Mk.Common.GveInterface {
    /** The game is over. */
    public class MkGameAction2Victory : MkGameAction2 {
        public MkGameAction2Victory(long tTrigger, int clientNumberThatWon) : base(MkGameAction2Type.Victory) {
            TTrigger = tTrigger;
            ClientNumberThatWon = clientNumberThatWon;
        }

        public int ClientNumberThatWon { get; private set; }
    }
}
