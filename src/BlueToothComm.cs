using System;
using System.Text;
using System.Runtime.InteropServices;

namespace PosPrinterSO
{
	/// <summary>
	/// Wraps one Win32 handle to a COM port and talks to the printer over it; every call returns a
	/// POSPrinterException code as an int rather than throwing.
	/// </summary>
	public class BlueToothComm
	{
		public BlueToothComm()
		{
		}
		/// <summary>
		/// Upper bound on overlapped attempts per send or receive; zero or less means the
		/// overlapped paths do no I/O at all: sends still report success, receives -4.
		/// </summary>
		private int retries=3;
		/// <summary>
		/// Milliseconds each overlapped attempt waits on its event before checking the result.
		/// </summary>
		private int timeOut=256;
		private bool asyncFlag=false;
		private bool printerOpened=false;
		
		IntPtr	handlePrinter=IntPtr.Zero;

		public virtual bool AsyncFlag
		{
			get{return asyncFlag;}
			set{asyncFlag=value;}
		}
		public virtual int Retries
		{
			get{return retries;}
			set{retries=value;}
		}
		public virtual int TimeOut
		{
			get{return timeOut;}
			set{timeOut=value;}
		}
		// For Locking the Object..
		object lockThis=new object();
		// Open the Printer
		public int OpenPrinter(string devicePath,bool asynchronous)
		{
			//  Check whether the Printer handle is opened or not.
			//  If Opened then return the -2 which specifies that the
			//  printer is already opened.
			if(printerOpened)
				return (int)POSPrinterException.E_ALREADYOPEN;
			// Create an File to Printer ...
			try
			{
				// I need to Pick the Port Number directly..
				// Port Number is just like COM4
				// Convert From COM4 to 4 using Sub String...
				string portNumberString=string.Empty;
				// Any "COM" in the path sets the number to the text after it, so the last match
				// wins; the lookahead reads past the end if the path ends within two characters of
				// a 'C'.
				for(int i =0;i<devicePath.Length; i++)
				{
					// The match is case-sensitive, so "com4" leaves the number string empty and
					// the conversion throws into the catch below.
					if(devicePath[i]=='C' && devicePath[i+1]=='O' && devicePath[i+2]=='M')
					{
						//Take the Sub String...
						portNumberString=devicePath.Substring(i+3);
					}
				}
				
				//  Convert from String to Integer.
				int portNumber = Convert.ToInt32(portNumberString);
				
				// Take back the string....
				// So that COM01 will be converted to COM1.
				
				
				string newFormatComPort="COM" + portNumber.ToString();
				
				
				// The mode chosen here is stored in asyncFlag, and all later reads and writes take
				// their blocking or overlapped branch from it.
				if(asynchronous==false)
				{
					asyncFlag=false;
					handlePrinter= NativeMethods.CreateFile(
													"\\\\.\\" + newFormatComPort,
													NativeMethods.GENERIC_READ | NativeMethods.GENERIC_WRITE,
													0,				// Share Mode
													IntPtr.Zero,	// Security Attributes.
													NativeMethods.OPEN_EXISTING,
													0,IntPtr.Zero
													
												);
				}
				else
				{
					// FILE_FLAG_OVERLAPPED is fixed at open time, so switching AsyncFlag
					// afterwards does not change how the handle behaves.
					asyncFlag=true;
					handlePrinter= NativeMethods.CreateFile(
													"\\\\.\\" + newFormatComPort,
													NativeMethods.GENERIC_READ | NativeMethods.GENERIC_WRITE,
													0,				// Share Mode
													IntPtr.Zero,	// Security Attributes.
													NativeMethods.OPEN_EXISTING,
													NativeMethods.FILE_FLAG_OVERLAPPED,IntPtr.Zero
													
												);
					
				}
				
				
			}
			catch(Exception e)
			{
				Console.WriteLine("Exception Occurred while CreateFile function" + e.Message);
				
				return (int)POSPrinterException.E_FAILURE;
			}
			// A failed CreateFile returns INVALID_HANDLE_VALUE and does not throw, so it has to be
			// checked separately from the catch above.
			if(handlePrinter.ToInt32() == NativeMethods.INVALID_HANDLE_VALUE)
			{
				return (int)POSPrinterException.E_FAILURE;
			}
			// printerOpened is set only after a valid handle; it guards every other method.
			printerOpened=true;
			return (int)POSPrinterException.E_SUCCESS;
		}
		
