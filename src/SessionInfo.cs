/*
 * Reads an installer session's properties into mostly read-only state, picks an InstallMode from
 * them, and later turns the user's choices back into installer properties. The Session constructor
 * reads the properties and then calls InitCurrentMode. LazyInit must run afterwards: it runs the
 * UI info actions, resolves install folders, adds extra disk cost, loads features and the license,
 * and finds the product exe. CurrentCost and VerifyDiskSpace check space for the current mode.
 * TryCommit builds the property map that CommitTo writes into a session, and the patch-only
 * constructor turns both off.
 */
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Text.RegularExpressions;
using IOPath = System.IO.Path;
using EmbeddedUI.Extensions;

namespace EmbeddedUI {
	public class SessionInfo : BaseInfo {
		/// <summary>
		/// This is set only by the patch-only constructor, and it makes TryCommit and CommitTo
		/// return at once.
		/// </summary>
		readonly bool disableCommit;
		/// <summary>
		/// It stays null until TryCommit runs, and until then CommitedProp returns the default for
		/// every name.
		/// </summary>
		Dictionary<string, string> commitedProps;
		string defInstallDir;

		#region STATE FIELDS

		public readonly bool DISABLEINSTALLDIR;       // => as-is
		public readonly bool DONTVALIDATEPATH;        // => as-is
		public string OLDINSTALLDIR;                  // => as-is
		public readonly bool Installed;

		public readonly string ProductCode;           // => as-is
		public readonly string ProductVersion;        // => Product/@ProductVersion altered as proper
		/// <summary>
		/// This maps a property name to its preselected values and may be null; the Preselected
		/// helpers treat null as empty.
		/// </summary>
		readonly Dictionary<string, string[]> PreselectedMap;
		public readonly bool RESUME;
		public readonly bool IS_MINOR_UPGRADE;        // => as-is
		public readonly bool MsiRunningElevated;      // => as-is
		public readonly bool ARPNOMODIFY;             // => as-is  (full control to developer)
		readonly string ProductState;                 // last state by installation
		readonly string ACTION;                       // => as-is  (INSTALL/REMOVE ONLY here, setup.exe is responsible)
		readonly string EXECUTEACTION;                // => as-is  (trust, developer must know What he is doing)
		readonly string[] PATCH;                      // => as-is
		public string PatchVersion;

		public readonly string PatchMessage;

		public readonly InstallMode InitialMode;

		#endregion

		public string CommitedProp(string name, string def = null) {
			return (commitedProps != null && commitedProps.ContainsKey(name)) ?
				commitedProps[name] : def;
		}
				
		public string InstallDir { get; internal set; }


		public bool IsPreselected { get { return PreselectedMap != null && PreselectedMap.Count > 0; } }

		/// <summary>
		/// True only when the named property is the single one preselected, for example REMOVE
		/// alone.
		/// </summary>
		public bool PreselectedOnly(string prop) {
			return PreselectedMap != null && PreselectedMap.Count == 1 && PreselectedMap.ContainsKey(prop);
		}

		string[] PreselectedSafe(string prop) {
			return PreselectedMap != null && PreselectedMap.ContainsKey(prop) ? PreselectedMap[prop] : new string[0];
		}

		bool PreselectedHas(string prop, string val) {
			return PreselectedSafe(prop).Contains(val);
		}

		bool PreselectedAny(string prop) {
			return PreselectedSafe(prop).Length > 0;
		}

		public enum InstallMode { Complete, Custom, Remove, Modify, Repair, Resume, Patch, Select }

		public InstallMode CurrentMode { get; internal set; }

		public bool IsInstallOrModify() {
			return (CurrentMode == InstallMode.Complete || CurrentMode == InstallMode.Custom || CurrentMode == InstallMode.Modify);
		}

		public bool IsRemoveAll() {
			// The committed REMOVE value is split on commas and compared in upper case, so
			// "FeatA,all" is true. Before any commit the value is "" and the result is false.
			return (CommitedProp("REMOVE", "").Split(',')).Any(s => s.ToUpper() == "ALL");
		}


		public int VersionWarningSchema;

		/// <summary>
		/// Any error-level launch message stops LazyInit after UiInfoActions.
		/// </summary>
		bool IsLaunchError { get { return LaunchMessages.Any(x => x.Item1 == MessageIcon.Error); } }

