/*
 * Builds one ValueCoordinator per embedded settings resource on first use of the class and hands
 * them out by type code. The static constructor keeps resources whose name prefix matches and
 * whose unit type equals SensorManager.Instance.UnitType, and loads each into the cache. Create
 * and GetSupportTypeList only read that cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Keyence.AS.GTMonitor.Model.Sensor;
using Keyence.AS.GTMonitor.Model.Sensor.Types;

namespace Keyence.AS.GTMonitor.Model.Data
{
    /// <summary>
    /// ValueCoordinator生成クラス
    /// </summary>
    public static class ValueCoordinatorFactory
    {
        /// <summary>
        /// ValueCoordinatorをキャッシュしておくためのDictionary
        /// </summary>
        private static readonly Dictionary<string, ValueCoordinator> CACHE = new Dictionary<string, ValueCoordinator>();

        /// <summary>
        ///  全てのValueCoordinatorを作成
        /// </summary>
        static ValueCoordinatorFactory()
        {
            var assembly = Assembly.GetExecutingAssembly();
            // The unit type is the single character just before the name's last four, parsed as an
            // integer. A non-digit there or two resources with one type code throws, which fails
            // type initialization.
            CACHE = assembly.GetManifestResourceNames().Where(c => c.StartsWith("Keyence.AS.GTMonitor.Model.Settings"))
                .Select(c => new
                {
                    TypeCode = c.Remove(c.Length - 4).Remove(c.Length - 4 - 2).Substring(c.Remove(c.Length - 4).LastIndexOf('.') + 9),
                    UnitType = int.Parse(c.Remove(c.Length - 4).Substring(c.Remove(c.Length - 4).Length - 1)),
                    Path = c
                })
                .Where(c => c.UnitType == SensorManager.Instance.UnitType)
                .ToDictionary(c => c.TypeCode, c => new ValueCoordinator(assembly.GetManifestResourceStream(c.Path), c.TypeCode));
        }

        /// <summary>
        /// サポートするTypeCodeの一覧を取得
        /// </summary>
        /// <param name="communicationType"></param>
        /// <returns></returns>
        public static IList<string> GetSupportTypeList(CommunicationType communicationType)
        {
            // The calculator entry is excluded even when None is requested, although its
            // CommunicationType is None.
            return CACHE.Where(c => c.Key != "Calculator" && c.Value.CommunicationType == communicationType).Select(c => c.Key).ToList();
        }

        /// <summary>
        /// ValueCoordinator取得
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static ValueCoordinator Create(string type = "Calculator")
        {
            // A null, empty or unknown code gives null. Calling with no argument returns the
            // calculator coordinator, and repeated calls return the same cached instance.
            if (string.IsNullOrEmpty(type))
            {
                return null;
            }

            if (!CACHE.ContainsKey(type))
            {
                return null;
            }

            return CACHE[type];
        }
    }
}
