/*
 * Keeps one engine port's line settings in fields and sends them all through a single ComSetState
 * whenever one changes, but only while the port is open. Opening calls ComInit and then resends
 * the stored settings, so values set beforehand take effect at open. Buffer counts and the DCD and
 * DSR lines are asked of the engine on each read. Break and RThreshold are cached here instead.
 * The constructors keep only the port number and ignore the form or window.
 */
using System;
using System.Windows.Forms;

namespace SYRAVIO.Comm
{
    //==========================================================================================
    // class TSCom: one port of the comm engine, its settings and its state
    //------------------------------------------------------------------------------------------
    public class TSCom
    {
        /// <summary>
        /// The engine's port number, passed to every engine call this class makes.
        /// </summary>
        private readonly int m_CommId;
        /// <summary>
        /// True only after ComInit returned nonzero; while false, setters only store their values.
        /// </summary>
        private bool m_PortOpen;
        /// <summary>
        /// Defaults sent at the first open unless set before: 9600 baud, no parity, 8 data bits,
        /// one stop bit, no handshake.
        /// </summary>
        private int m_BaudRate = 9600;
        private Parity m_Parity = Parity.None;
        private byte m_DataBits = 8;
        private StopBits m_StopBits = StopBits.One;
        private Handshaking m_Handshaking = Handshaking.SCOMM_HANDSHAKE_NONE;
        private bool m_Break;
        /// <summary>
        /// Only stored and returned; nothing in this class reads it.
        /// </summary>
        private int m_RThreshold = 1;

        // frm: the form that would get the port's events; none are sent here
        public TSCom(int Com, Form frm)
        {
            m_CommId = Com;
        }

        // hWnd: the window that would get the port's events; none are sent here
        public TSCom(int Com, IntPtr hWnd)
        {
            m_CommId = Com;
        }

        // Hands the settings on to the port, if it is open
        private void SetState()
        {
            if (m_PortOpen)
            {
                // All five settings go out together, so a change to one resends the other four;
                // the Parity, StopBits and Handshaking values are passed as their numbers.
                SuperCom.ComSetState(m_CommId, m_BaudRate, (byte)m_Parity, m_DataBits, (byte)m_StopBits, (int)m_Handshaking);
            }
        }

        public int CommId
        {
            get
            {
                return m_CommId;
            }
        }

        public bool PortOpen
        {
            get
            {
                return m_PortOpen;
            }
            set
            {
                if (value && !m_PortOpen)
                {
                    // A zero from ComInit leaves the port closed, and SetState then sends nothing.
                    // Setting true on an open port does nothing.
                    m_PortOpen = SuperCom.ToBool(SuperCom.ComInit(m_CommId));
                    // Runs after m_PortOpen is set, so its guard passes and the stored settings
                    // reach the freshly opened port.
                    SetState();
                }
                else if (!value && m_PortOpen)
                {
                    // The result of ComReset is not checked; the port counts as closed either way.
                    SuperCom.ComReset(m_CommId);
                    m_PortOpen = false;
                }
            }
        }

        public int BaudRate
        {
            get
            {
                return m_BaudRate;
            }
            set
            {
                m_BaudRate = value;
                SetState();
            }
        }

        public Parity Parity
        {
            get
            {
                return m_Parity;
            }
            set
            {
                m_Parity = value;
                SetState();
            }
        }

        public byte DataBits
        {
            get
            {
                return m_DataBits;
            }
            set
            {
                m_DataBits = value;
                SetState();
            }
        }

        public StopBits StopBits
        {
            get
            {
                return m_StopBits;
            }
            set
            {
                m_StopBits = value;
                SetState();
            }
        }

        public Handshaking Handshaking
        {
            get
            {
                return m_Handshaking;
            }
            set
            {
                m_Handshaking = value;
                SetState();
            }
        }

        // Bytes waiting in the receive buffer; 0 clears it
        public int InBufferCount
        {
            get
            {
                return SuperCom.ComBufferUsed(m_CommId, SuperCom.BUFFER_IN);
            }
            set
            {
                // Only 0 has an effect: it flushes the receive buffer, and any other value is
                // ignored.
                if (value == 0)
                {
                    SuperCom.ComBufferFlush(m_CommId, SuperCom.BUFFER_IN);
                }
            }
        }

        // Bytes waiting in the send buffer; 0 clears it
        public int OutBufferCount
        {
            get
            {
                return SuperCom.ComBufferUsed(m_CommId, SuperCom.BUFFER_OUT);
            }
            set
            {
                if (value == 0)
                {
                    // As with the receive buffer, nonzero values are ignored.
                    SuperCom.ComBufferFlush(m_CommId, SuperCom.BUFFER_OUT);
                }
            }
        }

        public bool Break
        {
            get
            {
                return m_Break;
            }
            set
            {
                // Sent even when the value is unchanged, and its result is not checked. The getter
                // returns this cached flag and does not ask the engine.
                SuperCom.ComBreak(m_CommId, value ? 1 : 0);
                m_Break = value;
            }
        }

        public bool CDHolding
        {
            get
            {
                // Any nonzero engine result reads as true.
                return SuperCom.ToBool(SuperCom.ComStateDCD(m_CommId));
            }
        }

        public bool DSRHolding
        {
            get
            {
                return SuperCom.ToBool(SuperCom.ComStateDSR(m_CommId));
            }
        }

        // Bytes received before the receive event would be raised
        public int RThreshold
        {
            get
            {
                return m_RThreshold;
            }
            set
            {
                m_RThreshold = value;
            }
        }
    }
}
