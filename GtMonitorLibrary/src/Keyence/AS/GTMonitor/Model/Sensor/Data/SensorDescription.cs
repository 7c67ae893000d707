/*
 * Immutable head type, serial number and range for one sensor head, plus an error status that can
 * be overwritten later.
 */
using Keyence.AS.GTMonitor.Model.Sensor.Types;

namespace Keyence.AS.GTMonitor.Model.Sensor.Data;

public class SensorDescription
{
	public string HeadType { get; private set; }

	public string SerialNo { get; private set; }

	public string Range { get; private set; }

	/// <summary>
	/// ErrorStatus keeps a public setter so DeviceBase.GetErrorStatusAsync can update it in place.
	/// </summary>
	public ErrorStatus ErrorStatus { get; set; }

	public SensorDescription(string headType, string serialNo, string range, ErrorStatus error)
	{
		HeadType = headType;
		SerialNo = serialNo;
		Range = range;
		ErrorStatus = error;
	}
}