		// Initializes Com Port Values such as  BaudRate, ByteSize, Parity, StopBits.
		public int InitSettings(int BaudRate,byte ByteSize,byte Parity,byte StopBits,int TimeOut,int fDtrValue)
		{
			// A failed Get/Set call is logged and returns E_FAILURE; a port that is not open
			// returns E_NOTOPEN.
			try
			{
				// Check if the Printer handle is opened or not.
				// If printer not opened then return with exception...
				// If printer handle is not valid then return with Exception....
				if(!printerOpened)
					return (int)POSPrinterException.E_NOTOPEN;
				// Both checks matter: printerOpened stays false after a failed open, and the
				// handle is zero before any open.
				if(handlePrinter==IntPtr.Zero)
					return (int)POSPrinterException.E_NOTOPEN;
				
				// Update Device-Control Block With Current Communication Settings...
				NativeMethods.DCB commblock = new NativeMethods.DCB();
				
				// Get Serial Port Properties
				if(!NativeMethods.GetCommState(handlePrinter,ref commblock))
				{
					Console.Write("\n GetCommState failed in InitSettigs.,");
					return (int)POSPrinterException.E_FAILURE;
				}
				
				// Initialize Serial-Port Properties.
				commblock.DCBBaudRate=(uint)BaudRate;
				// The block read back by GetCommState is reused, so fields not set here keep the
				// port's current values.
				commblock.DCBByteSize = ByteSize;
				
				// fDtrValue is passed straight in as the DCB DTR control mode.
				commblock.DCBDtrControl=(uint)fDtrValue;               //Data Terminal Ready Flow Control
				
				// RTS control is always forced to 1, whatever the caller passes.
				commblock.DCBRtsControl=1;                              //Request To Send Flow Control (enabled).
				
				commblock.Parity = Parity;
				commblock.DCBStopBits = StopBits;
				
				//Set the Serial Port Properties.
				if(!NativeMethods.SetCommState(handlePrinter,ref commblock))
				{
					Console.Write("\n SetCommState Failed in InitSettings");
					return (int)POSPrinterException.E_FAILURE;
				}
				
				//Get the Communication Settings.
				NativeMethods.GetCommState(handlePrinter,ref commblock);
				
				//  COMMTIMEOUTS is a structure which contains Time out parameters.
				//  All the time-out values are in milliseconds.
				NativeMethods.COMMTIMEOUTS timeoutCom = new NativeMethods.COMMTIMEOUTS();
				
				// Retrieves Current Time-Out Values..
				if(!NativeMethods.GetCommTimeouts(handlePrinter,ref timeoutCom))
				{
					Console.Write("\n GetCommTimeOut Failed in InitSettings");
					return (int)POSPrinterException.E_FAILURE;
				}
				
				// Zero interval and multipliers make both read and write timeouts a flat TimeOut
				// ms, e.g. 256 ms whatever the length.
				timeoutCom.ReadIntervalTimeout =0;
				timeoutCom.ReadTotalTimeoutConstant=(uint)TimeOut;
				timeoutCom.ReadTotalTimeoutMultiplier =0;
				timeoutCom.WriteTotalTimeoutConstant= (uint)TimeOut;
				timeoutCom.WriteTotalTimeoutMultiplier=0;
				
				//Initializes Time-out Values.
				if(!NativeMethods.SetCommTimeouts(handlePrinter,ref timeoutCom))
				{
					Console.Write("\n SetCommTimeOut Failed in InitSettings");
					return (int)POSPrinterException.E_FAILURE;
				}
			}
			catch(Exception ex)
			{
				Console.Write("\n Problem in InitSettings " + ex.Message);
				
			}
			return (int)POSPrinterException.E_SUCCESS;
		}
		
