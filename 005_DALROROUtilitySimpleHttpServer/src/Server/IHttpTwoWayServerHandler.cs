namespace DALRORO.Utility.SimpleHttpServer.Server
{
    /// <summary>
    /// The handler of a TwoWayServer: it gets the requests to URLs that are not pushed to.
    /// </summary>
    internal interface IHttpTwoWayServerHandler : IHttpServerHandler
    {
    }
}
