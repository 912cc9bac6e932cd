namespace Mk.Common {
    /**
     * The real-time channel of a game between its clients: commands in turns, and each client's
     * state (MkClientState), pings and pauses. GvePhoton2 carries its bytes in PvP (HandleMessage).
     */
    public interface IMkRealTimeMessaging {
        MkRealTimeClients RealTimeClients { get; }

        /** A remote client has not been heard from for a while. */
        bool IsPeerUnresponsive { get; }

        void SendPing(int pingId);

        void SetAndSendBeacon(int clientState);

        /** Sets this client's state and flushes it to the others at once. */
        void SetAndSendImmediate(int clientState);

        /** Every remote client was heard from since the last Resume. */
        bool IsConnectedSinceResume();

        void Pause();

        void Resume();

        /** Called each frame while connected: sends this client's turns that are due, executes the turns all clients sent. */
        void TickConnected();

        void HandleMessage(byte[] message);

        /** Sends and executes nothing more. */
        void Stop();
    }
}
