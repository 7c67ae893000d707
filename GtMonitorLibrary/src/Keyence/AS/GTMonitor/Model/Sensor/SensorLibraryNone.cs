/*
 * Implements ISensorLibrary without a measurement library. It keeps one DataValueStore per sensor
 * and returns fixed answers for everything else. Initialize must run before ReadSensorDataAll or
 * WriteSensorDataAll, because it creates the array that sensorNo indexes.
 */
using System.Collections.Generic;
using System.Linq;
using Keyence.AS.GTMonitor.Model.Common;
using Keyence.AS.GTMonitor.Model.Data;
using Keyence.AS.GTMonitor.Model.Sensor.Data;
using Keyence.AS.GTMonitor.Model.Sensor.Types;
using MeasurementLib;

namespace Keyence.AS.GTMonitor.Model.Sensor;

public class SensorLibraryNone : ISensorLibrary
{
	private DataValueStore[] _sensorDataList;

	public SensorValueCoordinator SensorValueCoordinator => SensorValueCoordinator.Default;

	public ValueCoordinator ValueCoordinator => null;

	public void Initialize(DeviceDescription description)
	{
		// Creates one empty store per sensor description; three sensors give indexes 0 to 2.
		_sensorDataList = (from _ in description.SensorDescriptions
			select new DataValueStore()).ToArray();
	}

	public bool IsNeedSensorSend(int dataNo)
	{
		// Answers true for any dataNo.
		return true;
	}

	public DataValueStore ReadSensorDataAll(IEnumerable<int> settingNoList, int sensorNo)
	{
		// settingNoList is ignored; the whole stored entry is returned.
		return _sensorDataList[sensorNo];
	}

	public DataValueStore WriteSensorDataAll(DataValueStore sensorData, int sensorNo)
	{
		// Replaces the stored entry and returns the same instance.
		return _sensorDataList[sensorNo] = sensorData;
	}

	public DataValueStore CalcThresholdValues(int sensorNo)
	{
		// Returns a new empty store on each call; no threshold is computed.
		return new DataValueStore();
	}

	public bool UseMeasurementLibrary()
	{
		return false;
	}

	public MeasurementModule GetMeasurementModule(int index)
	{
		return null;
	}

	public bool Preset(int sensorNo)
	{
		return false;
	}

	public void Reset(int sensorNo)
	{
	}

	public void PresetReset(int sensorNo)
	{
	}
}
