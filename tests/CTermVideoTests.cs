/*
 * Drives CTermVideo through TestScreen, a subclass that counts refresh calls and joins the rows
 * with "|", so each test can compare the whole screen as one string. Act packs an action code, a
 * 1-based position, a count and a message into OnTerminalEventArgs and passes them to OnTerminal.
 * It returns the args, so a test can read the ScrPos and RetCode the action left. xUnit builds a
 * new test object for each test, and with it a new 3-line by 10-column screen, so no screen state
 * carries over between tests.
 */
using System;
using System.Text;
using Xunit;

namespace SYRAVIO.Comm.Tests
{
    //==========================================================================================
    // A caller's screen: counts the refreshes CTermVideo asks for
    //------------------------------------------------------------------------------------------
    public class TestScreen : CTermVideo
    {
        public int m_Screens;
        public int m_Cursors;

        public TestScreen(int Lines, int Columns) : base(Lines, Columns)
        {
            // With "|" between rows, ScreenString on this 3 by 10 screen is 32 chars: three
            // 10-char rows and two separators.
            VideoNewLine = "|";
        }

        public override void RefresScreen()
        {
            m_Screens++;
        }

        public override void RefresCursor()
        {
            m_Cursors++;
        }

        /// <summary>
        /// x and y go in as given, so they are the action's 1-based coordinates, not the 0-based
        /// ones GotoXY takes. ComId is 0, and the VT52 reply in Vt52IdentifyIsAnsweredOnThePort
        /// arrives on COM2.
        /// </summary>
        public OnTerminalEventArgs Act(int action, short x, short y, short wParam = 0, string msg = "")
        {
            SuperCom.TSCRPOS pos = new SuperCom.TSCRPOS();
            pos.X = x;
            pos.Y = y;
            OnTerminalEventArgs e = new OnTerminalEventArgs(0, action, pos, Encoding.ASCII.GetBytes(msg), wParam);
            // The handler can overwrite ScrPos and RetCode in e, so e is returned rather than
            // dropped.
            OnTerminal(e);
            return e;
        }
    }

    public class CTermVideoTests
    {
        private readonly TestScreen m_Screen = new TestScreen(3, 10);

        [Fact]
        public void TextWrapsAndTheCursorFollows()
        {
            // Twelve chars on 10 columns wrap once: row 0 holds 0-9 and row 1 starts with AB,
            // leaving the cursor at 0-based X 2, Y 1. WherePos is linear and 1-based: 1 * 10 + 2 +
            // 1 = 13.
            Assert.Equal(12, m_Screen.WriteStr("0123456789AB"));
            Assert.Equal("0123456789|AB        |          ", m_Screen.ScreenString);
            Assert.Equal(2, m_Screen.WhereX);
            Assert.Equal(1, m_Screen.WhereY);
            Assert.Equal(13, m_Screen.WherePos);
            m_Screen.WriteLnChar('C');
            m_Screen.WriteChar('D');
            Assert.Equal("0123456789|ABC       |D         ", m_Screen.ScreenString);
            // Y 7 is past the 3 rows, so the cursor ends on the last row, 2, and X 4 is kept.
            m_Screen.GotoXY(4, 7);
            Assert.Equal(4, m_Screen.WhereX);
            Assert.Equal(2, m_Screen.WhereY);
            Assert.True(m_Screen.m_Screens > 0 && m_Screen.m_Cursors > 0);
        }

        [Fact]
        public void WritingPastTheBottomStopsWithoutScroll()
        {
            // Scroll is off by default, so 33 chars fill the 30 cells, the last three are dropped,
            // and WriteStr returns 30.
            Assert.Equal(30, m_Screen.WriteStr("AAAAAAAAAABBBBBBBBBBCCCCCCCCCCDDD"));
            Assert.Equal("AAAAAAAAAA|BBBBBBBBBB|CCCCCCCCCC", m_Screen.ScreenString);
        }

        [Fact]
        public void ScrollingBlanksTheNewBottomLine()
        {
            m_Screen.Scroll = true;
            m_Screen.WriteStr("AAAAAAAAAABBBBBBBBBBCCCCCCCCCCDDD");
            Assert.Equal("BBBBBBBBBB|CCCCCCCCCC|DDD       ", m_Screen.ScreenString);
        }

        [Fact]
        public void ANewLineAtTheBottomScrolls()
        {
            m_Screen.Scroll = true;
            // These screens hold only if a line break on the bottom row scrolls when the next char
            // comes. After three the cursor waits below the screen, four scrolls one off and lands
            // on row 2, and the break after four changes nothing yet.
            foreach (string line in new string[] { "one", "two", "three", "four" })
            {
                m_Screen.WriteLnStr(line);
            }
            Assert.Equal("two       |three     |four      ", m_Screen.ScreenString);
            // Moving the cursor drops that pending scroll, so X overwrites the t of two in place.
            m_Screen.GotoXY(0, 0);
            m_Screen.WriteStr("X");
            Assert.Equal("Xwo       |three     |four      ", m_Screen.ScreenString);
        }

