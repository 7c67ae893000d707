/*
 * Maps a communication setting to the endpoint that talks to the device. An emulation setting is
 * recognized by its runtime class before Type is read; otherwise Type picks the endpoint and the
 * setting is cast to the matching class, and None or an unknown type yields null, which callers
 * must handle.
 */
using System;
using Keyence.AS.GTMonitor.Model.Sensor.EndPoint.Communication;
using Keyence.AS.GTMonitor.Model.Sensor.Types;

namespace Keyence.AS.GTMonitor.Model.Sensor.EndPoint
{
    internal static class DeviceEndPointFactory
    {
        /// <summary>
        ///     コマンドコールインスタンスを生成する
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        internal static DeviceEndPointBase Create(ICommunicationSetting setting)
        {
            var emulationSetting = setting as CommunicationSettingEmulation;
            if ( emulationSetting != null ) return new EmulationEndPoint( emulationSetting );


            // The casts below throw InvalidCastException when Type does not match the setting's
            // class, and a null setting throws NullReferenceException here because the as-check
            // above lets null through.
            switch ( setting.Type )
            {
                case CommunicationType.Rs232C:
                    return new DeviceEndPointRs232C( (CommunicationSettingRs232C) setting );

                case CommunicationType.Ethernet:
                     return new DeviceEndPointEther(( CommunicationSettingEthernet )setting);

                case CommunicationType.Usb:
                    return new DeviceEndPointUsb( (CommunicationSettingUsb) setting );

                case CommunicationType.None:
                default:
                    return null;
            }
        }
    }
}
