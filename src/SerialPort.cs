/*
 * Wraps a serial port behind methods for opening, reading, writing and line control, backed by a
 * TSCom instance and by static SuperCom calls that address the port through its CommId. The port
 * name is reduced to a zero-based port number when the object is built. Line settings, buffer
 * counts, break state and handshake go to TSCom, while the timeouts and the newline string are
 * kept here and passed into each read or write call. Read, ReadByte and Write throw
 * InvalidOperationException until Open has run. The file also declares the numeric code sets used
 * with the library.
 */
using System;
using System.Windows.Forms;

namespace SYRAVIO.Comm
{
    /// <summary>
    /// Serial port class on top of SuperCom
    /// </summary>
    public class SerialPort
    {
        /// <summary>
        /// WriteLine appends this terminator and ReadLine searches for it. It is a lone carriage
        /// return by default.
        /// </summary>
        string m_NewLine = "\r";
        /// <summary>
        /// Passed unchanged to every SuperCom read or write call, so a change takes effect on the
        /// next call.
        /// </summary>
        int m_ReadTimeOut = 100;
        int m_WriteTimeOut = 100;
        int m_ReadBufferSize = 4096;
        int m_WriteBufferSize = 2048;


        /// <summary>
        /// Created once in init and used for the life of the object. Every property and call goes
        /// through it or its CommId.
        /// </summary>
        private TSCom SCom;


        /// <summary>
        /// Takes the run of digits at the end of the name as a one-based port number and stores it
        /// zero-based: "COM3" gives 2 and "COM10" gives 9. A name with no trailing digits, such as
        /// "PORT", gives 0, and "COM0" gives -1.
        /// </summary>
        private void init(string portName, Form frm)
        {
            int num = 0;
            string tmp = "";
            int i = portName.Length;
            while (i > 0)
            {
                --i;
                if (!char.IsDigit(portName[i]))
                    break;
                tmp = portName[i] + tmp;
            }
            if (tmp.Length > 0)
                num = Convert.ToInt32(tmp) - 1;

            SCom = new TSCom(num, frm);
        }

        /// <summary>
        /// Parses the name in the same way but gives TSCom IntPtr.Zero whatever object is passed.
        /// </summary>
        private void init(string portName, object frm)
        {
            int num = 0;
            string tmp = "";
            int i = portName.Length;
            while (i > 0)
            {
                --i;
                if (!char.IsDigit(portName[i]))
                    break;
                tmp = portName[i] + tmp;
            }
            if (tmp.Length > 0)
                num = Convert.ToInt32(tmp) - 1;

            SCom = new TSCom(num, IntPtr.Zero);
        }


        public SerialPort(string portName, int baudRate, Parity parity,
            int dataBits, StopBits stopBits)
        {
            // The cast selects the Form overload, so TSCom receives a null form. Any setting that
            // a constructor does not take is left as TSCom has it.
            init(portName, (Form)null);
            this.BaudRate = baudRate;
            this.Parity = parity;
            this.DataBits = dataBits;
            this.StopBits = stopBits;
        }

        public SerialPort(string portName, int baudRate, Parity parity, int dataBits)
        {
            init(portName, (Form)null);
            this.BaudRate = baudRate;
            this.Parity = parity;
            this.DataBits = dataBits;
        }

        public SerialPort(string portName, int baudRate, Parity parity)
        {
            init(portName, (Form)null);
            this.BaudRate = baudRate;
            this.Parity = parity;
        }

        public SerialPort(string portName, int baudRate)
        {
            init(portName, (Form)null);
            this.BaudRate = baudRate;
        }

        public SerialPort(string portName)
        {
            init(portName, (Form)null);
        }

        /// <summary>
        /// With no name the port is COM1, which init stores as port number 0.
        /// </summary>
        public SerialPort()
        {
            init("COM1", (Form)null);
        }

        public SerialPort(string portName, int baudRate, 
            Parity parity, int dataBits,
            StopBits stopBits, Form frm1)
        {
            init(portName, frm1);
            this.BaudRate = baudRate;
            this.Parity = parity;
            this.DataBits = dataBits;
            this.StopBits = stopBits;
        }

        public SerialPort(string portName, int baudRate,
            Parity parity, int dataBits,Form frm1)
        {
            init(portName, frm1);
            this.BaudRate = baudRate;
            this.Parity = parity;
            this.DataBits = dataBits;
        }

        public SerialPort(string portName, int baudRate, Parity parity, Form frm1)
        {
            init(portName, frm1);
            this.BaudRate = baudRate;
            this.Parity = parity;
        }

        public SerialPort(string portName, int baudRate, Form frm1)
        {
            init(portName, frm1);
            this.BaudRate = baudRate;
        }

        public SerialPort(string portName, Form frm1)
        {
            init(portName, frm1);
        }