        [Fact]
        public void CharsAndLinesAreInsertedDeletedScrolledAndCleared()
        {
            m_Screen.WriteStr("abcdefghij0123456789ABCDEFGHIJ");
            // CharInsert opens a blank at the cursor and shifts the rest right, losing j.
            // CharDelete at column 5 removes 5 and pads the end of the row with a blank.
            m_Screen.GotoXY(2, 0);
            m_Screen.CharInsert();
            m_Screen.GotoXY(5, 1);
            m_Screen.CharDelete();
            Assert.Equal("ab cdefghi|012346789 |ABCDEFGHIJ", m_Screen.ScreenString);
            // The cursor is still on row 1, so that row goes, the rows below move up and the
            // bottom row is blank. LineInsert on row 0 does the reverse and pushes the last row
            // off.
            m_Screen.LineDelete();
            Assert.Equal("ab cdefghi|ABCDEFGHIJ|          ", m_Screen.ScreenString);
            m_Screen.GotoXY(0, 0);
            m_Screen.LineInsert();
            Assert.Equal("          |ab cdefghi|ABCDEFGHIJ", m_Screen.ScreenString);
            m_Screen.ScrollUp();
            Assert.Equal("ab cdefghi|ABCDEFGHIJ|          ", m_Screen.ScreenString);
            m_Screen.ScrollDown();
            Assert.Equal("          |ab cdefghi|ABCDEFGHIJ", m_Screen.ScreenString);
            m_Screen.GotoXY(4, 2);
            m_Screen.ClrEol();
            Assert.Equal("          |ab cdefghi|ABCD      ", m_Screen.ScreenString);
            m_Screen.FillScreen('#');
            Assert.Equal("##########|##########|##########", m_Screen.ScreenString);
            m_Screen.ClrScr();
            Assert.Equal("          |          |          ", m_Screen.ScreenString);
        }

        [Fact]
        public void Vt52ActionsMoveTheCursorAndClear()
        {
            m_Screen.WriteStr("abcdefghij0123456789ABCDEFGHIJ");
            // Action positions are 1-based: 4,2 puts the cursor at 0-based 3,1, and GETXY hands
            // back 4,2 with RetCode 0.
            m_Screen.Act((int)SuperCom.TVT52ACTION.cfVT52GOTOXY, 4, 2);
            Assert.Equal(3, m_Screen.WhereX);
            Assert.Equal(1, m_Screen.WhereY);
            OnTerminalEventArgs e = m_Screen.Act((int)SuperCom.TVT52ACTION.cfVT52GETXY, 0, 0);
            Assert.Equal(4, e.ScrPos.X);
            Assert.Equal(2, e.ScrPos.Y);
            Assert.Equal(0, e.RetCode);
            // CHECKXY clamps to a 25-row range, not to the screen's 3 rows: Y 99 comes back as 25
            // and X 0 as 1.
            e = m_Screen.Act((int)SuperCom.TVT52ACTION.cfVT52CHECKXY, 0, 99);
            Assert.Equal(1, e.ScrPos.X);
            Assert.Equal(25, e.ScrPos.Y);
            m_Screen.Act((int)SuperCom.TVT52ACTION.cfVT52CLEAREOL, 0, 0);
            Assert.Equal("abcdefghij|012       |ABCDEFGHIJ", m_Screen.ScreenString);
            m_Screen.GotoXY(1, 0);
            m_Screen.Act((int)SuperCom.TVT52ACTION.cfVT52CLEAREOS, 0, 0);
            Assert.Equal("a         |          |          ", m_Screen.ScreenString);
            Assert.Equal(1, m_Screen.WhereX);
            Assert.Equal(0, m_Screen.WhereY);
            // 7 is no TTERMTYPE value, and with it even a known action gets RetCode -1.
            m_Screen.TermType = (SuperCom.TTERMTYPE)7;
            Assert.Equal(-1, m_Screen.Act((int)SuperCom.TVT52ACTION.cfVT52GETXY, 0, 0).RetCode);
        }

        [Fact]
        public void Vt52IdentifyIsAnsweredOnThePort()
        {
            SerialPort port1 = new SerialPort("COM1");
            SerialPort port2 = new SerialPort("COM2");
            port1.Open();
            port2.Open();
            try
            {
                // A VT52 user action with message Z must send ESC / Z. Read returns 3, and the
                // fourth buffer byte stays 0.
                m_Screen.Act((int)SuperCom.TVT52ACTION.cfVT52USER, 0, 0, 0, "Z");
                byte[] answer = new byte[4];
                Assert.Equal(3, port2.Read(answer, 0, 4));
                Assert.Equal(new byte[] { 0x1B, (byte)'/', (byte)'Z', 0 }, answer);
            }
            finally
            {
                port1.Close();
                port2.Close();
            }
        }