		public int SendDataToPrinter(string printerData)
		{
			// Lock this Method,So that Only one thread will access this at a time.
			lock(lockThis)
			{
				if(!printerOpened)
				{
					return(int)POSPrinterException.E_FAILURE;
					
				}
				int NumberOfBytesWritten;
				// Each char is narrowed to its low byte, so only characters up to 0xFF arrive
				// unchanged; one byte goes out per char.
				char [] DataBuffer = printerData.ToCharArray(0,printerData.Length);
				//Convert From Character To Byte Array..
				byte [] BufferToSendData = new byte [printerData.Length];
				
				for(int index=0;index<printerData.Length;index++)
				{
					BufferToSendData[index]=(byte)DataBuffer[index];
				}
				
				//Check if data written in Non-OverLapped Mode.
				if(asyncFlag==false)
				{
					//Write Data in Non-Overlapped Mode.
					try
					{
						// A zeroed OVERLAPPED on a non-overlapped handle makes WriteFile block
						// until done or until the comm write timeout expires.
						NativeMethods.OVERLAPPED overlap = new NativeMethods.OVERLAPPED();
						
						if(!NativeMethods.WriteFile(handlePrinter,BufferToSendData,BufferToSendData.Length,out NumberOfBytesWritten,ref overlap))
						{
							// Any failed blocking write is reported as a timeout.
							return (int)POSPrinterException.E_TIMEOUT;
						}
					}
					catch(Exception e)
					{
						Console.WriteLine("Exception Occurred while BT-COM SendDataToPrinter Asynchronous = false" + e.Message);
					}
				}
				else
				{
					//Write Data in OverLapped Mode
					// The buffer stays pinned, and the OVERLAPPED with its one event in place, until
					// the write has ended.
					GCHandle pinnedBuffer=GCHandle.Alloc(BufferToSendData,GCHandleType.Pinned);
					NativeMethods.OVERLAPPED overlapped = new NativeMethods.OVERLAPPED();
					overlapped.hEvent=NativeMethods.CreateEvent(IntPtr.Zero,false,false,"");
					bool pending=false;
					try
					{
						for(int index=0;index<Retries;index++)
						{
							int noOfBytesWritten=0;
							
							// writing data asynchronously, once: a pending write is not issued again.
							if(!pending)
								NativeMethods.WriteFile(handlePrinter,BufferToSendData,BufferToSendData.Length,out noOfBytesWritten,ref overlapped);
							
							//Wait Till Completion - Timeout
							NativeMethods.WaitForSingleObject(overlapped.hEvent,timeOut);
							
							// Wait For Overlapped operation to complete
							int numberOfBytesTransferred=0;
							
							// bWait=false: the result is only polled after the wait, so an
							// unfinished write reports error 996 (ERROR_IO_INCOMPLETE) or 997.
							if(!NativeMethods.GetOverlappedResult (handlePrinter,ref overlapped,out numberOfBytesTransferred,false))
							{
								UInt32 errorCode=Convert.ToUInt32(Marshal.GetLastWin32Error()); // 997
								
								pending=errorCode==NativeMethods.ERROR_IO_PENDING || errorCode==NativeMethods.ERROR_IO_INCOMPLETE;
								if(pending)
								{
									// Wait for the same write another Timeout Period.
									continue;
								}
								else if(errorCode == 38)
								{
									// Come out of Retry; error 38 gives success.
									index = Retries;
									continue;
								}
								else
								{
									return (int)POSPrinterException.E_TIMEOUT;
								}
							}
							// Completion exits the loop.
							pending=false;
							index = Retries;		// Now Come out of retry.
							
							
						}
						// Still pending after the last attempt: cancelled, and waited for, as a timeout.
						if(pending)
						{
							NativeMethods.CancelIo(handlePrinter);
							NativeMethods.GetOverlappedResult(handlePrinter,ref overlapped,out NumberOfBytesWritten,true);
							return (int)POSPrinterException.E_TIMEOUT;
						}
					}
					catch(Exception e)
					{
						Console.WriteLine("Exception Occurred while BT-COM SendDataToPrinter Asynchronous = true" + e.Message);
						return (int)POSPrinterException.E_TIMEOUT;
					}
					finally
					{
						pinnedBuffer.Free();
						NativeMethods.CloseHandle(overlapped.hEvent);
					}
					
				}
			}// Lock
			return (int)POSPrinterException.E_SUCCESS;
		}
		
		
		/// <summary>
		/// Same as SendDataToPrinter but sends the bytes as given; a null array throws inside the
		/// try and returns E_TIMEOUT.
		/// </summary>
		public int SendByteDataToPrinter(byte[] printData)
		{
			lock(lockThis)
			{
				if(!printerOpened)
				{
					return (int)POSPrinterException.E_FAILURE;
				}
				
				int NumberOfBytesWritten;
				if(asyncFlag==false)
				{
					//Writing Data in Non-Overlapped Mode
					try
					{
						NativeMethods.OVERLAPPED overlapped = new NativeMethods.OVERLAPPED();
						// Blocking write; an exception is logged in the catch and is a timeout too.
						if(!NativeMethods.WriteFile(handlePrinter,printData,printData.Length,out NumberOfBytesWritten,ref overlapped))
						{
							return(int) POSPrinterException.E_TIMEOUT;
						}
					}
					catch(Exception e)
					{
						
						Console.WriteLine(e.ToString());
						return(int) POSPrinterException.E_TIMEOUT;
					}
				}
				else
				{
					// Same pinning, event and pending rules as SendDataToPrinter.
					GCHandle pinnedBuffer=GCHandle.Alloc(printData,GCHandleType.Pinned);
					NativeMethods.OVERLAPPED overlapped = new NativeMethods.OVERLAPPED();
					overlapped.hEvent=NativeMethods.CreateEvent(IntPtr.Zero,false,false,"");
					bool pending=false;
					try
					{
						// Same retry rules as SendDataToPrinter.
						for(int index=0;index<Retries;index++)
						{
							int noOfBytesWritten=0;
							
							// writing data asynchronously...
							if(!pending)
								NativeMethods.WriteFile(handlePrinter,printData,printData.Length,out noOfBytesWritten,ref overlapped);
							
							//Wait Till Completion.. Timeout..
							NativeMethods.WaitForSingleObject(overlapped.hEvent,timeOut);
							
							int numberOfBytesTransferred=0;
							
							// wait for overlapped operation to complete..
							if(!NativeMethods.GetOverlappedResult(handlePrinter,ref overlapped,out numberOfBytesTransferred,false))
							{
								// Same error mapping: 996 or 997 waits again, 38 ends the loop,
								// anything else is a timeout.
								UInt32 errorCode=Convert.ToUInt32(Marshal.GetLastWin32Error()); // 997
								
								pending=errorCode==NativeMethods.ERROR_IO_PENDING || errorCode==NativeMethods.ERROR_IO_INCOMPLETE;
								if(pending)
								{
									// Wait for the same write another Timeout Period.
									continue;
								}
								else if(errorCode == 38)
								{
									// Come out of Retry.
									index = Retries;
									continue;
								}
								else
								{
									// Took much time for GetOverLapped result.
									return (int)POSPrinterException.E_TIMEOUT;
								}
									
							}
							// Stop after the first completed write.
							pending=false;
							index = Retries;		// Now Come out of retry.
							
						}
						if(pending)
						{
							NativeMethods.CancelIo(handlePrinter);
							NativeMethods.GetOverlappedResult(handlePrinter,ref overlapped,out NumberOfBytesWritten,true);
							return (int)POSPrinterException.E_TIMEOUT;
						}
					}
					catch(Exception ee)
					{
						
						Console.WriteLine("Exception Occurred while BT-COM SendDataToPrinter Asynchronous = true" + ee.ToString());
						return (int)POSPrinterException.E_TIMEOUT;
					}
					finally
					{
						pinnedBuffer.Free();
						NativeMethods.CloseHandle(overlapped.hEvent);
					}
				}
			}
			return (int)POSPrinterException.E_SUCCESS;
		}
		
