namespace DALRORO.Utility.SimpleHttpServer.Helpers
{
    /// <summary>
    /// Called once pushed content has been sent, or has failed to be sent, to a client.
    /// </summary>
    internal delegate void PushCompletedHandler(PushedContent content, bool ok);
}
