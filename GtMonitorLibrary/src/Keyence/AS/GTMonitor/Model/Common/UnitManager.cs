/*
 * A process-wide singleton that holds the display unit type and the number of decimal places to
 * show. It starts in millimetres with four places.
 */
using Keyence.AS.GTMonitor.Model.Sensor.Data;

namespace Keyence.AS.GTMonitor.Model.Common
{
    public class UnitManager
    {
        private static readonly UnitManager INSTANCE = new UnitManager();
        public static UnitManager Instance { get { return INSTANCE; } }

        public int UnitType { get; private set; }
        public bool IsInch { get { return UnitType == Constants.UNIT_TYPE_INCH; } }

        public int DisplayFloatPoint { get; private set; }

        private UnitManager() {
            SetUnitType(Constants.UNIT_TYPE_MM);
        }


        public void SetUnitType(int unitType)
        {
            UnitType = unitType;

            // Changing the unit resets the decimal places to that unit's maximum: 5 for inch, 4
            // for anything else.
            DisplayFloatPoint = IsInch ? 5 : 4;
        }

        /// <summary>
        /// Clamps the value to the range 0 to the current unit's maximum. For example, 7 in
        /// millimetres gives 4 and -2 gives 0. SetUnitType overwrites this value, so call this
        /// method after it.
        /// </summary>
        public void SetFloatPoint(int floatPoint)
        {
            /* 単位を確認してFloatPointを上書きする */
            DisplayFloatPoint = System.Math.Max(0, IsInch ? System.Math.Min(5, floatPoint) : System.Math.Min(4, floatPoint));
        }
    }
}
