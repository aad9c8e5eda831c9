namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resource1 {
        
        private static System.Resources.ResourceManager resourceMan;
        
        private static System.Globalization.CultureInfo resourceCulture;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource1() {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.Resource1", typeof(Resource1).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string LogFormDisplay_CloseButtonCaption {
            get {
                return ResourceManager.GetString("LogFormDisplay_CloseButtonCaption", resourceCulture);
            }
        }
        
        public static string LogFormDisplay_SaveToFileCaption {
            get {
                return ResourceManager.GetString("LogFormDisplay_SaveToFileCaption", resourceCulture);
            }
        }
        
        public static string LogFormDisplay_Title {
            get {
                return ResourceManager.GetString("LogFormDisplay_Title", resourceCulture);
            }
        }

        public static string Page_ChooseDestination_CheckBox_ShowLogAfterImport {
            get {
                return ResourceManager.GetString("Page_ChooseDestination_CheckBox_ShowLogAfterImport", resourceCulture);
            }
        }
        
        public static string Page_ChooseDestination_GroupBoxTitle {
            get {
                return ResourceManager.GetString("Page_ChooseDestination_GroupBoxTitle", resourceCulture);
            }
        }
        
        public static string Page_ChooseDestination_InfoLabel {
            get {
                return ResourceManager.GetString("Page_ChooseDestination_InfoLabel", resourceCulture);
            }
        }
        
        public static string Page_ChooseDestination_NewDatabase_Hint {
            get {
                return ResourceManager.GetString("Page_ChooseDestination_NewDatabase_Hint", resourceCulture);
            }
        }
        
        public static string Page_ChooseDestination_RadioButton_ExistingDatabase {
            get {
                return ResourceManager.GetString("Page_ChooseDestination_RadioButton_ExistingDatabase", resourceCulture);
            }
        }
        
        public static string Page_ChooseDestination_RadioButton_NewDatabase {
            get {
                return ResourceManager.GetString("Page_ChooseDestination_RadioButton_NewDatabase", resourceCulture);
            }
        }
        
        public static string Page_ChooseDestination_Title_Caption {
            get {
                return ResourceManager.GetString("Page_ChooseDestination_Title_Caption", resourceCulture);
            }
        }
        
        public static string Page_ChooseProcedure {
            get {
                return ResourceManager.GetString("Page_ChooseProcedure", resourceCulture);
            }
        }
        

        public static string Page_ChooseProcedure_ImportDatabase {
            get {
                return ResourceManager.GetString("Page_ChooseProcedure_ImportDatabase", resourceCulture);
            }
        }
        

        public static string Page_ChooseProcedure_ImportDatabaseDescription {
            get {
                return ResourceManager.GetString("Page_ChooseProcedure_ImportDatabaseDescription", resourceCulture);
            }
        }
        

        public static string Page_ChooseProcedure_ImportSearchIndexDescription {
            get {
                return ResourceManager.GetString("Page_ChooseProcedure_ImportSearchIndexDescription", resourceCulture);
            }
        }
        
        public static string Page_ChooseProcedure_InfoLabel {
            get {
                return ResourceManager.GetString("Page_ChooseProcedure_InfoLabel", resourceCulture);
            }
        }
        

        public static string Page_ChooseProcedure_PrepareIndex {
            get {
                return ResourceManager.GetString("Page_ChooseProcedure_PrepareIndex", resourceCulture);
            }
        }
        
        public static string Page_EnterDatabaseName_InfoLabel {
            get {
                return ResourceManager.GetString("Page_EnterDatabaseName_InfoLabel", resourceCulture);
            }
        }
        
        public static string Page_EnterDatabaseName_NewDatabase_Hint {
            get {
                return ResourceManager.GetString("Page_EnterDatabaseName_NewDatabase_Hint", resourceCulture);
            }
        }
        
        public static string Page_EnterDatabaseName_Title {
            get {
                return ResourceManager.GetString("Page_EnterDatabaseName_Title", resourceCulture);
            }
        }

        public static string Page_PrepareIndex_Finish {
            get {
                return ResourceManager.GetString("Page_PrepareIndex_Finish", resourceCulture);
            }
        }

        public static string StageSelectIUCLIDSubstance_DossierCheckBoxFilter {
            get {
                return ResourceManager.GetString("StageSelectIUCLIDSubstance_DossierCheckBoxFilter", resourceCulture);
            }
        }
    }
}
