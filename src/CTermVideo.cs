/*
 * Keeps a character grid that mirrors a terminal screen, with a cursor, and changes it from two
 * sides: callers write text through WriteStr and WriteLnStr, and a terminal emulator reports VT52
 * or ANSI control actions through OnTerminal, which map them onto the same grid and cursor
 * methods. All methods share the grid, the cursor and the scroll state, and they guard them with
 * one lock object. Each method that changes the grid calls the abstract RefresScreen or
 * RefresCursor so that a derived class can redraw. Emulator positions are one-based while the grid
 * is zero-based, so each handler subtracts or adds one at that boundary.
 */
using System;
using System.Text;

namespace SYRAVIO.Comm
{
    /// <summary>
    /// Derived classes supply the drawing. RefresScreen and RefresCursor are called while m_Lock is
    /// held, and because C# locks are reentrant, an implementation may read ScreenString or
    /// WherePos on the same thread without blocking.
    /// </summary>
    public abstract class CTermVideo
    {
        /// <summary>
        /// Right and bottom hold the highest valid zero-based indices, so the defaults give an 80
        /// by 25 grid. The sized constructor overrides them before init allocates the array.
        /// </summary>
        private readonly int m_ScreenRight = 79;
        private readonly int m_ScreenBottom = 24;
        /// <summary>
        /// Left and top are never assigned, so they stay zero.
        /// </summary>
        private readonly int m_ScreenLeft;
        private readonly int m_ScreenTop;

        private bool  m_LocalEcho = true;
        /// <summary>
        /// One lock covers the grid and the cursor. The same thread may take it again, and the
        /// clear handlers rely on this when they nest GotoXY and ClrEol calls.
        /// </summary>
        private object m_Lock = new object();

        private string m_VideoNewLine = "\r\n";
        private char m_VideoFillChar = ' ';
        private SuperCom.TTERMTYPE m_TermType = SuperCom.TTERMTYPE.TT_VT52;

        private bool bScroll;                    // scroll at the bottom, else stop writing
        private bool bNewLinePending;            // a new line at the bottom waits for the next write

        /// <summary>
        /// The grid is indexed as [line, column], sized by init to (bottom + 1) by (right + 1).
        /// </summary>
        private char[,] m_scr;

        /// <summary>
        /// Zero-based cursor position. GotoXY accepts only values inside the bounds, and DoWriteStr
        /// keeps them there while it wraps.
        /// </summary>
        private int m_Line;
        private int m_Col;

        /// <summary>
        /// DoWriteStr sets these to the line where the last write began and the line where it
        /// ended. init sets them to span the whole screen.
        /// </summary>
        private int chgLineFrom;
        private int chgLineTo;


        // Default constructor
        public CTermVideo()
        {
            init();
        }

        /// <summary>
        /// Lines and Columns are counts but are stored as last indices: 24 lines by 40 columns
        /// gives bottom 23 and right 39. Readonly fields can still be set here, before init sizes
        /// the grid from them.
        /// </summary>
        public CTermVideo(int Lines, int Columns)
        {
            m_ScreenRight = Columns - 1 ;
            m_ScreenBottom = Lines - 1;
            init();
        }

        // Perform a refresh of the screen
        public abstract void RefresScreen();
        public abstract void RefresCursor();

        /// <summary>
        /// Allocates and fills the grid without calling RefresScreen, so no abstract drawing code
        /// runs from a constructor.
        /// </summary>
        private void init()
        {
            chgLineFrom = m_ScreenTop;
            chgLineTo = m_ScreenBottom;
            m_scr = new char[m_ScreenBottom + 1, m_ScreenRight + 1];
            this.FillScreenWithChar(m_VideoFillChar);
        }

        /// <summary>
        /// ScreenString puts this separator between lines. WherePos counts its length, so changing
        /// it shifts the offsets that WherePos returns.
        /// </summary>
        public string VideoNewLine
        {
            get
            {
                return m_VideoNewLine;
            }

            set
            {
                m_VideoNewLine = value;
            }
        }

        public char VideoFillChar
        {
            get
            {
                return m_VideoFillChar;
            }

            set
            {
                m_VideoFillChar = value;
            }
        }

