/*
 * Runs CasLPProtocol against loopback servers: the CasScale stub to test reconnecting, and a bare
 * listener that sends one reply in pieces. xUnit creates a new class instance for each test, so
 * each test has its own protocol and closes it in finally.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using QuaneRen.Stubs;
using Xunit;

namespace QuaneRen.Devices.Scales.Cas.Tests
{
    /// <summary>
    /// Связь с весами: переподключение и ответ по частям.
    /// </summary>
    public class CasLPProtocolTests
    {
        private readonly CasLPProtocol protocol = new CasLPProtocol();

        private CasCommand ReadPage()
        {
            // A 17-byte Read of key page 1. The reply comes back as a parsed CasCommand.
            return protocol.SendCommand(new CasCommand(Action.Read, DirName.SpeedKey, new byte[] { 1, 0, 0, 0 }));
        }

        [Fact]
        public void FailedConnectLeavesLinkClosedAndNextSendReconnects()
        {
            int freePort = DriverTests.FreePort();

            // Nothing listens on freePort yet, so Open fails and must leave the link closed.
            Assert.Throws<DeviceException>(() => protocol.Open(new Port(PortType.TCPIP, freePort, "127.0.0.1")));
            Assert.False(protocol.IsOpen);

            CasScale scale = new CasScale(freePort);
            scale.Start();
            try
            {
                // SendCommand is called without a second Open, so it has to connect by itself. 580
                // bytes is the page the stub makes up for a page that was never written.
                Assert.Equal(580, ReadPage().Body.Length);
            }
            finally
            {
                protocol.Close();
                scale.Stop();
            }
        }

        [Fact]
        public void ReplyInSeveralSegmentsIsReadWhole()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            byte[] reply = new CasCommand(Action.Read, DirName.SpeedKey, new byte[] { 1, 0, 7, 7 }).DataForSend;
            Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    // Waits for the whole 17-byte request, then sends the 17-byte reply as 5 + 9 +
                    // 3 bytes with pauses, so a single read would see only part of it.
                    stream.ReadExactly(new byte[17], 0, 17);
                    stream.Write(reply, 0, 5);
                    Thread.Sleep(100);
                    stream.Write(reply, 5, 9);
                    Thread.Sleep(100);
                    stream.Write(reply, 14, 3);
                }
            });

            protocol.Open(new Port(PortType.TCPIP, ((IPEndPoint)listener.LocalEndpoint).Port, "127.0.0.1"));
            try
            {
                Assert.Equal(new byte[] { 1, 0, 7, 7 }, ReadPage().Body);
            }
            finally
            {
                protocol.Close();
                listener.Stop();
            }
        }
    }
}
