using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace PosPrinterSO
{
	/// <summary>
	/// Parallel-port counterpart of BlueToothComm that opens the device path as given and checks it
	/// with parallel IOCTLs.
	/// </summary>
	public class ParallelPortComm
	{
		
		private int retries=3;
		private int timeOut=256;
		
		// for Internal Use..
		private bool asyncFlag=false;
		private bool printerOpened=false;
		/// <summary>
		/// Stored by InitSettings only; the send paths here do not read it.
		/// </summary>
		private int OutputBufferSize;
		
		//  Device Handle.
		IntPtr	handlePrinter=IntPtr.Zero;
		
		//Access -ing Properties..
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
		
		public ParallelPortComm()
		{
			OutputBufferSize=4096;
		}
		/// <summary>
		/// szDevicePath goes straight to CreateFile; the registry scan before it only reads keys
		/// and does not change the path used.
		/// </summary>
		public int OpenPrinter(string szDevicePath,bool asynchronous)
		{
			string[] subEntries;
			
			//This is the path where all the parallel ports enumerates....
			string registryPath="SYSTEM\\CurrentControlSet\\Enum\\LPTENUM\\MicrosoftRawPort";
			
			string deviceFriendlyName=string.Empty;
			string HardWareIDForPrinter;
			//  Check whether the Printer handle is opened or not.
			//  If Opened then return the -2 which specifies that the
			//  printer is already opened.
			if(printerOpened)
				return (int)POSPrinterException.E_ALREADYOPEN;
			
			// Check the Registry for how many devices are Connected on LPTENUM...
			
			RegistryKey LPTENUMRegistryKey = Registry.LocalMachine.OpenSubKey(registryPath,false);
			
			// A missing LPTENUM key skips the scan, and the open still goes ahead.
			if(LPTENUMRegistryKey != null)
			{
				// Get the All the SubKeys of enumerated ports
				subEntries =	LPTENUMRegistryKey.GetSubKeyNames();
				
				// Get Each Sub Entry..
				for(int portCounter=0;portCounter<subEntries.Length;portCounter++)
				{
					
					string finalPath = registryPath + "\\" + subEntries[portCounter].ToString();
					
					RegistryKey finalKey = Registry.LocalMachine.OpenSubKey(finalPath,false);
					
					string parametersPath =finalPath + "\\Device Parameters";
					
					// Throws if a subkey has no Device Parameters key or PortName value; this line
					// is outside the try, so the exception reaches the caller. Each key opened is
					// closed once read.
					RegistryKey parametersKey = Registry.LocalMachine.OpenSubKey(parametersPath,false);
					string portName = parametersKey.GetValue("PortName").ToString();
					parametersKey.Close();
					if(portName==szDevicePath)
					{
						ArrayList AListValues = new ArrayList();
						// HardwareID is a multi-string; index 1 requires at least two entries or
						// this throws.
						AListValues.AddRange((ICollection)finalKey.GetValue("HardwareID"));
						finalKey.Close();
						HardWareIDForPrinter=AListValues[0].ToString();
						string LocationInformation=AListValues[1].ToString();
						if(HardWareIDForPrinter=="LPTENUM\\MicrosoftRawPort958A")
						{
							// This path is local to the block and is dropped at the break.
							string devicePath="\\\\.\\LPTENUM#MicrosoftRawPort#" + subEntries[portCounter].ToString() + "#{811fc6a5-f728-11d0-a537-0000f8753ed1}";
							break;
						}
					}
					else
					{
						finalKey.Close();
					}
					
				}
				LPTENUMRegistryKey.Close();
				
			}
			
			// Create an File to Printer ...
			try
			{
				
				if(asynchronous==false)
				{
					asyncFlag=false;
					handlePrinter= NativeMethods.CreateFile(
						szDevicePath,
						NativeMethods.GENERIC_READ | NativeMethods.GENERIC_WRITE,
						NativeMethods.FILE_SHARE_READ | NativeMethods.FILE_SHARE_WRITE,	// Shared Mode
						IntPtr.Zero,	// Security Attributes.
						NativeMethods.OPEN_EXISTING,0,IntPtr.Zero
					);
					// Timeouts of 1000 ms each are set only in blocking mode, just after
					// CreateFile and before the handle is checked.
					NativeMethods.COMMTIMEOUTS ct = new NativeMethods.COMMTIMEOUTS();
					
					ct.ReadTotalTimeoutConstant=1000;
					ct.WriteTotalTimeoutConstant=1000;
					
					NativeMethods.SetCommTimeouts(handlePrinter,ref ct);
				}
				else
				{
					asyncFlag=true;
					handlePrinter= NativeMethods.CreateFile(
						szDevicePath,
						NativeMethods.GENERIC_READ | NativeMethods.GENERIC_WRITE,
						NativeMethods.FILE_SHARE_READ | NativeMethods.FILE_SHARE_WRITE,	// Shared Mode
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
			
			// Checked after SetCommTimeouts has already run on the handle.
			if(handlePrinter.ToInt32() == NativeMethods.INVALID_HANDLE_VALUE)
			{
				return (int)POSPrinterException.E_FAILURE;
			}
			
			NativeMethods.PARDEVICE_SIZEINFO psi = new NativeMethods.PARDEVICE_SIZEINFO();
			
			int nSize=Marshal.SizeOf(psi);
			
			// Allocate blank memory.
			IntPtr ptrSizeInfo= Marshal.AllocHGlobal(nSize);
			
			// Create a managed structure from the unmanaged block.
			Marshal.StructureToPtr(psi,ptrSizeInfo,true);
			
			// A failed query frees the memory, closes the handle and returns E_FAILURE with the
			// printer left unopened.
			try
			{
				int nOutSize=0;
				
				// Getting the Device Size..
				//IOCTL_PAR_QUERY_DEVICE_ID_SIZE=1441808
				if(!NativeMethods.DeviceIoControl(handlePrinter,1441808,IntPtr.Zero,0,ptrSizeInfo,nSize,out nOutSize,IntPtr.Zero))
				{
					Marshal.FreeHGlobal(ptrSizeInfo);
					NativeMethods.CloseHandle(handlePrinter);
					return (int)POSPrinterException.E_FAILURE;
				}
				
				// obtain the Size of the Device Id String...
				nSize=Convert.ToInt32(((NativeMethods.PARDEVICE_SIZEINFO)Marshal.PtrToStructure(ptrSizeInfo,typeof(NativeMethods.PARDEVICE_SIZEINFO))).deviceIDSize);
				
				// Since it is not returning the Size of the Device Properly.
				// I need to hard code here....
				// otherwise it is bugging...
				//IOCTL_PAR_QUERY_DEVICE_ID=1441804
				nSize=1024;
				//  Now get the Device ID of the COM Port... Down below...
				
				
				// Create ptr to the Area of Memory....
				IntPtr ptrIDStruct=Marshal.AllocHGlobal(nSize);
				
				// IOCTL_PAR_QUERY_DEVICE_ID
				if(!NativeMethods.DeviceIoControl(handlePrinter,1441804,IntPtr.Zero,0,ptrIDStruct,nSize,out nOutSize,IntPtr.Zero))
				{
					Marshal.FreeHGlobal(ptrIDStruct);
					Marshal.FreeHGlobal(ptrSizeInfo);
					NativeMethods.CloseHandle(handlePrinter);
					return (int)POSPrinterException.E_FAILURE;
				}
				
				// Convert it (Byte Array) into Normal String...
				// By New Line(/n) Carriage 
				
				byte[] byteArray=new byte[nSize];
				Marshal.Copy(ptrIDStruct,byteArray,0,byteArray.Length);
				Marshal.FreeHGlobal(ptrIDStruct);
				
				// The decoded ID is not used after this; the call only confirms the device answers
				// the IOCTL.
				string deviceIDString=Encoding.ASCII.GetString(byteArray);
				
				// Free Unmanaged Memory..
				Marshal.FreeHGlobal(ptrSizeInfo);
				ptrSizeInfo=IntPtr.Zero;
			}
			catch(Exception ee)
			{
				Console.WriteLine(ee.Message);
				
				// Free Allocated Memory...
				Marshal.FreeHGlobal(ptrSizeInfo);
				// An exception after the open is logged and the printer is still marked open
				// below.
				ptrSizeInfo=IntPtr.Zero;
			}
			
			printerOpened=true;
			
			return (int)POSPrinterException.E_SUCCESS;
		}
		
		// To Change the Buffer Settings of Printer...
		
		public int InitSettings(int bufferSize)
		{
			try
			{
				// Check if the Printer handle is opened or not.
				// If printer not opened then return with exception...
				// If printer handle is not valid then return with Exception....
				
				if(!printerOpened)
					return (int) POSPrinterException.E_FAILURE;
				if(handlePrinter==IntPtr.Zero)
					return (int) POSPrinterException.E_FAILURE;
				// Any value is taken without a range check.
				OutputBufferSize=bufferSize;
				
			}
			catch(Exception ex)
			{
				Console.Write("\n Problem in InitSettings " + ex.Message);
				
			}
			return (int) POSPrinterException.E_SUCCESS;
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
				
				// Chars are passed to the blocking WriteFile directly; the bytes sent depend on how
				// the NativeMethods WriteFile overload marshals char[].
				char [] dataBuffer = printerData.ToCharArray(0,printerData.Length);
				
				//Check if data written in Non-OverLapped Mode.
				if(asyncFlag==false)
				{
					//Write Data in Non-Overlapped Mode.
					try
					{
						NativeMethods.OVERLAPPED overlap = new NativeMethods.OVERLAPPED();
						if(!NativeMethods.WriteFile(handlePrinter,dataBuffer,dataBuffer.Length,out NumberOfBytesWritten,ref overlap))
						{
							return (int)POSPrinterException.E_TIMEOUT;
						}
					}
					catch(Exception e)
					{
						Console.WriteLine("Exception Occurred while USBCOM SendDataToPrinter Asynchronous = false" + e.Message);
					}
				}
				else
				{
					//Write Data in OverLapped Mode
					// The chars go out one byte each, as the blocking write sends them, from a
					// buffer that stays pinned, with the OVERLAPPED and its one event, until the
					// write has ended.
					byte [] bufferToSend = new byte[dataBuffer.Length];
					for(int index=0;index<dataBuffer.Length;index++)
						bufferToSend[index]=(byte)dataBuffer[index];
					GCHandle pinnedBuffer=GCHandle.Alloc(bufferToSend,GCHandleType.Pinned);
					NativeMethods.OVERLAPPED overlapped = new NativeMethods.OVERLAPPED();
					overlapped.hEvent=NativeMethods.CreateEvent(IntPtr.Zero,false,false,"");
					bool pending=false;
					try
					{
						// Same retry rules as the Bluetooth class, except the bound reads the
						// field rather than the virtual property.
						for(int index=0;index<retries;index++)
						{
							int noOfBytesWritten=0;
							
							// writing data asynchronously, once: a pending write is not issued again.
							if(!pending)
								NativeMethods.WriteFile(handlePrinter,bufferToSend,bufferToSend.Length,out noOfBytesWritten,ref overlapped);
							
							//Wait Till Completion - Timeout
							NativeMethods.WaitForSingleObject(overlapped.hEvent,timeOut);
							
							// Wait For Overlapped operation to complete
							int numberOfBytesTransferred=0;
							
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
									// Come out of Retry.
									index = retries;
									continue;
								}
								else
								{
									return (int)POSPrinterException.E_TIMEOUT;
								}
							}
							pending=false;
							index = retries;		// Now Come out of retry.
							
							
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
						Console.WriteLine("Exception Occurred while USBCOM SendDataToPrinter Asynchronous = true" + e.Message);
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
						if(!NativeMethods.WriteFile(handlePrinter,printData,printData.Length,out NumberOfBytesWritten,ref overlapped))
						{
							return(int) POSPrinterException.E_TIMEOUT;
						}
					}
					catch(Exception e)
					{
						
						Console.WriteLine(e.ToString());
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
						// Same retry and error rules as SendDataToPrinter.
						for(int index=0;index<retries;index++)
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
									index = retries;
									continue;
								}
								else
								{
									// Took much time for GetOverLapped result.
									return (int)POSPrinterException.E_TIMEOUT;
								}
									
							}
							pending=false;
							index = retries;		// Now Come out of retry.
							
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
						
						Console.WriteLine("Exception Occurred while USBCOM SendDataToPrinter Asynchronous = true" + ee.ToString());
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
		/// Same 1024-byte ASCII read as the Bluetooth version, including the '\0' padding.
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
							return -4;
						}
						
						printerData=Encoding.ASCII.GetString(DataReceived);
					}
					catch(Exception e)
					{
						Console.WriteLine("Exception Occurred while USBCOM RecvDataFromPrinter Asynchronous = false" + e.Message);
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
						// Failed attempts are read again; if none completes, the string is
						// unchanged and -4 is returned.
						for(int index =0;index<retries;index++)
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
									index=retries;
									continue;
								}
								else
								{
									continue;
								}
								
							}
							printerData=Encoding.ASCII.GetString(DataReceived);
							pending=false;
							received=true;
							//Run the Loop only Once..
							index = retries;
							
							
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
						Console.WriteLine("Exception Occurred while USBCOM RecvDataFromPrinter Asynchronous = true" + e.Message);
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
		/// Returns a new 1024-byte buffer without the byte count.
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
						Console.WriteLine("Exception Occurred while USBCOM RecvDataFromPrinter Asynchronous = false" + e.ToString());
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
						// byteArray is replaced only after a completed read; if none completes,
						// -4 is returned.
						for(int index =0;index<retries;index++)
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
									index=retries;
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
							index = retries;
							
							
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
						Console.WriteLine("Exception Occurred while USBCOM RecvDataFromPrinter Asynchronous = true" + e.ToString());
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
		/// Returns the raw -5 when not open, unlike the Bluetooth class.
		/// </summary>
		public int ClosePrinter ()
		{
			if(!printerOpened)
				return -5;
			
			try
			{
				// Closing the Handle if open.
				NativeMethods.CloseHandle(handlePrinter);
			}
			catch(Exception e)
			{
				Console.Write("\n Error in Closing the printer " + e.Message);
			}
			// Clears even if CloseHandle threw.
			printerOpened=false;
			return (int)POSPrinterException.E_SUCCESS;
		}
	}
}
