/*
 * Bundles a socket, a 1024-byte buffer and a string builder as public fields.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace PosPrinterSO
{
	// State Object For Recieving.
	public class StateObject
	{
		public Socket WorkSocket = null;
		public const int BufferSize=1024;
		/// <summary>
		/// Length follows BufferSize for each new instance.
		/// </summary>
		public byte []Buffer = new byte[BufferSize];
		public StringBuilder Sb = new StringBuilder();

		public StateObject(){}
	}
}
