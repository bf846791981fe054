/*
 * Declares constants and P/Invoke entry points for two native libraries: P_LSV2.DLL handles framed
 * telegram and file transfer over a numbered port, and P_LSV2HN.DLL handles login, directory, file
 * and parameter requests. Most imports take the port number Com first, so one port value is passed
 * through every call made for a connection. The timing and block-check constants are the arguments
 * that RS_SetTimeLSV2 and RS_SetBCCType take for a port. TLSV2_ERR parses an error record out of a
 * received byte buffer. HN_SYSTEM_PARAMS fetches a 256-byte system-parameter reply and copies it
 * into the packed _THNSYSPARS struct.
 */
using System;
using System.Runtime.InteropServices; // for DLL functions

namespace SYRAVIO.Comm
{
//==========================================================================================
// class SuperCom
//------------------------------------------------------------------------------------------
public partial class SuperCom
{
    //************************************************************************************
    // P_LSV2 interface
    //------------------------------------------------------------------------------------
    public class PLSV2
    {
            //==========================================================================================
            // P_LSV2 Telegram protocoll interface
            //------------------------------------------------------------------------------------------
            public const byte DLE = 0x10;
            /// <summary>
            /// ETX and ENQ join DLE as the ASCII control bytes 0x03 and 0x05 for telegram framing;
            /// here they are public constants only and nothing in this class sends them.
            /// </summary>
            public const byte ETX = 0x03;
            public const byte ENQ = 0x05;

            /// <summary>
            /// All timeouts are milliseconds in int, the unit and type RS_SetTimeLSV2 receives; its
            /// parameter order is Ta, Tb, Tr, Tgz, Tz, so TIME_TR goes before TIME_TGZ even though
            /// they are declared the other way round.
            /// </summary>
            public const int TIME_TA = 3000;     // 3.0 sec  - Telegram send timeout
            public const int TIME_TB = 3000;     // 3.0 sec  - BCC receive timeout
            public const int TIME_TGZ = 30000;   // 30.0 sec - Telegram receive timeout
            public const int TIME_TR = 24000;    // 24.0 sec - Receiver ready to receive response timeout
            public const int TIME_TZ = 200;      // 200   ms - Delay after ACK-DLE as master

            /// <summary>
            /// Each value lies well inside the Int16 range (down to -32768) of the ErrorCode ref
            /// parameters below, so a code read from those parameters can be compared against these
            /// constants directly.
            /// </summary>
            public const int ERRBUFFULL = -9002;	// TNC Output Buffer full
            public const int ERRCOUNT = -9003;	    // Too long data response
            public const int ERRNAK = -9010;	    // No ACK received as Master.
            public const int ERRMASTER = -9011;	    // Timeout 24,0 seconds exceeded (TR).
            public const int ERRRETRY = -9012;	    // NAK received too many times
            public const int ERRBREAK = -9013;	    // Transfer stopped by RS_BreakLSV2

            /// <summary>
            /// Each block-check type BCC_x is paired with a buffer size MAXBUFFER_x, and the two
            /// are passed together to RS_SetBCCType; types are bytes to match the U1-marshalled
            /// nBCCType, sizes are Int16 to match wBufferSize.
            /// </summary>
            public const byte BCC_SINUMERIC = 0;
            public const Int16 MAXBUFFER_SINUMERIC = 128;

            /// <summary>
            /// The pairs run consecutively, with type values 1 to 4 following the 0 above, and
            /// every buffer size is either 128 or 256 bytes.
            /// </summary>
            public const byte BCC_BYSTRONIC = 1;
            public const Int16 MAXBUFFER_BYSTRONIC = 256;
            public const byte BCC_KUKA = 2;
            public const Int16 MAXBUFFER_KUKA = 128;
            public const byte BCC_TPAD = 3;
            public const Int16 MAXBUFFER_TPAD = 128;
            public const byte BCC_HEIDENHAIN = 4;
            public const Int16 MAXBUFFER_HEIDENHAIN = 256;

            //==========================================================================================
            // P_LSV2 Import Functions of the P_LSV2.DLL
            //------------------------------------------------------------------------------------------
            [DllImport("P_LSV2.DLL", ExactSpelling = true)]   // "RS_LSV2Version@0"
            public extern static Int16 RS_LSV2Version();

