/*
 * Checks SessionInfo as read from a session over a two-feature package. It covers the install mode
 * picked at launch, the properties each mode commits and the priority of install-folder sources.
 * It also covers how launch conditions and related products turn into messages, how component
 * costs split between drives, where the product's exe ends up, and which target paths are
 * accepted. Properties are given as one '|'-joined string, which Start splits into "NAME=value"
 * entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;
using EmbeddedUI.Properties;
using Xunit;
using static EmbeddedUI.SessionInfo;

namespace EmbeddedUI.Tests
{
    public class SessionInfoTests
    {
        /// <summary>
        /// The file name carries 5.2.7, which PatchVersion is expected to return. The package's own
        /// ProductVersion is 5.2.1.
        /// </summary>
        const string Patch = @"PATCH=C:\Updates\Demo_5.2.7.msp";

        // Main is installed by default (level 1), Extra is not (level 3).
        static Package Product() => new Package()
            .Feature("Main", null, 1, 1)
            .Feature("Extra", null, 2, 3)
            .Component("MainComp", "INSTALLDIR", 1000, "Main")
            .Component("ExtraComp", "INSTALLDIR", 500, "Extra");

        static Session Start(Package package, string properties) => package.Start(properties.Split('|'));

        /// <summary>
        /// A product that is not installed defaults to Complete. SetupType=Custom or a partial
        /// ADDLOCAL gives Custom, but ADDLOCAL=ALL wins over SetupType=Custom. An installed product
        /// with nothing else set gives Select, and ARPNOMODIFY=1 turns a requested Modify back into
        /// Select. ADDLOCAL together with REMOVE on an installed product is expected as Resume, the
        /// same as RESUME=1. A patch is Patch unless IS_MINOR_UPGRADE=1, which makes it Complete.
        /// </summary>
        [Theory]
        [InlineData("", InstallMode.Complete)]
        [InlineData("SetupType=Custom", InstallMode.Custom)]
        [InlineData("ADDLOCAL=Main", InstallMode.Custom)]
        [InlineData("SetupType=Custom|ADDLOCAL=ALL", InstallMode.Complete)]
        [InlineData("Installed=1", InstallMode.Select)]
        [InlineData("Installed=1|EuiMode=Modify", InstallMode.Modify)]
        [InlineData("Installed=1|EuiMode=Modify|ARPNOMODIFY=1", InstallMode.Select)]
        [InlineData("Installed=1|REMOVE=ALL", InstallMode.Remove)]
        [InlineData("Installed=1|REINSTALL=ALL", InstallMode.Repair)]
        [InlineData("Installed=1|RESUME=1", InstallMode.Resume)]
        [InlineData("Installed=1|ADDLOCAL=Extra|REMOVE=Main", InstallMode.Resume)]
        [InlineData("Installed=1|" + Patch, InstallMode.Patch)]
        [InlineData("Installed=1|IS_MINOR_UPGRADE=1|" + Patch, InstallMode.Complete)]
        public void ModeIsChosenAtLaunch(string properties, InstallMode expected)
        {
            var info = Package.Read(Start(Product(), properties));

            // At launch both modes agree; later tests change CurrentMode alone.
            Assert.Equal(expected, info.CurrentMode);
            Assert.Equal(expected, info.InitialMode);
        }

        [Fact]
        public void PatchTakesItsVersionFromTheFileName()
        {
            var info = Package.Read(Start(Product(), "Installed=1|" + Patch));

            Assert.Equal("5.2.7", info.PatchVersion);
            // No feature list is read in Patch mode.
            Assert.Null(info.Features);
        }

        [Theory]
        [InlineData(@"INSTALLDIR=C:\Program Files\Demo", null, @"INSTALLDIR=C:\Program Files\Demo\|ADDLOCAL=ALL")]
        [InlineData(@"INSTALLDIR=C:\Program Files\Demo", "Custom", @"INSTALLDIR=C:\Program Files\Demo\|ADDLOCAL=Main")]
        [InlineData("Installed=1|EuiMode=Modify", null, "ADDLOCAL=Main|REMOVE=Extra")]
        [InlineData("Installed=1", "Remove", "REMOVE=ALL")]
        [InlineData("Installed=1", "Repair", "REINSTALL=ALL")]
        [InlineData("Installed=1|Resume=1", null, "RESUME=1")]
        [InlineData(@"Installed=1|" + Patch, null, "")]
        public void EachModeCommitsItsProperties(string properties, string chosenMode, string expected)
        {
            var session = Start(Product(), properties);
            var info = Package.Read(session);
            if (chosenMode != null)
                info.CurrentMode = (InstallMode)Enum.Parse(typeof(InstallMode), chosenMode);

            Package.Commit(info, session);

            // The five names are read in a fixed order, so each expected string lists them in that
            // order. An empty string means none of them was set.
            var committed = new[] { "INSTALLDIR", "ADDLOCAL", "REMOVE", "REINSTALL", "RESUME" }
                .Where(name => session[name].Length > 0).Select(name => name + "=" + session[name]);
            Assert.Equal(expected, string.Join("|", committed));
        }

        /// <summary>
        /// Surrounding quotes are dropped from OLDINSTALLDIR, and InstallDir keeps the folder
        /// without a trailing backslash while the commit adds one. An explicit INSTALLDIR beats
        /// OLDINSTALLDIR. For an installed product, the registered InstallLocation beats
        /// OLDINSTALLDIR, and nothing is committed.
        /// </summary>
        [Theory]
        [InlineData("OLDINSTALLDIR=\"D:\\Old Demo\"", null, @"D:\Old Demo", @"D:\Old Demo\")]
        [InlineData(@"OLDINSTALLDIR=D:\Old|INSTALLDIR=C:\Program Files\Demo\", null, @"C:\Program Files\Demo\", @"C:\Program Files\Demo\")]
        [InlineData(@"Installed=1|OLDINSTALLDIR=D:\Old|ProductCode={0A6E3B7C-1D2F-4E50-8A91-B2C3D4E5F601}", @"E:\Demo\", @"E:\Demo\", "")]
        [InlineData(@"Installed=1|OLDINSTALLDIR=D:\Old|ProductCode={0A6E3B7C-1D2F-4E50-8A91-B2C3D4E5F602}", null, @"D:\Old", "")]
        public void InstallFolderFollowsItsPriority(string properties, string installedAt, string expectedDir, string committed)
        {
            var session = Start(Product(), properties);
            // The registry is static, so the two installed rows use different product codes.
            // Otherwise E:\Demo\, registered by the first row, would be found in the second.
            if (installedAt != null)
                ProductInstallation.Register(session["ProductCode"], installedAt, new Dictionary<string, InstallState>());

            var info = Package.Read(session);
            Package.Commit(info, session);

            Assert.Equal(expectedDir, info.InstallDir);
            Assert.Equal(committed, info.CommitedProp("INSTALLDIR", ""));
        }

        [Fact]
        public void FailedLaunchConditionGivesAnErrorAndNoFeatures()
        {
            // With VersionNT=600, the first condition fails because 600 is below 601, even though
            // NOT Installed holds. Its description is expected with [ProductName] filled in. The
            // second condition holds because 600 > 500, so its text must not appear.
            var package = Product().Sequence("LaunchConditions").Rows("LaunchCondition", new[] { "Condition", "Description" },
                new object[] { "VersionNT >= 601 AND NOT Installed", "[ProductName] needs Windows 7 or later." },
                new object[] { "VersionNT > 500 OR (Privileged)", "Never shown." });

            var info = Package.Read(package.Start("VersionNT=600"));

            Assert.Equal(new[] { Tuple.Create(MessageIcon.Error, "Demo App x64 needs Windows 7 or later.") }, info.LaunchMessages);
            Assert.Null(info.Features);
        }

        [Theory]
        [InlineData("OLDDEMOFOUND={11111111-2222-3333-4444-555555555555}", true)]
        [InlineData("", false)]
        public void RelatedProductAddsAWarning(string properties, bool warned)
        {
            // The Upgrade row names OLDDEMOFOUND as its action property. Setting that property is
            // expected to add the warning. The feature list is read either way, unlike after a
            // failed launch condition.
            var package = Product().Sequence("FindRelatedProducts").Rows("Upgrade", new[] { "UpgradeCode", "ActionProperty" },
                new object[] { "{8E1F0A2B-3C4D-4E5F-9061-7283A4B5C6D7}", "OLDDEMOFOUND" });

            var info = Package.Read(package.Start(properties));

            var expected = warned ? new[] { Tuple.Create(MessageIcon.Warning, Resource.String_InstalltOtherVerOfThisProduct) } : new Tuple<MessageIcon, string>[0];
            Assert.Equal(expected, info.LaunchMessages);
            Assert.NotNull(info.Features);
        }

        [Fact]
        public void FeatureCostsSplitBetweenInstallAndSystemDrive()
        {
            string msi = Path.GetTempFileName();
            File.WriteAllBytes(msi, new byte[300]);
            // App (1000 bytes) sits in BinDir on the install drive and Driver (200) in
            // SystemFolder. X64Only is conditioned on VersionNT64, which this session never sets,
            // so its 5000 bytes must not count.
            var package = new Package().Feature("Main", null, 1, 1)
                .Component("App", "BinDir", 1000, "Main")
                .Component("Driver", "SystemFolder", 200, "Main")
                .Component("X64Only", "BinDir", 5000, "Main", "VersionNT64");

            var info = Package.Read(package.Start("OriginalDatabase=" + msi));
            // The file is deleted right after Read, yet its 300 bytes are still expected in
            // CurrentCost. The package size must therefore be taken while reading.
            File.Delete(msi);

            var main = info.Features.Single().SelfCost;
            Assert.Equal((200L, 1000L), (main.SystemDriveCost, main.InstallDriveCost));
            // The package itself is cached on the system drive.
            var cost = info.CurrentCost();
            // The system drive gets 200 for Driver plus 300 for the package, which gives 500.
            Assert.Equal((500L, 1000L), (cost.SystemDriveCost, cost.InstallDriveCost));
        }

        [Theory]
        [InlineData("[INSTALLDIR]demo.exe", @"D:\Apps\Demo\demo.exe")]
        [InlineData("Main", @"D:\Apps\Demo\bin\demo.exe")]
        public void ProductExeMovesIntoTheChosenFolder(string target, string expected)
        {
            // The key file's FileName holds a short|long pair, and the exe path is expected to use
            // the long name. The shortcut Target is either a formatted path or the name of a
            // feature; a feature name makes the shortcut point to the component's key file.
            var package = Product().Component("App", "BinDir", 100, "Main", fileName: "demo~1.exe|demo.exe")
                .Rows("Shortcut", new[] { "Shortcut", "Directory_", "Name", "Component_", "Target" },
                    new object[] { "ProductStart.Shortcut", "ProgramMenuFolder", "Demo", "App", target });
            var session = package.Start(@"INSTALLDIR=C:\Program Files\Demo\", @"BinDir=C:\Program Files\Demo\bin\");
            var info = Package.Read(session);

            info.InstallDir = @"D:\Apps\Demo";
            Package.Commit(info, session);

            // Moving INSTALLDIR to D:\Apps\Demo is expected to carry BinDir with it, so the key
            // file ends up in D:\Apps\Demo\bin.
            Assert.Equal(expected, info.ProductExePath);
        }

        [Theory]
        [InlineData(@"C:\Program Files\Demo", true)]
        [InlineData(@"\\server\share\Demo", true)]
        [InlineData(@"\\server", false)]
        [InlineData(@"Program Files\Demo", false)]
        [InlineData(" ", false)]
        public void TargetPathMustBeFullOrUnc(string path, bool valid)
        {
            // A path with a drive, or a UNC path with a share, is accepted. A bare server name, a
            // relative path and a blank string are not.
            Assert.Equal(valid, VerifyTargetPath(path));
        }
    }
}