		public List<Tuple<MessageIcon, string>> LaunchMessages = new List<Tuple<MessageIcon, string>>();

		/// <summary>
		/// not available until LazyInit
		/// </summary>
		public FeatureList Features {
			get { return feaList; }
		}

		FeatureList feaList;

		public SetupExtras Extras { get; private set; }


		public Stream ProductLicense;

		public string ProductExePath;

		#region CONSTRUCTORS

		/// <summary>
		/// This constructor takes no session, so ProductCode, PATCH and PreselectedMap keep their
		/// defaults; the mode is fixed to Patch and committing is off.
		/// </summary>
		public SessionInfo(string patchVer, string prodName) : base(prodName) {
			CurrentMode = InstallMode.Patch;
			disableCommit = true;
			PatchVersion = patchVer;
			PatchMessage = string.Format(Properties.Resource.String_InstallUpdatePack, patchVer);
		}

		public SessionInfo(Session session) : base(session) {
			ProductCode = session.SafeProp("ProductCode");
			ProductVersion = session.SessionOrProductProp("ProductVersion");
			
			Installed = session.IsInstalled();
			PreselectedMap = session.QueryPreselected();
			IS_MINOR_UPGRADE = session.SafeIntProp("IS_MINOR_UPGRADE") == 1;
			RESUME = session.IsDefinedProp("RESUME") || session.IsDefinedProp("Resume");
			PATCH = session.SafeListProp("PATCH");
			ProductState = session.SafeProp("ProductState");
			ACTION = session.SafeProp("ACTION", "INSTALL");
			EXECUTEACTION = session.SafeProp("EXECUTEACTION");
			MsiRunningElevated = session.SafeProp("MsiRunningElevated") == "1";
			DONTVALIDATEPATH = session.IsDefinedProp("DONTVALIDATEPATH") || session.IsDefinedProp("WIXUI_DONTVALIDATEPATH");
			DISABLEINSTALLDIR = session.SafeProp("DISABLEINSTALLDIR") == "1";
			ARPNOMODIFY = session.SafeProp("ARPNOMODIFY").IsDefined();

			// InitCurrentMode reads Installed, PATCH, RESUME, PreselectedMap and ARPNOMODIFY, so
			// it must run after they are set. InitialMode keeps the starting mode, because
			// CurrentMode can be reassigned internally.
			InitCurrentMode(session);
			InitialMode = CurrentMode;
			QueryRebootProps(session);
		}

		#endregion

		/// <summary>
		/// A null session leaves Extras, Features and the exe path unset.
		/// </summary>
		public void LazyInit(Session session, SetupExtras extras) {
			if (session == null)
				return;

			Extras = extras;

			// This must run first, because the launch messages it collects decide whether anything
			// after it runs.
			UiInfoActions(session);

			if (!IsLaunchError) {
				QueryInstallDirs(session);

				if (CurrentMode == InstallMode.Patch) {
					if (PATCH != null && PATCH.Length > 0) {
						PatchVersion = SessionExtensions.TryExtractPatchVersion(PATCH[0]);
					}
				} else {
					if (!Installed) { // calc MSI cost
						// For a new install, the MSI's own size and twice the framework setup's
						// size count as extra disk cost.
						additionalCost += session.GetMsiFileSize();

						if (extras != null && extras.FrameworkSetup != null) {
							additionalCost += extras.FrameworkSetup.GetPathFileSize() * 2;
						}
					}

					// Remove and Repair load no features, so Features stays null and the cost and
					// commit steps skip their feature parts.
					if (CurrentMode != InstallMode.Remove && CurrentMode != InstallMode.Repair) { // requires features
						feaList = LoadFeatures(session, extras == null ? null : extras.ModularFeatures);
					}

					if (!Installed) {
						ProductLicense = session.Database.FetchData("Binary", "ProductLicenseRtf");
					}
				}

				ProductExePath = ExpandExeShortcut(session);
			}
		}

