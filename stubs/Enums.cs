// Stand-in for the DTF library (Microsoft.Deployment.WindowsInstaller), which calls msi.dll and runs
// only on Windows: the enums with the values that Windows Installer defines.
using System;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum InstallMessage
    {
        FatalExit = 0x00000000,
        Error = 0x01000000,
        Warning = 0x02000000,
        User = 0x03000000,
        Info = 0x04000000,
        FilesInUse = 0x05000000,
        ResolveSource = 0x06000000,
        OutOfDiskSpace = 0x07000000,
        ActionStart = 0x08000000,
        ActionData = 0x09000000,
        Progress = 0x0A000000,
        CommonData = 0x0B000000,
        Initialize = 0x0C000000,
        Terminate = 0x0D000000,
        ShowDialog = 0x0E000000,
        RMFilesInUse = 0x19000000,
        InstallStart = 0x1A000000,
        InstallEnd = 0x1B000000,
    }

    public enum MessageButtons
    {
        OK = 0,
        OKCancel = 1,
        AbortRetryIgnore = 2,
        YesNoCancel = 3,
        YesNo = 4,
        RetryCancel = 5,
    }

    public enum MessageIcon
    {
        None = 0,
        Error = 0x10,
        Hand = 0x10,
        Stop = 0x10,
        Question = 0x20,
        Exclamation = 0x30,
        Warning = 0x30,
        Information = 0x40,
        Asterisk = 0x40,
    }

    public enum MessageDefaultButton
    {
        Button1 = 0x000,
        Button2 = 0x100,
        Button3 = 0x200,
    }

    public enum MessageResult
    {
        Error = -1,
        None = 0,
        OK = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7,
    }

    [Flags]
    public enum InstallUIOptions
    {
        NoChange = 0,
        Default = 1,
        Silent = 2,
        Basic = 3,
        Reduced = 4,
        Full = 5,
        HideCancel = 0x20,
        ProgressOnly = 0x40,
        EndDialog = 0x80,
        SourceResolutionOnly = 0x100,
        UacOnly = 0x200,
    }

    public enum InstallRunMode
    {
        Admin = 0,
        Advertise = 1,
        Maintenance = 2,
        RollbackEnabled = 3,
        LogEnabled = 4,
        Operations = 5,
        RebootAtEnd = 6,
        RebootNow = 7,
        Cabinet = 8,
        SourceShortNames = 9,
        TargetShortNames = 10,
        Windows9x = 12,
        ZawEnabled = 13,
        Scheduled = 16,
        Rollback = 17,
        Commit = 18,
    }

    public enum InstallState
    {
        NotUsed = -7,
        BadConfig = -6,
        Incomplete = -5,
        SourceAbsent = -4,
        MoreData = -3,
        InvalidArgument = -2,
        Unknown = -1,
        Broken = 0,
        Advertised = 1,
        Removed = 1,
        Absent = 2,
        Local = 3,
        Source = 4,
        Default = 5,
    }

    [Flags]
    public enum UserContexts
    {
        None = 0,
        UserManaged = 1,
        UserUnmanaged = 2,
        Machine = 4,
        All = 7,
        AllUserManaged = 8,
    }

    [Flags]
    public enum FeatureAttributes
    {
        None = 0,
        FavorSource = 0x01,
        FollowParent = 0x02,
        FavorAdvertise = 0x04,
        DisallowAdvertise = 0x08,
        UIDisallowAbsent = 0x10,
        NoUnsupportedAdvertise = 0x20,
    }
}
