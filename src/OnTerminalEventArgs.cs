using System;

namespace SYRAVIO.Comm
{
    //==========================================================================================
    // class OnTerminalEventArgs: one terminal action for CTermVideo.OnTerminal
    //------------------------------------------------------------------------------------------
    public class OnTerminalEventArgs : EventArgs
    {
        private readonly int m_ComId;
        private readonly int m_EventCode;
        private SuperCom.TSCRPOS m_ScrPos;
        private readonly byte[] m_Msg;
        private readonly short m_wParam;
        private int m_RetCode;

        public OnTerminalEventArgs(int ComId, int EventCode, SuperCom.TSCRPOS ScrPos, byte[] Msg, short wParam)
        {
            m_ComId = ComId;
            m_EventCode = EventCode;
            m_ScrPos = ScrPos;
            m_Msg = Msg;
            m_wParam = wParam;
        }

        // The port the terminal action came from
        public int ComId
        {
            get
            {
                return m_ComId;
            }
        }

        // The action: a SuperCom.TVT52ACTION or SuperCom.TANSIACTION value
        public int EventCode
        {
            get
            {
                return m_EventCode;
            }
        }

        // Screen position, 1-based; read and written by the action
        public SuperCom.TSCRPOS ScrPos
        {
            get
            {
                return m_ScrPos;
            }
            set
            {
                m_ScrPos = value;
            }
        }

        // The action's message, such as the VT52 user function's code
        public byte[] Msg
        {
            get
            {
                return m_Msg;
            }
        }

        // The action's count or code
        public short wParam
        {
            get
            {
                return m_wParam;
            }
        }

        public int RetCode
        {
            get
            {
                return m_RetCode;
            }
            set
            {
                m_RetCode = value;
            }
        }
    }
}
