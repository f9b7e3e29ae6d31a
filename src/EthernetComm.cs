using System;
using System.Net.Sockets;
using System.Text;

namespace PosPrinterSO
{
	/// <summary>
	/// Talks to a network printer over one TCP connection to PortName:port; every call returns a
	/// POSPrinterException code as an int rather than throwing, like the other comm classes.
	/// </summary>
	public class EthernetComm
	{
		private int portNumber;
		private bool printerOpened=false;
		// Milliseconds a receive waits for the first byte of a reply.
		private int timeOut=1000;
		Socket socketPrinter=null;
		// For Locking the Object..
		object lockThis=new object();

		public EthernetComm(int port)
		{
			portNumber=port;
		}

		// Open the Printer; the connection is always blocking, asynchronous is not used.
		public int OpenPrinter(string devicePath,bool asynchronous)
		{
			if(printerOpened)
				return (int)POSPrinterException.E_ALREADYOPEN;
			try
			{
				socketPrinter=new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);
				socketPrinter.Connect(devicePath,portNumber);
			}
			catch(Exception e)
			{
				Console.WriteLine("Exception Occurred while Connect function" + e.Message);
				socketPrinter.Close();
				return (int)POSPrinterException.E_FAILURE;
			}
			printerOpened=true;
			return (int)POSPrinterException.E_SUCCESS;
		}

		public int SendDataToPrinter(string printerData)
		{
			lock(lockThis)
			{
				if(!printerOpened)
					return (int)POSPrinterException.E_FAILURE;
				// One byte goes out per char, its low byte, as in the other comm classes.
				byte [] BufferToSendData = new byte [printerData.Length];
				for(int index=0;index<printerData.Length;index++)
				{
					BufferToSendData[index]=(byte)printerData[index];
				}
				try
				{
					socketPrinter.Send(BufferToSendData);
				}
				catch(Exception e)
				{
					Console.WriteLine("Exception Occurred while Ethernet SendDataToPrinter" + e.Message);
					return (int)POSPrinterException.E_TIMEOUT;
				}
			}
			return (int)POSPrinterException.E_SUCCESS;
		}

		/// <summary>
		/// Reads one reply: waits up to timeOut for it to start, then goes on reading while more
		/// comes, until the text ends on a "\r\n" block end and nothing follows within 50 ms. No
		/// reply gives "" and the raw -4, as a zero-byte read does in USBPortComm.
		/// </summary>
		public int RecvDataFromPrinter(ref string printerData)
		{
			lock(lockThis)
			{
				if(!printerOpened)
					return (int)POSPrinterException.E_FAILURE;
				try
				{
					StateObject state = new StateObject();
					state.WorkSocket=socketPrinter;
					int wait=timeOut;
					while(state.WorkSocket.Poll(wait*1000,SelectMode.SelectRead))
					{
						int bytesRead=state.WorkSocket.Receive(state.Buffer,0,StateObject.BufferSize,SocketFlags.None);
						// Zero bytes: the printer closed the connection.
						if(bytesRead==0)
							break;
						state.Sb.Append(Encoding.ASCII.GetString(state.Buffer,0,bytesRead));
						wait=state.Sb.ToString().EndsWith("\r\n") ? 50 : timeOut;
					}
					printerData=state.Sb.ToString();
				}
				catch(Exception e)
				{
					Console.WriteLine("Exception Occurred while Ethernet RecvDataFromPrinter" + e.Message);
					return -4;
				}
				if(printerData.Length==0)
					return -4;
			}
			return (int)POSPrinterException.E_SUCCESS;
		}

		public int ClosePrinter()
		{
			lock(lockThis)
			{
				if(!printerOpened)
					return (int)POSPrinterException.E_NOTOPEN;
				socketPrinter.Close();
				printerOpened=false;
			}
			return (int)POSPrinterException.E_SUCCESS;
		}
	}
}
