using System.Collections.Generic;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;
using static EmbeddedUI.SessionInfo;

namespace EmbeddedUI.Tests
{
    /// <summary>The feature tree of the custom-setup page, built from the package as SessionInfo.LazyInit builds it.</summary>
    public class FeatureListTests
    {
        // Main (level 1) with Docs (1) and Samples (3); Tools (2) with a hidden child; Core required;
        // Background hidden at the root; Off at level 0.
        static Package Tree() => new Package()
            .Feature("Main", null, 1, 1)
            .Feature("Docs", "Main", 2, 1)
            .Feature("Samples", "Main", 3, 3)
            .Feature("Tools", null, 4, 2)
            .Feature("ToolsHidden", "Tools", 0, 2)
            .Feature("Core", null, 5, 1, attributes: 16)
            .Feature("Background", null, 0, 1)
            .Feature("Off", null, 6, 0);

        /// <summary>
        /// Each call builds a new session and list, so checks made in one test never reach another.
        /// </summary>
        static FeatureList Load(Package package, params string[] properties) => new FeatureList(package.Start(properties), null);

        static FeatureList Load(params string[] properties) => Load(Tree(), properties);

        /// <summary>
        /// Gives IsChecked in the order the ids are asked for. The first test expects null for
        /// Main, whose child Docs starts checked while Samples does not.
        /// </summary>
        static bool?[] Checks(FeatureList list, params string[] ids) => ids.Select(id => Item(list, id).IsChecked).ToArray();

        /// <summary>
        /// Single throws when the id is missing or occurs twice, so a wrong id fails the test at
        /// once.
        /// </summary>
        static FeatureItem Item(FeatureList list, string id) => list.Single(f => f.FeaId == id);