        /// <summary>
        /// Neither locks nor refreshes. Callers that need either one do it themselves, as
        /// FillScreen does.
        /// </summary>
        private void FillScreenWithChar(char cch)
        {
            for (int y = m_ScreenTop; y <= m_ScreenBottom; y++)
            {
                for (int x = m_ScreenLeft; x <= m_ScreenRight; x++)
                {
                    m_scr[y, x] = cch;
                }
            }
        }

        public void FillScreen(char cch)
        {
            lock (m_Lock)
            {
                FillScreenWithChar(cch);
                RefresScreen();
            }
        }

        /// <summary>
        /// Lines come out at full width, joined by VideoNewLine with none after the last line. The
        /// text is built under the lock, so a write cannot change the grid halfway through.
        /// </summary>
        public string ScreenString
        {
            get
            {
                System.Text.StringBuilder sbTmp = new System.Text.StringBuilder();
                int x, y;
                lock (m_Lock)
                {
                    for(y = m_ScreenTop; y <= m_ScreenBottom; y++)
                    {
                        for(x = m_ScreenLeft; x <= m_ScreenRight; x++)
                        {
                            sbTmp.Append(m_scr[y,x]);
                        }
                        if (y < m_ScreenBottom)
                        {
                            sbTmp.Append(m_VideoNewLine);
                        }
                    }
                }
                return sbTmp.ToString();
            }
        }

        public int WherePos
        {
            get
            {
                int pos = 0;
                lock (m_Lock)
                {
                    for (int y = m_ScreenTop; y < m_Line; y++)
                    {
                        pos += m_ScreenRight + 1 + m_VideoNewLine.Length;
                    }
                    pos += m_Col;
                }
                return pos;
            }
        }

        // Return the cursor to a specific location on the screen
        public void GotoXY(int x, int y)
        {
            // Each coordinate is checked on its own, so an out-of-range value is ignored while the
            // other still applies: GotoXY(0, 99) moves only the column. Every call cancels a
            // pending new line, so an explicit move is never followed by a deferred scroll.
            lock (m_Lock)
            {
                if (x >= m_ScreenLeft && x <= m_ScreenRight)
                {
                    m_Col = x;
                }
                if (y >= m_ScreenTop && y <= m_ScreenBottom)
                {
                    m_Line = y;
                }
                bNewLinePending = false;
                RefresCursor();
            }
        }

        // Collect the X position of the cursor
        public int WhereX
        {
            get
            {
                return m_Col;
            }
        }

        // Collect the Y position of the cursor
        public int WhereY
        {
            get
            {
                return m_Line;
            }
        }

        public SuperCom.TTERMTYPE TermType
        {
            get
            {
                return m_TermType;
            }

            set
            {
                m_TermType = value;
            }
        }

        public bool LocalEcho
        {
            get
            {
                return m_LocalEcho;
            }

            set
            {
                m_LocalEcho = value;
            }
        }

        public int ScreenLeft
        {
            get
            {
                return m_ScreenLeft;
            }
        }
        public int ScreenRight
        {
            get
            {
                return m_ScreenRight;
            }
        }
        public int ScreenTop
        {
            get
            {
                return m_ScreenTop;
            }
        }
        public int ScreenBottom
        {
            get
            {
                return m_ScreenBottom;
            }
        }

        private int DoWriteStr(string sText)
        {
            char cch;
            int ipos = 0;
            int len = sText.Length;
            // Carries out a new line that WriteLnStr left pending on the bottom line. The new text
            // then starts on a freshly cleared bottom line instead of overwriting that line.
            if (bNewLinePending)
            {
                bNewLinePending = false;
                DoScroll();
            }
            int line = chgLineFrom = m_Line;
            int col = m_Col;
            lock (m_Lock)
            {
                while (ipos < len)
                {
                    cch = sText[ipos++];
                    m_scr[line, col] = cch;
                    col++;
                    if (col > m_ScreenRight)
                    {
                        col = m_ScreenLeft;
                        line++;
                    }

                    // The cursor is pinned to the bottom-left cell before the scroll, so the next
                    // character lands in the row that DoScroll has just blanked.
                    if (line > m_ScreenBottom)
                    {
                        line = m_ScreenBottom;
                        col = m_ScreenLeft;
                        if (!bScroll) break; // end of write
                        DoScroll();
                    }
                }
                // The cursor moves to where writing stopped, also when the loop broke early.
                chgLineTo = m_Line = line;  // last line the text has written to
                m_Col = col;
            }
            return ipos;
        }

