/*
 * Lists device product kinds as explicitly numbered values, from Unknown at zero through 21.
 */
namespace CA.Core.Firmware
{
    public enum DeviceProductType
    {
        /// <summary>
        /// Zero is every enum field's default, so an unset value reads as Unknown.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Each number is fixed explicitly, so reordering members keeps stored values.
        /// </summary>
        NetworkCamera = 1,
        PtzNetworkCamera = 2,
        NetworkDomeCamera = 3,
        PtzNetworkDomeCamera = 4,
        NetworkVideoEncoder = 5,
        NetworkVideoRecorder = 6,
        NetworkIOAudioModule = 7,
        ThermalNetworkCamera = 8,
        NetworkVideoDecoder = 9,
        NetworkDoorController = 10,
        NetworkVideoDoorStation = 11,
        NetworkSpeaker = 12,
        OnvifNetworkCamera = 13,
        TemperatureAlarmCamera = 14,
        NetworkIOModule = 15,
        NetworkSwitch = 16,
        NetworkRadarDetector = 17,
        UriNetworkCamera = 18,
        VirtualCamera = 19,
        SecurityRadar = 20,
        ThreeDPeopleCounter = 21,
    }
}