		/// <summary>
		/// Fills printerData with the whole 1024-byte buffer as ASCII; bytes past the read count
		/// stay zero and become '\0' characters.
		/// </summary>
		public int RecvDataFromPrinter(ref string printerData)
		{
			lock(lockThis)
			{
				if(!printerOpened)
				{
					return (int)POSPrinterException.E_FAILURE;
				}
				// Check whether the Write Operation is to be done in Overlapped or Non-Overlapped Mode.
				if(asyncFlag==false)
				{
					// Reading the Write in Non-Overlapped Mode.
					try
					{
						//  Maximum no of bytes to read from com port
						//  normally 256 is sufficient.
						const int numberOfBytesToRead=1024;
						
						int NumberOfBytesRead;
						NativeMethods.OVERLAPPED overlapped = new NativeMethods.OVERLAPPED();
						//	Buffer DataReceived from Printer.
						byte [] DataReceived = new byte[numberOfBytesToRead];
						
						// Read Data From The Printer.
						if(!NativeMethods.ReadFile(handlePrinter, DataReceived, numberOfBytesToRead,out NumberOfBytesRead,ref overlapped))
						{
							// -4 is a raw code for a read failure, not a named POSPrinterException
							// value.
							return -4;
						}
						
						// Bytes above 0x7F decode to '?' under ASCII.
						printerData=Encoding.ASCII.GetString(DataReceived);
					}
					catch(Exception e)
					{
						Console.WriteLine("Exception Occurred while BT-COM RecvDataFromPrinter Asynchronous = false" + e.Message);
						return -4;
					}
				}
				else
				{
					//Reading Data in OverLapped Mode
					// One pinned buffer, one OVERLAPPED and one event for the whole call, kept until
					// the read has ended: a pending read is waited for again, not issued anew.
					const int numberOfBytesToRead=1024;
					
					byte [] DataReceived = new byte[numberOfBytesToRead];
					GCHandle pinnedBuffer=GCHandle.Alloc(DataReceived,GCHandleType.Pinned);
					
					int NumberOfBytesRead;
					
					//  Overlapped Structure.
					NativeMethods.OVERLAPPED overlapped = new NativeMethods.OVERLAPPED();
					overlapped.hEvent=NativeMethods.CreateEvent(IntPtr.Zero,false,false,"");
					bool pending=false, received=false;
					try
					{
						// On any other GetOverlappedResult failure the read is issued again; if
						// none completes, printerData is unchanged and -4 is returned.
						for(int index =0;index<Retries;index++)
						{
							// Read Data From The Printer Asynchronously.
							if(!pending)
								NativeMethods.ReadFile(handlePrinter, DataReceived, DataReceived.Length,out NumberOfBytesRead,ref overlapped);
							
							// Wait For TimeOut Interval.
							NativeMethods.WaitForSingleObject(overlapped.hEvent,timeOut);
							
							// Wait For Overlapped operation to complete
							int numberOfBytesTransferred=0;
							
							if(!NativeMethods.GetOverlappedResult(handlePrinter,ref overlapped,out numberOfBytesTransferred,false))
							{
								UInt32 errorCode=Convert.ToUInt32(Marshal.GetLastWin32Error()); // 997
								
								pending=errorCode==NativeMethods.ERROR_IO_PENDING || errorCode==NativeMethods.ERROR_IO_INCOMPLETE;
								if(pending)
								{
									// Wait for the same read another Timeout Period.
									continue;
								}
								else if(errorCode==38)
								{
									// Come out of Retry.
									index=Retries;
									continue;
								}
								else
								{
									continue;
								}
								
							}
							// Written only after a completed read.
							printerData=Encoding.ASCII.GetString(DataReceived);
							pending=false;
							received=true;
							//Run the Loop only Once..
							index = Retries;
							
							
						}// End Of For Loop..
						// Still pending after the last attempt: cancelled, and waited for.
						if(pending)
						{
							NativeMethods.CancelIo(handlePrinter);
							NativeMethods.GetOverlappedResult(handlePrinter,ref overlapped,out NumberOfBytesRead,true);
						}
						if(!received)
							return -4;
					}// End of Try
					catch(Exception e)
					{
						Console.WriteLine("Exception Occurred while BT-COM RecvDataFromPrinter Asynchronous = true" + e.Message);
						return -4;
					}
					finally
					{
						pinnedBuffer.Free();
						NativeMethods.CloseHandle(overlapped.hEvent);
					}
				}
			}
			return (int)POSPrinterException.E_SUCCESS;
		}
		
