/*
 * Checks SerialPort on two linked ports: what COM1 writes, COM2 reads, and the reverse, and COM1's
 * DTR shows on COM2's status lines. The constructor opens both ports for each test and Dispose
 * closes them. Some tests close a port first, so Close must also work on a port that is already
 * closed.
 */
using System;
using System.Diagnostics;
using System.Text;
using Xunit;

namespace SYRAVIO.Comm.Tests
{
    //==========================================================================================
    // SerialPort on the serial stand-in: COM1 and COM2 are the two ends of one null-modem cable
    //------------------------------------------------------------------------------------------
    public class SerialPortTests : IDisposable
    {
        /// <summary>
        /// COM1 gets non-default settings while COM2 keeps its defaults, and data still passes
        /// between them.
        /// </summary>
        private readonly SerialPort m_Port1 = new SerialPort("COM1", 19200, Parity.Even, 7, StopBits.Two);
        private readonly SerialPort m_Port2 = new SerialPort("COM2");

        public SerialPortTests()
        {
            m_Port1.Open();
            m_Port2.Open();
        }

        public void Dispose()
        {
            m_Port1.Close();
            m_Port2.Close();
        }

        [Fact]
        public void SettingsAreKeptAndALineSentArrivesOnThePeer()
        {
            m_Port1.Handshake = Handshake.RequestToSend;
            m_Port1.NewLine = "\r\n";
            m_Port2.NewLine = "\r\n";
            Assert.True(m_Port1.IsOpen);
            Assert.Equal(19200, m_Port1.BaudRate);
            Assert.Equal(Parity.Even, m_Port1.Parity);
            Assert.Equal(7, m_Port1.DataBits);
            Assert.Equal(StopBits.Two, m_Port1.StopBits);
            Assert.Equal(Handshake.RequestToSend, m_Port1.Handshake);

            m_Port1.WriteLine("hello");
            // ReadLine returns the text without the "\r\n" that both ends were given.
            Assert.Equal("hello", m_Port2.ReadLine());
        }

        [Fact]
        public void BytesACharAndTextUpToAMarkAreRead()
        {
            // Offset 1 and count 4 send 1, 2, 200 and 255, and the leading 0 stays behind.
            m_Port2.Write(new byte[] { 0, 1, 2, 200, 255 }, 1, 4);
            m_Port2.Write("xyz;rest");
            byte[] buffer = new byte[6];
            // Read puts three bytes from index 2 on and leaves the other cells at 0.
            Assert.Equal(3, m_Port1.Read(buffer, 2, 3));
            Assert.Equal(new byte[] { 0, 0, 1, 2, 200, 0 }, buffer);
            Assert.Equal(255, m_Port1.ReadByte());
            Assert.Equal('x', m_Port1.ReadChar());
            // ReadTo consumes the ; but doesn't return it, which leaves rest, 4 bytes.
            Assert.Equal("yz", m_Port1.ReadTo(";"));
            Assert.Equal(4, m_Port1.BytesToRead);
        }

        [Fact]
        public void AReadWithNothingSentTimesOut()
        {
            m_Port1.ReadTimeout = 300;
            Stopwatch watch = Stopwatch.StartNew();
            Assert.Throws<TimeoutException>(() => m_Port1.ReadByte());
            // The throw has to come near the 300 ms ReadTimeout: after 250 ms and within 2000 ms.
            Assert.InRange(watch.ElapsedMilliseconds, 250, 2000);
            Assert.Throws<TimeoutException>(() => m_Port1.Read(new byte[4], 0, 4));
        }

        [Fact]
        public void BadArgumentsAndAClosedPortThrow()
        {
            Assert.Throws<ArgumentNullException>(() => m_Port1.Read(null, 0, 1));
            // Offset 3 plus count 2 runs past the end of a 4-byte buffer.
            Assert.Throws<ArgumentOutOfRangeException>(() => m_Port1.Write(new byte[4], 3, 2));
            m_Port1.Close();
            Assert.Throws<InvalidOperationException>(() => m_Port1.Write("x"));
            Assert.Throws<InvalidOperationException>(() => m_Port1.ReadByte());
        }

        [Fact]
        public void BuffersCountAndDiscard()
        {
            m_Port1.Write("12345");
            Assert.Equal(5, m_Port2.BytesToRead);
            // Nothing waits to go out: the 5 bytes are at the peer by the time Write returns, and
            // resizing the buffers keeps them.
            Assert.Equal(0, m_Port1.BytesToWrite);
            m_Port2.ReadBufferSize = 8192;
            m_Port1.WriteBufferSize = 1024;
            Assert.Equal(8192, m_Port2.ReadBufferSize);
            Assert.Equal(1024, m_Port1.WriteBufferSize);
            Assert.Equal(5, m_Port2.BytesToRead);
            m_Port2.DiscardInBuffer();
            Assert.Equal(0, m_Port2.BytesToRead);
        }

        [Fact]
        public void DtrShowsOnThePeerAsDsrAndCd()
        {
            Assert.False(m_Port2.DsrHolding);
            m_Port1.DtrEnable = true;
            m_Port1.RtsEnable = true;
            m_Port1.BreakState = true;
            Assert.True(m_Port1.DtrEnable);
            Assert.True(m_Port1.RtsEnable);
            Assert.True(m_Port1.BreakState);
            // COM1's DTR shows on COM2 as both DSR and CD, while COM1's own DSR stays off because
            // COM2's DTR is off.
            Assert.True(m_Port2.DsrHolding);
            Assert.True(m_Port2.CDHolding);
            Assert.False(m_Port1.DsrHolding);
            m_Port1.DtrEnable = false;
            Assert.False(m_Port1.DtrEnable);
            Assert.False(m_Port2.CDHolding);
            m_Port1.DtrEnable = true;
            // Closing COM1 with DTR still on must drop the peer's DSR.
            m_Port1.Close();
            Assert.False(m_Port2.DsrHolding);
        }

        [Fact]
        public void PortNamesAreThePortsPresentAndFree()
        {
            // Open ports are left out of the list, and COM2 comes back into it once it is closed.
            string[] names = m_Port1.GetPortNames();
            Assert.DoesNotContain("COM1", names);
            Assert.DoesNotContain("COM2", names);
            Assert.Contains("COM3", names);
            m_Port2.Close();
            Assert.Contains("COM2", m_Port1.GetPortNames());
        }

        [Fact]
        public void APortMissingOrInUseStaysClosed()
        {
            SerialPort missing = new SerialPort("COM200");
            // Open on a port that isn't present doesn't throw; it just leaves the port closed.
            missing.Open();
            Assert.False(missing.IsOpen);
            SerialPort again = new SerialPort("COM1");
            again.Open();
            Assert.False(again.IsOpen);
            // Closing the failed second instance must not close the open COM1, which still carries
            // a line afterwards.
            again.Close();
            Assert.True(m_Port1.IsOpen);
            m_Port1.WriteLine("still");
            Assert.Equal("still", m_Port2.ReadLine());
        }
    }
}