        static string Installed(IDictionary<string, InstallState> features)
        {
            // A new GUID on every call keeps one test's installed features out of another's entry
            // in the shared registry. The braces and upper case give the usual form of a product
            // code.
            string code = "{" + System.Guid.NewGuid().ToString().ToUpper() + "}";
            ProductInstallation.Register(code, @"C:\Demo\", features);
            return "ProductCode=" + code;
        }

        [Fact]
        public void DefaultChecksFollowLevelAndInstallLevel()
        {
            // The expected values follow a feature's Level. Docs and Core (level 1) start checked,
            // while Tools (2), Samples (3) and Off (0) do not, so only level 1 counts when
            // INSTALLLEVEL is absent. With INSTALLLEVEL=3, Tools and Samples become checked too.
            Assert.Equal(new bool?[] { true, false, false, true, false, null }, Checks(Load(), "Docs", "Samples", "Tools", "Core", "Off", "Main"));
            Assert.Equal(new bool?[] { true, true }, Checks(Load("INSTALLLEVEL=3"), "Tools", "Samples"));
        }

        [Fact]
        public void ConditionRowsSetTheLevelOfTheRowWhoseConditionIsTrue()
        {
            // ProductName comes from the package's Property table, so only the second row's
            // condition holds. That row gives Samples level 1, which is within the install level,
            // so Samples is expected checked.
            var package = Tree().Rows("Condition", new[] { "Feature_", "Level", "Condition" },
                new object[] { "Samples", 0, "NOT ProductName" },
                new object[] { "Samples", 1, "ProductName" });

            Assert.Equal(new bool?[] { true }, Checks(Load(package), "Samples"));
        }

        [Fact]
        public void RequiredAndLevelZeroItemsNeverChange()
        {
            var list = Load();

            // Core has attribute 16, which is UIDisallowAbsent in FeatureAttributes, so unchecking
            // it must not stick. Off has level 0, so checking it must not stick either.
            Item(list, "Core").IsChecked = false;
            Item(list, "Off").IsChecked = true;

            Assert.Equal(new bool?[] { true, false }, Checks(list, "Core", "Off"));
        }

        [Fact]
        public void CheckingAParentChecksItsChildrenOnlyWhenNoneWasChecked()
        {
            var list = Load();
            var main = Item(list, "Main");
            main.IsChecked = false;
            Item(list, "Docs").IsChecked = false;

            // With both children unchecked, checking Main is expected to bring back only Docs, the
            // level-1 child, and not Samples.
            main.IsChecked = true;
            Assert.Equal(new bool?[] { true, false }, Checks(list, "Docs", "Samples"));

            main.IsChecked = false;
            Item(list, "Docs").IsChecked = false;
            Item(list, "Samples").IsChecked = true;
            // Samples is already checked here, so checking Main is expected to leave Docs and
            // Samples as they are.
            main.IsChecked = true;
            Assert.Equal(new bool?[] { false, true }, Checks(list, "Docs", "Samples"));

            Item(list, "Tools").IsChecked = true;
            // Tools' only child is hidden, so its state is read through RawItemCheck instead of
            // IsChecked.
            Assert.True(Item(list, "ToolsHidden").RawItemCheck);
        }

        [Fact]
        public void UncheckingTheLastCheckedChildUnchecksItsParent()
        {
            var list = Load();

            // Docs is Main's only checked child at the start, since Samples is at level 3.
            // Unchecking it should make Main false, not null.
            Item(list, "Docs").IsChecked = false;

            Assert.False(Item(list, "Main").IsChecked);
        }

        [Fact]
        public void HiddenItemsComeFirstAndChildrenFollowTheirParent()
        {
            var ids = Load().Select(f => f.FeaId).ToList();

            // Hidden items come first in no set order, so they are sorted before the comparison.
            // Background and ToolsHidden have Display 0, and Off is expected among them because of
            // its level 0, even though its Display is 6.
            Assert.Equal(new[] { "Background", "Off", "ToolsHidden" }, ids.Take(3).OrderBy(id => id));
            // Shown items follow in Display order, each child right after its parent.
            Assert.Equal(new[] { "Main", "Docs", "Samples", "Tools", "Core" }, ids.Skip(3));
        }

        [Fact]
        public void CheckAllLeavesHiddenItemsAlone()
        {
            var list = Load();
            // Samples and Tools start unchecked, so the list is not all checked.
            Assert.False(list.IsAllChecked);

            list.CheckAll(false);
            // Background starts checked at level 1, and CheckAll(false) is expected not to touch
            // it.
            Assert.True(Item(list, "Background").RawItemCheck);

            list.CheckAll(true);
            Assert.True(list.IsAllChecked);
            Item(list, "Samples").IsChecked = false;
            Assert.False(list.IsAllChecked);
        }

        [Fact]
        public void CheckByRestoresDefaultsOrInstalledStates()
        {
            var list = Load("Installed=1", Installed(new Dictionary<string, InstallState>
            {
                ["Main"] = InstallState.Local,
                ["Samples"] = InstallState.Local,
                ["Tools"] = InstallState.Absent,
            }));
            list.CheckAll(true);

            // Default goes back to the level-based checks: Docs (1) on, Samples (3) off and Tools
            // (2) off. This happens even though Samples is installed locally.
            list.CheckBy(InstallState.Default);
            Assert.Equal(new bool?[] { true, false, false }, Checks(list, "Docs", "Samples", "Tools"));

            list.CheckBy(InstallState.Local);
            Assert.Equal(new bool?[] { false, true, false }, Checks(list, "Docs", "Samples", "Tools"));
        }

        [Fact]
        public void RequestedSizeCountsFeaturesAddedOrRemoved()
        {
            var package = Tree()
                .Component("DocsComp", "INSTALLDIR", 1000, "Docs")
                .Component("SamplesComp", "INSTALLDIR", 300, "Samples")
                .Component("ToolsComp", "SystemFolder", 50, "Tools");
            var list = Load(package, "Installed=1", Installed(new Dictionary<string, InstallState>
            {
                ["Main"] = InstallState.Local,
                ["Docs"] = InstallState.Local,
            }));
            // The starting checks match the installed Main and Docs, so nothing is requested yet.
            Assert.Equal(0, list.RequestedSize.TotalBytes);

            Item(list, "Samples").IsChecked = true;
            Item(list, "Docs").IsChecked = false;
            Item(list, "Tools").IsChecked = true;

            // The install drive gets +300 for Samples and -1000 for removing Docs, which gives
            // -700. Tools' 50 bytes go to SystemFolder and so count on the system drive.
            Assert.Equal((50L, -700L), (list.RequestedSize.SystemDriveCost, list.RequestedSize.InstallDriveCost));
        }

        [Fact]
        public void CurrentCostFollowsTheMode()
        {
            var package = Tree()
                .Component("DocsComp", "INSTALLDIR", 1000, "Docs")
                .Component("SamplesComp", "INSTALLDIR", 300, "Samples");
            var info = Package.Read(package.Start());

            // Complete mode counts every feature: Docs 1000 + Samples 300 = 1300. Custom mode
            // counts only the checked Docs, since Samples is at level 3. Patch mode counts
            // nothing. Main has no component of its own.
            Assert.Equal(1300, info.CurrentCost().TotalBytes);
            info.CurrentMode = InstallMode.Custom;
            Assert.Equal(1000, info.CurrentCost().TotalBytes);
            info.CurrentMode = InstallMode.Patch;
            Assert.Equal(0, info.CurrentCost().TotalBytes);
        }
    }
}
