/*
 * Runs a console demo of the comm library in four steps, each printing its result. It passes a
 * line and DTR between two open serial ports, moves a terminal screen's cursor and writes there,
 * sends one LSV2 telegram from port 0 and reads it on port 1, then logs in to a TNC and lists its
 * files.
 */
using System;
using System.Text;
using SYRAVIO.Comm;
using LSV2 = SYRAVIO.Comm.SuperCom.PLSV2;
using HN = SYRAVIO.Comm.SuperCom.PLSV2.Heidenhain;

namespace SYRAVIO.Comm.Example
{
    //==========================================================================================
    // A screen that the example prints itself
    //------------------------------------------------------------------------------------------
    class Screen : CTermVideo
    {
        public Screen() : base(3, 12)
        {
        }

        public override void RefresScreen()
        {
        }

        public override void RefresCursor()
        {
        }
    }

    class Program
    {
        static void Main()
        {
            // Serial ports: COM1 and COM2 are the two ends of the stand-in's null-modem cable
            SerialPort port1 = new SerialPort("COM1", 9600);
            SerialPort port2 = new SerialPort("COM2", 9600);
            port1.Open();
            port2.Open();
            port1.WriteLine("Hello from COM1");
            Console.WriteLine("COM2 read: " + port2.ReadLine());
            port1.DtrEnable = true;
            Console.WriteLine("COM1 DTR on, COM2 DSR: " + port2.DsrHolding);

            // Terminal screen: a VT52 goto action, then text at the cursor
            Screen screen = new Screen();
            SuperCom.TSCRPOS pos = new SuperCom.TSCRPOS();
            pos.X = 3;
            pos.Y = 2;
            // The action is handed to OnTerminal directly, with port id 0, an empty message and
            // wParam 0; the target position travels in pos.
            screen.OnTerminal(new OnTerminalEventArgs(0, (int)SuperCom.TVT52ACTION.cfVT52GOTOXY, pos, new byte[0], 0));
            screen.WriteStr("VT52");
            Console.WriteLine("Screen after goto (3,2):\n" + screen.ScreenString);

            // LSV2: one telegram from COM1 to COM2
            Int16 err = 0;
            byte[] telegram = Encoding.ASCII.GetBytes("A_LGINSPECT");
            LSV2.RS_TXLSV2(0, telegram, (short)telegram.Length, ref err, 1);
            byte[] received = new byte[256];
            // count goes in as the buffer's capacity and, after the call, is used as the number of
            // bytes to decode.
            Int16 count = (short)received.Length;
            LSV2.RS_RXLSV2(1, received, ref count, ref err);
            Console.WriteLine("LSV2 telegram on COM2: " + Encoding.ASCII.GetString(received, 0, count));

            // TNC: log in and list its root folder
            Console.WriteLine("HN_LogIn: " + HN.HN_LogIn(0, Encoding.ASCII.GetBytes(HN.AREA_FILE + "\0")));
            // dir starts empty; HN_FileFirst fills it, and the same handle goes to each later file
            // call and finally to HN_FileClose.
            IntPtr dir = IntPtr.Zero;
            HN.HN_FileFirst(0, ref dir);
            for (int i = 0; i < HN.HN_FileCount(0, ref dir); i++)
            {
                // A fresh zero-filled buffer each pass, so TrimEnd drops the unused tail after the
                // name.
                byte[] name = new byte[HN.HN_MAXPATH];
                Int32 size = 0;
                HN.HN_FileName(0, ref dir, i, name, name.Length);
                HN.HN_FileSize(0, ref dir, i, ref size);
                Console.WriteLine("TNC:\\" + Encoding.ASCII.GetString(name).TrimEnd('\0') + "  " + size + " bytes");
            }
            HN.HN_FileClose(0, ref dir);

            port1.Close();
            port2.Close();
        }
    }
}
