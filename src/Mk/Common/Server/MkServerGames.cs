using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Mk.Common.Server {
    /** Games on the server: match states and awards, invites, recently played. */
    public class MkServerGames {
        /** The user's recently played games */
        public class GameService : MkServerService<GameService> {
            private readonly List<MkDbGame> games = new List<MkDbGame>();

            public List<MkDbGame> Games {
                get {
                    lock (games) {
                        return new List<MkDbGame>(games);
                    }
                }
            }

            /** A game is listed as soon as it is played, before the server lists it. */
            public void AddLocalGameToRecentlyPlayed(MkDbGame game) {
                lock (games) {
                    games.RemoveAll(x => x.GameId == game.GameId);
                    games.Add(game);
                    version++;
                }
            }

            protected override void Refresh(Action onDone) {
                MkServerHttp.Post("games/recent", null, (status, answer) => {
                    if (status == MkServerStatus.OK) {
                        foreach (MkDbGame game in answer["Games"].ToObject<List<MkDbGame>>()) {
                            AddLocalGameToRecentlyPlayed(game);
                        }
                    }
                    onDone();
                });
            }
        }

        /** Moves this user's state in the game on (MkMatchState); the answer holds the game with the awards. */
        public static void AdvanceSelfMatchState(MkDbGame game, int matchState, Action<MkServerStatus, MkDbGame> onDone) {
            MkServerHttp.Post("games/advance", new { game.GameId, MatchState = matchState }, GameAnswer(onDone));
        }

        /** Makes the invited game on the server and sends the invite to the friend. */
        public static void InviteToGame(MkDbGame game, Action<MkServerStatus, MkDbGame> onDone) {
            MkServerHttp.Post("games/invite", new { Game = game }, GameAnswer(onDone));
        }

        /** Tells the inviter that this user has joined the invited game. */
        public static void InviteToGameAccept(MkDbGame game, Action<MkServerStatus> onDone) {
            MkServerHttp.Post("games/inviteAccept", new { game.GameId }, MkServerHttp.StatusOnly(onDone));
        }

        private static Action<MkServerStatus, JObject> GameAnswer(Action<MkServerStatus, MkDbGame> onDone) {
            return (status, answer) => {
                if (onDone != null) {
                    onDone(status, status == MkServerStatus.OK ? answer["Game"].ToObject<MkDbGame>() : null);
                }
            };
        }
    }
}
