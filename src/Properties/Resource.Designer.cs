namespace EmbeddedUI.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resource {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EmbeddedUI.Properties.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обрезов ресурсов, используя этот класс ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string String_Activate {
            get {
                return ResourceManager.GetString("String_Activate", resourceCulture);
            }
        }
        
        public static string String_AdditionallyRequired {
            get {
                return ResourceManager.GetString("String_AdditionallyRequired", resourceCulture);
            }
        }
        
        public static string String_Application {
            get {
                return ResourceManager.GetString("String_Application", resourceCulture);
            }
        }
        
        public static string String_WelletecServicesWillBeInstalled {
            get {
                return ResourceManager.GetString("String_WelletecServicesWillBeInstalled", resourceCulture);
            }
        }
        
        public static string String_AutoCloseApps {
            get {
                return ResourceManager.GetString("String_AutoCloseApps", resourceCulture);
            }
        }
        
        public static string String_Back {
            get {
                return ResourceManager.GetString("String_Back", resourceCulture);
            }
        }
        
        public static string String_Browse {
            get {
                return ResourceManager.GetString("String_Browse", resourceCulture);
            }
        }
        
        public static string String_Cancel {
            get {
                return ResourceManager.GetString("String_Cancel", resourceCulture);
            }
        }
        
        public static string String_CancelDelete {
            get {
                return ResourceManager.GetString("String_CancelDelete", resourceCulture);
            }
        }
        
        public static string String_Canceling {
            get {
                return ResourceManager.GetString("String_Canceling", resourceCulture);
            }
        }
        
        public static string String_CancelInstall {
            get {
                return ResourceManager.GetString("String_CancelInstall", resourceCulture);
            }
        }
        
        public static string String_CancelInstallQuestion {
            get {
                return ResourceManager.GetString("String_CancelInstallQuestion", resourceCulture);
            }
        }
        
        public static string String_CancelInstallQuestionDeleteFiles {
            get {
                return ResourceManager.GetString("String_CancelInstallQuestionDeleteFiles", resourceCulture);
            }
        }
        
        public static string String_CancelOf {
            get {
                return ResourceManager.GetString("String_CancelOf", resourceCulture);
            }
        }
        
        public static string String_CannotShutDownWarrning {
            get {
                return ResourceManager.GetString("String_CannotShutDownWarrning", resourceCulture);
            }
        }
        
        public static string String_Change {
            get {
                return ResourceManager.GetString("String_Change", resourceCulture);
            }
        }
        
        public static string String_ChangeComplete {
            get {
                return ResourceManager.GetString("String_ChangeComplete", resourceCulture);
            }
        }
        
        public static string String_ChangeInstalledComponents {
            get {
                return ResourceManager.GetString("String_ChangeInstalledComponents", resourceCulture);
            }
        }
        
        public static string String_Changing {
            get {
                return ResourceManager.GetString("String_Changing", resourceCulture);
            }
        }
        
        public static string String_Close {
            get {
                return ResourceManager.GetString("String_Close", resourceCulture);
            }
        }
        
        public static string String_Continue {
            get {
                return ResourceManager.GetString("String_Continue", resourceCulture);
            }
        }
        
        public static string String_ContinueInstall {
            get {
                return ResourceManager.GetString("String_ContinueInstall", resourceCulture);
            }
        }
        
        public static string String_Copy {
            get {
                return ResourceManager.GetString("String_Copy", resourceCulture);
            }
        }
        
        public static string String_Correction {
            get {
                return ResourceManager.GetString("String_Correction", resourceCulture);
            }
        }
        
        public static string String_CorrectionComplete {
            get {
                return ResourceManager.GetString("String_CorrectionComplete", resourceCulture);
            }
        }
        
        public static string String_CustomSetup {
            get {
                return ResourceManager.GetString("String_CustomSetup", resourceCulture);
            }
        }
        
        public static string String_Cut {
            get {
                return ResourceManager.GetString("String_Cut", resourceCulture);
            }
        }
        
        public static string String_Default {
            get {
                return ResourceManager.GetString("String_Default", resourceCulture);
            }
        }
        
        public static string String_Delete {
            get {
                return ResourceManager.GetString("String_Delete", resourceCulture);
            }
        }
        
        public static string String_DeleteComplete {
            get {
                return ResourceManager.GetString("String_DeleteComplete", resourceCulture);
            }
        }
        
        public static string String_Deleting {
            get {
                return ResourceManager.GetString("String_Deleting", resourceCulture);
            }
        }
        
        public static string String_Detailed {
            get {
                return ResourceManager.GetString("String_Detailed", resourceCulture);
            }
        }
        
        public static string String_DoNotCloseApps {
            get {
                return ResourceManager.GetString("String_DoNotCloseApps", resourceCulture);
            }
        }
        
        public static string String_DoNotCloseAppsWithReboot {
            get {
                return ResourceManager.GetString("String_DoNotCloseAppsWithReboot", resourceCulture);
            }
        }
        
        public static string String_ExecOtherCANotImplimented {
            get {
                return ResourceManager.GetString("String_ExecOtherCANotImplimented", resourceCulture);
            }
        }
        
        public static string String_Execute {
            get {
                return ResourceManager.GetString("String_Execute", resourceCulture);
            }
        }
        
        public static string String_FilesInUse {
            get {
                return ResourceManager.GetString("String_FilesInUse", resourceCulture);
            }
        }
        
        public static string String_FolderHasFiles {
            get {
                return ResourceManager.GetString("String_FolderHasFiles", resourceCulture);
            }
        }
        
        public static string String_ForInstallationRequired {
            get {
                return ResourceManager.GetString("String_ForInstallationRequired", resourceCulture);
            }
        }
        
        public static string String_FullRemovalComponents {
            get {
                return ResourceManager.GetString("String_FullRemovalComponents", resourceCulture);
            }
        }
        
        public static string String_FullSetup {
            get {
                return ResourceManager.GetString("String_FullSetup", resourceCulture);
            }
        }
        
        public static string String_HomeNeddActivateLicense {
            get {
                return ResourceManager.GetString("String_HomeNeddActivateLicense", resourceCulture);
            }
        }
        
        public static string String_IAcceptСondition {
            get {
                return ResourceManager.GetString("String_IAcceptСondition", resourceCulture);
            }
        }
        
        public static string String_IncorrectInstallPath {
            get {
                return ResourceManager.GetString("String_IncorrectInstallPath", resourceCulture);
            }
        }
        
        public static string String_Install {
            get {
                return ResourceManager.GetString("String_Install", resourceCulture);
            }
        }
        
        public static string String_InstallCanceling {
            get {
                return ResourceManager.GetString("String_InstallCanceling", resourceCulture);
            }
        }
        
        public static string String_InstallComplete {
            get {
                return ResourceManager.GetString("String_InstallComplete", resourceCulture);
            }
        }
        
        public static string String_InstalledOtherLongTextPart1 {
            get {
                return ResourceManager.GetString("String_InstalledOtherLongTextPart1", resourceCulture);
            }
        }
        
        public static string String_InstalledOtherLongTextPart2 {
            get {
                return ResourceManager.GetString("String_InstalledOtherLongTextPart2", resourceCulture);
            }
        }
        
        public static string String_InstalledOtherLongTextPart3 {
            get {
                return ResourceManager.GetString("String_InstalledOtherLongTextPart3", resourceCulture);
            }
        }
        
        public static string String_InstallError {
            get {
                return ResourceManager.GetString("String_InstallError", resourceCulture);
            }
        }
        
        public static string String_Installing {
            get {
                return ResourceManager.GetString("String_Installing", resourceCulture);
            }
        }
        
        public static string String_InstallInitializationFailure {
            get {
                return ResourceManager.GetString("String_InstallInitializationFailure", resourceCulture);
            }
        }
        
        public static string String_InstallPlace {
            get {
                return ResourceManager.GetString("String_InstallPlace", resourceCulture);
            }
        }
        
        public static string String_InstalltOtherVerOfThisProduct {
            get {
                return ResourceManager.GetString("String_InstalltOtherVerOfThisProduct", resourceCulture);
            }
        }
        
        public static string String_InstallUpdate {
            get {
                return ResourceManager.GetString("String_InstallUpdate", resourceCulture);
            }
        }
        
        public static string String_InstallUpdatePack {
            get {
                return ResourceManager.GetString("String_InstallUpdatePack", resourceCulture);
            }
        }
        
        public static string String_InstallWasInterrupted {
            get {
                return ResourceManager.GetString("String_InstallWasInterrupted", resourceCulture);
            }
        }
        
        public static string String_Launch {
            get {
                return ResourceManager.GetString("String_Launch", resourceCulture);
            }
        }
        
        public static string String_LicenceAgreement {
            get {
                return ResourceManager.GetString("String_LicenceAgreement", resourceCulture);
            }
        }
        
        public static string String_MbFreeDiskSpace {
            get {
                return ResourceManager.GetString("String_MbFreeDiskSpace", resourceCulture);
            }
        }
        
        public static string String_MessageError {
            get {
                return ResourceManager.GetString("String_MessageError", resourceCulture);
            }
        }
        
        public static string String_Minimize {
            get {
                return ResourceManager.GetString("String_Minimize", resourceCulture);
            }
        }
        
        public static string String_NeedReboot {
            get {
                return ResourceManager.GetString("String_NeedReboot", resourceCulture);
            }
        }
        
        public static string String_Next {
            get {
                return ResourceManager.GetString("String_Next", resourceCulture);
            }
        }
        
        public static string String_No {
            get {
                return ResourceManager.GetString("String_No", resourceCulture);
            }
        }
        
        public static string String_NotDataToExecCA {
            get {
                return ResourceManager.GetString("String_NotDataToExecCA", resourceCulture);
            }
        }
        
        public static string String_NotEnoughDiskSpace {
            get {
                return ResourceManager.GetString("String_NotEnoughDiskSpace", resourceCulture);
            }
        }
        
        public static string String_NotRecommendedInstallInRoot {
            get {
                return ResourceManager.GetString("String_NotRecommendedInstallInRoot", resourceCulture);
            }
        }
        
        public static string String_OK {
            get {
                return ResourceManager.GetString("String_OK", resourceCulture);
            }
        }
        
        public static string String_Paste {
            get {
                return ResourceManager.GetString("String_Paste", resourceCulture);
            }
        }
        
        public static string String_Preparation {
            get {
                return ResourceManager.GetString("String_Preparation", resourceCulture);
            }
        }
        
        public static string String_ProgramImprovingQuality {
            get {
                return ResourceManager.GetString("String_ProgramImprovingQuality", resourceCulture);
            }
        }
        
        public static string String_Reboot {
            get {
                return ResourceManager.GetString("String_Reboot", resourceCulture);
            }
        }
        
        public static string String_RepairAndRestore {
            get {
                return ResourceManager.GetString("String_RepairAndRestore", resourceCulture);
            }
        }
        
        public static string String_RequiredFileInaccessible {
            get {
                return ResourceManager.GetString("String_RequiredFileInaccessible", resourceCulture);
            }
        }
        
        public static string String_Restore {
            get {
                return ResourceManager.GetString("String_Restore", resourceCulture);
            }
        }
        
        public static string String_Retry {
            get {
                return ResourceManager.GetString("String_Retry", resourceCulture);
            }
        }
        
        public static string String_RetryOrChangePath {
            get {
                return ResourceManager.GetString("String_RetryOrChangePath", resourceCulture);
            }
        }
        
        public static string String_SelectAll {
            get {
                return ResourceManager.GetString("String_SelectAll", resourceCulture);
            }
        }
        
        public static string String_SelectComponentsToInstall {
            get {
                return ResourceManager.GetString("String_SelectComponentsToInstall", resourceCulture);
            }
        }
        
        public static string String_SelectInstallType {
            get {
                return ResourceManager.GetString("String_SelectInstallType", resourceCulture);
            }
        }
        
        public static string String_SizeOccupiedDiskSpace {
            get {
                return ResourceManager.GetString("String_SizeOccupiedDiskSpace", resourceCulture);
            }
        }
        
        public static string String_SystemParametersWasntChanged {
            get {
                return ResourceManager.GetString("String_SystemParametersWasntChanged", resourceCulture);
            }
        }
        
        public static string String_ThisConfigurationRequires {
            get {
                return ResourceManager.GetString("String_ThisConfigurationRequires", resourceCulture);
            }
        }
        
        public static string String_UseSource {
            get {
                return ResourceManager.GetString("String_UseSource", resourceCulture);
            }
        }
        
        public static string String_VersionWarning {
            get {
                return ResourceManager.GetString("String_VersionWarning", resourceCulture);
            }
        }
        
        public static string String_WillBeReleased {
            get {
                return ResourceManager.GetString("String_WillBeReleased", resourceCulture);
            }
        }
        
        public static string String_x64 {
            get {
                return ResourceManager.GetString("String_x64", resourceCulture);
            }
        }
        
        public static string String_x86 {
            get {
                return ResourceManager.GetString("String_x86", resourceCulture);
            }
        }
        
        public static string String_Yes {
            get {
                return ResourceManager.GetString("String_Yes", resourceCulture);
            }
        }
    }
}