            /// <summary>
            /// ExactSpelling = true makes the runtime look up only the exact method name, without
            /// trying A or W suffixed variants, so the DLL must export the name as written;
            /// nBCCType travels as a single unsigned byte.
            /// </summary>
            [DllImport("P_LSV2.DLL", ExactSpelling = true)]	// "RS_SetBCCType@8"
            public extern static void RS_SetBCCType(int Com, [MarshalAs(UnmanagedType.U1)] byte nBCCType, Int16 wBufferSize);

            /// <summary>
            /// With the constants above the call is RS_SetTimeLSV2(com, TIME_TA, TIME_TB, TIME_TR,
            /// TIME_TGZ, TIME_TZ); all five are plain ints, so a swapped pair compiles without any
            /// warning.
            /// </summary>
            [DllImport("P_LSV2.DLL", ExactSpelling = true)]	// "RS_SetTimeLSV2@24"
            public extern static void RS_SetTimeLSV2(int Com, int Ta, int Tb, int Tr, int Tgz, int Tz);

            /// <summary>
            /// cRx is marshalled In/Out so received bytes end up in the caller's array; wCount and
            /// ErrorCode are ref so the native side can report a length and an error code, and the
            /// result is a one-byte flag.
            /// </summary>
            [DllImport("P_LSV2.DLL", ExactSpelling = true)]	// "RS_RXLSV2@12"
            [return: MarshalAs(UnmanagedType.U1)]
            public extern static byte RS_RXLSV2(int Com, [In, Out] byte[] cRx,
                                ref Int16 wCount, ref Int16 ErrorCode);

            /// <summary>
            /// SizeParamIndex = 2 names wCount (parameters count from zero: Com, cTx, wCount) as
            /// the element count of cTx, which is marked In as input data; Master is passed as one
            /// unsigned byte.
            /// </summary>
            [DllImport("P_LSV2.DLL", ExactSpelling = true)]	// "RS_TXLSV2@16"
            [return: MarshalAs(UnmanagedType.U1)]
            public extern static byte RS_TXLSV2(int Com, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2, ArraySubType = UnmanagedType.U1), In] byte[] cTx, Int16 wCount,
                                 ref Int16 ErrorCode, [MarshalAs(UnmanagedType.U1)] byte Master);

