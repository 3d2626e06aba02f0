/*
 * Checks what CasLP reports and what it refuses when no scale is attached. This covers its name
 * and default port, parameter keys and values, the RS-232 and closed-driver errors, the failure to
 * open where nothing listens, and its directory lists. Each test works on the new CasLP that the
 * field initializer creates.
 */
using System.Data;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace QuaneRen.Devices.Scales.Cas.Tests
{
    /// <summary>
    /// Драйвер без весов: описание, параметры, открытие, каталоги.
    /// </summary>
    public class DriverTests
    {
        private readonly IDevice device = new CasLP();

        [Fact]
        public void DescribesItselfAsTcpOnlyScale()
        {
            Assert.Equal("Весы CAS LP - Ethernet", device.DeviceFriendlyName);
            Assert.Equal("02735483-99E3-4fb8-B1F9-2B05D0805C35", device.DeviceName);
            Assert.Equal(PortType.TCPIP, device.DefaultPort.Type);
            Assert.Equal("127.0.0.1", device.DefaultPort.IPAddress);
            Assert.Equal(20304, device.DefaultPort.Number);
            Assert.Equal(new[] { PortType.TCPIP }, device.PortTypes);
            Assert.True(device.IsPortSupported(PortType.TCPIP));
            Assert.False(device.IsPortSupported(PortType.RS232));
        }

        [Fact]
        public void ParametersAreSetAndReadBack()
        {
            Parameter[] parameters = device.GetDefaultParameters(PortType.TCPIP);
            // Default keys come in the order 1, 4, 6, 5 with values 2, 17, 17, 1.
            // ScaleTests.SetParameter indexes into this same order.
            Assert.Equal(new[] { 1, 4, 6, 5 }, Keys(parameters));
            Assert.Equal(new[] { 2, 17, 17, 1 }, Values(parameters));

            parameters[0].IntValue = 5;
            parameters[1].IntValue = 30;
            parameters[2].IntValue = 40;
            parameters[3].IntValue = 3;
            // The changed array goes back whole through the setter, and GetParameters must then
            // return the new values in the same key order.
            device.Parameters = parameters;

            Assert.Equal(new[] { 1, 4, 6, 5 }, Keys(device.GetParameters(PortType.TCPIP)));
            Assert.Equal(new[] { 5, 30, 40, 3 }, Values(device.GetParameters(PortType.TCPIP)));
        }

        [Fact]
        public void RS232IsRefused()
        {
            Port rs232 = new Port(PortType.RS232, 1, null);

            // Each entry point that takes an RS-232 port type throws ScaleException with
            // PortTypeCorrupt, and the failed Open leaves the device closed.
            Assert.Equal(CultureStrings.PortTypeCorrupt, Assert.Throws<ScaleException>(() => device.GetParameters(PortType.RS232)).Message);
            Assert.Equal(CultureStrings.PortTypeCorrupt, Assert.Throws<ScaleException>(() => device.GetDefaultParameters(PortType.RS232)).Message);
            Assert.Equal(CultureStrings.PortTypeCorrupt, Assert.Throws<ScaleException>(() => device.Open(rs232)).Message);
            Assert.False(device.IsOpened);
        }

        /// <summary>
        /// Свободный петлевой порт, где никто не слушает.
        /// </summary>
        internal static int FreePort()
        {
            // Port 0 lets the OS pick a free port. The listener stops at once, so nothing listens
            // there afterwards. CasLPProtocolTests also uses this.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int freePort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return freePort;
        }

        [Fact]
        public void OpenWhereNothingListensGivesNotConnect()
        {
            DeviceException e = Assert.Throws<DeviceException>(() => device.Open(new Port(PortType.TCPIP, FreePort(), "127.0.0.1")));

            // Only the start of the message is fixed, so more text may follow NotConnect. This
            // failure is a DeviceException, while RS-232 gives a ScaleException.
            Assert.StartsWith(CultureStrings.NotConnect, e.Message);
            Assert.False(device.IsOpened);
        }

        [Fact]
        public void ListsArticlesAndFixedKeysAndNoReports()
        {
            ILabelPrintScale scale = (ILabelPrintScale)device;

            // There are two article-side directories in this order and no report directories.
            // HasDir is false for a name outside the list.
            Assert.Equal(new[] { "SCALEART", "SCALEFASTKEYS" }, scale.NomDirsList);
            Assert.Empty(scale.ReportDirsList);
            Assert.True(scale.HasDir("SCALEART"));
            Assert.True(scale.HasDir("SCALEFASTKEYS"));
            Assert.False(scale.HasDir("SCALETARE"));
        }

        [Fact]
        public void ClosedDriverRefusesEveryScaleCall()
        {
            ILabelPrintScale scale = (ILabelPrintScale)device;
            // The row belongs to SCALEART but has no columns, so the DeviceNotOpen check must come
            // before anything reads the row.
            DataRow row = new DataTable("SCALEART").NewRow();

            Assert.Equal(CultureStrings.DeviceNotOpen, Assert.Throws<ScaleException>(() => scale.WriteDir(row)).Message);
            Assert.Equal(CultureStrings.DeviceNotOpen, Assert.Throws<ScaleException>(() => scale.ClearDir("SCALEART")).Message);
            Assert.Equal(CultureStrings.DeviceNotOpen, Assert.Throws<ScaleException>(() => scale.ReadDir("SCALEART")).Message);
            // ClearReports is refused while closed, yet ScaleTests expects it to succeed once the
            // driver is open.
            Assert.Equal(CultureStrings.DeviceNotOpen, Assert.Throws<ScaleException>(() => scale.ClearReports()).Message);
        }

        private static int[] Keys(Parameter[] parameters)
        {
            return System.Array.ConvertAll(parameters, p => p.Key);
        }

        private static int[] Values(Parameter[] parameters)
        {
            return System.Array.ConvertAll(parameters, p => p.IntValue);
        }
    }
}
