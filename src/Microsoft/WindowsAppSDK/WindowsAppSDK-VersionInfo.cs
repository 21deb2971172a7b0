#pragma warning disable CA1852 // Seal internal types
#pragma warning disable CA1515 // Consider making public types internal
#pragma warning disable IDE1006 // Naming Styles
#pragma warning disable SA1300 // Element should begin with lower-case letter
#pragma warning disable SA1311 // Static readonly fields should begin with upper-case letter

namespace Microsoft.WindowsAppSDK
{
    using System;

    internal class Release
    {
        internal const UInt16 Major = 1;
        internal const UInt16 Minor = 5;
        internal const UInt16 Patch = 1;
        /// <summary>
        /// Major sits in the high 16 bits and Minor in the low 16 bits, so 1 and 5 give 0x00010005.
        /// </summary>
        internal const UInt32 MajorMinor = 0x00010005;
        internal const String Channel = "stable";
        internal const String VersionTag = "";
        internal const String VersionShortTag = "";
        internal const String FormattedVersionTag = "";
        internal const String FormattedVersionShortTag = "";
    }

    namespace Runtime
    {
        using System;

        internal class Identity
        {
            internal const String Publisher = "CN=Microsoft Corporation, O=Microsoft Corporation, L=Redmond, S=Washington, C=US";
            /// <summary>
            /// Matches the suffix after the underscore in every package family name below.
            /// </summary>
            internal const String PublisherId = "8wekyb3d8bbwe";
        }

        internal class Version
        {
            internal const UInt16 Major = 5001;
            internal const UInt16 Minor = 70;
            internal const UInt16 Build = 1338;
            internal const UInt16 Revision = 0;
            /// <summary>
            /// Packs the four version parts at 16 bits each, high to low: 0x1389 is 5001, 0x0046 is
            /// 70, 0x053A is 1338 and 0x0000 is 0.
            /// </summary>
            internal const UInt64 UInt64 = 0x13890046053A0000;
            /// <summary>
            /// The same four parts joined with dots; each DDLM package name embeds this exact
            /// string.
            /// </summary>
            internal const String DotQuadString = "5001.70.1338.0";
        }

        namespace Packages
        {
            using System;

            // Framework, Main, Singleton packages base names
            internal class Framework
            {
                /// <summary>
                /// The Framework and Main names carry the 1.5 major.minor from Release, while the
                /// Singleton name has no version.
                /// </summary>
                internal const String PackageFamilyName = "Microsoft.WindowsAppRuntime.1.5_8wekyb3d8bbwe";
            }

            internal class Main
            {
                internal const String PackageFamilyName = "MicrosoftCorporationII.WinAppRuntime.Main.1.5_8wekyb3d8bbwe";
            }

            internal class Singleton
            {
                internal const String PackageFamilyName = "MicrosoftCorporationII.WinAppRuntime.Singleton_8wekyb3d8bbwe";
            }

            namespace DDLM
            {
                using System;

                // DDLM packages
                internal class X86
                {
                    /// <summary>
                    /// The three DDLM names differ only in their architecture suffix, so all of
                    /// them change whenever Version changes.
                    /// </summary>
                    internal const String PackageFamilyName = "Microsoft.WinAppRuntime.DDLM.5001.70.1338.0-x8_8wekyb3d8bbwe";
                }

                internal class X64
                {
                    internal const String PackageFamilyName = "Microsoft.WinAppRuntime.DDLM.5001.70.1338.0-x6_8wekyb3d8bbwe";
                }

                internal class Arm64
                {
                    internal const String PackageFamilyName = "Microsoft.WinAppRuntime.DDLM.5001.70.1338.0-a6_8wekyb3d8bbwe";
                }
            }
        }
    }
}

#pragma warning restore SA1311 // Static readonly fields should begin with upper-case letter
#pragma warning restore SA1300 // Element should begin with lower-case letter
#pragma warning restore IDE1006 // Naming Styles
#pragma warning restore CA1515 // Consider making public types internal
#pragma warning restore CA1852 // Seal internal types