		/// <summary>
		/// OLDINSTALLDIR comes from the property, or else from the registry, with quotes stripped.
		/// A new install with an old folder and no INSTALLDIR property reuses the old folder. An
		/// installed product uses its InstallLocation, falling back to the old folder. Otherwise
		/// the resolved INSTALLDIR target path is used.
		/// </summary>
		private void QueryInstallDirs(Session session) {
			string defaultDir = session.ResolveTargetPath("INSTALLDIR");
			string definedDir = session.SafeProp("INSTALLDIR");
			// TryCommit later replaces this default folder inside the exe path with the chosen
			// InstallDir.
			defInstallDir = defaultDir;

			string oldDir = session.SafeProp("OLDINSTALLDIR");
			if (oldDir.NotDefined()) {
				// precalculated in udLoadProductInfo
				oldDir = QueryRegistryInstallPath(session);
			}
			if (oldDir.IsDefined()) {
				oldDir = oldDir.Trim('"');
			}
			OLDINSTALLDIR = oldDir;

			if (OLDINSTALLDIR.IsDefined() && definedDir.NotDefined() && !Installed) { // update version
				InstallDir = OLDINSTALLDIR;
			} else {
				if (Installed) {
					string installLocation = null;
					try {
						// A failed lookup is ignored, and InstallDir then falls back to the old
						// folder.
						installLocation = new ProductInstallation(session["ProductCode"]).InstallLocation;
					} catch (Exception) {}

					if (installLocation != null && installLocation.IsDefined()) {
						InstallDir = installLocation;
					} else {
						InstallDir = oldDir;
					}
				} else {
					InstallDir = defaultDir;
				}
			}
		}

		/// <summary>
		/// The key path uses ProductRegFolder and ProductVersionF, or else the major version: 5.2.1
		/// gives "5". InstallPath is returned only when the stored UpgradeCode matches the current
		/// one. Any exception, such as a missing value or an unparsable version, gives null.
		/// </summary>
		private string QueryRegistryInstallPath(Session session) {
			try {
				string manualVer = session.SessionOrProductProp("ProductVersionF");
				if (manualVer.NotDefined()) {
					Version ver = new Version(ProductVersion);
					manualVer = ver.Major.ToString();
				}

				string productRegFolder = session.SessionOrProductProp("ProductRegFolder");
				string regPath = string.Format("SOFTWARE\\WELLETEC\\{0}\\{1}", productRegFolder, manualVer);

				using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(regPath))
				if (regKey != null) {
					string nowUCode = session.SessionOrProductProp("UpgradeCode").NormalizeGuid();

					string regUCode = regKey.GetValue("UpgradeCode").ToString().NormalizeGuid();
					string path = regKey.GetValue("InstallPath").ToString();

					if (nowUCode.Equals(regUCode, StringComparison.OrdinalIgnoreCase)) {
						return path;
					}
				}
			} catch (Exception) { }

			return null;
		}


		private void InitCurrentMode(Session session) {
			bool isPatch = PATCH != null && PATCH.Length > 0;

			// Installed and not patching: RESUME gives Resume; REMOVE or REINSTALL preselected
			// alone gives Remove or Repair; any other preselection gives Resume; EuiMode "modify"
			// without ARPNOMODIFY gives Modify; otherwise Select.
			if (Installed && !isPatch) { // ADVANCED_LOGIC
				if (RESUME) {
					CurrentMode = InstallMode.Resume;
				} else if (PreselectedOnly("REMOVE")) {
					CurrentMode = InstallMode.Remove;
				} else if (PreselectedOnly("REINSTALL")) {
					CurrentMode = InstallMode.Repair;
				} else if (IsPreselected) {
					CurrentMode = InstallMode.Resume;
				} else if (session.SafeProp("EuiMode").ToLower() == "modify" && !ARPNOMODIFY) {
					CurrentMode = InstallMode.Modify;
				} else {
					CurrentMode = InstallMode.Select;
				}
			} else {
				if (!isPatch) {
					string setupType = session.SafeProp("SetupType").ToLower();
					// SetupType complete or full, or ADDLOCAL containing ALL, gives Complete.
					// Custom, typical, or any ADDLOCAL or REMOVE values give Custom. Anything else
					// falls back to Complete.
					if (setupType.Equals("complete") || setupType.Equals("full") || PreselectedHas("ADDLOCAL", "ALL")) {
						CurrentMode = InstallMode.Complete;
					} else if (setupType.Equals("custom") || setupType.Equals("typical") || PreselectedAny("ADDLOCAL") || PreselectedAny("REMOVE")) {
						CurrentMode = InstallMode.Custom;
					} else {
						CurrentMode = InstallMode.Complete;
					}
				} else {
					// A patch on a minor upgrade assigns nothing, so CurrentMode stays at its
					// default, Complete.
					if (isPatch && !IS_MINOR_UPGRADE) {
						CurrentMode = InstallMode.Patch;
					}
				}
			}
		}

