namespace PosPrinterSO
{
	/// <summary>
	/// Return codes of the comm classes, used as (int)POSPrinterException.E_x. The raw -4 (read
	/// failure) and -5 (close failure) some of them return have no name here.
	/// </summary>
	public enum POSPrinterException
	{
		E_SUCCESS=0,
		E_FAILURE=-1,
		E_ALREADYOPEN=-2,
		E_TIMEOUT=-3,
		E_NOTOPEN=-6
	}
}
