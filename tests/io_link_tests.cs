using System;
using Geraete.Geräteklassen;
using Stubs;
using Xunit;

namespace Geraete.Tests
{
    /// <summary>
    /// The feste_ports collection makes xUnit run these tests one after another with the other
    /// classes in it, rather than in parallel.
    /// </summary>
    [de_kultur]
    [Collection("feste_ports")]
    public class io_link_tests
    {
        [Fact]
        public void parameter_und_prozessdaten_mit_dem_geraet_austauschen()
        {
            using var master = new io_link_master_standin();
            var iol = new io_link_master_ifm("127.0.0.1", 2);
            Assert.True(iol.Connect());
            Assert.True(iol.isReady());
            iol.waitReady(500);

            Assert.True(iol.WriteDeviceData(0x40, 1, new byte[] { 0x01, 0x02, 0xAB }));
            byte[] gelesen = null;
            iol.ReadDeviceData(0x40, 1, ref gelesen);
            Assert.Equal(new byte[] { 0x01, 0x02, 0xAB }, gelesen);

            byte[] daten = null;
            // Sending output data returns an empty input array here, and the master stores the
            // output bytes as the hex text 1234.
            Assert.True(iol.ProcessData(new byte[] { 0x12, 0x34 }, ref daten));
            Assert.Empty(daten);
            Assert.Equal("1234", master.ports[2].pdout);

            master.ports[2].pdin = "A0B1";
            // With null output the call only reads: the hex text A0B1 set on port 2 comes back as
            // the two bytes 0xA0 and 0xB1.
            iol.ProcessData(null, ref daten);
            Assert.Equal(new byte[] { 0xA0, 0xB1 }, daten);
            iol.Disconnect();
        }

        [Fact]
        public void fehler_des_masters_und_nicht_bereites_geraet()
        {
            using var master = new io_link_master_standin();
            // Status 1 on port 3 makes isReady return false, and waitReady(50) throws once its
            // wait runs out.
            master.ports[3].status = 1;
            var iol = new io_link_master_ifm("127.0.0.1", 3);
            Assert.False(iol.isReady());
            Assert.Contains("nicht Bereit", Assert.Throws<Exception>(() => iol.waitReady(50)).Message);

            byte[] gelesen = null;
            Assert.Equal("Fehlermeldung von IO-Link Master (530).", Assert.Throws<Exception>(() => iol.ReadDeviceData(0x41, 0, ref gelesen)).Message);
            // Port 9 is not set up in io_link_master_standin, and the exception text carries the
            // code 404.
            Assert.Contains("(404)", Assert.Throws<Exception>(() => new io_link_master_ifm("127.0.0.1", 9).isReady()).Message);
        }
    }
}
