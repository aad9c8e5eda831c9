/*
 * Hosts a wizard window that gathers a target database and server connection settings, then
 * imports test materials, reference substances, substances and dossiers from a remote IUCLID
 * server into that database through a client-side import session. ImportWizard_OnNext routes the
 * pages and restores settings from an existing database, and IUCLIDImportWizard_OnFinish starts
 * ImportProc with a logger and record filters. ImportProc runs in three stages: list object
 * identities on a worker thread, ask the session which of them are new or modified, then fetch,
 * convert and send each object as a packet in parallel before committing. The CancelImport flag
 * and a token source carry cancellation into the worker loops. Two static caches hold fetched
 * objects during one run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Toolbox.Client.WPFClient.Controls.IUCLIDConnectOptions.ViewModel;
using Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.Controls;
using RENDALOR.Toolbox.CS.Declarations.Session.SessionAPIParameters.IUCLIDImport;
using RENDALOR.Toolbox.CS.Declarations.ToolboxObjectsMetadata;
using RENDALOR.Toolbox.HTReaderWriter.IUCLID6;
using Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.LogFormUI;
using Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.Tools;
using Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.ViewModel;
using Toolbox.General.IUCLID;
using Toolbox.General.IUCLID.Id;
using Toolbox.General.Objects;
using Toolbox.General.Substance;
using Toolbox.General.Substance.Connectivity;
using Toolbox.Infrastructure.Services;
using Toolbox.Server.Business.IUCLID6RestApiClient;
using Toolbox.Server.Business.IUCLID6RestApiClient.Definitions;
using Toolbox.Server.Business.IUCLID6RestApiClient.Tools;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Windows.Controls;
using System.Windows.Threading;
using RENDALOR.Toolbox.CS.Declarations.IUCLID6;
using Xceed.Wpf.Toolkit.Core;

namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard
{
    /// <summary>
    /// Interaction logic for IUCLIDImportWindow.xaml
    /// </summary>
    [Export(typeof(IUCLIDImportWindow))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class IUCLIDImportWindow : Window
    {
        /// <summary>
        /// Page size for endpoint study records: the first page of this many is requested with the
        /// substance and LoadDataInBatches fetches the rest in pages of at most this size.
        /// </summary>
        const int MaximumBatchSize = 1000;
        
        /// <summary>
        /// Wizard state supplied by the importing constructor; it holds connection options,
        /// database choice, filter settings and the shared statistics object.
        /// </summary>
        private IUCLIDImportWizardViewModel _vm;
        /// <summary>
        /// Static, so all window instances share it; keys are either the bare UUID or
        /// "dossierUuid_uuid" (see GetReferenceSubstanceByGuidCached), and ImportProc clears it at
        /// the start of every run.
        /// </summary>
        private static ConcurrentDictionary<string, ReferenceSubstance> ReferenceSubstancesByGUIDCache = new ConcurrentDictionary<string, ReferenceSubstance>();
        /// <summary>
        /// Same keying and lifetime as the reference substance cache, used for test materials.
        /// </summary>
        private static ConcurrentDictionary<string, TestMaterial> TestMaterialByGUIDCache = new ConcurrentDictionary<string, TestMaterial>();

        /// <summary>
        /// Set by MEF composition after construction; ImportProc and ImportWizard_OnNext use it to
        /// reach the session API and the object registry.
        /// </summary>
        [Import]
        public IToolboxClientService ClientService { get; set; }       
        

        /// <summary>
        /// Only the four listing calls in ImportProc receive this token and only the check after
        /// listing reads it; the per-object loops poll CancelImport instead, so CancelButtonClick
        /// sets both.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// MEF calls this constructor and supplies the view model; with NonShared creation each
        /// export request yields a new window.
        /// </summary>
        [ImportingConstructor]
        public IUCLIDImportWindow(IUCLIDImportWizardViewModel vm)
        {
            // Touches the static template collection on a worker thread while the window
            // initializes; the resulting key list is discarded.
            Task.Run(() =>
            {
                var templates = IUCLID6Templates.Templates.Select(kvp => kvp.Key).ToList();
            });
            
            // Must run before any named control is used below, because XAML creates those fields
            // here.
            InitializeComponent();

            this._vm = vm;
            // The filter control gets the filter view model as its own data context, while the
            // window binds to the whole wizard view model.
            this.DatapointFilter.DataContext = vm.DataPointFiterVM;
            this.DataContext = vm;

            //assign action to set the password of the connect settings control via the import wizard viewmodel
            this._vm._setPasswordAction = (SecureString pass) => this.ConnectSettingsControl.SetPassword(pass);
            
            //Establish implicit WizardPage navigation sequences
            this.SelectSubstances.PreviousPage = this.ConnectionSettingsPage;
            // PrepareIndexFinish is reached only through ConnectionSettingsPage.NextPage, which
            // ImportWizard_OnNext sets when an existing database is selected.
            this.PrepareIndexFinish.PreviousPage = this.ConnectionSettingsPage;

            // The wizard always opens on the database selection page, which ImportWizard_OnNext
            // treats as the first branch point.
            this.IUCLIDImportWizard.CurrentPage = ImportDatabase;

            // Removed from the item sequence so the wizard's ordinary page order never lands on
            // it; it is reached only through the explicit NextPage set in ImportWizard_OnNext.
            this.IUCLIDImportWizard.Items.Remove(this.PrepareIndexFinish);
        }

        #region Properties

        /// <summary>
        /// Progressbar interface
        /// </summary>
        public bool ProgressBarIsIndeterminate
        {
            // These progress setters write straight to controls, so they must run on the UI
            // thread: ImportProc sets them from code resumed after await on the UI context, and
            // worker threads go through Dispatcher.Invoke.
            set => ProgressBar.IsIndeterminate = value;
        }
        public Visibility ProgressBarVisibility
        {
            set => ProgressBar.Visibility = value;
        }
        public int ProgressBarMinimum
        {
            set => ProgressBar.Minimum = value;
        }

        public int ProgressBarMaximum
        {
            set => ProgressBar.Maximum = value;
        }

        public double ProgressBarValue
        {
            // The only readable progress property; workers read and increment it inside
            // Dispatcher.Invoke, so each increment runs on the UI thread one at a time.
            get => ProgressBar.Value;
            set => ProgressBar.Value = value;
        }

        public string ProgressBarLabelText
        {
            set => ProgressBarLabel.Text = value;
        }

        //Results for external query
        public string NewDataBaseName => _vm.NewDataBaseName;

        /// <summary>
        /// True when the typed new name equals an entry of the existing inventory list, using that
        /// collection's Contains.
        /// </summary>
        public bool IsExistingInventoryName => _vm.ExistingInventories.Contains(this.NewDataBaseName);

        /// <summary>
        /// Returns server name, port, user name and password in that order; ImportProc reads the
        /// tuple once and uses Item1 and Item2 for the source URL and endpoint server string.
        /// </summary>
        public (string, string, string, string) ConnectionOptions
        {
            get
            {
                IUCLIDServerConnectOptionsViewModel vm = _vm.IUCLIDServerConnectOptions;
                // The SecureString is copied into a BSTR and read back as an ordinary managed
                // string, because the REST client constructor takes the password as a string.
                IntPtr ptr = Marshal.SecureStringToBSTR(vm.Password);
                string str = Marshal.PtrToStringBSTR(ptr);

                return (vm.ServerName, vm.Port, vm.Username, str);
            }
        }

        /// <summary>
        /// When true, ImportProc limits the import to the UUIDs listed in the test file.
        /// </summary>
        public bool UseTestFile => _vm.UseIUCLIDTestFile;


        /// <summary>
        /// The dossier UUID is part of the key, so the same reference substance fetched in a
        /// dossier context and outside one is cached twice: dossier "D1" with "R1" gives key
        /// "D1_R1", no dossier gives "R1". GetOrAdd calls the server only on a miss, though two
        /// threads missing at once may both run the factory.
        /// </summary>
        public static ReferenceSubstance GetReferenceSubstanceByGuidCached(Iuclid6RestApiClient client, string referenceSubstanceUuid, string dossierUuid = null)
        { 
            string cacheKey = dossierUuid != null ? dossierUuid + "_" + referenceSubstanceUuid : referenceSubstanceUuid;
            return IUCLIDImportWindow.ReferenceSubstancesByGUIDCache.GetOrAdd(cacheKey, s => client.GetReferenceSubstanceByGuid(referenceSubstanceUuid, dossierUuid));
        }
        
        /// <summary>
        /// Same keying as the reference substance lookup: test material "T1" in dossier "D1" is
        /// cached under "D1_T1", without a dossier under "T1".
        /// </summary>
        public static TestMaterial GetTestMaterialByGuidCached(Iuclid6RestApiClient client, string testMaterialUuid, string dossierUuid = null)
        {
            string cacheKey = dossierUuid != null ? dossierUuid + "_" + testMaterialUuid : testMaterialUuid;
            return IUCLIDImportWindow.TestMaterialByGUIDCache.GetOrAdd(cacheKey, s => client.GetTestMaterialByGuid(testMaterialUuid, dossierUuid));
        }
        

        /// <summary>
        /// Callback passed to endpoint conversion: looks up the test material by UUID in the
        /// substance's own TestMaterials collection and converts it, resolving nested reference
        /// substances through the supplied delegate. A result without an IUCLIDEntityId raises
        /// NotImplementedException, which the per-object catch in ImportProc logs for the whole
        /// substance or dossier.
        /// </summary>
        private static InputSubstance testMaterialUUIDToInputSubstance(ExtendedSubstance subst, string dossierUUID, string substanceUUID, string testMaterialUUID, string iuclidVersion, Func<string, IIUCLIDEntityId, InputSubstance> referenceSubstanceUUIDToInputSubstance)
        {
           InputSubstance adHocTMComposition = WSTypesToTransportableTypes.ToTransportableSubstance(
                subst.TestMaterials[testMaterialUUID],
                testMaterialUUID,
                dossierUUID,
                substanceUUID,
                iuclidVersion,
                referenceSubstanceUUIDToInputSubstance
            ).InputSubstance;
            // Reading IUCLIDEntityId here assumes the conversion returned a non-null
            // InputSubstance.
            if(adHocTMComposition.IUCLIDEntityId == null)
                throw  new System.NotImplementedException("testMaterial.IUCLIDEntityId is not set");
            return adHocTMComposition;
        }

        /// <summary>
        /// Completes the endpoint list of a substance whose first MaximumBatchSize endpoints were
        /// already fetched, requesting further pages by a 1-based start index. Example with
        /// TotalEndpoints 2500: remaining 1500 and i 1001; first loop fetches 1000 from 1001,
        /// leaving 500 and i 2001; second loop fetches 500 from 2001, leaving 0.
        /// </summary>
        private void LoadDataInBatches(ExtendedSubstance subst, string dossierUUID, Iuclid6RestApiClient client)
        {
            int batchSize = MaximumBatchSize;
            if (subst.TotalEndpoints > batchSize)
            {
                int remainingEndpoints = subst.TotalEndpoints - batchSize;
                int i = batchSize + 1;

                while (remainingEndpoints > 0)
                {
                    // Shrinks only for the last, shorter page; it never grows again because
                    // remainingEndpoints only decreases.
                    batchSize = Math.Min(remainingEndpoints, batchSize);

                    // Stops paging on cancel, leaving the substance with a partial endpoint list
                    // that the caller still converts and sends.
                    if(this.CancelImport)
                    {
                        break;
                    }

                    // The boolean flags and the start index and count follow the REST client's
                    // parameter order; only the page's endpoints are kept from the returned
                    // substance.
                    ExtendedSubstance rest = client.GetSubstanceByGuidTedra(subst.Key.KeyToUUID(), dossierUUID, false, true, false, false, i, batchSize);
                    subst.Endpoints.AddRange(rest.Endpoints);
                    // The page's list is emptied and dropped and a generation-1 collection is
                    // requested, to keep memory bounded while large substances are paged in.
                    rest.Endpoints.Clear();
                    rest.Endpoints = null;
                    remainingEndpoints = remainingEndpoints - batchSize;
                    i += batchSize;
                    rest = null;
                    GC.Collect(1, GCCollectionMode.Optimized); 
                }
            }
        }

        #endregion

        #region Utility functions

        /// <summary>
        /// Builds the source URL from the view model's server name and port.
        /// </summary>
        private static string ConnectOptionsToServerURL(IUCLIDServerConnectOptionsViewModel opt)
        {
            return ConnectOptionsToServerURL(opt.ServerName, opt.Port);
        }
        private static string ConnectOptionsToServerURL(string serverName, string port)
        {
            return "http://" + serverName + ":" + port;
        }


        //Async import is called in 3 big steps
        private async Task<IUCLIDImportCommitSessionResult> ImportProc(Action<string> logger, Func<(string, string), bool> structuralFilter, Func<IUCLIDImportEndpointStudyRecord, bool> dataFilter)
        {
            // Shared with the view model; worker threads update its counters only through
            // Interlocked, and its text is logged at the end of the run.
            ImportOperationStatistics stats = _vm.stats; //Thread-safe statistics collector
            // Clearing both caches makes every run fetch fresh objects, even though the caches are
            // static and outlive earlier windows.
            ReferenceSubstancesByGUIDCache.Clear();
            TestMaterialByGUIDCache.Clear();

            string inventoryName;
            // The target is either the selected existing database or the typed new name.
            if (_vm.DatabaseSelectionExistingDatabase)
                inventoryName = _vm.SelectedExistingImportableDatabase;
            else
                inventoryName = NewDataBaseName;
            

            // The password is read once here and reused for the whole run.
            var opt = ConnectionOptions;
            Iuclid6RestApiClient client = new Iuclid6RestApiClient(opt.Item1, opt.Item2, opt.Item3, opt.Item4, 100000);
            // The server version is fetched once and passed to every test material conversion
            // below.
            string iuclidVersion = client.GetVersion().Version;

            //----Task 1: Get all the UUID+CrDate+ModDate triplets from the server----
            ProgressBarIsIndeterminate = true;
            // These run on the UI thread because ImportProc is started from the Finish handler and
            // has not yet awaited.
            ProgressBarVisibility = Visibility.Visible;
            ProgressBarLabelText = "Gathering available object UUIDs";

            // Captured before listing starts and handed to the incremental check together with the
            // listed objects.
            DateTime currentUTC = DateTime.UtcNow;
 
            // Written inside the worker task and read after the await, which orders the writes
            // before the reads.
            int refSubstCount = 0, substCount = 0, dossiersCount = 0, testMaterialsCount = 0;
            HashSet<string> testUUIDs = null;

            // The fifth item of the test file tuple is taken as a UUID list; null here means no
            // test filtering.
            if (this.UseTestFile)
            {
                testUUIDs = new HashSet<string>(Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.ViewModel.IUCLIDImportWizardViewModel.ReadIUCLIDTestFile().Item5);
            }

            List<IUCLIDmodified> initialCheck = null;

            // Stage 1 runs off the UI thread; the four listings are made one after another and
            // each count goes into the statistics before any test-file filtering.
            await Task.Run(() =>
                {
                    var timer = System.Diagnostics.Stopwatch.StartNew();
                    var testMaterialIDs = client.GetAllTestMaterials(cancellationTokenSource.Token).ToList();
                    Interlocked.Add(ref stats.TestMaterialsXMLsCount, testMaterialIDs.Count);
                    var refSubstIDs = client.GetAllReferenceSubstances(cancellationTokenSource.Token).ToList();
                    Interlocked.Add(ref stats.ReferenceSubstanceXMLsCount, refSubstIDs.Count);
                    var substIDs = client.GetAllSubstances(cancellationTokenSource.Token).ToList(); //substances are composition and testmaterial is pure composition
                    Interlocked.Add(ref stats.SubstanceCompositionXMLsCount, substIDs.Count);
                    var dossierIDs = client.GetAllDossiers(cancellationTokenSource.Token).ToList();
                    Interlocked.Add(ref stats.DossierXMLsCount, dossierIDs.Count);

                    //Filter based on the test file
                    if (testUUIDs != null)
                    {
                        // Collects UUIDs of every listed type so the test set can be checked
                        // against everything on the server.
                        HashSet<string> uuidsOnServer = new HashSet<string>();

                        testMaterialIDs.Select(x => x.Key.KeyToUUID()).ToList().ForEach(x => uuidsOnServer.Add(x));
                        refSubstIDs.Select(x => x.Key.KeyToUUID()).ToList().ForEach(x => uuidsOnServer.Add(x));
                        substIDs.Select(x => x.Key.KeyToUUID()).ToList().ForEach(x => uuidsOnServer.Add(x));
                        dossierIDs.Select(x => x.Key.KeyToUUID()).ToList().ForEach(x => uuidsOnServer.Add(x));
                        
                        // A lazy query, evaluated again by Any, by the message and by the
                        // clipboard text.
                        var UUIDsThatAreNotPresent = testUUIDs.Where(uuid => !uuidsOnServer.Contains(uuid));

                        if (UUIDsThatAreNotPresent.Any())
                        {
                            // The worker cannot show UI itself, so the message box runs on the UI
                            // thread and blocks this worker until dismissed.
                            Dispatcher.Invoke(() => MessageBox.Show(this,"Some UUIDs from the test file are not present on the IUCLID server(copied to clipboard)." + Environment.NewLine + String.Join(Environment.NewLine, UUIDsThatAreNotPresent), "Testing set UUIDs"));
                            // Clipboard access needs an STA thread, which a thread-pool worker is
                            // not, so a dedicated STA thread is started and joined.
                            var thread = new Thread(() => Clipboard.SetDataObject(String.Join(Environment.NewLine, UUIDsThatAreNotPresent)));
                            thread.SetApartmentState(ApartmentState.STA);
                            thread.Start();
                            thread.Join();
                        }

                        // Missing UUIDs are only reported; the import continues with whichever
                        // listed objects appear in the test set.
                        refSubstIDs = refSubstIDs.Where(x => testUUIDs.Contains(x.Key.KeyToUUID())).ToList();
                        substIDs = substIDs.Where(x => testUUIDs.Contains(x.Key.KeyToUUID())).ToList();
                        dossierIDs = dossierIDs.Where(x => testUUIDs.Contains(x.Key.KeyToUUID())).ToList();
                        testMaterialIDs = testMaterialIDs.Where(x => testUUIDs.Contains(x.Key.KeyToUUID())).ToList();
                    }

                    // These counts reflect the filtered lists and are used later in the
                    // incremental log lines.
                    testMaterialsCount = testMaterialIDs.Count;
                    refSubstCount = refSubstIDs.Count;
                    substCount = substIDs.Count;
                    dossiersCount = dossierIDs.Count;


                    // Order of initialCheck is reference substances, test materials, substances,
                    // dossiers; the object list and progress maximum are derived from it.
                    // DateTime.Parse throws on an unparsable date, which faults this stage and
                    // ends the import.
                    initialCheck = refSubstIDs.Select(x => new IUCLIDmodified(
                        x.Key.KeyToUUID(),
                        DateTime.Parse(x.ModifiedOn),
                        DateTime.Parse(x.CreatedOn),
                        IUCLIDIdType.ReferenceSubstance
                    )).ToList(); 
                    
                    initialCheck.AddRange(testMaterialIDs.Select(x => new IUCLIDmodified(
                        x.Key.KeyToUUID(),
                        DateTime.Parse(x.ModifiedOn),
                        DateTime.Parse(x.CreatedOn),
                        IUCLIDIdType.TestMaterial
                    )));

                    initialCheck.AddRange(substIDs.Select(x => new IUCLIDmodified(
                        x.Key.KeyToUUID(),
                        DateTime.Parse(x.ModifiedOn),
                        DateTime.Parse(x.CreatedOn),
                        IUCLIDIdType.Substance
                    )));
                    
                    // Dossier entries carry the UUID of their subject substance, which the
                    // substance stage reads back by casting to IUCLIDmodifiedDossier.
                    initialCheck.AddRange(dossierIDs.Select(x => new IUCLIDmodifiedDossier(
                        x.Key.KeyToUUID(),
                        DateTime.Parse(x.ModifiedOn),
                        DateTime.Parse(x.CreatedOn),
                        IUCLIDIdType.Dossier,
                        x.SubjectRepresentation.Key.KeyToUUID()))
                    );

                    timer.Stop();

                    // Logged from the worker; the logger supplied by the Finish handler locks its
                    // list.
                    logger($"Initial querying the IUCLID server. Elapsed time: {timer.Elapsed}.");
                    logger($"{refSubstIDs.Count} ReferenceSubstance(s) found");
                    logger($"{testMaterialIDs.Count} Test material(s) found");
                    logger($"{substIDs.Count} Substance(s) found");
                    logger($"{dossierIDs.Count} Dossier(s) found");
                }
            );

            // Cancellation during listing ends the run before any session is started; a null
            // result makes the Finish handler report a cancel without a partial database.
            if (cancellationTokenSource.IsCancellationRequested)
            {
                return null;
            }
            
            //----Task 2: Do an incremental update check----
            IUCLIDImportStartSessionResult session = await this.ClientService.Client.StartIUCLIDImportAsync(inventoryName, ConnectOptionsToServerURL(opt.Item1,opt.Item2), 
                _vm.DataPointFiterVM.DontImportData ? "NoData" : (!_vm.DataPointFiterVM.UseDataFilter ? "AllData": _vm.DataPointFiterVM.Clause.SaveToString()),
                true, initialCheck);
             
            // The session started above records the data filter as "NoData", "AllData" or the
            // clause's saved string, the same three forms ImportWizard_OnNext decodes. The check
            // compares every listed identity with what the session already holds and returns
            // either ImportAll or the IDs that need importing.
            IUCLIDIncrementaImportResult UUIDsToImport = await this.ClientService.Client.IUCLIDImportIncrementalUpdateCheckAsync(session.ImportSessionGuid, initialCheck, currentUTC);

            bool importAll = UUIDsToImport.ImportAll;
            // Keyed by AsString so that entries of initialCheck can be matched; left null when
            // everything is imported.
            var UUIDsToImportSet = importAll ? null : new HashSet<string>(UUIDsToImport.ToImportIDs.Select(x=>x.AsString()));

            if (importAll)
            {
                // A full import logs no per-type counts.
                logger("Importing full database.");
            }
            else
            {
                // Counted from the returned IDs, so these numbers are what the incremental check
                // selected, compared with the listed totals.
                var refSubstToImport = UUIDsToImport.ToImportIDs.Count(x => x.Type == IUCLIDIdType.ReferenceSubstance);
                var testMaterialsToImport = UUIDsToImport.ToImportIDs.Count(x => x.Type == IUCLIDIdType.TestMaterial);
                var substToImport = UUIDsToImport.ToImportIDs.Count(x => x.Type == IUCLIDIdType.Substance);
                var dossiersToImport = UUIDsToImport.ToImportIDs.Count(x => x.Type == IUCLIDIdType.Dossier);
                
                logger("Incremental update check performed.");
                logger($"Importing {refSubstToImport} new/modified ReferenceSubstance(s) from a total of {refSubstCount}");
                logger($"Importing {testMaterialsToImport} new/modified Test material(s) from a total of {testMaterialsCount}");
                logger($"Importing {substToImport} new/modified Substance(s) from a total of {substCount}");
                logger($"Importing {dossiersToImport} new/modified Dossier(s) from a total of {dossiersCount}");
            }

            // The importAll test comes first, so the null set is never touched when everything is
            // imported; the result keeps the order of initialCheck.
            List<IUCLIDmodified> objectsList = initialCheck.Where(x => importAll || UUIDsToImportSet.Contains(x.AsString())).ToList();

            //----Task 3: Collect objects from the server mostly one request per one object----
            ProgressBarLabelText = "Importing...";
            // Switches from the indeterminate listing display to a counted bar.
            ProgressBarIsIndeterminate = false;
            ProgressBarMinimum = 0;
            // The maximum is the number of listed objects, while only objects in objectsList
            // advance the value.
            ProgressBarMaximum = initialCheck.Count;
            ProgressBarValue = 0;

            // Shared by all parallel workers and overwritten by whichever packet result arrives
            // last; it only feeds the progress label.
            int writtenToDatabase = 0;
            // Stage 3 runs its three loops in sequence: test materials, then reference substances,
            // then substances and dossiers, each Parallel.ForEach finishing before the next
            // begins.
            IUCLIDImportCommitSessionResult importResult = await Task.Run(() =>
            {
                if (!this.CancelImport)
                {
                    // Uses default parallelism; the overload with loop state lets a cancelled
                    // iteration stop the loop.
                    System.Threading.Tasks.Parallel.ForEach(objectsList.Where(x => x.Type == IUCLIDIdType.TestMaterial), (objectUUID, state, index)=>
                    {
                        if (this.CancelImport)
                        {
                            // Break stops new iterations from starting, while iterations already
                            // running finish.
                            state.Break();
                            return;
                        }
                        TestMaterial testMaterial = null;
                        lock (client) //the server calls are single threaded to avoid server deadlocks from the many parallel connections
                        {
                            testMaterial = GetTestMaterialByGuidCached(client, objectUUID.IUCLIDEntityId);
                        }

                        // Converted with the REST client and server version, so nested references
                        // can be resolved during conversion.
                        var adHocTMComposition = WSCompositionToToolboxComposition.ToInputSubstance(testMaterial, client, null, null, iuclidVersion); //Convert it to a simple substance representation for the aggregated index creation

                        var importTestMaterialSubstance =
                            new IUCLIDImportSubstance(adHocTMComposition, null, new IUCLIDEntityId(objectUUID.IUCLIDEntityId, IUCLIDIdType.TestMaterial, null, testMaterial.Name)); 

                        // Each test material becomes its own packet with an empty list of endpoint
                        // study records.
                        var commitPacketTMTask = this
                            .ClientService
                            .Client
                            .IUCLIDImportPacketAsync(session.ImportSessionGuid, importTestMaterialSubstance, new List<IUCLIDImportEndpointStudyRecord>());
                            
                        // Blocking on Result keeps this worker until the packet is acknowledged;
                        // this loop has no catch, so a failure here faults the whole stage and the
                        // session is not committed.
                        writtenToDatabase = commitPacketTMTask.Result.WrittenToDatabase;

                        // The lock makes each worker's progress update one at a time.
                        lock (IUCLIDImportWindow.TestMaterialByGUIDCache)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                ProgressBarValue += 1;
                                // The label shows items read against all listed objects and the
                                // last reported count in the database write buffer.
                                ProgressBarLabelText = $"Importing... (Read {ProgressBarValue}/{initialCheck.Count}, in database write buffer: {writtenToDatabase} )";
                            });
                        }

                    });
                }

                if (!this.CancelImport)
                {
                    // Unlike the test material loop, failures here are caught per object, logged,
                    // and the loop continues.
                    System.Threading.Tasks.Parallel.ForEach(objectsList.Where(x => x.Type == IUCLIDIdType.ReferenceSubstance), (objectUUID, state, index) =>
                    {
                        if (this.CancelImport)
                        {
                            state.Break();
                            return;
                        }

                        try
                        {
                            ReferenceSubstance referenceSubstance;
                            lock (client) //the server calls are single threaded to avoid server deadlocks from the many parallel connections
                            {
                                referenceSubstance = GetReferenceSubstanceByGuidCached(client, objectUUID.IUCLIDEntityId);
                            }



                            // Converted without a client, dossier, substance or version, since a
                            // reference substance is sent on its own.
                            var refSubstAsSubstComposition = WSCompositionToToolboxComposition.ToInputSubstance(referenceSubstance, null, null, null,null); //Convert it to a simple substance representation for the aggregated index creation

                            // Sent with an empty composition list and typed as a
                            // ReferenceSubstance entity named after the fetched object.
                            var importSubstance =
                                new IUCLIDImportSubstance(refSubstAsSubstComposition, 
                                    new System.Collections.Generic.List<Composition<AbstractSubstance<string, string>, string>>(),
                                    new IUCLIDEntityId(objectUUID.IUCLIDEntityId, IUCLIDIdType.ReferenceSubstance, null, referenceSubstance.Name)
                                ); 

                            var commitPacketRSTask = this
                                .ClientService
                                .Client
                                .IUCLIDImportPacketAsync(session.ImportSessionGuid, importSubstance, new List<IUCLIDImportEndpointStudyRecord>());

                            writtenToDatabase = commitPacketRSTask.Result.WrittenToDatabase;

                        }
                        catch (Exception ex)
                        {
                            logger($"Exception:\tReferenceSubstance\tUUID: {objectUUID.IUCLIDEntityId}\tMessage: {ex.Message}");
                        }

                        // Progress advances even for a reference substance whose import failed and
                        // was logged.
                        lock (ReferenceSubstancesByGUIDCache)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                ProgressBarValue += 1;
                                ProgressBarLabelText = $"Importing... (Read {ProgressBarValue}/{initialCheck.Count}, in database write buffer: {writtenToDatabase} )";
                            });
                        }

                    });
                }

                //SUBSTANCES
                Func<string, ReferenceSubstance> refIdToRefSubsAction = id => GetReferenceSubstanceByGuidCached(client, id);
                // Decides whether endpoint study records are requested and paged for each
                // substance and dossier.
                bool importData = _vm.DataPointFiterVM.CombineStructureAndESRImport;
                
                
                // Substances and dossiers share one loop limited to two concurrent items, each of
                // which may page in up to thousands of endpoints.
                if (!this.CancelImport)
                    System.Threading.Tasks.Parallel.ForEach(objectsList.Where(x => x.Type == IUCLIDIdType.Substance || x.Type == IUCLIDIdType.Dossier).ToList(), new ParallelOptions {MaxDegreeOfParallelism = 2},(objectUUID, state, index) =>
                {
                    if (this.CancelImport)
                    {
                        state.Break();
                        return;
                    }

                    // Captured by the resolver lambdas below, so they are declared per iteration
                    // and set before those lambdas run.
                    string dossierUUID = null;
                    string substanceUUID = null;
                    bool applyDataFilter = false;

                    try
                    {
                        Func<string, IIUCLIDEntityId, InputSubstance> referenceSubstanceUUIDToInputSubstance = null;
                        ExtendedSubstance substance = null;

                        // A plain substance keeps dossierUUID null, fetches its data unfiltered
                        // and resolves reference substances through the shared cache.
                        if (objectUUID.Type == IUCLIDIdType.Substance)
                        {
                            substanceUUID = objectUUID.IUCLIDEntityId;
                            applyDataFilter = false;

                            referenceSubstanceUUIDToInputSubstance = (refSubstUUID, overrideEntityID) =>
                                WSCompositionToToolboxComposition.ToInputSubstance(
                                    refIdToRefSubsAction(refSubstUUID),
                                    dossierUUID,
                                    substanceUUID,
                                    "",
                                    overrideEntityID
                                );
                        }
                        else //Dossier
                        {
                            // The subject substance UUID comes from the dossier entry built in
                            // stage 1; dossier data is fetched with the data filter applied.
                            dossierUUID = objectUUID.IUCLIDEntityId;
                            substanceUUID = ((IUCLIDmodifiedDossier) objectUUID).SubstanceUUID;
                            applyDataFilter = true;
                            
                            // This resolver reads the captured substance variable, which is
                            // assigned by the fetch below before any conversion calls the
                            // resolver.
                            referenceSubstanceUUIDToInputSubstance = (uuid, overrideEntityID) =>
                            {
                                if(dossierUUID != null)
                                    return WSCompositionToToolboxComposition.ToInputSubstance(
                                        substance.ReferenceSubstances[uuid],
                                        dossierUUID,
                                        substanceUUID,
                                        "",
                                        overrideEntityID
                                    );
                                else //Substance endpoint study records
                                    return WSCompositionToToolboxComposition.ToInputSubstance(
                                        refIdToRefSubsAction(uuid),
                                        dossierUUID,
                                        substanceUUID,
                                        "",
                                        overrideEntityID
                                    );
                            };
                        }

                        // The Finish handler's structural filter accepts every pair; a rejected
                        // pair returns here and skips the progress increment at the end of the
                        // iteration.
                        if(!structuralFilter((dossierUUID, substanceUUID)))
                            return;

                        // With importData the first page covers endpoints 1 to MaximumBatchSize
                        // and LoadDataInBatches fetches the rest; without it, start and count are
                        // both 0.
                        substance = client.GetSubstanceByGuidTedra(substanceUUID, dossierUUID, applyDataFilter, importData, true, true, importData ? 1 : 0, importData ? MaximumBatchSize : 0);
                        
                        //if whole data import, create batches
                        if(importData) LoadDataInBatches(substance, dossierUUID, client);

                        // Null-tolerant so a substance fetched without data counts as zero
                        // records.
                        Interlocked.Add(ref stats.EndpointStudyRecordXMLsCount, substance?.Endpoints?.Count ?? 0);

                        //Translate WS DTO types to transport-enabled wire types
                        var adHocComposition = WSTypesToTransportableTypes.ExtendedSubstanceToTransportableSubstance(
                            substance,
                            dossierUUID,
                            logger,
                            referenceSubstanceUUIDToInputSubstance
                        ).Result;

                        // The composition and its filtered endpoint records go in one packet,
                        // built by the SelectMany below before the call.
                        var commitPacketTask = this
                            .ClientService
                            .Client
                            .IUCLIDImportPacketAsync(session.ImportSessionGuid, adHocComposition,
                                (substance?.Endpoints ?? new List<TedraEndpoint>()).SelectMany(x => 
                                {
                                    // Each endpoint may yield several data points; literature is
                                    // resolved from the substance's own Literature collection and
                                    // test materials through testMaterialUUIDToInputSubstance.
                                    var transportableEndpointStudyRecord = WSTypesToTransportableTypes.ToTransportable(x, opt.Item1 + ":" + opt.Item2,
                                        referenceUUID => substance.Literature[referenceUUID.KeyToUUID()], dossierUUID,
                                        logger,
                                        testMaterialUUID => testMaterialUUIDToInputSubstance(substance, dossierUUID, substanceUUID, testMaterialUUID, iuclidVersion, referenceSubstanceUUIDToInputSubstance)
                                        ).ToList();
                                    
                                    // Counts endpoint records yielding at least one data point,
                                    // then all data points before filtering.
                                    if(transportableEndpointStudyRecord.Any()) Interlocked.Increment(ref stats.EndpointStudyRecordXMLsWithAtLeastOneTBDataPointGeneratedCount);
                                    Interlocked.Add(ref stats.ToolboxDataPointGeneratedCount, transportableEndpointStudyRecord.Count);

                                    var passedFilter = transportableEndpointStudyRecord.Where(dataFilter).ToList();
                                    // Only data points removed by dataFilter are counted as thrown
                                    // out.
                                    if(passedFilter.Count < transportableEndpointStudyRecord.Count) Interlocked.Add(ref stats.ToolboxDataPointThrownoutDueToFilterCount, transportableEndpointStudyRecord.Count - passedFilter.Count);

                                    return passedFilter;
                                }).ToList()
                            );
                        
                        writtenToDatabase = commitPacketTask.Result.WrittenToDatabase;

                        // Test materials with a composition are sent afterwards as separate
                        // packets without endpoint records.
                        if (substance?.TestMaterials != null)
                        {
                            foreach (var testMaterial in substance.TestMaterials.Where(x => x.Value.Composition != null))
                            {
                                var adHocTMComposition = WSTypesToTransportableTypes.ToTransportableSubstance(testMaterial.Value, testMaterial.Key, dossierUUID, substanceUUID, iuclidVersion, referenceSubstanceUUIDToInputSubstance);
                            
                                var commitPacketTMTask = this
                                    .ClientService
                                    .Client
                                    .IUCLIDImportPacketAsync(session.ImportSessionGuid, adHocTMComposition, new List<IUCLIDImportEndpointStudyRecord>());
                                writtenToDatabase = commitPacketTMTask.Result.WrittenToDatabase;
                            }
                        }

                        // Resets the label count to the main packet's result after the test
                        // material packets.
                        writtenToDatabase = commitPacketTask.Result.WrittenToDatabase;
                        
                        //Memory management
                        substance = null;
                        // Drops this worker's reference to the substance and requests a
                        // generation-1 collection before the next item.
                        GC.Collect(1, GCCollectionMode.Optimized); 
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged with its object type and UUID and the loop continues
                        // with the next item.
                        logger($"Exception:\t{objectUUID.Type}\tUUID: {objectUUID.IUCLIDEntityId}\tMessage: {ex.Message}");
                    }
                    // Runs for every item that reaches this point, failed or not.
                    lock (ReferenceSubstancesByGUIDCache)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            ProgressBarValue += 1;
                            ProgressBarLabelText = $"Importing... (Read {ProgressBarValue}/{initialCheck.Count}, in database write buffer: {writtenToDatabase} )";
                        });
                    }
                });
            }).ContinueWith(task =>
            {
                // A failed phase is rethrown here, so the session is not committed.
                task.GetAwaiter().GetResult();
                System.Diagnostics.Debug.WriteLine("Client call:  ClientService.Client.CommitIUCLIDImportSessionAsync(session.ImportSessionGuid)");
                // Waits 2000 ms on the worker before the commit call.
                System.Threading.Thread.Sleep(2000);
                // Runs after stage 3 whether or not CancelImport was set, so a cancel in stage 3
                // still commits what was sent; the Finish handler then reports a partial database.
                return this.ClientService.Client.CommitIUCLIDImportSessionAsync(session.ImportSessionGuid).Result;
            });

            // Writes the REST client's static request log to a fixed file when that drive root
            // exists; I/O and permission errors are logged and do not fail the import.
            if (Directory.Exists(@"D:\"))
            {
                try
                {
                    File.WriteAllText(@"D:\IUCLIDImportLog.txt", Iuclid6RestApiClient.requestLogString);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    logger($"Request log not saved: {ex.Message}");
                }
            }

            // Statistics go into the same log, so they appear in the log window after the import.
            logger(stats.ToString());
            return importResult;
        }

#endregion

        /// <summary>
        /// The Finish handler disables the wizard for the duration of an import, so closing is
        /// refused until the import ends, fails or is cancelled.
        /// </summary>
        private void IUCLIDImportWindow_OnClosing(object sender, CancelEventArgs e)
        {
            if (!this.IUCLIDImportWizard.IsEnabled)
            {
                MessageBox.Show(this, "Please cancel the import first.", "Warning");
                e.Cancel = true;
                return;
            }
            e.Cancel = false;
        }

        /// <summary>
        /// Polled by every worker loop and by LoadDataInBatches; the Finish handler resets it after
        /// a cancel or a failure.
        /// </summary>
        public bool CancelImport { get; set; } = false;

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Only the button text changes here; the import keeps running until the workers see
            // the flags.
            CancellationButton.Content = "cancelling...";
            this.cancellationTokenSource.Cancel();
            // Set after the token, so workers in any stage see a cancel request.
            this.CancelImport = true;
        }

        #region GUI Event handlers

        /// <summary>
        /// Going back invalidates the tested connection, so the finish state is recomputed.
        /// </summary>
        private void IUCLIDImportWizard_OnPrevious(object sender, Xceed.Wpf.Toolkit.Core.CancelRoutedEventArgs e)
        {
            _vm.ConnectionSettingsHaveBeenSet = false;
            _vm.CanFinishChanged();
        }

        /// <summary>
        /// Routes the wizard on each page change; leaving the database page sets which pages
        /// follow, leaving the connection page tests the connection.
        /// </summary>
        void ImportWizard_OnNext(object sender, Xceed.Wpf.Toolkit.Core.CancelRoutedEventArgs e)
        {
            if (Equals(this.IUCLIDImportWizard.CurrentPage, this.ImportDatabase))
            {
                (this.ConnectSettingsControl.DataContext as IUCLIDServerConnectOptionsViewModel).ServerURLControlsEnabled = true;

                //ImportDatabase
                if (_vm.DatabaseSelectionExistingDatabase)
                {
                    // Settings are restored from the metadata of the selected database; First
                    // throws if either labelled entry is missing.
                    ToolboxObjectInfo dbInfo = this.ClientService.GetObjectByName(_vm.SelectedExistingImportableDatabase, typeof(RENDALOR.Toolbox.CS.Declarations.ToolboxObjectsMetadata.DatabaseToolboxObjectInfo));
                    string existingSource = dbInfo.ObjectAbout.AdditionalInfo.First(x => x.Label == "Source IUCLID Server").Value;
                    string data = dbInfo.ObjectAbout.AdditionalInfo.First(x => x.Label == "IUCLID Data filter (encoded)").Value;

                    // Decodes the three filter forms ImportProc passes to StartIUCLIDImportAsync:
                    // "NoData", "AllData" or a saved clause.
                    if(data == "NoData")
                    {
                        _vm.DataPointFiterVM.CombineStructureAndESRImport = false;
                    }
                    else if(data == "AllData")
                    {
                        _vm.DataPointFiterVM.CombineStructureAndESRImport = true;
                        _vm.DataPointFiterVM.UseDataFilter = false;
                    }
                    else
                    {
                        _vm.DataPointFiterVM.CombineStructureAndESRImport = true;
                        _vm.DataPointFiterVM.UseDataFilter = true;
                        _vm.DataPointFiterVM.Clause = BaseClauseViewModel.ReadFromString(data);
                    }

                    var source = new Uri(existingSource);
                    string serverName = source.Host;
                    string port = source.Port.ToString();

                    // Prefers a saved connection with the same server and port string so its
                    // stored credentials are selected.
                    var db = IUCLIDServerConnectOptionsViewModel.SavedConnectionStrings?.FirstOrDefault(x => x.IUCLIDServer == serverName && x.Port == port);
                    if(db != null)
                    {
                        _vm.IUCLIDServerConnectOptions.SelectedConnectionSetting = db;
                    }
                    else
                    {
                        // Without a saved match only server and port are filled in; the user
                        // enters the credentials.
                        _vm.IUCLIDServerConnectOptions.ServerName = source.Host;
                        _vm.IUCLIDServerConnectOptions.Port = source.Port.ToString();
                    }

                    (this.ConnectSettingsControl.DataContext as IUCLIDServerConnectOptionsViewModel).ServerURLControlsEnabled = false;

                    // An existing database skips substance selection: connection settings lead
                    // straight to the final page.
                    this.ConnectionSettingsPage.CanSelectPreviousPage = true;
                    
                    this.ConnectionSettingsPage.NextPage = this.PrepareIndexFinish;
                    this.PrepareIndexFinish.NextPage = null;
                    this.PrepareIndexFinish.CanSelectNextPage = false;
                }
                else
                {
                    this.ConnectionSettingsPage.CanSelectPreviousPage = true;
                    // A new database goes from connection settings to substance selection.
                    this.ConnectionSettingsPage.NextPage = this.SelectSubstances;
                    this.PrepareIndexFinish.NextPage = null;
                }
            }
            else if (Equals(this.IUCLIDImportWizard.CurrentPage, this.ConnectionSettingsPage))
            {
                // The typed settings are tested before leaving the page; on failure the navigation
                // is cancelled and the finish state is left unset.
                if (!Iuclid6RestApiClient.TestConnectionOptions(_vm.IUCLIDServerConnectOptions.ServerName, _vm.IUCLIDServerConnectOptions.Port,
                        _vm.IUCLIDServerConnectOptions.Username, _vm.IUCLIDServerConnectOptions.Password, out var connectionTestError))
                {
                    MessageBox.Show(this,
                        "Could not connect to IUCLID server!" + Environment.NewLine +
                        "Error: " + connectionTestError + Environment.NewLine +
                        "Please specify valid connection settings!");
                    _vm.ConnectionSettingsHaveBeenSet = false;
                    e.Cancel = true;
                }
                else
                {
                    _vm.ConnectionSettingsHaveBeenSet = true;
                    _vm.CanFinishChanged();
                }
            }
        }
        
        /// <summary>
        /// Async void: exceptions thrown after the first await must be caught here, which the try
        /// around the await does.
        /// </summary>
        private async void IUCLIDImportWizard_OnFinish(object sender, RoutedEventArgs e)
        {
            this.progress.Visibility = Visibility.Visible;
            this.ProgressBar.Minimum = 0;
            this.ProgressBar.Value = 0;

            // Disabling the wizard blocks navigation and, through the closing handler, closing the
            // window until the import ends.
            this.IUCLIDImportWizard.IsEnabled = false;
            List<string> log = new List<string>();

            // The import phases log from parallel worker threads.
            Action<string> logger = (logItem) =>
            {
                lock (log)
                {
                    log.Add(logItem);
                }
            };

            Stopwatch watch = new Stopwatch();
            watch.Start();

            // UseDataFilter and the clause are captured when Finish is pressed, while
            // CombineStructureAndESRImport is read again for each record.
            bool useDataFilter = _vm.DataPointFiterVM.UseDataFilter;
            BaseClauseViewModel cl = _vm.DataPointFiterVM.Clause;

            // The structural filter accepts every substance and dossier; the data filter keeps a
            // record only when data import is on and either no filter is used or the clause
            // matches, logging each rejected record.
            var task = ImportProc(logger, (struc) => true
                , (esr) =>
                {
                    if(_vm.DataPointFiterVM.CombineStructureAndESRImport && (!useDataFilter || IUCLIDImportWindow.DataFilterTest(esr, cl)))
                        return true;
                    else
                    {
                        logger("EndpointStudyRecord data point for UUID " + esr.EndpointStudyId + " was skipped due to data filter");
                        return false;
                    }
                });
            IUCLIDImportCommitSessionResult importResult;
            try
            {
                // Awaiting rethrows a failure of any stage, including the commit, so the catch
                // reports it and re-enables the wizard.
                importResult = await task;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Import failed! " + ex.GetBaseException().Message);
                this.IUCLIDImportWizard.IsEnabled = true;
                this.CancelImport = false;
                return;
            }

            watch.Stop();

            if (this.CancelImport)
            {
                // importResult is null only when cancelling ended the run before a session was
                // started.
                MessageBox.Show(this, "Import canceled!" + (importResult != null ? " Partial database created." : "" ));
                this.IUCLIDImportWizard.IsEnabled = true;
                this.CancelImport = false;
            }
            else
            {
                MessageBox.Show(this, "Import completed! Elapsed time: " + watch.Elapsed.ToString());
                // Union drops duplicate lines while joining the client log with the server log.
                if (_vm.ShowLogAfterImport && importResult.Log.Count + log.Count > 0)
                {
                    LogFormDisplayWindow window = new LogFormDisplayWindow(new LogFormDisplayViewModel(string.Join(Environment.NewLine, log.Union(importResult.Log))));
                    window.ShowDialog();
                }
                    
                this.IUCLIDImportWizard.IsEnabled = true;
            }

            // Reached after both success and cancel; after a failure the earlier return keeps the
            // window open.
            this.DialogResult = true;
        }

        #endregion
        
        /// <summary>
        /// Applies the filter clause to one endpoint study record; the Finish handler's data filter
        /// calls it for every data point when a clause is in use.
        /// </summary>
        public static bool DataFilterTest(IUCLIDImportEndpointStudyRecord esr, BaseClauseViewModel cl)
        {
            return Tools.ClauseApplication.ApplyClause(esr, cl);
        }
    }
}
