/*
 * Runs session, file, listing and raw telegram calls against a TNC that answers on port 0. Its
 * file system is a new temp folder named by SYRAVIO_TNC_ROOT, and its version text comes from
 * SYRAVIO_TNC_VERSION. Paths that start with TNC:\ map onto that folder, so tests check results
 * with plain File and Directory calls. Bare names resolve in the current directory set by
 * HN_ChangeDir. Paths go in as NUL-padded buffers built by Z, and S reads text back. Each test
 * makes its own folder and opens port 0; Dispose closes the port and deletes the folder with
 * everything in it.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;
using HN = SYRAVIO.Comm.SuperCom.PLSV2.Heidenhain;

namespace SYRAVIO.Comm.Tests
{
    //==========================================================================================
    // The stand-in TNC on COM1 (0), its file system a folder of its own
    //------------------------------------------------------------------------------------------
    public class TNCTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each test object keeps every test's folder apart.
        /// </summary>
        private readonly string m_Root = Path.Combine(Path.GetTempPath(), "tnc-" + Guid.NewGuid().ToString("N"));
        private readonly TSCom m_Com1 = new TSCom(0, IntPtr.Zero);

        public TNCTests()
        {
            Directory.CreateDirectory(m_Root);
            Environment.SetEnvironmentVariable("SYRAVIO_TNC_ROOT", m_Root);
            Environment.SetEnvironmentVariable("SYRAVIO_TNC_VERSION", "TNC 640 34059");
            m_Com1.PortOpen = true;
        }

        public void Dispose()
        {
            m_Com1.PortOpen = false;
            Directory.Delete(m_Root, true);
        }

        /// <summary>
        /// Pads to HN_MAXPATH bytes with NULs, which end the text. A text longer than HN_MAXPATH
        /// makes CopyTo throw.
        /// </summary>
        private static byte[] Z(string text)
        {
            byte[] buffer = new byte[HN.HN_MAXPATH];
            Encoding.ASCII.GetBytes(text).CopyTo(buffer, 0);
            return buffer;
        }

        private static string S(byte[] buffer)
        {
            return Encoding.ASCII.GetString(buffer).TrimEnd('\0');
        }

        [Fact]
        public void SessionVersionAndSystemParameters()
        {
            HN._THNSYSPARS pars = new HN._THNSYSPARS();
            pars.cmd = Encoding.ASCII.GetBytes("S_PR");
            // The struct is marshalled into one HN_MAXTELEGRAM-byte block and saved to the file
            // SYRAVIO_TNC_SYSPARAMS names. HN_SYSTEM_PARAMS must give back each field set here.
            pars.res1 = new byte[7];
            pars.res3 = new byte[20];
            pars.res4 = new byte[154];
            pars.MarkerStart = 1000;
            pars.Strings = 64;
            pars.StringLength = 128;
            pars.ScreenMaxX = 1024;
            pars.ScreenMaxY = 768;
            pars.LSV2Version = 2;
            pars.LSV2VersionIndex = 9;
            byte[] block = new byte[HN.HN_MAXTELEGRAM];
            IntPtr pointer = Marshal.AllocHGlobal(HN.HN_MAXTELEGRAM);
            Marshal.StructureToPtr(pars, pointer, false);
            Marshal.Copy(pointer, block, 0, HN.HN_MAXTELEGRAM);
            Marshal.FreeHGlobal(pointer);
            string file = Path.Combine(m_Root, "syspars.bin");
            File.WriteAllBytes(file, block);
            Environment.SetEnvironmentVariable("SYRAVIO_TNC_SYSPARAMS", file);

            Assert.True(HN.HN_GetVersion() > 0);
            // Each call sets the flag and returns the value it had: 0 before the first call, 1
            // before the second.
            Assert.Equal(0, HN.HN_GetSetMasterFlag(0, 1));
            Assert.Equal(1, HN.HN_GetSetMasterFlag(0, 0));
            Assert.Equal(HN.ERR_NONE, HN.HN_LogIn(0, Z(HN.AREA_INSPECT)));
            Assert.Equal(HN.ERR_NONE, HN.HN_LogIn(0, Z(HN.AREA_FILE)));
            Assert.Equal(HN.ERR_RESPONSE, HN.HN_LogIn(0, Z("PLCDEBUG")));
            byte[] version = new byte[HN.HN_MAXVERSION];
            Assert.Equal(HN.ERR_NONE, HN.HN_GetTNCVersion(0, version));
            Assert.Equal("TNC 640 34059", S(version));

            HN.HN_SYSTEM_PARAMS system = new HN.HN_SYSTEM_PARAMS(0);
            Assert.Equal(HN.ERR_NONE, system.RetCode);
            Assert.Equal("S_PR", Encoding.ASCII.GetString(system.Values.cmd));
            Assert.Equal(1000, system.Values.MarkerStart);
            Assert.Equal(64, system.Values.Strings);
            Assert.Equal(128, system.Values.StringLength);
            Assert.Equal(1024, system.Values.ScreenMaxX);
            Assert.Equal(768, system.Values.ScreenMaxY);
            Assert.Equal(2, system.Values.LSV2Version);
            Assert.Equal(9, system.Values.LSV2VersionIndex);
            Assert.Equal(HN.ERR_NONE, HN.HN_LogOut(0, Z(HN.AREA_FILE)));
        }

        [Fact]
        public void AClosedPortOrAMissingFileGiveTheirErrors()
        {
            // With port 0 closed nothing answers. HN_GetLastError then reports that same code with
            // a non-empty text and sets length to the text's length.
            m_Com1.PortOpen = false;
            Assert.Equal(HN.ERR_NO_RESPONSE, HN.HN_LogIn(0, Z(HN.AREA_FILE)));
            byte[] text = new byte[HN.HN_MAXERROR];
            Int16 length = HN.HN_MAXERROR;
            Assert.Equal(HN.ERR_NO_RESPONSE, HN.HN_GetLastError(0, text, ref length));
            Assert.Equal(S(text).Length, length);
            Assert.True(length > 0);

            m_Com1.PortOpen = true;
            Int32 size = 0, attr = 0;
            SuperCom.TFDATE date = new SuperCom.TFDATE();
            // Both the full TNC: path and the bare name of a missing file give ERR_FILE_NOT_FOUND,
            // and the last error now holds this newer code. length is passed in still holding the
            // first text's length.
            Assert.Equal(HN.ERR_FILE_NOT_FOUND, HN.HN_FileExists(0, Z("TNC:\\NONE.H"), ref size, ref attr, ref date));
            Assert.Equal(HN.ERR_FILE_NOT_FOUND, HN.HN_DeleteFile(0, Z("NONE.H")));
            Assert.Equal(HN.ERR_FILE_NOT_FOUND, HN.HN_GetLastError(0, text, ref length));
        }

        [Fact]
        public void DirectoriesAndFilesAreMadeRenamedCopiedAndRemoved()
        {
            Int32 free = 0;
            byte[] dir = new byte[HN.HN_MAXPATH];
            Assert.Equal(HN.ERR_NONE, HN.HN_MakeDir(0, Z("TNC:\\NC_PROG")));
            Assert.Equal(HN.ERR_NONE, HN.HN_ChangeDir(0, Z("TNC:\\NC_PROG")));
            Assert.Equal(HN.ERR_NONE, HN.HN_GetCurrentDir(0, dir, ref free));
            Assert.Equal("TNC:\\NC_PROG", S(dir));
            Assert.True(free > 0);
            // The file is written straight into the folder, so NC_PROG holds a file that the calls
            // can find by its bare name.
            File.WriteAllText(Path.Combine(m_Root, "NC_PROG", "A.H"), "BEGIN PGM A MM");

            Assert.Equal(HN.ERR_NONE, HN.HN_RenameFile(0, Z("A.H"), Z("B.H")));
            // The source is a bare name in NC_PROG and the target a TNC: path, so C.H lands in the
            // root, outside NC_PROG, and Dispose removes it.
            Assert.Equal(HN.ERR_NONE, HN.HN_CopyFile(0, Z("B.H"), Z("TNC:\\C.H")));
            Assert.Equal("BEGIN PGM A MM", File.ReadAllText(Path.Combine(m_Root, "C.H")));
            Int32 size = 0, attr = 0;
            SuperCom.TFDATE date = new SuperCom.TFDATE();
            date.Year = 2024;
            date.Month = 2;
            date.Day = 29;
            date.Hour = 13;
            date.Minute = 14;
            date.Second = 15;
            Assert.Equal(HN.ERR_NONE, HN.HN_SetFileTime(0, Z("B.H"), ref date));
            // After these three calls, in this order, FileExists must read the attribute as 8. The
            // date set above must come back in all six fields, because the structs compare field
            // by field. Size 14 is the length of the text written.
            Assert.Equal(HN.ERR_NONE, HN.HN_ChangeFileAttr(0, Z("B.H"), 0, 1));
            Assert.Equal(HN.ERR_NONE, HN.HN_ChangeFileAttr(0, Z("B.H"), 3, 1));
            Assert.Equal(HN.ERR_NONE, HN.HN_ChangeFileAttr(0, Z("B.H"), 0, 0));
            SuperCom.TFDATE read = new SuperCom.TFDATE();
            Assert.Equal(HN.ERR_NONE, HN.HN_FileExists(0, Z("TNC:\\NC_PROG\\B.H"), ref size, ref attr, ref read));
            Assert.Equal(14, size);
            Assert.Equal(8, attr);
            Assert.Equal(date, read);

            // Removal fails while B.H is there. Once B.H is deleted and the current directory
            // moved up with "..", the bare name removes the folder, and changing into it
            // afterwards fails.
            Assert.Equal(HN.ERR_DIR_NOT_EMPTY, HN.HN_RemoveDir(0, Z("TNC:\\NC_PROG")));
            Assert.Equal(HN.ERR_NONE, HN.HN_DeleteFile(0, Z("B.H")));
            Assert.Equal(HN.ERR_NONE, HN.HN_ChangeDir(0, Z("..")));
            Assert.Equal(HN.ERR_NONE, HN.HN_RemoveDir(0, Z("NC_PROG")));
            Assert.False(Directory.Exists(Path.Combine(m_Root, "NC_PROG")));
            Assert.Equal(HN.ERR_FILE_NOT_FOUND, HN.HN_ChangeDir(0, Z("NC_PROG")));
        }

        [Fact]
        public void TheCurrentDirectoryIsListed()
        {
            Directory.CreateDirectory(Path.Combine(m_Root, "SUB"));
            File.WriteAllText(Path.Combine(m_Root, "P1.H"), "12345");
            // This attribute change on P1.H is what makes its entry read 2 below.
            HN.HN_ChangeFileAttr(0, Z("P1.H"), 1, 1);
            IntPtr handle = IntPtr.Zero;
            // HN_FileFirst fills handle, which the other listing calls take by ref. The root holds
            // two entries, P1.H at index 0, so SUB is index 1.
            Assert.Equal(HN.ERR_NONE, HN.HN_FileFirst(0, ref handle));
            Assert.Equal(2, HN.HN_FileCount(0, ref handle));
            byte[] name = new byte[HN.HN_MAXPATH];
            Int32 attr = 0, size = 0;
            SuperCom.TFDATE date = new SuperCom.TFDATE();
            Assert.Equal(HN.ERR_NONE, HN.HN_FileName(0, ref handle, 0, name, name.Length));
            Assert.Equal("P1.H", S(name));
            Assert.Equal(HN.ERR_NONE, HN.HN_FileSize(0, ref handle, 0, ref size));
            Assert.Equal(HN.ERR_NONE, HN.HN_FileAttr(0, ref handle, 0, ref attr));
            Assert.Equal(HN.ERR_NONE, HN.HN_FileTime(0, ref handle, 0, ref date));
            Assert.Equal(5, size);
            Assert.Equal(2, attr);
            // The file was written moments ago, so its year is the current one.
            Assert.Equal(DateTime.Now.Year, date.Year);
            Assert.Equal(HN.ERR_NONE, HN.HN_FileAttr(0, ref handle, 1, ref attr));
            Assert.Equal(0x10, attr);
            // With two entries, one FileNext succeeds; the next one, and index 2, give
            // ERR_NO_MORE_FILES.
            Assert.Equal(HN.ERR_NONE, HN.HN_FileNext(0, ref handle));
            Assert.Equal(HN.ERR_NO_MORE_FILES, HN.HN_FileNext(0, ref handle));
            Assert.Equal(HN.ERR_NO_MORE_FILES, HN.HN_FileName(0, ref handle, 2, name, name.Length));
            Assert.Equal(HN.ERR_NONE, HN.HN_FileClose(0, ref handle));
            Assert.Equal(IntPtr.Zero, handle);
        }

        [Fact]
        public void FilesAreSentToAndReceivedFromTheTnc()
        {
            string local = Path.GetTempFileName();
            File.WriteAllText(local, "BEGIN PGM SEND MM");
            // The local file is deleted between the send and the receive, so its content
            // afterwards can only come from the TNC folder.
            Assert.Equal(HN.ERR_NONE, HN.HN_SendFile(0, Z(local), Z("TNC:\\SEND.H"), IntPtr.Zero));
            Assert.Equal("BEGIN PGM SEND MM", File.ReadAllText(Path.Combine(m_Root, "SEND.H")));
            File.Delete(local);
            Assert.Equal(HN.ERR_NONE, HN.HN_ReceiveFile(0, Z("SEND.H"), Z(local), IntPtr.Zero));
            Assert.Equal("BEGIN PGM SEND MM", File.ReadAllText(local));
            File.Delete(local);
            Assert.Equal(HN.ERR_FILE_NOT_FOUND, HN.HN_ReceiveFile(0, Z("NONE.H"), Z(local), IntPtr.Zero));
        }

        [Fact]
        public void RawRequestsAreAnsweredFromThePeer()
        {
            // Port 1 is the other end here. It is opened inside the test and closed in finally,
            // even when an assert fails.
            TSCom com2 = new TSCom(1, IntPtr.Zero);
            com2.PortOpen = true;
            try
            {
                byte[] request = Encoding.ASCII.GetBytes("R_VR");
                byte[] error = Encoding.ASCII.GetBytes("T_ER\u0007ABCD\0");
                Int32 answered = 0;
                // The peer answers the first request with S_VR and the second with the error
                // telegram, so the two exchanges below must run in that order.
                Thread peer = new Thread(() =>
                {
                    byte[] got = new byte[HN.HN_MAXTELEGRAM];
                    Int32 count = HN.HN_MAXTELEGRAM;
                    answered = HN.LSV2_RxTxMessage(1, got, ref count, Encoding.ASCII.GetBytes("S_VR"), 4);
                    count = HN.HN_MAXTELEGRAM;
                    HN.LSV2_RxMessage(1, got, ref count);
                    HN.LSV2_TxMessage(1, error, error.Length);
                });
                peer.Start();
                byte[] response = new byte[HN.HN_MAXTELEGRAM];
                // responseCount goes in as the capacity and comes back as the length, so it is
                // reset before each exchange.
                Int32 responseCount = HN.HN_MAXTELEGRAM;
                Assert.Equal(HN.ERR_NONE, HN.LSV2_TxRxMessage(0, request, 4, response, ref responseCount));
                Assert.Equal("S_VR", Encoding.ASCII.GetString(response, 0, responseCount));
                responseCount = HN.HN_MAXTELEGRAM;
                // The error telegram counts as ERR_RESPONSE but stays in response, and
                // HN_ErrorFromResponse decodes its text below.
                Assert.Equal(HN.ERR_RESPONSE, HN.LSV2_Exchange_Request(0, request, 4, response, ref responseCount));
                // Join comes before answered is read, so the peer's result is in place.
                peer.Join();
                Assert.Equal(HN.ERR_NONE, answered);

                byte[] text = new byte[HN.HN_MAXPATH];
                Int32 textLength = text.Length;
                Assert.Equal(HN.ERR_NONE, HN.HN_ErrorFromResponse(response, responseCount, text, ref textLength));
                Assert.Equal("ABCD", S(text));
                Assert.Equal(4, textLength);
            }
            finally
            {
                com2.PortOpen = false;
            }
        }
    }
}