		/// <summary>
		/// Replaces byteArray with a fresh 1024-byte buffer; the read count is not returned, so
		/// trailing zeros cannot be told from data.
		/// </summary>
		public int RecvByteDataFromPrinter(ref byte [] byteArray)
		{
			lock(lockThis)
			{
				if(!printerOpened)
				{
					return (int)POSPrinterException.E_FAILURE;
				}
				if(asyncFlag==false)
				{
					// Reading the Write in Non-Overlapped Mode.
					try
					{
						//Maximum no of bytes to read from com port
						// normally 256 is sufficient.
						
						const int numberOfBytesToRead=1024;
						
						int NumberOfBytesRead;
						
						// Overlapped Structure
						NativeMethods.OVERLAPPED overlapped = new NativeMethods.OVERLAPPED();
						
						//	Buffer DataReceived from Printer.
						byte [] DataReceived = new byte[numberOfBytesToRead];
						
						// Read Write from The Printer. unsigned mode.
						// A failed read returns -4, as RecvDataFromPrinter does, and leaves byteArray.
						if(!NativeMethods.ReadFile(handlePrinter, DataReceived, numberOfBytesToRead,out NumberOfBytesRead,ref overlapped))
						{
							return -4;
						}
						
						byteArray=DataReceived;
					}
					
					catch(Exception e)
					{
						Console.WriteLine("Exception Occurred while BT-COM RecvDataFromPrinter Asynchronous = false" + e.ToString());
						return -4;
					}
				}
				else
				{
					//Setting Write in Overlapped Mode.
					// Same buffer, event and pending rules as RecvDataFromPrinter.
					const int numberOfBytesToRead=1024;
					
					byte [] DataReceived = new byte[numberOfBytesToRead];
					GCHandle pinnedBuffer=GCHandle.Alloc(DataReceived,GCHandleType.Pinned);
					
					int NumberOfBytesRead;
					
					//  Overlapped Structure.
					NativeMethods.OVERLAPPED overlapped = new NativeMethods.OVERLAPPED();
					overlapped.hEvent=NativeMethods.CreateEvent(IntPtr.Zero,false,false,"");
					bool pending=false, received=false;
					try
					{
						// Same retry rules as RecvDataFromPrinter; byteArray stays as passed in if
						// no attempt completes, and -4 is returned.
						for(int index =0;index<Retries;index++)
						{
							// Read Data From The Printer Asynchronously.
							if(!pending)
								NativeMethods.ReadFile(handlePrinter, DataReceived, DataReceived.Length,out NumberOfBytesRead,ref overlapped);
							
							//Wait For Time-Out Interval.
							NativeMethods.WaitForSingleObject(overlapped.hEvent,timeOut);
							
							// Wait For Overlapped operation to complete
							int numberOfBytesTransferred=0;
							
							if(!NativeMethods.GetOverlappedResult(handlePrinter,ref overlapped,out numberOfBytesTransferred,false))
							{
								UInt32 errorCode=Convert.ToUInt32(Marshal.GetLastWin32Error()); // 997
								
								pending=errorCode==NativeMethods.ERROR_IO_PENDING || errorCode==NativeMethods.ERROR_IO_INCOMPLETE;
								if(pending)
								{
									// Wait for the same read another Timeout Period.
									continue;
								}
								else if(errorCode==38)
								{
									// Come out of Retry.
									index=Retries;
									continue;
								}
								else
								{
									continue;
								}
								
							}
							byteArray=DataReceived;
							pending=false;
							received=true;
							//Run the Loop only Once..
							index = Retries;
							
							
						}// End Of For Loop..
						if(pending)
						{
							NativeMethods.CancelIo(handlePrinter);
							NativeMethods.GetOverlappedResult(handlePrinter,ref overlapped,out NumberOfBytesRead,true);
						}
						if(!received)
							return -4;
					}// End of "Try".
					catch(Exception e)
					{
						Console.WriteLine("Exception Occurred while BT-COM RecvDataFromPrinter Asynchronous = true" + e.ToString());
						return -4;
					}
					finally
					{
						pinnedBuffer.Free();
						NativeMethods.CloseHandle(overlapped.hEvent);
					}
				}
			}
			return (int)POSPrinterException.E_SUCCESS;
		}
		
		/// <summary>
		/// Closes the handle and clears the open flag; a second call returns E_NOTOPEN.
		/// </summary>
		public int ClosePrinter ()
		{
			if(!printerOpened)
				return (int)POSPrinterException.E_NOTOPEN;
			
			try
			{
				// Closing the Handle if open.
				NativeMethods.CloseHandle(handlePrinter);
			}
			catch(Exception e)
			{
				Console.Write("\n Error in Closing the printer " + e.Message);
			}
			// The flag clears even if CloseHandle failed, so OpenPrinter can be called again.
			printerOpened=false;
			return (int)POSPrinterException.E_SUCCESS;
		}
	}
}