        // Writes a new line of data to the screen. Checks bScroll to determin
        // if text should scroll or posision at home. 
        public int WriteLnStr(string sText)
        {
            int ret = DoWriteStr(sText);
            // Must be read before GotoXY. At the bottom, GotoXY ignores the line past the bottom
            // and resets only the column.
            bool bBottom = m_Line == m_ScreenBottom;
            GotoXY(ScreenLeft, m_Line + 1);
            // GotoXY has just cleared the flag, so it can only be set after that call. With Scroll
            // off, the cursor stays at the start of the bottom line and the next write overwrites
            // that line.
            bNewLinePending = bScroll && bBottom;   // the next write scrolls to a new line
            RefresScreen();
            return ret;
        }

        // Writes data to the screen. Checks bScroll to determin
        // if text should scroll or posision at home. 
        public int WriteStr(string sText)
        {
            // Unlike WriteLnStr, this leaves the cursor right after the text.
            int ret = DoWriteStr(sText);
            RefresScreen();
            return ret;
        }

        // Writes data to the screen. Checks bScroll to determin
        // if text should scroll or posision at home. 
        public int WriteChar(char cch)
        {
            return WriteStr(Convert.ToString(cch));
        }

        // Writes data to the screen. Checks bScroll to determin
        // if text should scroll or posision at home. 
        public int WriteLnChar(char cch)
        {
            return WriteLnStr(Convert.ToString(cch));
        }

        // Clear a line on the screen. The lines after that line
        // are copied to one line up.
        public void LineDelete()
        {
            int y;
            int x;
            lock (m_Lock)
            {
                // Rows from the cursor line downward move up by one, which overwrites the cursor
                // line, and then the bottom row is blanked. On the bottom line, only the blanking
                // happens.
                for (y = m_Line; y < m_ScreenBottom; y++)
                {
                    for (x = 0; x <= m_ScreenRight; x++)
                    {
                        m_scr[y, x] = m_scr[y + 1, x];
                    }
                }

                for (x = 0; x <= m_ScreenRight; x++)
                {
                    m_scr[m_ScreenBottom, x] = m_VideoFillChar;
                }
                RefresScreen();
            }
        }


        // Insert a line on the screen. 
        // The lines after that line are copied to one line down.
        public void LineInsert()
        {
            int y;
            int x;
            lock (m_Lock)
            {
                // Copies from the bottom upward so each row is read before it is overwritten. The
                // old bottom row is lost and the cursor line is blanked.
                for (y = m_ScreenBottom - 1; y >= m_Line; y--)
                {
                    for (x = 0; x <= m_ScreenRight; x++)
                    {
                        m_scr[y + 1, x] = m_scr[y, x];
                    }
                }

                for (x = 0; x <= m_ScreenRight; x++)
                {
                    m_scr[m_Line, x] = m_VideoFillChar;
                }
                RefresScreen();
            }
        }

        public void ScrollUp()
        {
            int y;
            int x;
            lock (m_Lock)
            {
                // Moves the whole grid up whatever the cursor position: the top row is lost, a
                // blank row appears at the bottom, and the cursor stays put.
                for (y = m_ScreenTop; y < m_ScreenBottom; y++)
                {
                    for (x = 0; x <= m_ScreenRight; x++)
                    {
                        m_scr[y, x] = m_scr[y + 1, x];
                    }
                }

                for (x = 0; x <= m_ScreenRight; x++)
                {
                    m_scr[m_ScreenBottom, x] = m_VideoFillChar;
                }
                RefresScreen();
            }
        }

        public void ScrollDown()
        {
            int y;
            int x;
            lock (m_Lock)
            {
                // Copies bottom-up from the top row, so the bottom row is lost and the top row
                // becomes blank.
                for (y = m_ScreenBottom - 1; y >= m_ScreenTop; y--)
                {
                    for (x = 0; x <= m_ScreenRight; x++)
                    {
                        m_scr[y + 1, x] = m_scr[y, x];
                    }
                }

                for (x = 0; x <= m_ScreenRight; x++)
                {
                    m_scr[m_ScreenTop, x] = m_VideoFillChar;
                }
                RefresScreen();
            }
        }

