namespace PosPrinterSO
{
	/// <summary>
	/// The SERIAL interface: BlueToothComm already talks to a COM port (\\.\COMn), so the serial
	/// interface is the same class under this name.
	/// </summary>
	public class SerialPortComm : BlueToothComm
	{
	}
}
