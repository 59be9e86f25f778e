using System;
using System.Net;
using System.Net.Sockets;
using WelreNex.EET.Sender.Stubs;

namespace WelreNex.EET.Sender.Tests
{
    /// <summary>
    /// Starts the stand-in EET server on the playground address of App.config, and a listener on
    /// the production address that accepts connections and never answers.
    /// </summary>
    public class EetServerFixture : IDisposable
    {
        private readonly HttpListener m_server = EetServer.Start("http://127.0.0.1:8280/");
        private readonly TcpListener m_silentServer = new TcpListener(IPAddress.Loopback, 8281);

        public EetServerFixture()
        {
            m_silentServer.Start();
        }

        public void Dispose()
        {
            m_server.Stop();
            m_silentServer.Stop();
        }
    }
}