        // Insert a character on the screen
        public void CharInsert()
        {
            int x;
            lock (m_Lock)
            {
                // Shifts the rest of the cursor line right by one, working backward from the end.
                // The last column's character is dropped, the cursor cell is blanked, and the
                // cursor does not move.
                for (x = m_ScreenRight - 1; x >= m_Col; x--)
                {
                    m_scr[m_Line, x + 1] = m_scr[m_Line, x];
                }
                m_scr[m_Line, m_Col] = m_VideoFillChar;
                RefresScreen();
            }
        }
        // Delete a character on the screen
        public void CharDelete()
        {
            int x;
            lock (m_Lock)
            {
                // Pulls the characters after the cursor one column left and blanks the last
                // column. Other lines are untouched.
                for (x = m_Col; x < m_ScreenRight; x++)
                {
                    m_scr[m_Line, x] = m_scr[m_Line, x + 1];
                }
                m_scr[m_Line, m_ScreenRight] = m_VideoFillChar;
                RefresScreen();
            }
        }

        // Clear the entire screen.
        public void ClrScr()
        {
            FillScreen(m_VideoFillChar);
        }

        // Clear from the cursor to the end of the current line.
        public void ClrEol()
        {
            int y;
            int x;
            lock (m_Lock)
            {
                y = m_Line;
                for (x = m_Col; x <= m_ScreenRight; x++)
                {
                    m_scr[y, x] = m_VideoFillChar;
                }
                RefresScreen();
            }
        }

        // When text reaches the bottom of the screen, the screen scrolls up,
        // else writing stops.
        public bool Scroll
        {           
            get
            {
                return bScroll;
            }

            set
            {
                bScroll = value;
            }
        }

        /// <summary>
        /// Used when DoWriteStr runs past the bottom and for a pending new line. It takes the lock
        /// itself, which works inside DoWriteStr's lock because the same thread re-enters it.
        /// </summary>
        private void DoScroll()
        {
            int x, y;

            lock (m_Lock)
            {
                for (y = m_ScreenTop; y < m_ScreenBottom; y++)
                {
                    for (x = m_ScreenLeft; x <= m_ScreenRight; x++)
                    {
                        m_scr[y, x] = m_scr[y + 1, x];
                    }
                }
                for (x = m_ScreenLeft; x <= m_ScreenRight; x++)
                {
                    m_scr[m_ScreenBottom, x] = m_VideoFillChar;
                }

                RefresScreen();
            }
        }

        /// <summary>
        /// To clear to the end of the screen, it clears the rest of the cursor line, then moves to
        /// the start of each later line and clears it. It then returns the cursor to its starting
        /// place, because GotoXY and ClrEol both act at the cursor.
        /// </summary>
        private void VT52_Clear(bool bClearAll) // TRUE = EOS, FALSE = EOL
        {
            if (bClearAll)
            {
                int x, y;
                y = WhereY;
                x = WhereX;
                ClrEol();
                for (int i = y + 1; i <= ScreenBottom; i++)
                {
                    GotoXY(ScreenLeft, i);
                    ClrEol();
                }
                GotoXY(x, y);
            }
            else
            {
                ClrEol();
            }
        }

        /// <summary>
        /// Clamps a one-based position to 1..80 for X and 1..25 for Y. For example, (0, 30) becomes
        /// (1, 25).
        /// </summary>
        private void VT52_CheckXY(ref SuperCom.TSCRPOS ScrPos)
        {
            if (ScrPos.Y > 25)
                ScrPos.Y = 25;

            if (ScrPos.X > 80)
                ScrPos.X = 80;

            if (ScrPos.Y < 1)
                ScrPos.Y = 1;

            if (ScrPos.X < 1)
                ScrPos.X = 1;
        }

        private void VT52_GotoXY(ref SuperCom.TSCRPOS ScrPos)
        {
            GotoXY(ScrPos.X - 1, ScrPos.Y - 1);
        }