        [Fact]
        public void AnsiActionsEditAndScroll()
        {
            m_Screen.TermType = SuperCom.TTERMTYPE.TT_ANSI;
            m_Screen.WriteStr("abcdefghij0123456789ABCDEFGHIJ");
            m_Screen.Act((int)SuperCom.TANSIACTION.cfANSIGOTOXY, 2, 3);
            OnTerminalEventArgs e = m_Screen.Act((int)SuperCom.TANSIACTION.cfANSIGETXY, 0, 0);
            Assert.Equal(2, e.ScrPos.X);
            Assert.Equal(3, e.ScrPos.Y);
            e = m_Screen.Act((int)SuperCom.TANSIACTION.cfANSICHECKXY, 81, -3);
            Assert.Equal(80, e.ScrPos.X);
            Assert.Equal(1, e.ScrPos.Y);
            // wParam is the count. Two chars go from column 1 of row 0 (1-based 2,1), leaving
            // adefghij and two blanks. One blank then goes in at column 5 of row 1.
            m_Screen.Act((int)SuperCom.TANSIACTION.cfANSIDELCHAR, 2, 1, 2);
            m_Screen.Act((int)SuperCom.TANSIACTION.cfANSIINSCHAR, 6, 2, 1);
            Assert.Equal("adefghij  |01234 5678|ABCDEFGHIJ", m_Screen.ScreenString);
            m_Screen.Act((int)SuperCom.TANSIACTION.cfANSIDELLINE, 1, 1, 1);
            Assert.Equal("01234 5678|ABCDEFGHIJ|          ", m_Screen.ScreenString);
            m_Screen.Act((int)SuperCom.TANSIACTION.cfANSIINSLINE, 1, 2, 2);
            Assert.Equal("01234 5678|          |          ", m_Screen.ScreenString);
            m_Screen.Act((int)SuperCom.TANSIACTION.cfSCROLLDOWN, 0, 0, 1);
            Assert.Equal("          |01234 5678|          ", m_Screen.ScreenString);
            m_Screen.Act((int)SuperCom.TANSIACTION.cfSCROLLUP, 0, 0, 1);
            Assert.Equal("01234 5678|          |          ", m_Screen.ScreenString);
            m_Screen.Act((int)SuperCom.TANSIACTION.cfANSIGOTOXY, 2, 1);
            // wParam picks the part to clear: 0 clears from the cursor to the end, 1 clears from
            // the start through the cursor, and 2 clears all of it. This holds for CLEAREOL on the
            // line and for CLEARSCR on the screen.
            m_Screen.Act((int)SuperCom.TANSIACTION.cfANSICLEAREOL, 0, 0, 0);
            Assert.Equal("0         |          |          ", m_Screen.ScreenString);
            e = m_Screen.Act((int)SuperCom.TANSIACTION.cfANSICLEARSCR, 5, 5, 2);
            Assert.Equal("          |          |          ", m_Screen.ScreenString);
            Assert.Equal(1, e.ScrPos.X);
        }

        [Fact]
        public void AnsiClearActionsClearTheirPartAndPutTheCursorBack()
        {
            m_Screen.TermType = SuperCom.TTERMTYPE.TT_ANSI;
            m_Screen.WriteStr("abcdefghij0123456789ABCDEFGHIJ");
            // After the clear, the cursor goes back to the position given, 1-based 3,2, which is
            // 0-based 2,1.
            m_Screen.Act((int)SuperCom.TANSIACTION.cfANSICLEAREOL, 3, 2, 1);
            Assert.Equal("abcdefghij|   3456789|ABCDEFGHIJ", m_Screen.ScreenString);
            Assert.Equal(2, m_Screen.WhereX);
            Assert.Equal(1, m_Screen.WhereY);
            m_Screen.Act((int)SuperCom.TANSIACTION.cfANSICLEAREOL, 5, 2, 2);
            Assert.Equal("abcdefghij|          |ABCDEFGHIJ", m_Screen.ScreenString);
            Assert.Equal(4, m_Screen.WhereX);

            m_Screen.GotoXY(0, 0);
            m_Screen.WriteStr("abcdefghij0123456789ABCDEFGHIJ");
            // CLEARSCR 1 clears all of row 0 and the first three cells of row 1, up to and
            // including the cursor.
            m_Screen.Act((int)SuperCom.TANSIACTION.cfANSICLEARSCR, 3, 2, 1);
            Assert.Equal("          |   3456789|ABCDEFGHIJ", m_Screen.ScreenString);
            Assert.Equal(2, m_Screen.WhereX);
            Assert.Equal(1, m_Screen.WhereY);
            m_Screen.GotoXY(4, 1);
            m_Screen.Act((int)SuperCom.TANSIACTION.cfANSICLEARSCR, 5, 2, 0);
            Assert.Equal("          |   3      |          ", m_Screen.ScreenString);
            Assert.Equal(4, m_Screen.WhereX);
            Assert.Equal(1, m_Screen.WhereY);
        }
    }
}
