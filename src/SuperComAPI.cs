using System;
using System.Runtime.InteropServices; // for DLL functions

namespace SYRAVIO.Comm
{
    //==========================================================================================
    // class SuperCom: the core functions of the comm engine (SCOMM32.DLL)
    //------------------------------------------------------------------------------------------
    public partial class SuperCom
    {
        public const string SCOMM_DLL = "SCOMM32.DLL";

        public const int BUFFER_IN = 0;     // ComBufferUsed / ComBufferFlush: receive buffer
        public const int BUFFER_OUT = 1;    // ComBufferUsed / ComBufferFlush: send buffer

        public const int SCRAPI_VT52 = 0x100;
        public const int SCRAPI_ANSI = 0x200;

        //==========================================================================================
        // Types
        //------------------------------------------------------------------------------------------
        [StructLayout(LayoutKind.Sequential)]
        public struct TFDATE
        {
            public Int16 Year;
            public Int16 Month;
            public Int16 Day;
            public Int16 Hour;
            public Int16 Minute;
            public Int16 Second;
        }

        public enum TTERMTYPE
        {
            TT_VT52 = 0,
            TT_ANSI = 1
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct TSCRPOS
        {
            public short X;
            public short Y;
        }

        public enum TVT52ACTION
        {
            cfVT52GETXY = SCRAPI_VT52 | 1,      // Get screen position
            cfVT52GOTOXY = SCRAPI_VT52 | 2,     // Place screen cursor
            cfVT52CHECKXY = SCRAPI_VT52 | 3,    // Screen position only!
            cfVT52CLEAREOS = SCRAPI_VT52 | 4,   // Clear to EOS
            cfVT52CLEAREOL = SCRAPI_VT52 | 5,   // Clear to EOL
            cfVT52USER = SCRAPI_VT52 | 0x10     // User defined action code
        }

        public enum TANSIACTION
        {
            cfANSIGETXY = SCRAPI_ANSI | 1,      // Get screen position
            cfANSIGOTOXY = SCRAPI_ANSI | 2,     // Place screen cursor
            cfANSICHECKXY = SCRAPI_ANSI | 3,    // Screen position (only)
            cfANSICLEARSCR = SCRAPI_ANSI | 4,   // Clear region of screen (EOL/EOS)
            cfANSICLEAREOL = SCRAPI_ANSI | 5,   // Clear region of screen (EOL/EOS)
            cfANSIDELCHAR = SCRAPI_ANSI | 6,    // Delete nCount chars on current line
            cfANSIDELLINE = SCRAPI_ANSI | 7,    // Delete nCount lines starting at current line
            cfANSIINSCHAR = SCRAPI_ANSI | 8,    // Insert nCount chars on current line
            cfANSIINSLINE = SCRAPI_ANSI | 9,    // Insert nCount lines starting at current line
            cfSCROLLDOWN = SCRAPI_ANSI | 14,    // Scroll nCount lines starting at current line
            cfSCROLLUP = SCRAPI_ANSI | 15,      // Scroll nCount lines starting at current line
            cfANSIUSER = SCRAPI_ANSI | 0x10     // User defined action code
        }

        //==========================================================================================
        // Import functions of the comm engine
        //------------------------------------------------------------------------------------------
        [DllImport(SCOMM_DLL, ExactSpelling = true)]
        public extern static int ComPortPresent(int Com);

        [DllImport(SCOMM_DLL, ExactSpelling = true)]
        public extern static int ComInit(int Com);

        [DllImport(SCOMM_DLL, ExactSpelling = true)]
        public extern static int ComReset(int Com);

        [DllImport(SCOMM_DLL, ExactSpelling = true)]
        public extern static int ComSetState(int Com, int BaudRate, byte Parity, byte DataBits, byte StopBits, int Handshake);

        [DllImport(SCOMM_DLL, ExactSpelling = true)]
        public extern static int ComBufferUsed(int Com, int Buffer);

        [DllImport(SCOMM_DLL, ExactSpelling = true)]
        public extern static int ComBufferFlush(int Com, int Buffer);

        [DllImport(SCOMM_DLL, ExactSpelling = true)]
        public extern static int ComBreak(int Com, int On);

        [DllImport(SCOMM_DLL, ExactSpelling = true)]
        public extern static int ComStateDSR(int Com);

        [DllImport(SCOMM_DLL, ExactSpelling = true)]
        public extern static int ComStateDCD(int Com);

        [DllImport(SCOMM_DLL, ExactSpelling = true)]
        public extern static int ComStateDTR(int Com);

        [DllImport(SCOMM_DLL, ExactSpelling = true)]
        public extern static int ComStateRTS(int Com);

        [DllImport(SCOMM_DLL, ExactSpelling = true)]
        public extern static int ComDTROn(int Com);

        [DllImport(SCOMM_DLL, ExactSpelling = true)]
        public extern static int ComDTROff(int Com);

        [DllImport(SCOMM_DLL, ExactSpelling = true)]
        public extern static int ComRTSOn(int Com);

        [DllImport(SCOMM_DLL, ExactSpelling = true)]
        public extern static int ComRTSOff(int Com);

        [DllImport(SCOMM_DLL, ExactSpelling = true)]
        public extern static int ComWrite(int Com, byte Ch);

        [DllImport(SCOMM_DLL, ExactSpelling = true)]
        public extern static int RS_RXInTime(int Com, ref byte Ch, int Timeout);

        [DllImport(SCOMM_DLL, ExactSpelling = true)]
        unsafe extern static int ComReadBlock(int Com, byte* Buffer, int Count, int Timeout);

        [DllImport(SCOMM_DLL, ExactSpelling = true)]
        unsafe extern static int ComWriteBlock(int Com, byte* Buffer, int Count, int Timeout);

        //==========================================================================================
        // Helpers
        //------------------------------------------------------------------------------------------
        // Reads up to count bytes into buffer at offset; returns the bytes that came within timeout
        public static unsafe int ReadBuffer(int Com, byte[] buffer, int offset, int timeout, int count)
        {
            fixed (byte* pointer = buffer)
            {
                return ComReadBlock(Com, pointer + offset, count, timeout);
            }
        }

        // Writes count bytes of buffer from offset; returns the bytes that went out
        public static unsafe int WriteBuffer(int Com, byte[] buffer, int offset, int timeout, int count)
        {
            fixed (byte* pointer = buffer)
            {
                return ComWriteBlock(Com, pointer + offset, count, timeout);
            }
        }

        // One byte a char, as SerialPort.ReadChar maps a byte back
        public static byte[] StringToByteArray(string text)
        {
            byte[] bytes = new byte[text.Length];
            for (int i = 0; i < text.Length; i++)
            {
                bytes[i] = (byte)text[i];
            }
            return bytes;
        }

        public static bool ToBool(int value)
        {
            return value != 0;
        }
    }
}