        private void VT52_GetXY(ref SuperCom.TSCRPOS ScrPos)
        {           
            ScrPos.X = (short)(WhereX + 1);
            ScrPos.Y = (short)(WhereY + 1);
        }

        /// <summary>
        /// Only the first byte of the message is read, and an empty array throws when indexed. For
        /// 'Z', the three-byte identify reply is written straight to port Com.
        /// </summary>
        private void VT52_UserFunction(int Com, byte[] VT52Msg)  // Also used to send identification string
        {
            char ch = Convert.ToChar(VT52Msg[0]);

            switch (ch)
            {
                case 'Z':    // Identify
                    SuperCom.ComWrite(Com, (byte)0x1B);    // VT52 esc
                    SuperCom.ComWrite(Com, (byte)'/');     // VT52
                    SuperCom.ComWrite(Com, (byte)'Z');     // Identify
                    break;
                case '<': // Enter ANSI
                    break;
                case 'P': // GetXY
                    break;
                case 'Q': // GetScreen
                    break;
                case 'R': // GetLine
                    break;
                case 'S': // GetStatusLine
                    break;
            }
        }

        /// <summary>
        /// Works on a local copy of e.ScrPos and stores it back, so positions filled by GetXY or
        /// clamped by CheckXY reach the caller. Unlisted action codes return the position as
        /// received.
        /// </summary>
        public int HandleTerminalVT52(OnTerminalEventArgs e)
        {
            SuperCom.TVT52ACTION action = (SuperCom.TVT52ACTION)e.EventCode;
            SuperCom.TSCRPOS ScrPos = e.ScrPos;
            switch (action)
            {
                case SuperCom.TVT52ACTION.cfVT52GETXY://  SCRAPI_VT52 | 1     // Get screen position
                    VT52_GetXY(ref ScrPos);
                    break;
                case SuperCom.TVT52ACTION.cfVT52GOTOXY://  SCRAPI_VT52 | 2     // Place screen cursor
                    VT52_GotoXY(ref ScrPos);
                    break;
                case SuperCom.TVT52ACTION.cfVT52CHECKXY://  SCRAPI_VT52 | 3     // Screen position only!
                    VT52_CheckXY(ref ScrPos);
                    break;
                case SuperCom.TVT52ACTION.cfVT52CLEAREOS://  SCRAPI_VT52 | 4     // Clear to EOS
                    VT52_Clear(true);
                    break;
                case SuperCom.TVT52ACTION.cfVT52CLEAREOL://  SCRAPI_VT52 | 5     // Clear to EOL
                    VT52_Clear(false);
                    break;
                case SuperCom.TVT52ACTION.cfVT52USER://  SCRAPI_VT52 | 0x10// User defined action code
                    VT52_UserFunction(e.ComId, e.Msg);
                    break;
            }
            e.ScrPos = ScrPos;
            return 0;  // No change of position
        }

        /// <summary>
        /// nClearCode selects the erase mode. Mode 0 clears the rest of the cursor line, then each
        /// line below it: the loop starts at ScrPos.Y, which as a zero-based index is the line
        /// after the cursor. Mode 1 clears every line above, then writes ScrPos.X spaces from the
        /// left edge, so X = 5 blanks columns 0 to 4, including the cursor cell. Mode 2 clears
        /// everything and reports (1, 1).
        /// </summary>
        private void ANSI_ClearScr(ref SuperCom.TSCRPOS ScrPos, short nClearCode)
        {
            int y;
            switch (nClearCode)
            {
                case 0: // Erase cursor to end of screen
                    ClrEol();
                    // Erase line 2 to bottom of screen

                    for(y = ScrPos.Y; y <= this.ScreenBottom; y++)
                    {
                        GotoXY(this.ScreenLeft, y);
                        ClrEol();
                    }
                    GotoXY(ScrPos.X - 1, ScrPos.Y - 1);
                    break;
                case 1: // Erase start of screen to cursor
                    // Erase line 1 to top of screen
                    for (y = 1; y < ScrPos.Y; y++)
                    {
                        GotoXY(this.ScreenLeft, y - 1);
                        ClrEol();
                    }
                    // Erase line 2 to cursor
                    GotoXY(this.ScreenLeft, ScrPos.Y - 1);
                    for (y = 1; y <= ScrPos.X; y++)
                    {
                        // WriteChar moves the cursor and refreshes after each space, so the GotoXY
                        // below puts the cursor back.
                        WriteChar(' ');
                    }
                    GotoXY(ScrPos.X - 1, ScrPos.Y - 1);
                    break;
                case 2: // Erase Entire Screen (default)
                    ClrScr();
                    ScrPos.X = 1;
                    ScrPos.Y = 1;
                    break;
            }
        }