        public SerialPort(Form frm1)
        {
            init("COM1", frm1);
        }

        public void Open()
        {
            SCom.PortOpen = true;
        }

        public void Close()
        {
            SCom.PortOpen = false;
        }

        /// <summary>
        /// Discarding works by setting the library's buffer count to zero.
        /// </summary>
        public void DiscardInBuffer()
        {
            SCom.InBufferCount = 0;
        }

        public void DiscardOutBuffer()
        {
            SCom.OutBufferCount = 0;
        }

        /// <summary>
        /// Reads up to count bytes into buffer at offset, waiting at most ReadTimeout. It returns
        /// the number actually read, which can be less than count, and throws TimeoutException when
        /// nothing arrived. The checks run in this order: null buffer, closed port, then range.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException();
            }
            if (!SCom.PortOpen)
            {
                throw new InvalidOperationException();
            }
            if (offset < 0 || count < 0 || offset + count > buffer.Length)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (offset + count > buffer.Length)
            {
                throw new ArgumentException();
            }
            int processed = SuperCom.ReadBuffer(SCom.CommId, buffer, offset, m_ReadTimeOut, count);
            if (processed == 0)
            {
                throw new TimeoutException();
            }
            return processed;   // Bytes processed
        }

        public int ReadByte()
        {
            byte bCh = 0;
            if (!SCom.PortOpen)
            {
                throw new InvalidOperationException();
            }

            // RS_RXInTime must return 1 for success; any other result becomes a TimeoutException.
            // A received byte comes back as an int in 0..255.
            if (1 == SuperCom.RS_RXInTime(SCom.CommId, ref bCh, m_ReadTimeOut))
            {
                return bCh;
            }
            throw new TimeoutException();
        }

        public char ReadChar()
        {
            return (char)ReadByte();
        }

        /// <summary>
        /// Reads one character at a time until the text read so far contains value, then returns it
        /// with every occurrence of value removed: reading "OK" plus a carriage return, with
        /// NewLine at its default, returns "OK". A timeout on any character throws, and the
        /// characters already read are lost.
        /// </summary>
        public string ReadTo(string value)
        {
            string line = "";

            do
            {
                char ch = ReadChar();
                line += ch;

            } while (!line.Contains(value));

            return line.Replace(value, "");

        }
        public string  ReadLine()
        {
            return ReadTo(m_NewLine);
        }

        /// <summary>
        /// Writes count bytes from offset within WriteTimeout. If the library reports fewer bytes
        /// written than requested, it throws TimeoutException.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException();
            }
            if (!SCom.PortOpen)
            {
                throw new InvalidOperationException();
            }
            if (offset < 0 || count < 0 || offset + count > buffer.Length)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (offset + count > buffer.Length)
            {
                throw new ArgumentException();
            }

            int processed = SuperCom.WriteBuffer(SCom.CommId, buffer, offset, m_WriteTimeOut, count);
            if (processed < count)
            {
                throw new TimeoutException();
            }
        }

        public void Write(string text)
        {
            byte[] TxData = SuperCom.StringToByteArray(text);
            Write(TxData, 0, TxData.Length);
        }


        /// <summary>
        /// A peer whose ReadLine uses the same NewLine gets the text back without the terminator.
        /// </summary>
        public void WriteLine(string text)
        {
            Write(text + m_NewLine);
        }

        public string NewLine
        {
            get
            {
                return m_NewLine;
            }

            set
            {
                m_NewLine = value;
            }
        }

        public bool IsOpen
        {
            get
            {
                return SCom.PortOpen;
            }
        }



        /// <summary>
        /// TSCom holds the value as a byte, so the setter casts it on the way in.
        /// </summary>
        public int DataBits
        {
            get
            {
                return SCom.DataBits;
            }
            set
            {
                SCom.DataBits = (byte)value;
            }
        }

        public Parity Parity
        {
            get
            {
                return SCom.Parity;
            }
            set
            {
                SCom.Parity = value;
            }
        }

        public int BaudRate
        {
            get
            {
                return SCom.BaudRate;

            }
            set
            {
                SCom.BaudRate = value;
            }
        }

        public StopBits StopBits
        {
            get
            {
                return SCom.StopBits;
            }
            set
            {
                SCom.StopBits = value;
            }
        }



        public bool BreakState
        {
            get
            {
                return SCom.Break;
            }
            set
            {
                SCom.Break = value;
            }
        }

        public int BytesToRead
        {
            get
            {
                return SCom.InBufferCount;
            }
        }

        public int BytesToWrite
        {
            get
            {
                return SCom.OutBufferCount;
            }
        }

        public bool CDHolding
        {
            get
            {
                return SCom.CDHolding;
            }
        }

        public bool DsrHolding
        {
            get
            {
                return SCom.DSRHolding;
            }
        }

        public bool DiscardNull
        {
            get
            {
                return false;
            }
            set
            {
             
            }
        }

        /// <summary>
        /// Read back from the line state through ComStateDTR rather than from a stored flag.
        /// </summary>
        public bool DtrEnable
        {
            get
            {
                return SuperCom.ToBool(SuperCom.ComStateDTR(SCom.CommId));
            }
            set
            {
                if (value)
                {
                    SuperCom.ComDTROn(SCom.CommId);
                }
                else
                {
                    SuperCom.ComDTROff(SCom.CommId);
                }
            }
        }

        public bool RtsEnable
        {
            get
            {
                return SuperCom.ToBool(SuperCom.ComStateRTS(SCom.CommId));
            }
            set
            {
                if (value)
                {
                    SuperCom.ComRTSOn(SCom.CommId);
                }
                else
                {
                    SuperCom.ComRTSOff(SCom.CommId);
                }
            }
        }

        /// <summary>
        /// Converts by number between Handshake and the library's Handshaking. RequestToSend (16)
        /// maps to the value shared by SCOMM_HANDSHAKE_RTS and SCOMM_HANDSHAKE_CTS, and 144 maps to
        /// the combined value. A library value such as 32 comes back as a Handshake with no named
        /// member.
        /// </summary>
        public Handshake Handshake
        {
            get
            {
                return (Handshake)SCom.Handshaking; 
            }
            set
            {
                SCom.Handshaking = (Handshaking)value;
            }
        }

        public int ReadBufferSize
        {
            get
            {
                return m_ReadBufferSize;
            }
            set
            {
                m_ReadBufferSize = value;
            }
        }

        public int WriteBufferSize
        {
            get
            {
                return m_WriteBufferSize;
            }
            set
            {
                m_WriteBufferSize = value;
            }
        }

        public int ReadTimeout
        {
            get
            {
                return m_ReadTimeOut;
            }
            set
            {
                m_ReadTimeOut = value;
            }
        }

        public int WriteTimeout
        {
            get
            {
                return m_WriteTimeOut;
            }
            set
            {
                m_WriteTimeOut = value;
            }
        }


        /// <summary>
        /// Probes port indices 0 to 254 and lists each one whose presence check returns 1, named
        /// one-based, so index 0 is reported as COM1. The array grows by one for each port found
        /// and stays empty when none are found.
        /// </summary>
        public string[] GetPortNames()
        {
            string[] portlist = new string[0];   // any port
            for (int i = 0; i < 0xFF; i++)
            {
                if (1 == SuperCom.ComPortPresent(i))
                {
                    Array.Resize(ref portlist, portlist.Length + 1);
                    portlist[portlist.Length - 1] = "COM" + (i + 1).ToString();
                }
            }

            return  portlist;
        }

        public int ReceivedBytesThreshold
        {
            get
            {
                return SCom.RThreshold;
            }
            set
            {
                SCom.RThreshold = value;
            }
        }


    }

    #region Types
    /// <summary>
    /// The library's port kinds; the codes are not contiguous, and 255 marks an invalid type.
    /// </summary>
    public enum ComType
    {
        COMTYPE_INVALID = 255,//0xff,
        COMTYPE_RS232 = 0,
        COMTYPE_RS485 = 1,
        COMTYPE_ISDN = 10,
        COMTYPE_TAPI = 2,
        COMTYPE_WINSOCK_SERVER = 21,
        COMTYPE_WINSOCK_CLIENT = 22
    }
    public enum FIFOControl
    {
        SCOMM_FIFO_OFF = 0,
        SCOMM_FIFO_LOW = 1,
        SCOMM_FIFO_MEDIUM = 2,
        SCOMM_FIFO_HIGH = 3
    }

    /// <summary>
    /// Bit values: 16 for the RTS/CTS pair, 32 for DTR/DSR and 128 for XON/XOFF, so 144 is 16 and
    /// 128 together. Several names share a value, so converting such a value to text yields only
    /// one of them.
    /// </summary>
    public enum Handshaking
    {
        SCOMM_HANDSHAKE_NONE = 0,
        SCOMM_HANDSHAKE_XONXOFF = 128,// 0x00000080
        SCOMM_HANDSHAKE_RTS = 16,// 0x00000010
        SCOMM_HANDSHAKE_CTS = 16,       // 0x00000010
        SCOMM_HANDSHAKE_RTSXONXOFF = 144, // 0x00000090
        SCOMM_HANDSHAKE_CTSXONXOFF = 144, // 0x00000090
        SCOMM_HANDSHAKE_DTR = 32,// 0x00000020
        SCOMM_HANDSHAKE_DSR = 32,       // 0x00000020
        SCOMM_HANDSHAKE_DTRXONXOFF = 144, // 0x00000090
        SCOMM_HANDSHAKE_DSRXONXOFF = 144  // 0x00000090
    }

    /// <summary>
    /// Each filter is a separate bit in the high byte, so filters can be combined with bitwise OR.
    /// </summary>
    public enum DataFilter
    {
        FLAG_DATA_FILTER_TX_ADD_NULL = 0x04000000,
        FLAG_DATA_FILTER_TX_DOUBLE_FF = 0x08000000,
        FLAG_DATA_FILTER_RX_STRIP_FF = 0x10000000,
        FLAG_DATA_FILTER_TX_STRIP_NULL = 0x02000000,
        FLAG_DATA_FILTER_RX_STRIP_NULL = 0x01000000,
    }

    /// <summary>
    /// Holds the same numbers as Parity, name for name, so each enum can be cast to the other.
    /// </summary>
    public enum PARITY_VALUE
    {
        NONE = 78,
        EVEN = 69,
        ODD = 79,
        MARK = 77,
        SPACE = 83
    }

    public enum ConnectMode
    {
        NonBlocking,
        Blocking
    }

    public enum OnPlugEventCode
    {
        SCOMM_PORT_STATE_NOTHING = 0,
        SCOMM_PORT_STATE_PLUGGED = 1,
        SCOMM_PORT_STATE_UNPLUGGED = 2,
        SCOMM_NETWORK_STATE_PLUGGED = 11,
        SCOMM_NETWORK_STATE_UNPLUGGED = 12,
    }
    public enum OnDataPacketEventCode
    {
        SCOMM_DATAPACKET_ERR = 0,
        SCOMM_DATAPACKET_OK = 1,
        SCOMM_DATAPACKET_NOK = 2
    }


    /// <summary>
    /// Bits for building an event mask. SCOMM_EV_RLSD equals SCOMM_EV_CD, and SCOMM_EV_3964 is the
    /// sign bit of a 32-bit int.
    /// </summary>
    public enum OnCommEventCode
    {
        SCOMM_EV_SEND = 4,
        SCOMM_EV_RECEIVE = 1,
        SCOMM_EV_CTS = 8,
        SCOMM_EV_DSR = 16,
        SCOMM_EV_CD = 32,
        SCOMM_EV_RING = 256,
        SCOMM_EV_CHAR = 2,
        SCOMM_EV_TRIGGER = 134217728,
        SCOMM_EV_3964 = -2147483648,
        SCOMM_EV_RLSD = 32,
        SCOMM_EV_BREAK = 64,
        SCOMM_EV_RX80FULL = 1024,
        SCOMM_EV_TXCACHE_EMPTY = 4096,
        SCOMM_EV_RXCOUNT = 33554432
    }

    public enum PortPresent
    {
        SCOMM_PORT_UNAVAILABLE = 0,
        SCOMM_PORT_AVAILABLE_READY = 1,
        SCOMM_PORT_AVAILABLE_BUSY = 2,
    }

    public enum InputMode
    {
        comInputModeText = 0,
        comInputModeBinary = 1,
        comInputModeHexString = 2
    }

    /// <summary>
    /// The flags start at 16, so the receive choices 1 to 8 fit below them and can be added to the
    /// flags. FO_XMODEM_REQ_FILE contains the FO_XMODEM_REQ_FILE_INFO bit and equals
    /// FO_KERMIT_REQ_FILE.
    /// </summary>
    public enum FileOptions
    {
        FO_HONOR_DIR = 16,
        FO_HONOR_OPTIONS = 32,
        FO_ZM_RESUME = 64,
        FO_ZM_SKIP_IF_ABSENT = 128,
        FO_ZM_TXNORZ = 256,
        FO_XMODEM_REQ_FILE_INFO = 4096,
        FO_XMODEM_REQ_FILE = 12288,
        FO_KERMIT_REQ_FILE = 12288,

        FO_ZM_RX_NEWER_OR_LONGER = 1,
        FO_ZM_RX_IF_CRC = 2,
        FO_ZM_RX_APPEND = 3,
        FO_ZM_RX_REPLACE = 4,
        FO_ZM_RX_NEWER = 5,
        FO_ZM_RX_IF_DIFFERENT = 6,
        FO_ZM_RX_IF_ABSENT = 7,
        FO_ZM_RX_CHANGE_NAME = 8
    }

    public enum Parity
    {       
        None = 78,
        Even = 69,
        Odd = 79,
        Mark = 77,
        Space = 83
    }

    /// <summary>
    /// The values match Handshaking, so the Handshake property can cast between the two enums.
    /// </summary>
    public enum Handshake
    {
        None = 0,
        RequestToSend = 16,
        RequestToSendXOnXOff = 144
    }
#endregion

}
