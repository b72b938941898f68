namespace IxdaTra
{
    /// <summary>
    /// The state of the network match the level plays; StartLevel asks the host to start it.
    /// </summary>
    public static class NetworkMatchClass
    {
        public static NetworkState State = NetworkState.HOST;
    }
}