        /// <summary>
        /// Mode 0 clears from the cursor to the end of the line. Modes 1 and 2 write spaces from
        /// the left edge, ScrPos.X of them for mode 1 and a full line width for mode 2, and then
        /// restore the cursor from ScrPos.
        /// </summary>
        private void ANSI_ClearEol(ref SuperCom.TSCRPOS ScrPos, short nClearCode)
        {
            int y, x;
            switch (nClearCode)
            {
                case 0: // Erase cursor to end of screen
                    ClrEol();
                    break;
                case 1: // Erase start of line to cursor
                case 2: // Erase Entire line
                    if (nClearCode == 1)
                    {
                        x = ScrPos.X;
                    }
                    else
                    {
                        x = this.ScreenRight + 1;    // cleared an entire line
                    }
                    GotoXY(this.ScreenLeft, ScrPos.Y - 1);
                    for (y = 1; y <= x; y++)
                    {
                        WriteChar(' ');
                    }
                    GotoXY(ScrPos.X - 1, ScrPos.Y - 1);
                    break;
            }
        }

        /// <summary>
        /// Each count-based handler first moves to the reported position, then repeats the one-step
        /// grid operation nCount times. A count of zero or less only moves the cursor.
        /// </summary>
        private void ANSI_DeleteChar(ref SuperCom.TSCRPOS ScrPos, short nCount)
        {
            GotoXY(ScrPos.X - 1, ScrPos.Y - 1);
            for (int i = 0; i < nCount; i++)
            {
                CharDelete();
            }
        }

        private void ANSI_DeleteLine(ref SuperCom.TSCRPOS ScrPos, short nCount)
        {
            GotoXY(ScrPos.X - 1, ScrPos.Y - 1);
            for (int i = 0; i < nCount; i++)
            {
                LineDelete();
            }
        }
        private void ANSI_InsertChar(ref SuperCom.TSCRPOS ScrPos, short nCount)
        {
            GotoXY(ScrPos.X - 1, ScrPos.Y - 1);
            for (int i = 0; i < nCount; i++)
            {
                CharInsert();
            }
        }

        private void ANSI_InsertLine(ref SuperCom.TSCRPOS ScrPos, short nCount)
        {
            GotoXY(ScrPos.X - 1, ScrPos.Y - 1);
            for (int i = 0; i < nCount; i++)
            {
                LineInsert();
            }
        }

        /// <summary>
        /// The scroll handlers ignore ScrPos and leave the cursor where it is.
        /// </summary>
        private void ANSI_ScrollUp(ref SuperCom.TSCRPOS ScrPos, short nCount)
        {
            for (int i = 0; i < nCount; i++)
            {
                ScrollUp();
            }
        }

        private void ANSI_ScrollDown(ref SuperCom.TSCRPOS ScrPos, short nCount)
        {
            for (int i = 0; i < nCount; i++)
            {
                ScrollDown();
            }
        }

        private void ANSI_SetVideo(short VideoAction)
        {
            switch (VideoAction)
            {
                case 0:
                    break;
                case 30:
                    break;
                case 40:
                    break;
            }
        }

        private void ANSI_CheckXY(ref SuperCom.TSCRPOS ScrPos)
        {
            if (ScrPos.Y > 25)
                ScrPos.Y = 25;

            if (ScrPos.X > 80)
                ScrPos.X = 80;

            if (ScrPos.Y < 1)
                ScrPos.Y = 1;

            if (ScrPos.X < 1)
                ScrPos.X = 1;
        }

        private void ANSI_GotoXY(ref SuperCom.TSCRPOS ScrPos)
        {
            GotoXY(ScrPos.X - 1, ScrPos.Y - 1);
        }

