namespace Agilent.TMFramework.Lxi.Event
{
    /// <summary>
    /// Callback contract implemented by each client and invoked remotely by the server for every
    /// message.
    /// </summary>
    interface ILxiTcpListenerClient
    {
        /// <summary>
        /// Callback for incoming LxiEvent.
        /// </summary>
        /// <returns>A null return value in this API</returns>
        /// <remarks>
        /// Cannot pass back any context - presume the reasoning is
        /// that the client knows what the context is and can throw the
        /// context into the args.
        /// </remarks>
        object LxiMessageArrived(object sender, LxiMessageArrivedEventArgs args);
    }
}
