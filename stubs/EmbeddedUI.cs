// Stand-in for the DTF library (Microsoft.Deployment.WindowsInstaller), which calls msi.dll and runs
// only on Windows: the interface that Windows Installer loads an embedded UI through, and its errors.
using System;

namespace Microsoft.Deployment.WindowsInstaller
{
    public interface IEmbeddedUI
    {
        bool Initialize(Session session, string resourcePath, ref InstallUIOptions internalUILevel);

        MessageResult ProcessMessage(InstallMessage messageType, Record messageRecord, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton);

        void Shutdown();
    }

    public class InstallerException : SystemException
    {
        public InstallerException() { }

        public InstallerException(string msg) : base(msg) { }

        public InstallerException(string msg, Exception innerException) : base(msg, innerException) { }
    }

    public class InstallCanceledException : InstallerException
    {
        public InstallCanceledException() { }

        public InstallCanceledException(string msg) : base(msg) { }

        public InstallCanceledException(string msg, Exception innerException) : base(msg, innerException) { }
    }
}
