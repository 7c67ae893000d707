/*
 * Holds the settings for reaching a device over Ethernet: a type code, an IP endpoint and an
 * IsEmuration flag, all fixed at construction. Type is always Ethernet, and Id is recomputed on
 * each read from the endpoint's address-and-port text, so a null endpoint makes Id throw.
 */
using System.Net;
using Keyence.AS.GTMonitor.Model.Sensor.Types;

namespace Keyence.AS.GTMonitor.Model.Sensor.EndPoint.Communication
{
    public class CommunicationSettingEthernet : ICommunicationSetting
    {
        public CommunicationType Type
        {
            get { return CommunicationType.Ethernet; }
        }


        /// <summary>
        ///     デバイス識別子
        /// </summary>
        public string Id
        {
            get { return IpEndPoint.ToString(); }
        }


        /// <summary>
        ///     ベンダーコードを取得する
        /// </summary>
        public string TypeCode { get; private set; }

        public IPEndPoint IpEndPoint { get; private set; }
        public bool IsEmuration { get; private set; }

        internal CommunicationSettingEthernet(string typeCode, IPEndPoint endPoint, bool isEmuration = false)
        {
            TypeCode = typeCode;
            IpEndPoint = endPoint;
            IsEmuration = isEmuration;
        }
    }
}
