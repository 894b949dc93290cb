/*
 * Calls into the native ipfcoresdk.dll through P/Invoke, to tell whether the IPF core initialises
 * and to read the SDK version it reports. Each probe calls IpfCore_Init and pairs a successful
 * init with IpfCore_Exit. GetIpfSdkVersion creates a session with a revision-1 IpfSessionInfo and
 * reads SdkVersion back through the ref argument. It destroys the session at once and returns
 * Version 0.0 on every failure path. A missing or unloadable DLL surfaces as an exception at the
 * first native call, which both methods catch and log.
 */
using System;
using System.Runtime.InteropServices;
using static ProximitySensorValidator.Constants;
using Torritix.Obviria.Logger;

namespace ProximitySensorValidator.DriverHelper
{
    /// <summary>
    /// Handle IPF related actions.
    /// </summary>
    class IPFHelper
    {
        internal static readonly ILog logger = LogManager.GetLogger(typeof(IPFHelper));

        private const string IPF_CORE_SDK_DLL_PATH = @"ipfcoresdk.dll";
        /// <summary>
        /// A pointer value of -1 is the sentinel that GetIpfSdkVersion compares the SessionCreate
        /// result against to detect failure.
        /// </summary>
        private static readonly IntPtr IPF_INVALID_SESSION = new IntPtr(-1);
        /// <summary>
        /// Written into IpfSessionInfo.Revision before SessionCreate; it is the only field this
        /// code sets.
        /// </summary>
        private const int IPF_SESSIONINFO_REVISION_V1 = 1;

        [DllImport(IPF_CORE_SDK_DLL_PATH)]
        public static extern ReturnCodes IpfCore_Init();

        [DllImport(IPF_CORE_SDK_DLL_PATH)]
        private static extern ReturnCodes IpfCore_Exit();

        [DllImport(IPF_CORE_SDK_DLL_PATH)]
        private static extern IntPtr IpfCore_SessionCreate([In, Out] ref IpfSessionInfo sessionInfo);

        [DllImport(IPF_CORE_SDK_DLL_PATH)]
        private static extern ReturnCodes IpfCore_SessionDestroy([In] IntPtr pSession);

        /// <summary>
        /// Field order and the SizeConst values fix the native layout: each ByValTStr field is an
        /// inline fixed-length character buffer, so reordering fields or changing sizes shifts
        /// every later field the native side reads or writes.
        /// </summary>
        private struct IpfSessionInfo
        {
            [MarshalAs(UnmanagedType.I4)]
            public uint Revision;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string AppName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public string AppVersion;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string AppDescription;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string AppIntro;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string ServerAddr;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public string SdkVersion;
        }

        /// <summary>
        /// To validate if IPF is installed on the device.
        /// </summary>
        /// <returns><paramref name="bool"/> returns true or false.</returns>
        internal static bool IsIPFInstalled()
        {
            try
            {
                // A DllNotFoundException or EntryPointNotFoundException from this first call into
                // the DLL lands in the catch below, giving false.
                ReturnCodes returnCode = IpfCore_Init();
                //Value 0 indicates IPF and DTT driver is installed.
                if (returnCode == ReturnCodes.ESIF_OK)
                {
                    logger.Info(string.Format(@"The return value is '{0}' after validating if IPF is installed.", returnCode));
                    // Exit runs only after a successful init, balancing it before returning.
                    IpfCore_Exit();
                    return true;
                }
                //Value 1 indicates IPF is installed but DTT is not installed.
                //Value 18 indicates IPF is not installed.
                return returnCode == ReturnCodes.ESIF_OK;
            }
            catch (Exception)
            {
                logger.Error(@"Exception occurred in IsIPFInstalled() method and so cannot detect if IPF is installed on the device.");
            }

            return false;
        }

        internal static Version GetIpfSdkVersion()
        {
            try
            {
                // Version 0.0 doubles as the failure value, so a caller cannot tell a failed probe
                // from a reported 0.0.
                if (IpfCore_Init() != ReturnCodes.ESIF_OK)
                {
                    logger.Error(@"Failed to init IpfCore.");
                    return new Version(0, 0);
                }

                try
                {
                    // The other string fields stay null; the [In, Out] ref lets the native call
                    // write SdkVersion back into this struct.
                    IpfSessionInfo sessionInfo = new IpfSessionInfo { Revision = IPF_SESSIONINFO_REVISION_V1 };
                    IntPtr session = IpfCore_SessionCreate(ref sessionInfo);
                    if (session != IPF_INVALID_SESSION)
                    {
                        IpfCore_SessionDestroy(session);
                        // The session is destroyed before parsing. If SdkVersion is null, empty or
                        // not in a major.minor[.build[.revision]] form, new Version throws; the
                        // inner catch logs it, and the method still returns 0.0.
                        return new Version(sessionInfo.SdkVersion);
                    }
                    else
                    {
                        logger.Warn(@"Cannot create session with IPF.");
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(@"Exception occurred while calling GetIpfSdkVersion() method.", ex);
                }
                finally
                {
                    // A finally block also runs on the return above, so every successful init is
                    // matched by exactly one Exit.
                    IpfCore_Exit();
                }
            }
            catch (Exception ex)
            {
                // Catches failures of IpfCore_Init itself, such as the DLL failing to load, where
                // no Exit is needed.
                logger.Error(@"Exception occurred while calling IpfCore_Init() method.", ex);
            }

            return new Version(0, 0);
        }
    }
}
