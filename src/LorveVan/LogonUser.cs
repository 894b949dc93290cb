using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using Torritix.Obviria.Logger;

namespace LorveVan
{
    /// <summary>
    /// The user at the console, seen from the service: logon changes, admin rights, and processes
    /// started in that user's session.
    /// </summary>
    public static class LogonUser
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(LogonUser));
        private static readonly object _Locker = new object();
        private static event EventHandler<LogonEventArgs> _EventOccurred;
        private static Timer _PollTimer;
        private static uint _LastSessionId = NO_SESSION;
        private static string _LastUserName;

        private const int POLL_INTERVAL_MILLISECONDS = 5000;
        private const uint NO_SESSION = 0xFFFFFFFF;
        private const int WTS_USER_NAME = 5;
        private const int TOKEN_ELEVATION_TYPE = 18;
        private const int TOKEN_LINKED_TOKEN = 19;
        private const int TOKEN_ELEVATION_TYPE_LIMITED = 3;
        private const uint MAXIMUM_ALLOWED = 0x02000000;
        private const int SECURITY_IMPERSONATION = 2;
        private const int TOKEN_PRIMARY = 1;
        private const uint CREATE_NO_WINDOW = 0x08000000;
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
        private const uint INFINITE = 0xFFFFFFFF;

        /// <summary>
        /// Raised on logon changes at the console. The console is checked every few seconds while
        /// anyone is subscribed; the first check only records the state.
        /// </summary>
        public static event EventHandler<LogonEventArgs> EventOccurred
        {
            add
            {
                lock (_Locker)
                {
                    if (_EventOccurred == null)
                    {
                        _LastSessionId = NO_SESSION;
                        _LastUserName = null;
                        _PollTimer = new Timer(_ => CheckConsole(), null, 0, POLL_INTERVAL_MILLISECONDS);
                    }

                    _EventOccurred += value;
                }
            }
            remove
            {
                lock (_Locker)
                {
                    _EventOccurred -= value;
                    if (_EventOccurred == null && _PollTimer != null)
                    {
                        _PollTimer.Dispose();
                        _PollTimer = null;
                    }
                }
            }
        }

        public static bool HasActiveUserConsole()
        {
            return !string.IsNullOrEmpty(GetConsoleUserName(out _));
        }

        /// <summary>
        /// True when the console user is an administrator, also when UAC hands that user a
        /// limited token.
        /// </summary>
        public static bool LogonUserHasAdminPrivilege()
        {
            IntPtr token = GetConsoleUserToken();
            try
            {
                if (GetTokenInt(token, TOKEN_ELEVATION_TYPE) == TOKEN_ELEVATION_TYPE_LIMITED)
                {
                    return true;
                }

                using (var identity = new WindowsIdentity(token))
                {
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            finally
            {
                CloseHandle(token);
            }
        }

        /// <summary>
        /// Starts a process as the console user. Returns its exit code when waiting, 0 when not
        /// waiting, and -1 when it could not be started.
        /// </summary>
        public static int LaunchProcess(string fileName, string arguments, bool waitForExit)
        {
            return Launch(fileName, arguments, waitForExit, false);
        }

        /// <summary>
        /// As LaunchProcess, with the console user's elevated token where UAC has split it.
        /// </summary>
        public static int LaunchProcessUsingAdvApiWithAdminPrivilege(string fileName, string arguments, bool waitForExit)
        {
            return Launch(fileName, arguments, waitForExit, true);
        }

        private static int Launch(string fileName, string arguments, bool waitForExit, bool elevated)
        {
            IntPtr userToken = IntPtr.Zero;
            IntPtr primaryToken = IntPtr.Zero;
            IntPtr environment = IntPtr.Zero;
            try
            {
                userToken = GetConsoleUserToken();
                if (elevated && GetTokenInt(userToken, TOKEN_ELEVATION_TYPE) == TOKEN_ELEVATION_TYPE_LIMITED)
                {
                    IntPtr linkedToken = (IntPtr)GetTokenInt(userToken, TOKEN_LINKED_TOKEN, IntPtr.Size);
                    CloseHandle(userToken);
                    userToken = linkedToken;
                }

                if (!DuplicateTokenEx(userToken, MAXIMUM_ALLOWED, IntPtr.Zero, SECURITY_IMPERSONATION, TOKEN_PRIMARY, out primaryToken) ||
                    !CreateEnvironmentBlock(out environment, primaryToken, false))
                {
                    throw new Win32Exception();
                }

                var startupInfo = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)), lpDesktop = @"winsta0\default" };
                if (!CreateProcessAsUser(primaryToken, fileName, $"\"{fileName}\" {arguments}", IntPtr.Zero, IntPtr.Zero, false,
                    CREATE_NO_WINDOW | CREATE_UNICODE_ENVIRONMENT, environment, null, ref startupInfo, out PROCESS_INFORMATION processInfo))
                {
                    throw new Win32Exception();
                }

                try
                {
                    if (!waitForExit)
                    {
                        return 0;
                    }

                    WaitForSingleObject(processInfo.hProcess, INFINITE);
                    return GetExitCodeProcess(processInfo.hProcess, out uint exitCode) ? (int)exitCode : -1;
                }
                finally
                {
                    CloseHandle(processInfo.hThread);
                    CloseHandle(processInfo.hProcess);
                }
            }
            catch (Exception e)
            {
                _Logger.Error($"Failed to launch {fileName} in the user session", e);
                return -1;
            }
            finally
            {
                if (environment != IntPtr.Zero)
                {
                    DestroyEnvironmentBlock(environment);
                }

                if (primaryToken != IntPtr.Zero)
                {
                    CloseHandle(primaryToken);
                }

                if (userToken != IntPtr.Zero)
                {
                    CloseHandle(userToken);
                }
            }
        }

        private static void CheckConsole()
        {
            try
            {
                string userName = GetConsoleUserName(out uint sessionId);
                bool firstCheck = _LastUserName == null;
                bool hadUser = !string.IsNullOrEmpty(_LastUserName);
                bool hasUser = !string.IsNullOrEmpty(userName);
                bool changed = sessionId != _LastSessionId || !string.Equals(userName, _LastUserName ?? string.Empty, StringComparison.OrdinalIgnoreCase);

                _LastSessionId = sessionId;
                _LastUserName = userName;

                if (firstCheck || !changed)
                {
                    return;
                }

                LogonEventType? type = hasUser
                    ? (hadUser ? LogonEventType.SwitchedSessions : LogonEventType.Logon)
                    : (sessionId != NO_SESSION ? LogonEventType.BeforeUserLogon : (LogonEventType?)null);

                if (type != null)
                {
                    _Logger.Info($"Console logon change: {type} (session {sessionId})");
                    _EventOccurred?.Invoke(null, new LogonEventArgs(type.Value, sessionId, userName));
                }
            }
            catch (Exception e)
            {
                _Logger.Error("Failed to check the console session", e);
            }
        }

        /// <summary>
        /// The user name of the active console session; empty when nobody is logged on there.
        /// </summary>
        private static string GetConsoleUserName(out uint sessionId)
        {
            sessionId = WTSGetActiveConsoleSessionId();
            if (sessionId == NO_SESSION)
            {
                return string.Empty;
            }

            if (!WTSQuerySessionInformation(IntPtr.Zero, sessionId, WTS_USER_NAME, out IntPtr buffer, out _))
            {
                throw new Win32Exception();
            }

            try
            {
                return Marshal.PtrToStringUni(buffer) ?? string.Empty;
            }
            finally
            {
                WTSFreeMemory(buffer);
            }
        }

        private static IntPtr GetConsoleUserToken()
        {
            uint sessionId = WTSGetActiveConsoleSessionId();
            if (sessionId == NO_SESSION || !WTSQueryUserToken(sessionId, out IntPtr token))
            {
                throw new Win32Exception();
            }

            return token;
        }

        private static long GetTokenInt(IntPtr token, int infoClass, int size = sizeof(int))
        {
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                if (!GetTokenInformation(token, infoClass, buffer, size, out _))
                {
                    throw new Win32Exception();
                }

                return size == sizeof(int) ? Marshal.ReadInt32(buffer) : Marshal.ReadIntPtr(buffer).ToInt64();
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("wtsapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool WTSQuerySessionInformation(IntPtr server, uint sessionId, int infoClass, out IntPtr buffer, out int bytesReturned);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr memory);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr token, int infoClass, IntPtr info, int length, out int returnLength);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr token, uint access, IntPtr attributes, int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes,
            IntPtr threadAttributes, bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory,
            ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint WaitForSingleObject(IntPtr handle, uint milliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetExitCodeProcess(IntPtr process, out uint exitCode);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
