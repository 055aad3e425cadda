/*
 * NLog file target registered as "CrossPlatform" that picks its file name by operating system: a
 * fixed folder on Windows, and the user's documents folder on any other system.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using NLog;
using NLog.Targets;

namespace Kiosk.Touchless.Share.Extensions;

[Target("CrossPlatform")]
public class CrossPlatformNLogFileTarget : FileTarget
{
    private const string WinPath = @"C:/Kiosk/Logs/Lorbero";
    /// <summary>
    /// ${shortdate} is an NLog layout renderer, so the file name changes each day.
    /// </summary>
    private const string LogName = "NextGen.Touchless.${shortdate}.log";

    public CrossPlatformNLogFileTarget()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            FileName = Path.Combine(WinPath, LogName);
        }
        else
        {
            FileName = Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.MyDocuments), LogName);
        }
    }
}
