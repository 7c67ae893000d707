/*
 * Enumerations for the serial link settings (parity, baud rate, data bits) and for error codes.
 * Each baud rate member's numeric value is the rate it names, for example bps9600 is 9600.
 */
namespace GtMonitorLibrary
{
    public enum ParityType
    {
        None = 0,
        Odd = 1,
        Even = 2,
    }
    public enum BaudRateType
    {
        bps2400 = 2400,
        bps4800 = 4800,
        bps9600 = 9600,
        bps19200 = 19200,
        bps38400 = 38400,
    }
    public enum DataBitsType
    {
        Seven = 7,

        Eight = 8,

    }
    public enum ErrorType
    {
        None		= 0,
        ParameterError = 1,
        ConnectionTypeError = 2,
        ConnectionError = 3,
        UnitNumberError = 4,
        ReadSwitch = 5,
    }

}