            /// <summary>
            /// Same as RS_TXLSV2 with one more byte, bLast, after Master; it is a separate entry
            /// point with a different argument count, so the two cannot be swapped by changing only
            /// the method name.
            /// </summary>
            [DllImport("P_LSV2.DLL", ExactSpelling = true)]	// "RS_TXLSV2_Ex@20"
            [return: MarshalAs(UnmanagedType.U1)]
            public extern static byte RS_TXLSV2_Ex(int Com, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2, ArraySubType = UnmanagedType.U1), In] byte[] cTx, Int16 wCount,
                                ref Int16 ErrorCode, [MarshalAs(UnmanagedType.U1)] byte Master, [MarshalAs(UnmanagedType.U1)] byte bLast);

            /// <summary>
            /// Takes only the port number and returns nothing, so any outcome can only be observed
            /// through later calls on the same port.
            /// </summary>
            [DllImport("P_LSV2.DLL", ExactSpelling = true)]	// "RS_ResetLSV2@4"
            public extern static void RS_ResetLSV2(int Com);

            /// <summary>
            /// Both wNewMaxBufferSize and the result are Int16, the same type as the MAXBUFFER_
            /// constants, so those pass without a cast.
            /// </summary>
            [DllImport("P_LSV2.DLL", ExactSpelling = true)]	// "RS_LSV2GetSetBufferSize@8"
            public extern static Int16 RS_LSV2GetSetBufferSize(int Com, Int16 wNewMaxBufferSize);

            /// <summary>
            /// FName is marshalled as LPStr, a zero-terminated ANSI string, so characters outside
            /// the system code page do not survive the call; the error code comes back by ref.
            /// </summary>
            [DllImport("P_LSV2.DLL", ExactSpelling = true)]	// "RS_RXFILE_LSV2@12"
            [return: MarshalAs(UnmanagedType.U1)]
            public extern static byte RS_RXFILE_LSV2(int Com, [MarshalAs(UnmanagedType.LPStr)] string FName, ref Int16 ErrorCode);

            /// <summary>
            /// Same parameter shape as RS_RXFILE_LSV2: port, LPStr file name and a ref Int16 error
            /// code.
            /// </summary>
            [DllImport("P_LSV2.DLL", ExactSpelling = true)]	// "RS_TXFILE_LSV2@12"
            [return: MarshalAs(UnmanagedType.U1)]
            public extern static byte RS_TXFILE_LSV2(int Com, [MarshalAs(UnmanagedType.LPStr)] string FName, ref Int16 ErrorCode);

            /// <summary>
            /// ERRBREAK is the code described for a transfer stopped by this call, which needs only
            /// the port number.
            /// </summary>
            [DllImport("P_LSV2.DLL", ExactSpelling = true)]	// "RS_BreakLSV2@4"
            public extern static void RS_BreakLSV2(int Com);

            //==========================================================================================
            // Error structure from an P_LSV2-error
            //------------------------------------------------------------------------------------------
            public class TLSV2_ERR
            {
                    //******************
                    // Property
                    byte m_ErrCode;
                    /// <summary>
                    /// ErrCode stays 0 when the byte at offset is 0, so 0 means no error record;
                    /// ErrorText is then the empty string it was initialised with.
                    /// </summary>
                    public byte ErrCode { get { return m_ErrCode; } }
                    public string ErrorText { get { return m_ErrorText; } }

                    //******************
                    // Member variables
                    String m_ErrorText = ""; 
              
                    //******************
                    // Methods
                    public TLSV2_ERR(byte[] cBuffer, int offset, int count)
                    {
                            // Reads one record: a code byte at offset, then text bytes up to a
                            // zero byte or the end of the count-byte window, which includes the
                            // code byte. Example: bytes {7, 0x41, 0x42, 0} at offset 0 with count
                            // 4 give ErrCode 7 and ErrorText "AB"; with count 2 the text stops at
                            // "A". cBuffer[offset] is read even when count is 0, and offset +
                            // count must not exceed the buffer length.
                            int i = offset;

                            if (cBuffer[i] != 0) // error present
                            {
                                    m_ErrCode = cBuffer[i++];
                                    // Convert.ToChar maps each byte to the char with the same
                                    // numeric value, so bytes above 127 become Latin-1 characters
                                    // and are not decoded in any code page; the string is rebuilt
                                    // for every character.
                                    while (i < offset + count && cBuffer[i] != 0)      // Error codes
                                            m_ErrorText = m_ErrorText + Convert.ToChar(cBuffer[i++]);
                            }
                    }
            } // TLSV2_ERR

        //==========================================================================================
        // HEIDENHAIN interface
        //------------------------------------------------------------------------------------------
        public class Heidenhain
        {
        //--------------------------
        // Error codes
            public const Int32 ERR_NONE = 0;  // P_LSV2.H: NO_ERROR
            /// <summary>
            /// Codes are Int32 like the results of the HN_ imports; ERR_NONE is 0 and every failure
            /// value is negative, with gaps in the sequence (no -3, -4 or -6 to -9).
            /// </summary>
            public const Int32 ERR_NO_RESPONSE = -1;
            public const Int32 ERR_RESPONSE = -2;
            public const Int32 ERR_CANNOT_OVERWRITE = -5;
            public const Int32 ERR_NO_MEMORY = -10;
            public const Int32 ERR_NO_MORE_FILES = -11;
            public const Int32 ERR_FILE_NOT_FOUND = -12;
            public const Int32 ERR_FILE_READ = -13;
            public const Int32 ERR_FILE_WRITE = -14;
            public const Int32 ERR_NOT_SUPPORTED = -15;
            public const Int32 ERR_FILE_EMPTY = -16;
            public const Int32 ERR_NOT_FOUND_OR_PROTECTED = -17;
            public const Int32 ERR_DIR_NOT_EMPTY = -18;   //Heidenhain: could not remove directory

        // Length
            public const Int32 HN_MAXTELEGRAM = 256;
            /// <summary>
            /// Byte lengths used as SizeConst below: HN_MAXERROR for the error text, HN_MAXVERSION
            /// for the version string, HN_MAXPATH for path arguments, HN_MAXTELEGRAM for telegram
            /// buffers; HN_CMD_LENGTH sizes the cmd array at the start of _THNSYSPARS.
            /// </summary>
            public const Int32 HN_MAXVERSION = 16;
            public const Int32 HN_MAXERROR = 256;
            public const Int32 HN_MAXPATH = 80;
            public const Int32 HN_MAXPASSWORD = 16;
            public const Int32 HN_MAXFILENAME = 21;
            public const Int32 HN_CMD_LENGTH = 4;

        //--------------------------
        // Strings
        //--------------------------
        public const string AREA_INSPECT = "INSPECT";
        /// <summary>
        /// The AREA_ values are C# strings, while HN_LogIn and HN_LogOut take a byte array
        /// (declared as 16 bytes) with no length argument, so the text has to be converted to bytes
        /// before the call.
        /// </summary>
        public const string AREA_FILE = "FILE";

        //==========================================================================================
        // HN-Import Functions of the P_LSV2HN.DLL
        //------------------------------------------------------------------------------------------
        [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_GetVersion@0"
        public extern static Int16 HN_GetVersion();

            /// <summary>
            /// Takes and returns one byte, marshalled as U1, for the given port.
            /// </summary>
            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_GetSetMasterFlag@8"
            [return: MarshalAs(UnmanagedType.U1)]
            public extern static byte HN_GetSetMasterFlag(int Com, [MarshalAs(UnmanagedType.U1)] byte bIsMaster);

            /// <summary>
            /// Fills pszErrorText, declared as HN_MAXERROR (256) bytes, reports a length through
            /// the Int16 ref pwErrorLen and also returns an Int32 code.
            /// </summary>
            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_GetLastError@12"
            public extern static Int32 HN_GetLastError(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXERROR), In, Out] byte[] pszErrorText, ref Int16 pwErrorLen);

            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_LogIn@8"
            public extern static Int32 HN_LogIn(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16), In] byte[] pszArea);

            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_LogOut@8"
            public extern static Int32 HN_LogOut(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16), In] byte[] pszArea);

            /// <summary>
            /// The In/Out array should hold HN_MAXVERSION (16) bytes, the size declared here, so
            /// the text the native side writes lands back in it.
            /// </summary>
            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_GetTNCVersion@8"
            public extern static Int32 HN_GetTNCVersion(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXVERSION), In, Out] byte[] pszVersion);

            /// <summary>
            /// Three overloads bind to the same entry point and differ only in marshalling: a ref
            /// struct filled directly, a raw pointer to memory the caller provides, or a
            /// HN_MAXTELEGRAM byte array that HN_SYSTEM_PARAMS parses afterwards;
            /// CLSCompliant(false) matches the struct's own marking.
            /// </summary>
            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_GetSystemParam@8"
            [CLSCompliant(false)]
            public extern static Int32 HN_GetSystemParam(int Com, ref _THNSYSPARS pSysPar);	
			/// <summary>
			/// With the IntPtr form the caller allocates, at least
			/// Marshal.SizeOf(typeof(_THNSYSPARS)) bytes, which is 256 given the packed layout
			/// below.
			/// </summary>
			[DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_GetSystemParam@8"
            public extern static Int32 HN_GetSystemParam(int Com, IntPtr pSysPar);	
			[DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_GetSystemParam@8"
            public extern static Int32 HN_GetSystemParam(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXTELEGRAM), In, Out] byte[] pSysPar);	

            /// <summary>
            /// The free space comes back by ref next to the directory text, which is written into
            /// an HN_MAXPATH array.
            /// </summary>
            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_GetCurrentDir@12"
            public extern static Int32 HN_GetCurrentDir(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXPATH), In, Out] byte[] pszCurrentDir, ref Int32 pdwFreeSpace);

            /// <summary>
            /// Path arrays are In/Out even where they only carry input, so native writes to them
            /// reach the caller's array; pass a copy if the array is reused.
            /// </summary>
            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_ChangeDir@8"
            public extern static Int32 HN_ChangeDir(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXPATH), In, Out] byte[] pszTNCPath);

            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_MakeDir@8"
            public extern static Int32 HN_MakeDir(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXPATH), In, Out] byte[] pszTNCPath);

            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_RemoveDir@8"
            public extern static Int32 HN_RemoveDir(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXPATH), In, Out] byte[] pszTNCPath);

            /// <summary>
            /// Size, attribute and date come back by ref; TFDATE is a type declared directly on
            /// SuperCom, outside PLSV2.
            /// </summary>
            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_FileExists@20"
            public extern static Int32 HN_FileExists(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXPATH), In, Out] byte[] pszFileName, ref Int32 pdwFileSize, ref Int32 pdwAttr, ref SuperCom.TFDATE pDate);

            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_DeleteFile@8"
            public extern static Int32 HN_DeleteFile(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXPATH), In, Out] byte[] pszFileName);

            /// <summary>
            /// Rename and copy take two HN_MAXPATH path arrays, source first and target second.
            /// </summary>
            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_RenameFile@12"
            public extern static Int32 HN_RenameFile(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXPATH), In, Out] byte[] pszFromFileName,
                                    [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXPATH), In, Out] byte[] pszToFileName);

            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_CopyFile@12"
            public extern static Int32 HN_CopyFile(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXPATH), In, Out] byte[] pszFromFileName,
                                    [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXPATH), In, Out] byte[] pszToFileName);

            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_SetFileTime@12"
            public extern static Int32 HN_SetFileTime(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXPATH), In, Out] byte[] pszFileName, ref SuperCom.TFDATE pDate);

            /// <summary>
            /// AttrBitIndex and bSetOrClear are both single bytes marshalled as U1.
            /// </summary>
            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_ChangeFileAttr@12"
            public extern static Int32 HN_ChangeFileAttr(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXPATH), In, Out] byte[] pszFileName,
                                        [MarshalAs(UnmanagedType.U1)] byte AttrBitIndex, [MarshalAs(UnmanagedType.U1)] byte bSetOrClear);

            /// <summary>
            /// Each directory-listing import takes the same IntPtr by ref, so the value left by
            /// HN_FileFirst has to be kept in one variable and passed on to HN_FileNext,
            /// HN_FileCount, the indexed HN_FileName, HN_FileAttr, HN_FileSize, HN_FileTime calls
            /// and HN_FileClose.
            /// </summary>
            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_FileFirst@8"
            public extern static Int32 HN_FileFirst(int Com, ref IntPtr pDir);

            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_FileNext@8"
            public extern static Int32 HN_FileNext(int Com, ref IntPtr pDir);

            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_FileCount@8"
            public extern static Int32 HN_FileCount(int Com, ref IntPtr pDir);

            /// <summary>
            /// dwBufferLen is passed beside the array; keeping it equal to the array's length
            /// (HN_MAXPATH) keeps the two values consistent.
            /// </summary>
            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_FileName@16"
            public extern static Int32 HN_FileName(int Com, ref IntPtr pDir, Int32 dwIndex, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXPATH), In, Out] byte[] pszFileName, Int32 dwBufferLen);

            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_FileAttr@12"
            public extern static Int32 HN_FileAttr(int Com, ref IntPtr pDir, Int32 dwIndex, ref Int32 pdwAttr);

            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_FileSize@12"
            public extern static Int32 HN_FileSize(int Com, ref IntPtr pDir, Int32 dwIndex, ref Int32 pdwFileSize);

            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_FileTime@12"
            public extern static Int32 HN_FileTime(int Com, ref IntPtr pDir, Int32 dwIndex, ref SuperCom.TFDATE pDate);

            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_FileClose@8"
            public extern static Int32 HN_FileClose(int Com, ref IntPtr pDir);

            /// <summary>
            /// InfoProc is a raw function pointer; a managed delegate must be converted with
            /// Marshal.GetFunctionPointerForDelegate and kept referenced while native code may call
            /// it, or the garbage collector can reclaim it.
            /// </summary>
            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_SendFile@16"
            public extern static Int32 HN_SendFile(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXPATH), In, Out] byte[] pszSourceFileName,
                                    [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXPATH), In, Out] byte[] pszDestFileName,
                                    IntPtr InfoProc);

            /// <summary>
            /// Same parameters as HN_SendFile: source path, destination path and an InfoProc
            /// pointer.
            /// </summary>
            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_ReceiveFile@16"
            public extern static Int32 HN_ReceiveFile(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXPATH), In, Out] byte[] pszSourceFileName,
                                     [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXPATH), In, Out] byte[] pszDestFileName,
                                     IntPtr InfoProc);

            /// <summary>
            /// Takes no port, so it works only on the response bytes given; its length parameter is
            /// Int32, unlike the Int16 length in HN_GetLastError.
            /// </summary>
            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "HN_ErrorFromResponse@16"
            public extern static Int32 HN_ErrorFromResponse([MarshalAs(UnmanagedType.LPArray, SizeConst = 80), In, Out] byte[] pszResponse, Int32 wResponseLen,
                                        [MarshalAs(UnmanagedType.LPArray, SizeConst = 80), In, Out] byte[] pszErrorText, ref Int32 pwErrorTextLen);

            /// <summary>
            /// The request is declared as 16 bytes with its own count, the response as
            /// HN_MAXTELEGRAM bytes with its length reported through pwResponseCount.
            /// </summary>
            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "LSV2_Exchange_Request@16"
            public extern static Int32 LSV2_Exchange_Request(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16), In] byte[] pszRequest,
                                            Int32 wRequestCount, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXTELEGRAM), In, Out] byte[] pszResponse, ref Int32 pwResponseCount);

            /// <summary>
            /// Only the receive count is ref, so the native side can report how many bytes it
            /// placed in the buffer.
            /// </summary>
            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "LSV2_RxMessage@12"
            public extern static Int32 LSV2_RxMessage(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXTELEGRAM), In, Out] byte[] pszRxBuffer,
                                            ref Int32 pwRxBufferCount);

            /// <summary>
            /// The transmit count is passed by value, as nothing comes back through it.
            /// </summary>
            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "LSV2_TxMessage@12"
            public extern static Int32 LSV2_TxMessage(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXTELEGRAM), In, Out] byte[] pszRequest,
                                            Int32 dwRequestCount);

            /// <summary>
            /// The request count goes by value and the receive-buffer count by ref.
            /// </summary>
            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "LSV2_TxRxMessage@16"
            public extern static Int32 LSV2_TxRxMessage(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXTELEGRAM), In, Out] byte[] pszRequest,
                                            Int32 wRequestCount, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXTELEGRAM), In, Out] byte[] pszRxBuffer,
                                            ref Int32 pwRxBufferCount);

            /// <summary>
            /// Reverses the pattern of LSV2_TxRxMessage: the first buffer's count is ref and the
            /// second buffer's count is by value.
            /// </summary>
            [DllImport("P_LSV2HN.DLL", ExactSpelling = true)]	// "LSV2_RxTxMessage@16"
            public extern static Int32 LSV2_RxTxMessage(int Com, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXTELEGRAM), In, Out] byte[] pszRequest,
                                            ref Int32 pwRequestCount, [MarshalAs(UnmanagedType.LPArray, SizeConst = HN_MAXTELEGRAM), In, Out] byte[] pszResponse,
                                            Int32 wResponseCount);

        //==========================================================================================
        // Class HN_SYSTEM_PARAMS
        //------------------------------------------------------------------------------------------
        [CLSCompliant(false)]
        public class HN_SYSTEM_PARAMS
        {
            //*************************
            // Property
            //*************************
            _THNSYSPARS m_SysPars;
            /// <summary>
            /// Holds the Int32 result of HN_GetSystemParam; Values is parsed from the buffer
            /// whatever that result was, so RetCode tells whether Values holds a real reply.
            /// </summary>
            Int32 m_RetCode;
            [CLSCompliant(false)]
            public _THNSYSPARS Values { get { return m_SysPars; } }
            public Int32 RetCode { get { return m_RetCode; } }

                    /// <summary>
                    /// Field initialisers run before the constructor body, so this 256-byte buffer
                    /// exists when the constructor hands it to native code; its size equals the
                    /// marshalled size of _THNSYSPARS.
                    /// </summary>
                    byte[] szBuffer = new byte[HN_MAXTELEGRAM];
            //**************************************************
            // Constructor
            //**************************************************
            public unsafe HN_SYSTEM_PARAMS(int Com)
            {
                    // Uses the byte-array overload, which fills szBuffer in place.
                    m_RetCode = SuperCom.PLSV2.Heidenhain.HN_GetSystemParam(Com, szBuffer);
                    // fixed pins the array so its address stays valid while PtrToStructure copies
                    // the 256 bytes into a new struct, with new arrays for cmd and the reserved
                    // fields; the class must be compiled with unsafe code enabled.
                    fixed(byte *pointer = szBuffer)
                        m_SysPars = (_THNSYSPARS)Marshal.PtrToStructure(new IntPtr(pointer), typeof(_THNSYSPARS));
            }
        }

		//**************************************************
		// Structs
		//**************************************************
		    [CLSCompliant(false)]
		    [StructLayout(LayoutKind.Sequential, Pack = 1)]
		    public struct _THNSYSPARS
		    {
			    /// <summary>
			    /// Pack = 1 removes padding, so offsets follow field sizes exactly: cmd fills bytes
			    /// 0-3, the fourteen Int32 fields bytes 4-59, StringLength byte 60.
			    /// </summary>
			    [MarshalAs(UnmanagedType.ByValArray, SizeConst = HN_CMD_LENGTH)]
			    public byte[] cmd;

			    //****************
			    //Necessary parameters for memory access
			    //--------------
			    public Int32 MarkerStart;	/*Starting address Mx       */
			    public Int32 Markers;		/*Number of marker Mx        */
			    public Int32 InputStart;	/*Starting address Ix       */
			    public Int32 Inputs;		/*Number of inputs Ix        */
			    public Int32 OutputStart;	/*Starting address Ox       */
			    public Int32 Outputs;		/*Number of Outputs Ox       */
			    public Int32 CounterStart;	/*Starting address Cx       */
			    public Int32 Counters;		/*Number of Counter Cx       */
			    public Int32 TimerStart;	/*Starting address Tx       */
			    public Int32 Timers;		/*Number of Timer Tx        */
			    public Int32 WordStart;		/*Starting address Wx       */
			    public Int32 Words;			/*Number of Words Wx        */
			    public Int32 StringStart;	/*Starting address STx      */
			    public Int32 Strings;		/*Number of Strings STx     */
			    public byte StringLength;   /*Length of string memory parameter STx  */

			    /// <summary>
			    /// res1's 7 bytes cover offsets 61-67 and bring the screen group to offset 68.
			    /// </summary>
			    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
			    public byte[] res1;		    /* Reserved*/

			    //****************
			    //Parameters for screen operations
			    //--------------
			    public byte ScreenAnz;		/* Number of screens available on ITNC  */
			    /// <summary>
			    /// The eight single-byte fields from ScreenAnz to res2 occupy offsets 68-75, and
			    /// ScreenMaxX and ScreenMaxY are Int16 at 76 and 78.
			    /// </summary>
			    public byte WinAnz;			/* Number of windows                    */
			    public byte WindefAnz;		/* Number of window definitions         */
			    public byte PalAnz;			/* Number of colors periphery           */
			    public byte PalColors;		/* Number of colors periphery period    */
			    public byte FontAnz;		/* Number of written fonts              */
			    public byte BorderColor;	/* color of the window border (if available)*/
			    public byte res2;	        /* color of the window background (if available) */
			    public Int16 ScreenMaxX;	/* Width of screen dump    */
			    public Int16 ScreenMaxY;	/* Height of the screen dump    */

			    /// <summary>
			    /// res3 covers offsets 80-99.
			    /// </summary>
			    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
			    public byte[] res3;

			    //****************
			    //Parameters for operating system status
			    //--------------
			    public byte LSV2Version;         /* LSV2 version: index version supported   */
			    /// <summary>
			    /// LSV2Version sits at offset 100 and LSV2VersionIndex at 101.
			    /// </summary>
			    public byte LSV2VersionIndex;    /* LSV2 version index version supported    */

			    /// <summary>
			    /// These 154 reserved bytes cover offsets 102-255, making the struct 256 bytes,
			    /// equal to HN_MAXTELEGRAM and to the buffer HN_SYSTEM_PARAMS parses; changing any
			    /// field size without adjusting a reserved array shifts every later offset.
			    /// </summary>
			    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 154)]
			    public byte[] res4;		    /* Reserved*/
		    } //_THNSYSPARS

			} // Heidenhain

    //==========================================================================================
}   // PLSV2

    } // SuperCom
}