		private FeatureList LoadFeatures(Session session, List<FeatureItem> extraItems) {
			FeatureList list = new FeatureList(session, extraItems);
			PreselectFeatures(list);
			return list;
		}

		/// <summary>
		/// Features listed in ADDLOCAL, or all of them when ADDLOCAL is ALL, are requested local.
		/// Being listed in REMOVE overrides that to Absent, and unlisted features keep their state.
		/// </summary>
		void PreselectFeatures(FeatureList list) {
			bool preselSetupAll = PreselectedHas("ADDLOCAL", "ALL");

			foreach (FeatureItem fea in list) {
				bool? request = null;
				if (preselSetupAll || PreselectedHas("ADDLOCAL", fea.FeaId)) {
					request = true;
				}
				if (PreselectedHas("REMOVE", fea.FeaId)) {
					request = false;
				}
				if (request != null) {
					fea.SetRequest((request == true) ? InstallState.Local : InstallState.Absent);
				}
			}
		}

		private static void QueryRebootProps(Session session) {
		}

		/// <summary>
		/// Patch mode costs zero. Other modes add AdditionalCost, then the full feature size for
		/// Complete or the requested size otherwise.
		/// </summary>
		public DiskSpace CurrentCost() {
			DiskSpace cost = new DiskSpace(0, 0);

			if (CurrentMode != InstallMode.Patch) {
				cost.Add(false, AdditionalCost);

				if (Features != null) {
					if (CurrentMode == InstallMode.Complete) {
						cost.Add(Features.RequestedFull);
					} else {
						cost.Add(Features.RequestedSize);
					}
				}
			}
			return cost;
		}

		public long AdditionalCost {
			get {
				long acost = additionalCost;

				// The diagnostic setup's doubled size counts only for a new install outside Patch
				// mode.
				if (!Installed && CurrentMode != InstallMode.Patch) {
					if (Extras != null && Extras.IsInstallDiagnostic) {
						acost += Extras.DiagnosticSetup.GetPathFileSize() * 2; // installer itself is msi
					}
				}

				return acost;
			}
		}


		/// <summary>
		/// True for a full local path (C:\...) or a UNC path (\\server\share...) with valid characters.
		/// </summary>
		public static bool VerifyTargetPath(string path) {
			// "C:\App" and "\\srv\share\x" match the pattern, while "App\x" and "\\srv" do not.
			return path.IsValidPathName() && Regex.IsMatch(path, @"^([A-Za-z]:\\|\\\\[^\\]+\\[^\\]+)");
		}

		/// <summary>
		/// Returns null when space suffices or the check is skipped: an empty or UNC path, zero
		/// cost, or any exception. Otherwise it returns a message naming the first short drive.
		/// When install and system drive coincide, both costs are summed on that drive, for example
		/// 100 MB plus 20 MB needs 120 MB on C:, and the loop stops there.
		/// </summary>
		public string VerifyDiskSpace(string installPath) {
			try {
				DiskSpace cost = CurrentCost();

				if (installPath.IsDefined() && !installPath.StartsWith(@"\\") && cost.TotalBytes > 0) {
					string installDriveRoot = IOPath.GetPathRoot(installPath).ToUpper();
					string systemDriveRoot = IOPath.GetPathRoot(Environment.SystemDirectory).ToUpper();

					foreach (DriveInfo drive in DriveInfo.GetDrives()) {
						string currDriveName = drive.Name.ToUpper();
						long requiredBytes = 0;
						if (drive.Name.ToUpper() == installDriveRoot) {
							requiredBytes += cost.InstallDriveCost;
						}
						if (drive.Name.ToUpper() == systemDriveRoot) {
							requiredBytes += cost.SystemDriveCost;
						}

						if (requiredBytes > 0) {
							if (!drive.IsReady || drive.TotalFreeSpace < requiredBytes) {
								string name = currDriveName.TrimPathEnd();
								return string.Format(Properties.Resource.String_NotEnoughDiskSpace, name, requiredBytes.ToMegabytesStr());
							}
							if (installDriveRoot == systemDriveRoot) {
								break;
							}
						}
					}
				}
			} catch (Exception) { }
			return null;
		}


