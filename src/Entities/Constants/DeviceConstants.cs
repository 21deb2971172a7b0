/*
 * Collects fixed values for talking to a device: service and characteristic GUIDs, a firmware
 * version threshold, marker strings, and a nested Commands class that builds text commands. Every
 * command string ends with END_OF_LINE, and commands that take a path put it right after a
 * '*'-separated keyword and a '/'. MakeMemDir and MakeMemFile also need the device's firmware
 * version, because from NewestVersionOfFirmware on they append a length field.
 */
using System;

namespace MasterLink.Entities.Constants
{
    public static class DeviceConstants
    {
        public static Guid SppService = new Guid("ba2cc24b-9ba4-4316-a285-6687ffc3b6ae");
        public static Guid SppCharacteristic = new Guid("6b33011c-383f-4070-9e33-4fcecdbe2dbe");
        public static Guid DeviceInformationService = new Guid("0000180a-0000-1000-8000-00805f9b34fb");
        public static Guid DeviceInformationCharacteristic = new Guid("00002a29-0000-1000-8000-00805f9b34fb");
        public static Guid SerialNumberDeviceInformationCharacteristic = new Guid("00002a25-0000-1000-8000-00805f9b34fb");
        public static Guid FirmwareDeviceInformationCharacteristic = new Guid("00002a26-0000-1000-8000-00805f9b34fb");
        /// <summary>
        /// MakeMemDir and MakeMemFile compare against this threshold. Version 3.5 or 3.5.9 gets the
        /// old command form, while 3.6, 3.6.0 and 4.0 get the form with the length field.
        /// </summary>
        public static Version NewestVersionOfFirmware = new Version("3.6");
        public static string DefaultFilePath = "defaultPATH";
        /// <summary>
        /// Same text as Commands.LoggingDataBeginString, but without the trailing CRLF.
        /// </summary>
        public static string LoggerDataString = " -- Logging data --";
        public static string EXISTResponseMessage = "EXIST ERROR";
        public static string UnknownCMD = "Unknown CMD \r\n";
        public static string SeparatorSymbol = "/";
        public static string FormatSymbol = "6";
        public static string FileIdentificatorSymbol = "_";
        public static int MaxItems = 100;

        #region Commands

        public static class Commands
        {
            public const string MakeMemDirConstant = "MAKEMEM*DIR*/";
            public const string MakeMemFileConstant = "MAKEMEM*FILE*/";
            /// <summary>
            /// Static field initializers run in declaration order, so END_OF_LINE must stay above
            /// LoggingDataBeginString and any other field that appends it. If it were declared
            /// below them, it would still be null when they run, and those strings would silently
            /// lose their line ending.
            /// </summary>
            public static string END_OF_LINE = "\r\n";
            public static string END_OF_COMMAND = "--End-- \r\n";
            public static string Finished = "--Finished-- \r\n";
            public static string ResultSuccess = "OK";
            public static string FileIsEmpty = "File is empty";
            /// <summary>
            /// Equals Finished with its trailing space and CRLF cut off.
            /// </summary>
            public static string GetSequenceResponseCommandEnding = "--Finished--";
            public static string LoggingDataBeginString = " -- Logging data --" + END_OF_LINE;
            /// <summary>
            /// Expression-bodied, so a new string is built on every read. GetLogList and GetLogAll
            /// further down are fields computed once when the type initializes.
            /// </summary>
            public static string GetMemList => "GETMEM*LIST" + END_OF_LINE;

            public static string RemoveMemDir(string path)
            {
                return "REMOVEMEM*DIR*/" + path + END_OF_LINE;
            }
            public static string RemoveMemFile(string path)
            {
                return "REMOVEMEM*FILE*/" + path + END_OF_LINE;
            }

            public static string GetMemFile(string path)
            {
                return "GETMEM*FILE*/" + path + END_OF_LINE;
            }

            public static string GetMemAll => "GETMEM*ALL*" + END_OF_LINE;

            public static string GetLogFile(string path)
            {
                return "GETLOG*FILE*/" + path + END_OF_LINE;
            }

            public static string MakeMemDir(string path, Version version)
            {
                if(version >= NewestVersionOfFirmware)
                {
                    return MakeMemDirConstant + path + "*" + (path.Length + MakeMemDirConstant.Length + 3) + END_OF_LINE;
                }
                else
                {
                    return MakeMemDirConstant + path + END_OF_LINE;
                }
            }

            public static string MakeMemFile(string path, Version version)
            {
                if (version >= NewestVersionOfFirmware)
                {
                    return MakeMemFileConstant + path + "*" + (path.Length + MakeMemFileConstant.Length + 3) + END_OF_LINE;
                }
                else
                {
                    return MakeMemFileConstant + path + END_OF_LINE;
                }
            }

            public static string GetLogList = "GETLOG*LIST" + END_OF_LINE ;
            public static string GetLogAll = "GETLOG*ALL" + END_OF_LINE;
            public static string Format => "FORMAT" + END_OF_LINE;
        }
        #endregion
    }
}
