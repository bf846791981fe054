/*
 * Declares integer-valued enumerations for priorities, transfer protocols, stop bits, trigger
 * actions and signals, shared handle operations, status bits, port options and timeouts; several
 * enums reuse values for more than one name.
 */
using System;
using System.Windows.Forms;

namespace SYRAVIO.Comm
{
		public enum Priority
		{
			   PRIORITY_VERY_LOW  =  0, 
			   PRIORITY_LOW  =  1, 
			   PRIORITY_MEDIUM =  2, 
			   PRIORITY_HIGH  =  3, 
			   PRIORITY_VERY_HIGH  =  4, 
			   PRIORITY_ULTRA_HIGH  =  5, 
			   /// <summary>
			   /// The default sits at 15, outside the 0 to 5 range of the graded levels.
			   /// </summary>
			   PRIORITY_DEFAULT  =  15
		} ;

		public enum Protocol
		{
			   PROTOCOL_ASCII  =  0, 
			   PROTOCOL_XMODEM  =  1, 
			   PROTOCOL_XMODEMCRC  =  2, 
			   PROTOCOL_YMODEM  =  3, 
			   PROTOCOL_YMODEMBATCH  =  4, 
			   PROTOCOL_ZMODEM  =  5, 
			   PROTOCOL_ZMODEM_SAFE  =  6, 
			   PROTOCOL_3964  =  7, 
			   PROTOCOL_YMODEMBATCH_G  =  8, 
			   PROTOCOL_KERMIT  =  9 , 

			   /// <summary>
			   /// These names share values with earlier members (6 with PROTOCOL_ZMODEM_SAFE, 3
			   /// with PROTOCOL_YMODEM), so converting such a value back to a name cannot tell them
			   /// apart.
			   /// </summary>
			   PROTOCOL_ZMODEM_SAVE  =  6 , 
			   PROTOCOL_XMODEM1K  =  3 ,

			   //Xmodem begin
			   EXMODEM_START = 10 ,
			   /// <summary>
			   /// Each XMODEM and EXMODEM size pair shares one value from 10 to 16, and
			   /// EXMODEM_START and EXMODEM_END hold the two ends of that range.
			   /// </summary>
			   PROTOCOL_XMODEM_32K = 10 , 
			   PROTOCOL_XMODEM_64K = 11 , 
			   PROTOCOL_XMODEM_8K = 12 , 
			   PROTOCOL_XMODEM_2K = 13 , 
			   PROTOCOL_XMODEM_1K = 14 , 
			   PROTOCOL_XMODEM_05K = 15 , 
			   PROTOCOL_XMODEM_01K = 16 , 
			   PROTOCOL_EXMODEM_32K = 10 , 
			   PROTOCOL_EXMODEM_64K = 11 , 
			   PROTOCOL_EXMODEM_8K = 12 , 
			   PROTOCOL_EXMODEM_2K = 13 , 
			   PROTOCOL_EXMODEM_1K = 14 , 
			   PROTOCOL_EXMODEM_05K = 15 , 
			   PROTOCOL_EXMODEM_01K = 16 ,
			   EXMODEM_END = 16
			   //Xmodem end

		} ;

		public enum StopBits
		{
			   None = 0, 
			   One = 1, 
			   OnePointFive = 2, 
			   /// <summary>
			   /// OnePointFive and Two are both 2, so they cannot be told apart once stored.
			   /// </summary>
			   Two = 2
		} ;

		public enum TriggerAction
		{
			   SCOMM_TRIGGER_ADD  =  0, 
			   SCOMM_TRIGGER_DEL  =  1, 
			   SCOMM_TRIGGER_CLEAR  =  2, 
			   SCOMM_TRIGGER_ADD_ZMODEM  =  3, 
			   SCOMM_TRIGGER_DEL_ZMODEM  =  4, 
			   SCOMM_TRIGGER_ADD_KERMIT  =  5, 
			   SCOMM_TRIGGER_DEL_KERMIT  =  6, 

				//Xmodem begin
			   SCOMM_TRIGGER_ADD_EXMODEM  =  7, 
			   SCOMM_TRIGGER_DEL_EXMODEM  =  8
				//Xmodem end
		} ;

		public enum TriggerSignaled
		{
			   SCOMM_TRIGGER_IS_NONE  =  0, 
			   SCOMM_TRIGGER_IS_USER  =  1, 
			   SCOMM_TRIGGER_IS_ZMODEM  =  2, 
			   SCOMM_TRIGGER_IS_KERMIT  =  3, 
			   //Xmodem begin
			   SCOMM_TRIGGER_IS_EXMODEM  =  4
			   //Xmodem end
		} ;

		public enum SHARED_HANDLE_INFO
		{
			   SH_HANDLE_ALLOC  =  0, 
			   SH_HANDLE_ALLOC2  =  1, 
			   SH_HANDLE_FREE  =  2
		} ;

		public enum SNGStatus
		{
				/// <summary>
				/// Each value is a separate bit, so failures can be combined with bitwise OR; for
				/// example, cable plus address gives 16 | 64 = 80.
				/// </summary>
				SNG_STATUS_FAILURE_CABLE = 16, 
				SNG_STATUS_FAILURE_ETHERNET = 32, 
				SNG_STATUS_FAILURE_ADDRESS = 64, 
				SNG_STATUS_FAILURE_ROUTING = 128 	
		} ;


		[Flags]
		public enum PortPresentMode
		{
			   SCOMM_PORT_NO_OPTION_SET  =  0, 
			   SCOMM_PORT_NO_BUSYCHECK  =  1, 
			   SCOMM_PORT_GET_TYPE_NAME  =  2, 
			   
				/// <summary>
				/// 268435456 is 2^28, a single bit clear of 1 and 2, so it can be OR-ed with the
				/// other options.
				/// </summary>
				SCOMM_PORT_USE_SEARCH_2  =  268435456
		} ; 



		public enum Timeouts 
		{
			 /// <summary>
			 /// Each value is the seconds in the name times 1000; for example, SEC0_5 is 0.5 × 1000
			 /// = 500.
			 /// </summary>
			 SEC0_05   =  50,

			 SEC0_1   =  100,

			 SEC0_5   =  500,

			 SEC_1   =  1000,
		 
			 SEC_2   =  2000,

			 SEC_3   =  3000,

			 SEC_4   =  4000,

			 SEC_5   =  5000, 
	 
			 SEC_10   =  10000,

			 SEC_20   =  20000,

			 SEC_30   =  30000,

			 SEC_40   =  40000,

			 SEC_50   =  50000,

			 SEC_60   =  60000
		} ;
}