		/// <summary>
		/// Hands the properties that TryCommit gathered to the installer.
		/// </summary>
		public void CommitTo(Session session) {
			if (disableCommit || commitedProps == null)
				return;
			foreach (var prop in commitedProps) {
				session[prop.Key] = prop.Value;
			}
		}

		/// <summary>
		/// Each call rebuilds the map, and an exception keeps whatever entries were added before
		/// it.
		/// </summary>
		public void TryCommit() {
			if (disableCommit)
				return;
			try {
				commitedProps = new Dictionary<string, string>();
				CommitProps(commitedProps);

				if (ProductExePath.IsDefined() && InstallDir.IsDefined()) {
					// When the chosen folder differs from the default, the exe path is moved under
					// it: for example, a default-folder exe moves under D:\App.
					ProductExePath = ProductExePath.PathNormalize(true).
						PathReplace(							// don't make 'C:\Program Files (x86)\'
						defInstallDir.PathNormalize(false),		// C:\Program Files (x86) -> PFFolder[] ( == [ProgramFilesFolder]
						InstallDir.PathNormalize(false));		// C:\Alien Folder
				}
			} catch (Exception) { }
		}

		private void CommitProps(Dictionary<string, string> output) {
			if (!Installed) {
				string instDirEx = InstallDir;
				// Only a new install commits INSTALLDIR, always with a trailing backslash:
				// "C:\App" becomes "C:\App\".
				if (instDirEx.IsDefined() && !instDirEx.EndsWith("\\")) {
					instDirEx += '\\';
				}
				output["INSTALLDIR"] = instDirEx;
			}

			if (CurrentMode == InstallMode.Remove) {
				// Remove mode commits the preselected REMOVE list, or ALL when none exists.
				if (PreselectedMap.ContainsKey("REMOVE")) {
					output["REMOVE"] = string.Join(",", PreselectedMap["REMOVE"]);
				} else {
					output["REMOVE"] = "ALL";
				}
			} else if (CurrentMode == InstallMode.Repair) {
				output["REINSTALL"] = "ALL";
			} else if (CurrentMode == InstallMode.Custom || CurrentMode == InstallMode.Modify) {
				if (Features != null) {
					// Only features without a Module are committed. Local ones go to ADDLOCAL, and
					// in Modify mode the rest go to REMOVE.
					var opens = from f in Features where (f.IsInstallLocal && f.Module == null) select f.FeaId;
					if (opens.Count() > 0) {
						output["ADDLOCAL"] = string.Join(",", opens);
					}

					if (CurrentMode == InstallMode.Modify) {
						var closes = from f in Features where (!f.IsInstallLocal && f.Module == null) select f.FeaId;
						if (closes.Count() > 0) {
							output["REMOVE"] = string.Join(",", closes);
						}
					}
				}
			} else if (CurrentMode == InstallMode.Complete) {
				output["ADDLOCAL"] = "ALL";
			} else if (CurrentMode == InstallMode.Resume) {
				if (RESUME) {
					output["RESUME"] = "1";
				}
				// Resume mode replays every preselected property as a comma-joined list.
				foreach (var kv in PreselectedMap) {
					output[kv.Key] = string.Join(",", kv.Value);
				}
			}
		}

