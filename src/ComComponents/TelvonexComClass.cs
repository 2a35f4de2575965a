namespace CA.Core.ComComponents
{
    /// <summary>
    /// Provides quick reference to unique identifiers of the COM components
    /// </summary>
    public static class TelvonexComClass
    {
        /// <summary>
        /// Gets <c>AAC decoder.</c>
        /// </summary>
        public static ComClass AacDecoder => new ComClass("ba7a56eb-d1b9-443b-96e9-086532a378f1");

        /// <summary>
        /// Gets <c>MJPEG decoder.</c>
        /// </summary>
        public static ComClass MjpegDecoder => new ComClass("29020fe0-3833-4be2-a7f0-42841d4b45f0");

        /// <summary>
        /// Gets <c>MP4 decoder.</c>
        /// </summary>
        public static ComClass Mpeg4Decoder => new ComClass("c32fe9f1-a857-48b0-b7bf-065b5792f28d");

        /// <summary>
        /// Gets <c>H264 decoder.</c>
        /// </summary>
        public static ComClass H264Decoder => new ComClass("7340F0E4-AEDA-47C6-8971-9DB314030BD7");

        /// <summary>
        /// Gets <c>H265 decoder.</c>
        /// </summary>
        public static ComClass H265Decoder => new ComClass("E3ECEDF2-35C3-4E05-BCA2-F7D138B06265");

        /// <summary>
        /// Gets <c>file writer.</c>
        /// </summary>
        public static ComClass TelvonexFileWriter => new ComClass("FFBCF410-CF16-4391-AB6C-B5613061EDA8");

        /// <summary>
        /// Gets <c>M3006 joystick.</c>
        /// </summary>
        public static ComClass TelvonexJoystickModule => new ComClass("A087542B-DF45-4CCA-8E4D-8BE8BD243547");

        /// <summary>
        /// Gets <c>Source Filter.</c>
        /// </summary>
        public static ComClass TelvonexAcsSrcFilter => new ComClass("CE19EA22-CD5A-427C-8B57-F0FA91D6DBB8");

        /// <summary>
        /// Gets <c>Video Transform.</c>
        /// </summary>
        public static ComClass TelvonexVideoTransform => new ComClass("d91faf34-a52a-48b8-82e6-324a0bd096b0");

        /// <summary>
        /// Gets <c>Video Renderer.</c>
        /// </summary>
        public static ComClass TelvonexVideoRenderer => new ComClass("F505B267-22BF-49F0-A113-11EF1E6FE3A9");
    }
}
