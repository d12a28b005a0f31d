// Plays Windows Installer's part for the wizard, so that it can be started on any package: it
// opens the package, lets EuiHandler show its pages, then sends it the messages of a short
// install. It installs nothing: no action that changes the machine is run.
using System;
using System.IO;
using System.Threading;
using EmbeddedUI;
using Microsoft.Deployment.WindowsInstaller;

namespace HostExample
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: HostExample <package.msi>");
                return 2;
            }
            string packagePath = Path.GetFullPath(args[0]);
            using (Session session = Installer.OpenPackage(packagePath, false))
            {
                // Costing resolves the package's folders, so that GetTargetPath answers.
                foreach (string action in new[] { "CostInitialize", "FileCost", "CostFinalize" })
                    session.DoAction(action);

                var ui = new EuiHandler();
                InstallUIOptions level = InstallUIOptions.Full;
                try
                {
                    if (!ui.Initialize(session, Path.GetDirectoryName(packagePath), ref level))
                    {
                        Console.WriteLine("The wizard declined: the installer would keep its own UI.");
                        return 0;
                    }
                }
                catch (InstallCanceledException)
                {
                    Console.WriteLine("Setup was canceled.");
                    return 0;
                }

                foreach (string property in new[] { "INSTALLDIR", "ADDLOCAL", "REMOVE", "REINSTALL", "RESUME" })
                    Console.WriteLine("{0}={1}", property, session[property]);

                bool canceled = Install(ui, session);
                ui.Shutdown();
                Console.WriteLine(canceled ? "Setup was canceled." : "Setup finished.");
            }
            return 0;
        }

        /// <summary>
        /// Sends the messages of a short install; true when the user canceled it.
        /// </summary>
        private static bool Install(EuiHandler ui, Session session)
        {
            string[,] actions =
            {
                { "InstallValidate", "Validating install" },
                { "InstallFiles", "Copying new files" },
                { "WriteRegistryValues", "Writing system registry values" },
                { "InstallFinalize", "Finishing" },
            };
            const int steps = 10;
            // Field 1 = 0 starts a phase: field 2 its total, field 3 = 0 forward, field 4 = 0 not preparing.
            if (Send(ui, InstallMessage.Progress, new Record(0, actions.GetLength(0) * steps, 0, 0)))
                return true;
            for (int i = 0; i < actions.GetLength(0); i++)
            {
                var start = new Record(actions[i, 0], actions[i, 1]) { FormatString = "Action [Time]: [1]. [2]" };
                if (Send(ui, InstallMessage.ActionStart, start))
                    return true;
                for (int step = 0; step < steps; step++)
                {
                    Thread.Sleep(150);
                    // Field 1 = 2 moves the bar by field 2.
                    if (Send(ui, InstallMessage.Progress, new Record(2, 1)))
                        return true;
                }
            }
            // Field 3 = 1: the install finished, which EuiHandler counts.
            Send(ui, InstallMessage.InstallEnd, new Record(session["ProductName"], session["ProductCode"], 1));
            return false;
        }

        private static bool Send(EuiHandler ui, InstallMessage type, Record record)
        {
            using (record)
            {
                return ui.ProcessMessage(type, record, MessageButtons.OK, MessageIcon.None, MessageDefaultButton.Button1) == MessageResult.Cancel;
            }
        }
    }
}