		/// <summary>
		/// The shortcut id comes from ProductShortcut, defaulting to "ProductStart.Shortcut". A
		/// target that names a feature or lacks ".exe" is followed from Shortcut to Component
		/// KeyPath to File. A bracketed target such as "[INSTALLDIR]App.exe" splits into "",
		/// "INSTALLDIR" and "App.exe", which become a resolved folder plus file name.
		/// </summary>
		private static string ExpandExeShortcut(Session session) {
			string path = "";

			string shortcutId = session.SafeProp("ProductShortcut", "ProductStart.Shortcut");
			if (!string.IsNullOrEmpty(shortcutId)) {
				string target = session.SafeFetchStr($"select Target from Shortcut where Shortcut = '{shortcutId}'");
				if (!string.IsNullOrEmpty(target)) {
					if (target.Contains("Feature") || !target.ToLower().Contains(".exe")) {
						string comp = session.SafeFetchStr($"select Component_ from Shortcut where Shortcut = '{shortcutId}'");
						if (string.IsNullOrEmpty(comp)) {
							target = comp;
						} else {
							// 1 row merged simple query
							string cdir;
							var cpair = session.FetchPair($"select KeyPath, Directory_ from Component where Component = '{comp}'");
							comp = cpair.Item1;
							cdir = cpair.Item2;

							if (string.IsNullOrEmpty(comp)) {
								target = comp;
							}
							else {
								target = session.SafeFetchStr($"select FileName from File where File = '{comp}'");
								if (!string.IsNullOrEmpty(target)) {
									if (target.Contains("|")) {
										// For a FileName with a '|', only the part after it is
										// kept.
										target = target.Split('|')[1];
									}								

									if(!string.IsNullOrEmpty(cdir)) {
										// The file name is joined to the resolved folder of the
										// component's directory.
										target = IOPath.Combine(session.ResolveTargetPath(cdir), target);
									}
								}
							}
						}
						//	>> Feature  ->  Component  ->  File
						// new 'KeyPath' column rule
					} else {
						if (target.Contains("[")) {
							var split = target.Split('[', ']'); // Clean bracketpairs around Match
							target = IOPath.Combine(session.ResolveTargetPath(split[1]), split[2]);
						}
					}
					path = target;
					// exe file
				}
			}
			return path;
		}



		/// <summary>
		/// Runs the SetComplexProps action only when the UI sequence contains it.
		/// </summary>
		private void SetComplexProps(Session session) {
			if(session.IsActionSequenced("InstallUISequence", "SetComplexProps")) {
				session.SafeInvokeAction("SetComplexProps");
			}
		}

		/// <summary>
		/// FindRelatedProducts runs only for new installs, and each action runs only when
		/// sequenced. With Extras present, prerequisites are skipped and OS properties fixed before
		/// launch conditions are evaluated.
		/// </summary>
		private void UiInfoActions(Session session) {
			bool relatedExists = false;

			if (!Installed && session.IsActionSequenced("InstallUISequence", "FindRelatedProducts")) {
				relatedExists = session.FindRelatedProducts();
			}

			if (session.IsActionSequenced("InstallUISequence", "AppSearch")) {
				session.AppSearch();
			}

			if (session.IsActionSequenced("InstallUISequence", "LaunchConditions")) {
				if (Extras != null) {
					session["SkipPrerequisites"] = "1";
					session.FixOsVersionProps(); // faulted x64/x86 OS determined
				}
				LaunchMessages = session.LaunchConditions(); // VersionNT condition checks require OS detection
			}

			if (relatedExists && !IsLaunchError) {
				string vmsg = Properties.Resource.String_InstalltOtherVerOfThisProduct;
				// VersionWarningSchema values 22 and 23 pick other texts; any other value keeps
				// the default message.
				if (VersionWarningSchema == 22) {
					vmsg = Properties.Resource.String_VersionWarning;
				} else if (VersionWarningSchema == 23) {
					vmsg = Properties.Resource.String_InstalledOtherLongTextPart1 + Environment.NewLine + Properties.Resource.String_InstalledOtherLongTextPart2
						+ Environment.NewLine + Properties.Resource.String_InstalledOtherLongTextPart3;
				}
				LaunchMessages.Add(new Tuple<MessageIcon, string>(MessageIcon.Warning, vmsg));
			}

			// Startup warnings are appended after the version warning, so they show last.
			if(Extras != null && Extras.StartupWarnings != null) {
				foreach(string warning in Extras.StartupWarnings) {
					LaunchMessages.Add(new Tuple<MessageIcon, string>(MessageIcon.Warning, warning));
				}
			}
		}

		/// <summary>
		/// LazyInit adds to this total, and AdditionalCost adds the diagnostic setup on top.
		/// </summary>
		public long additionalCost;


		private static string winDir, sysRoot;
	}
}