        private void ANSI_GetXY(ref SuperCom.TSCRPOS ScrPos)
        {
            ScrPos.X = (short)(WhereX + 1);
            ScrPos.Y = (short)(WhereY + 1);
        }

        private void ANSI_UserFunction(int Com, byte[] ANSIMsg)  // Also used to send identification string
        {
             
        }

        /// <summary>
        /// Dispatches like HandleTerminalVT52. For the erase and count actions, e.wParam carries
        /// the mode or the count.
        /// </summary>
        public int HandleTerminalANSI(OnTerminalEventArgs e)
        {
            SuperCom.TANSIACTION action = (SuperCom.TANSIACTION)e.EventCode;
            SuperCom.TSCRPOS ScrPos = e.ScrPos;
            switch (action)
            {
                case SuperCom.TANSIACTION.cfANSIGETXY://  = SCRAPI_ANSI | 1,       // Get screen position
                    ANSI_GetXY(ref ScrPos);
                    break;
                case SuperCom.TANSIACTION.cfANSIGOTOXY://     = SCRAPI_ANSI | 2,       // Place screen cursor
                    ANSI_GotoXY(ref ScrPos);
                    break;
                case SuperCom.TANSIACTION.cfANSICHECKXY://     = SCRAPI_ANSI | 3,       // Screen position (only)
                    ANSI_CheckXY(ref ScrPos);
                    break;
                case SuperCom.TANSIACTION.cfANSICLEARSCR://    = SCRAPI_ANSI | 4,       // Clear region of screen (EOL/EOS)
                    ANSI_ClearScr(ref ScrPos, e.wParam);
                    break;
                case SuperCom.TANSIACTION.cfANSICLEAREOL://    = SCRAPI_ANSI | 5,       // Clear region of screen (EOL/EOS)
                    ANSI_ClearEol(ref ScrPos, e.wParam);
                    break;
                case SuperCom.TANSIACTION.cfANSIDELCHAR://     = SCRAPI_ANSI | 6,       // Delete nCount chars on current line
                    ANSI_DeleteChar(ref ScrPos, e.wParam);
                    break;
                case SuperCom.TANSIACTION.cfANSIDELLINE://     = SCRAPI_ANSI | 7,       // Delete nCount lines starting at current line
                    ANSI_DeleteLine(ref ScrPos, e.wParam);
                    break;
                case SuperCom.TANSIACTION.cfANSIINSCHAR://     = SCRAPI_ANSI | 8,       // Insert nCount chars on current line
                    ANSI_InsertChar(ref ScrPos, e.wParam);
                    break;
                case SuperCom.TANSIACTION.cfANSIINSLINE://     = SCRAPI_ANSI | 9,       // Insert nCount lines starting at current line
                    ANSI_InsertLine(ref ScrPos, e.wParam);
                    break;
                case SuperCom.TANSIACTION.cfSCROLLDOWN://  = SCRAPI_ANSI | 14,      // Scroll nCount lines starting at current line
                    ANSI_ScrollDown(ref ScrPos, e.wParam);
                    break;
                case SuperCom.TANSIACTION.cfSCROLLUP://    = SCRAPI_ANSI | 15,      // Scroll nCount lines starting at current line
                    ANSI_ScrollUp(ref ScrPos, e.wParam);
                    break;
                case SuperCom.TANSIACTION.cfANSIUSER://    = SCRAPI_ANSI | 0x10     // User defined action code
                    ANSI_UserFunction(e.ComId, e.Msg);
                    break;

            }
            e.ScrPos = ScrPos;
            return 0;  // No change of position

        }

        // Perform the terminal functions when needed 
        public void OnTerminal(OnTerminalEventArgs e)
        {
            // Stays -1 when the terminal type is neither VT52 nor ANSI, so the caller can tell
            // that nothing handled the action. Both handlers return 0.
            e.RetCode = -1;

            if (TermType == SuperCom.TTERMTYPE.TT_VT52)
            {
                e.RetCode = HandleTerminalVT52(e);
            }
            else if (TermType == SuperCom.TTERMTYPE.TT_ANSI)
            {
                e.RetCode = HandleTerminalANSI(e);
            }
            return;
        }
    }
}
