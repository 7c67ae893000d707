/*
 * Holds judgement results keyed by sensor or calculator id. GetEmptyJudgementValues builds one
 * zero-valued entry per id from both lists.
 */
using System.Collections.Generic;
using Keyence.AS.GTMonitor.Model.Common;
using System.Linq;

namespace Keyence.AS.GTMonitor.Model.Sensor.Data
{
    public class JudgementValues
    {
        public Dictionary<string, OutputValue> Values { get; private set; }

        public JudgementValues(Dictionary<string,OutputValue> values)
        {
            this.Values = values;
        }

        public static JudgementValues GetEmptyJudgementValues(IEnumerable<string> sensorIds, IEnumerable<string> calculatorIds)
        {
            // Each entry gets false, its own id, and zero formatted by the default coordinator. An
            // id that appears in both lists makes ToDictionary throw ArgumentException.
            return new JudgementValues(sensorIds.Concat(calculatorIds).ToDictionary(c => c, c => new OutputValue(false, c, SensorValueCoordinator.Default.ToSensorSendString(0), SensorValueCoordinator.Default)));
        }
    }
}
