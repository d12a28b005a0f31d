/*
 * Optional inputs for SessionInfo.LazyInit: extra module features, framework and diagnostic setup
 * paths, and startup warnings. IsInstallDiagnostic needs a diagnostic path plus either flag.
 */
using Microsoft.Deployment.WindowsInstaller;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace EmbeddedUI {
	public class SetupExtras {
		public List<FeatureItem> ModularFeatures = null;

		public List<ProductInstallation> SeparateModules = null;

		public string FrameworkSetup, DiagnosticSetup;

		public bool IsInstallDiagnostic { get { return DiagnosticSetup != null && (AgreeDiagnostic || UpdateDiagnostic); } }

		public bool AgreeDiagnostic, UpdateDiagnostic;

		public List<string> StartupWarnings = null;
	}
}
