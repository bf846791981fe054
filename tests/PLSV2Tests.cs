/*
 * Sends telegrams and files from port 0, COM1, to port 1, COM2, and checks what arrives, what is
 * rejected and with which error. Both ports are opened through TSCom for each test and closed in
 * Dispose. The constructor also sets port 1's timing; ABreakStopsATransfer raises two of those
 * values.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using LSV2 = SYRAVIO.Comm.SuperCom.PLSV2;

namespace SYRAVIO.Comm.Tests
{
    //==========================================================================================
    // LSV2 telegrams between COM1 (0) and COM2 (1) of the serial stand-in
    //------------------------------------------------------------------------------------------
    public class PLSV2Tests : IDisposable
    {
        private readonly TSCom m_Com1 = new TSCom(0, IntPtr.Zero);
        private readonly TSCom m_Com2 = new TSCom(1, IntPtr.Zero);

        public PLSV2Tests()
        {
            m_Com1.PortOpen = true;
            m_Com2.PortOpen = true;
            LSV2.RS_SetTimeLSV2(1, 300, 300, 300, 1000, 0);
        }

        public void Dispose()
        {
            m_Com1.PortOpen = false;
            m_Com2.PortOpen = false;
        }

        [Fact]
        public void TelegramsArriveIntact()
        {
            Int16 err = 0;
            // The payload holds DLE and ETX bytes itself, so it comes back equal only if the
            // framing does not take data bytes as frame marks.
            byte[] data = { 1, LSV2.DLE, LSV2.ETX, LSV2.DLE, LSV2.DLE, 0, LSV2.ETX };
            Assert.Equal(1, LSV2.RS_TXLSV2(0, data, (short)data.Length, ref err, 1));
            Assert.Equal(1, LSV2.RS_TXLSV2_Ex(0, new byte[] { 42 }, 1, ref err, 1, 1));
            byte[] rx = new byte[16];
            // count goes in as the buffer's capacity and comes back as the telegram length, so it
            // is reset before the next receive.
            Int16 count = 16;
            Assert.Equal(1, LSV2.RS_RXLSV2(1, rx, ref count, ref err));
            Assert.Equal(data, new ArraySegment<byte>(rx, 0, count));
            count = 16;
            Assert.Equal(1, LSV2.RS_RXLSV2(1, rx, ref count, ref err));
            Assert.Equal(1, count);
            Assert.Equal(42, rx[0]);
            Assert.True(LSV2.RS_LSV2Version() > 0);
        }

        [Fact]
        public void TooMuchDataABadCheckAndSilenceFail()
        {
            Int16 err = 0;
            LSV2.RS_SetBCCType(0, LSV2.BCC_KUKA, LSV2.MAXBUFFER_KUKA);
            // The call returns the size in effect before it, then sets 4; a 0 only reads the size
            // back. A 5-byte telegram then fails with ERRCOUNT, while 4 bytes pass.
            Assert.Equal(LSV2.MAXBUFFER_KUKA, LSV2.RS_LSV2GetSetBufferSize(0, 4));
            Assert.Equal(4, LSV2.RS_LSV2GetSetBufferSize(0, 0));
            Assert.Equal(0, LSV2.RS_TXLSV2(0, new byte[5], 5, ref err, 1));
            Assert.Equal(LSV2.ERRCOUNT, err);

            Assert.Equal(1, LSV2.RS_TXLSV2(0, new byte[4], 4, ref err, 1));
            Int16 count = 3;
            // A capacity of 3 is too small for the 4-byte telegram, which also gives ERRCOUNT.
            Assert.Equal(0, LSV2.RS_RXLSV2(1, new byte[3], ref count, ref err));
            Assert.Equal(LSV2.ERRCOUNT, err);

            // These bytes are written raw, outside the framing calls, as a frame whose check
            // fails, so the receive ends with ERRNAK.
            SuperCom.WriteBuffer(0, new byte[] { 7, LSV2.DLE, LSV2.ETX, 0 }, 0, 100, 4);
            count = 3;
            Assert.Equal(0, LSV2.RS_RXLSV2(1, new byte[3], ref count, ref err));
            Assert.Equal(LSV2.ERRNAK, err);

            SuperCom.WriteBuffer(0, new byte[] { 7, 8 }, 0, 100, 2);
            LSV2.RS_ResetLSV2(1);
            count = 3;
            Assert.Equal(0, LSV2.RS_RXLSV2(1, new byte[3], ref count, ref err));
            Assert.Equal(LSV2.ERRMASTER, err);
        }

        [Fact]
        public void AFileArrivesByteForByte()
        {
            string from = Path.GetTempFileName();
            string to = Path.GetTempFileName();
            byte[] data = new byte[5000];
            new Random(1).NextBytes(data);
            File.WriteAllBytes(from, data);
            Int16 rxErr = 0;
            byte rxOk = 0;
            // The receive runs on its own thread so that it and the send can run together. Join
            // makes rxOk final before it is checked.
            Thread receiver = new Thread(() => rxOk = LSV2.RS_RXFILE_LSV2(1, to, ref rxErr));
            receiver.Start();
            Int16 err = 0;
            Assert.Equal(1, LSV2.RS_TXFILE_LSV2(0, from, ref err));
            receiver.Join();
            Assert.Equal(1, rxOk);
            Assert.Equal(data, File.ReadAllBytes(to));
            File.Delete(from);
            File.Delete(to);
        }

        [Fact]
        public void ABreakStopsATransfer()
        {
            LSV2.RS_SetTimeLSV2(1, 300, 300, 5000, 5000, 0);
            string to = Path.GetTempFileName();
            Int16 err = 0;
            // Nothing is sent, so the break after 200 ms, well before the raised times above run
            // out, is what ends the receive.
            Thread breaker = new Thread(() => { Thread.Sleep(200); LSV2.RS_BreakLSV2(1); });
            breaker.Start();
            Assert.Equal(0, LSV2.RS_RXFILE_LSV2(1, to, ref err));
            Assert.Equal(LSV2.ERRBREAK, err);
            breaker.Join();
            // GetTempFileName already created this file, so its absence shows that the failed
            // receive removed it.
            Assert.False(File.Exists(to));
        }

        [Fact]
        public void ErrorBuffersAreDecodedAtAnOffset()
        {
            byte[] buffer = { (byte)'T', (byte)'_', (byte)'E', (byte)'R', 7, (byte)'A', (byte)'B', (byte)'C', (byte)'D', 0 };
            // The error starts at offset 4: the byte there is the code, 7, and the text runs from
            // the next byte up to the NUL.
            LSV2.TLSV2_ERR error = new LSV2.TLSV2_ERR(buffer, 4, 6);
            Assert.Equal(7, error.ErrCode);
            Assert.Equal("ABCD", error.ErrorText);
            error = new LSV2.TLSV2_ERR(new ArraySegment<byte>(buffer, 4, 6).ToArray(), 0, 6);
            Assert.Equal("ABCD", error.ErrorText);
            Assert.Equal("", new LSV2.TLSV2_ERR(new byte[] { 0, 65 }, 0, 2).ErrorText);
        }
    }
}
