/*
 * Declares .NET views of the Windows Update Agent COM interfaces and enums, so the program can
 * search for, download, install and uninstall updates and read update history. The interfaces are
 * attribute-only declarations that the runtime binds to live COM objects. Nearly all are
 * dispatch-only, so each call goes through IDispatch by its DispId, and member order in the C#
 * declaration does not matter. A session creates the searcher, downloader and installer. Updates
 * gathered in an IUpdateCollection are handed to the downloader or installer through their Updates
 * property. Each asynchronous Begin call returns a job that must be passed back to the matching
 * End call.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.CustomMarshalers;

namespace SelmeTix.Installation.Windows.WUA {
	/// <summary>
	/// Read-mostly description of a single update. DispId 0 with DefaultMember makes Title the
	/// dispatch default value, so late-bound code that reads the object itself gets the title
	/// string. Nested objects such as BundledUpdates, Categories, Identity and the string
	/// collections come back as further COM objects.
	/// </summary>
	[ComImport, Guid ("6A92B07A-D821-4682-B423-5C805022CC4D"), TypeLibType (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), InterfaceType (ComInterfaceType.InterfaceIsIDispatch), DefaultMember ("Title")]
	public interface IUpdate {
		[DispId (1610743847)] void AcceptEula ();
		[DispId (1610743850)] void CopyFromCache (string path, bool toExtractCabFiles);
		[DispId (1610743809)] bool AutoSelectOnWebSites { get; }
		[DispId (1610743810)] IUpdateCollection BundledUpdates { get; }
		[DispId (1610743811)] bool CanRequireSource { get; }
		[DispId (1610743812)] ICategoryCollection Categories { get; }
		/// <summary>
		/// Returned as a raw VARIANT in an object. An empty VARIANT arrives as null, so callers
		/// must check it before casting.
		/// </summary>
		[DispId (1610743813)] object Deadline { [return: MarshalAs (UnmanagedType.Struct)] get; }
		[DispId (1610743814)] bool DeltaCompressedContentAvailable { get; }
		[DispId (1610743815)] bool DeltaCompressedContentPreferred { get; }
		[DispId (1610743816)] string Description { get; }
		[DispId (1610743817)] bool EulaAccepted { get; }
		[DispId (1610743818)] string EulaText { get; }
		[DispId (1610743819)] string HandlerID { get; }
		[DispId (1610743820)] IUpdateIdentity Identity { get; }
		[DispId (1610743821)] IImageInformation Image { get; }
		[DispId (1610743822)] IInstallationBehavior InstallationBehavior { get; }
		[DispId (1610743823)] bool IsBeta { get; }
		[DispId (1610743824)] bool IsDownloaded { get; }
		/// <summary>
		/// IsHidden is the only property on IUpdate with a setter. Assigning it writes the flag
		/// back through the COM object rather than changing a local copy.
		/// </summary>
		[DispId (1610743825)] bool IsHidden { get; set; }
		[DispId (1610743826)] bool IsInstalled { get; }
		[DispId (1610743827)] bool IsMandatory { get; }
		[DispId (1610743828)] bool IsUninstallable { get; }
		[DispId (1610743829)] IStringCollection Languages { get; }
		[DispId (1610743830)] DateTime LastDeploymentChangeTime { get; }
		[DispId (1610743831)] decimal MaxDownloadSize { get; }
		[DispId (1610743832)] decimal MinDownloadSize { get; }
		[DispId (1610743833)] IStringCollection MoreInfoUrls { get; }
		[DispId (1610743834)] string MsrcSeverity { get; }
		[DispId (1610743835)] int RecommendedCpuSpeed { get; }
		[DispId (1610743836)] int RecommendedHardDiskSpace { get; }
		[DispId (1610743837)] int RecommendedMemory { get; }
		[DispId (1610743838)] string ReleaseNotes { get; }
		[DispId (1610743839)] IStringCollection SecurityBulletinIDs { get; }
		[DispId (1610743841)] IStringCollection SupersededUpdateIDs { get; }
		[DispId (1610743842)] string SupportUrl { get; }
		[DispId (0)] string Title { [return: MarshalAs (UnmanagedType.BStr)] get; }
		[DispId (1610743844)] string UninstallationNotes { get; }
		[DispId (1610743845)] IInstallationBehavior UninstallationBehavior { get; }
		[DispId (1610743846)] IStringCollection UninstallationSteps { get; }
		[DispId (1610743848)] IStringCollection KBArticleIDs { get; }
		[DispId (1610743849)] DeploymentAction DeploymentAction { get; }
		[DispId (1610743852)] IUpdateDownloadContentCollection DownloadContents { get; }
		[DispId (1610743851)] DownloadPriority DownloadPriority { get; }
		/// <summary>
		/// Type is declared last although its DispId lies between SupportUrl and
		/// UninstallationNotes. Dispatch binding uses the DispId, not the position, so this
		/// ordering has no effect.
		/// </summary>
		[DispId (1610743843)] UpdateType Type { get; }
	}
	/// <summary>
	/// Mutable, indexable list of IUpdate objects. It is the type assigned to
	/// IUpdateDownloader.Updates and IUpdateInstaller.Updates to choose which updates an operation
	/// acts on.
	/// </summary>
	[ComImport, Guid ("07F7438C-7709-4CA5-B518-91279288134E"), TypeLibType (TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), InterfaceType (ComInterfaceType.InterfaceIsIDispatch)]
	public interface IUpdateCollection : IEnumerable {
		/// <summary>
		/// DispId 0 makes the indexer the collection's default member, so index lookups map to the
		/// dispatch value property.
		/// </summary>
		[DispId (0)] IUpdate this[int index] {
			get; set; }
		[DispId (1610743809)] int Count { get; }
		[DispId (1610743810)] bool ReadOnly { get; }
		[DispId (1610743811)]
		int Add ([In, MarshalAs (UnmanagedType.Interface)] IUpdate value);
		[DispId (1610743812)]
		void Clear ();
		[DispId (1610743813)]
		IUpdateCollection Copy ();
		/// <summary>
		/// DispId -4 is the standard COM new-enum member. The custom marshaler wraps the returned
		/// IEnumVARIANT as an IEnumerator, which lets foreach walk the collection; `new` hides the
		/// plain IEnumerable.GetEnumerator.
		/// </summary>
		[DispId (-4)]
		[return: MarshalAs (UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof (EnumeratorToEnumVariantMarshaler))]
		new IEnumerator GetEnumerator ();
		[DispId (1610743814)]
		void Insert (int index, [In, MarshalAs (UnmanagedType.Interface)] IUpdate value);
		[DispId (1610743815)]
		void RemoveAt (int index);
	}
	[ComImport, Guid ("54A2CB2D-9A0C-48B6-8A50-9ABB69EE2D02"), TypeLibType (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), InterfaceType (ComInterfaceType.InterfaceIsIDispatch)]
	public interface IUpdateDownloadContent {
		[DispId (1610743809)] string DownloadUrl { get; }
	}
	[ComImport, Guid ("BC5513C8-B3B8-4BF7-A4D4-361C0D8C88BA"), TypeLibType (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), InterfaceType (ComInterfaceType.InterfaceIsIDispatch)]
	public interface IUpdateDownloadContentCollection : IEnumerable {
		[DispId (0)] IUpdateDownloadContent this[int index] { get; }
		[DispId (1610743809)] int Count { get; }
		/// <summary>
		/// The same new-enum pattern as IUpdateCollection, giving foreach over the download
		/// contents.
		/// </summary>
		[DispId (-4)]
		[return: MarshalAs (UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof (EnumeratorToEnumVariantMarshaler))]
		new IEnumerator GetEnumerator ();
	}
	/// <summary>
	/// Per-update outcome of a download. ResultCode uses OperationResultCode, and HResult carries
	/// the error value that accompanies it.
	/// </summary>
	[ComImport, Guid ("BF99AF76-B575-42AD-8AA4-33CBB5477AF1"), TypeLibType (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), InterfaceType (ComInterfaceType.InterfaceIsIDispatch)]
	public interface IUpdateDownloadResult {
		[DispId (1610743809)] HRESULT HResult { get; }
		[DispId (1610743810)] OperationResultCode ResultCode { get; }
	}
	/// <summary>
	/// Callbacks and state are passed through to the agent, which calls back into the managed
	/// objects as the job progresses.
	/// </summary>
	[ComImport, Guid ("68F1C6F9-7ECC-4666-A464-247FE12496C3"), TypeLibType (TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), InterfaceType (ComInterfaceType.InterfaceIsIDispatch)]
	public interface IUpdateDownloader {
		/// <summary>
		/// The job is returned by the call. The result is collected later by passing
		/// that same job to EndDownload.
		/// </summary>
		[DispId (1610743813)]
		[return: MarshalAs (UnmanagedType.Interface)]
		IDownloadJob BeginDownload ([In, MarshalAs (UnmanagedType.Interface)] IDownloadProgressChangedCallback onProgressChanged, [In, MarshalAs (UnmanagedType.Interface)] IDownloadCompletedCallback onCompleted, [In] [param: MarshalAs (UnmanagedType.Struct)] object state);
		[DispId (1610743814)]
		IDownloadJob Download ();
		[DispId (1610743815)]
		[return: MarshalAs (UnmanagedType.Interface)]
		IDownloadJob EndDownload ([In, MarshalAs (UnmanagedType.Interface)] IDownloadJob value);
		/// <summary>
		/// Marshaled as a BSTR, so null and empty strings cross COM as a null or empty BSTR.
		/// </summary>
		[DispId (1610743809)] string ClientApplicationID { get; [param: In] [param: MarshalAs (UnmanagedType.BStr)] set; }
		[DispId (1610743810)] bool IsForced { get; [param: In] set; }
		[DispId (1610743811)] DownloadPriority Priority { get; [param: In] set; }
		/// <summary>
		/// Holds the collection to download. The collection object itself is passed through COM as
		/// an interface, not copied into a new list.
		/// </summary>
		[DispId (1610743812)] IUpdateCollection Updates { get; [param: In] [param: MarshalAs (UnmanagedType.Interface)] set; }
	}
	/// <summary>
	/// DispId 0 and DefaultMember make Message the dispatch default value. Context reports which
	/// area raised the error, using UpdateExceptionContext.
	/// </summary>
	[ComImport, Guid ("A376DD5E-09D4-427F-AF7C-FED5B6E1C1D6"), TypeLibType (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), InterfaceType (ComInterfaceType.InterfaceIsIDispatch), DefaultMember ("Message")]
	public interface IUpdateException {
		[DispId (1610743809)] HRESULT HResult { get; }
		[DispId (1610743810), ComAliasName ("WUApiLib.UpdateExceptionContext")] UpdateExceptionContext Context { get; }
		[DispId (0)] string Message { [return: MarshalAs (UnmanagedType.BStr)] get; }
	}
	[ComImport, Guid ("A37D00F5-7BB0-4953-B414-F9E98326F2E8"), TypeLibType (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), InterfaceType (ComInterfaceType.InterfaceIsIDispatch)]
	public interface IUpdateExceptionCollection : IEnumerable {
		[DispId (0)] IUpdateException this[int index] { get; }
		[DispId (1610743809)] int Count { get; }
		[DispId (-4)]
		[return: MarshalAs (UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof (EnumeratorToEnumVariantMarshaler))]
		new IEnumerator GetEnumerator ();
	}
	[ComImport, Guid ("BE56A644-AF0E-4E0E-A311-C1D8E695CBFF"), TypeLibType (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), InterfaceType (ComInterfaceType.InterfaceIsIDispatch)]
	public interface IUpdateHistoryEntry {
		[DispId (1610743809)] UpdateOperation Operation { get; }
		[DispId (1610743810)] OperationResultCode ResultCode { get; }
		[DispId (1610743811)] HRESULT HResult { get; }
		[DispId (1610743812)] DateTime Date { get; }
		[DispId (1610743813)] IUpdateIdentity UpdateIdentity { get; }
		[DispId (1610743814)] string Title { get; }
		[DispId (1610743815)] string Description { get; }
		[DispId (1610743816)] int UnmappedResultCode { get; }
		[DispId (1610743817)] string ClientApplicationID { get; }
		[DispId (1610743818)] ServerSelection ServerSelection { get; }
		[DispId (1610743819)] string ServiceID { get; }
		/// <summary>
		/// UninstallationNotes and UninstallationSteps are listed with their DispIds out of numeric
		/// order. Binding is by DispId, so the order is harmless.
		/// </summary>
		[DispId (1610743821)] string UninstallationNotes { get; }
		[DispId (1610743820)] IStringCollection UninstallationSteps { get; }
		[DispId (1610743822)] string SupportUrl { get; }
	}
	[ComImport, Guid ("A7F04F3C-A290-435B-AADF-A116C3357A5C"), TypeLibType (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), InterfaceType (ComInterfaceType.InterfaceIsIDispatch)]
	public interface IUpdateHistoryEntryCollection : IEnumerable {
		[DispId (0)] IUpdateHistoryEntry this[int index] { get; }
		[DispId (1610743809)] int Count { get; }
		[DispId (-4)]
		[return: MarshalAs (UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof (EnumeratorToEnumVariantMarshaler))]
		new IEnumerator GetEnumerator ();
	}
	/// <summary>
	/// This is the only interface declared InterfaceIsDual, so calls go through vtable slots in
	/// declaration order rather than through Invoke. Inserting or reordering members here changes
	/// which native method is called.
	/// </summary>
	[ComImport, Guid ("46297823-9940-4C09-AED9-CD3EA6D05968"), TypeLibType (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), InterfaceType (ComInterfaceType.InterfaceIsDual)]
	public interface IUpdateIdentity {
		[DispId (1610743810)] int RevisionNumber { get; }
		[DispId (1610743811)] string UpdateID { get; }
	}
	[ComImport, Guid ("D940F0F8-3CBB-4FD0-993F-471E7F2328AD"), TypeLibType (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), InterfaceType (ComInterfaceType.InterfaceIsIDispatch)]
	public interface IUpdateInstallationResult {
		[DispId (1610743809)] HRESULT HResult { get; }
		[DispId (1610743810)] bool RebootRequired { get; }
		[DispId (1610743811)] OperationResultCode ResultCode { get; }
	}
	/// <summary>
	/// Installation and uninstallation run over the Updates collection, either synchronously
	/// (Install, Uninstall, RunWizard) or as a Begin/End pair that shares an IInstallationJob.
	/// </summary>
	[ComImport, Guid ("7B929C68-CCDC-4226-96B1-8724600B54C2"), TypeLibType (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), InterfaceType (ComInterfaceType.InterfaceIsIDispatch)]
	public interface IUpdateInstaller {
		/// <summary>
		/// Callbacks and state are typed object and marshaled as IDispatch, so any managed object
		/// the runtime can expose through IDispatch is accepted. The returned job must go to
		/// EndInstall, or to EndUninstall for BeginUninstall.
		/// </summary>
		[DispId (1610743814)] IInstallationJob BeginInstall ([In] [param: MarshalAs (UnmanagedType.IDispatch)] object onProgressChanged, [In] [param: MarshalAs (UnmanagedType.IDispatch)] object onCompleted, [In] [param: MarshalAs (UnmanagedType.IDispatch)] object state);
		[DispId (1610743815)] IInstallationJob BeginUninstall ([In] [param: MarshalAs (UnmanagedType.IDispatch)] object onProgressChanged, [In] [param: MarshalAs (UnmanagedType.IDispatch)] object onCompleted, [In] [param: MarshalAs (UnmanagedType.IDispatch)] object state);
		[DispId (1610743816)]
		[return: MarshalAs (UnmanagedType.Interface)]
		IInstallationResult EndInstall ([In, MarshalAs (UnmanagedType.Interface)] IInstallationJob value);
		[DispId (1610743817)]
		[return: MarshalAs (UnmanagedType.Interface)]
		IInstallationResult EndUninstall ([In, MarshalAs (UnmanagedType.Interface)] IInstallationJob value);
		[DispId (1610743818)]
		IInstallationResult Install ();
		/// <summary>
		/// The title parameter is optional in C#, so callers may omit it and the declared default
		/// is passed.
		/// </summary>
		[DispId (1610743819)]
		IInstallationResult RunWizard (string dialogTitle = "");
		[DispId (1610743821)]
		IInstallationResult Uninstall ();
		[DispId (1610743809)] string ClientApplicationID { get; [param: In] [param: MarshalAs (UnmanagedType.BStr)] set; }
		[DispId (1610743810)] bool IsForced { get; [param: In] set; }
		/// <summary>
		/// Carries a native window handle as an IntPtr, aliased to the library's wire HWND type.
		/// </summary>
		[DispId (1610743811), ComAliasName ("WUApiLib.wireHWND")] IntPtr ParentHwnd { get; [param: In] set; }
		[DispId (1610743812)] object parentWindow { [return: MarshalAs (UnmanagedType.IDispatch)] get; [param: In] [param: MarshalAs (UnmanagedType.Struct)] set; }
		[DispId (1610743813)] IUpdateCollection Updates { get; [param: In] [param: MarshalAs (UnmanagedType.Interface)] set; }
		[DispId (1610743822)] bool AllowSourcePrompts { get; [param: In] set; }
		[DispId (1610743820)] bool IsBusy { get; }
		[DispId (1610743823)] bool RebootRequiredBeforeInstallation { get; }
	}
	/// <summary>
	/// Runs update queries and reads the update history. The Online, ServerSelection and ServiceID
	/// settings are properties that must be set before a Search or BeginSearch call.
	/// </summary>
	[ComImport, Guid ("8F45ABF1-F9AE-4B95-A933-F0F66E5056EA"), TypeLibType (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), InterfaceType (ComInterfaceType.InterfaceIsIDispatch)]
	public interface IUpdateSearcher {
		[DispId (1610743809)] bool CanAutomaticallyUpgradeService { get; [param: In] set; }
		[DispId (1610743811)] string ClientApplicationID { get; [param: In] set; }
		[DispId (1610743812)] bool IncludePotentiallySupersededUpdates { get; [param: In] set; }
		[DispId (1610743821)] bool Online { get; [param: In] set; }
		[DispId (1610743815)] ServerSelection ServerSelection { get; [param: In] set; }
		[DispId (1610743823)] string ServiceID { get; [param: In] [param: MarshalAs (UnmanagedType.BStr)] set; }
		/// <summary>
		/// Criteria are sent as a BSTR. The callback and state go as VARIANTs, and the returned job
		/// must be passed to EndSearch to obtain the ISearchResult.
		/// </summary>
		[DispId (1610743816)]
		ISearchJob BeginSearch ([In, MarshalAs (UnmanagedType.BStr)] string criteria, [In, MarshalAs (UnmanagedType.Struct)] object onCompleted, [In, MarshalAs (UnmanagedType.Struct)] object state);
		[DispId (1610743817)]
		[return: MarshalAs (UnmanagedType.Interface)]
		ISearchResult EndSearch ([In, MarshalAs (UnmanagedType.Interface)] ISearchJob searchJob);
		[DispId (1610743818)] string EscapeString ([In, MarshalAs (UnmanagedType.BStr)] string unescaped);
		/// <summary>
		/// startIndex and Count select a window of history entries. GetTotalHistoryCount gives the
		/// number available, for example a total of 30 lets pages be read with startIndex 0 and
		/// Count 10, then 10 and 10, then 20 and 10.
		/// </summary>
		[DispId (1610743819)] IUpdateHistoryEntryCollection QueryHistory ([In, MarshalAs (UnmanagedType.I4)] int startIndex, [In, MarshalAs (UnmanagedType.I4)] int Count);
		[DispId (1610743820)]
		ISearchResult Search ([In, MarshalAs (UnmanagedType.BStr)] string criteria);
		[DispId (1610743822)] int GetTotalHistoryCount ();
	}
	/// <summary>
	/// Entry point that creates the searcher, downloader and installer. ClientApplicationID is set
	/// here as a BSTR.
	/// </summary>
	[ComImport, Guid ("816858A4-260D-4260-933A-2585F1ABC76B"), TypeLibType (TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), InterfaceType (ComInterfaceType.InterfaceIsIDispatch)]
	public interface IUpdateSession {
		[DispId (1610743812)]
		IUpdateSearcher CreateUpdateSearcher ();
		[DispId (1610743813)]
		IUpdateDownloader CreateUpdateDownloader ();
		[DispId (1610743814)]
		IUpdateInstaller CreateUpdateInstaller ();
		[DispId (1610743809)] string ClientApplicationID { get; [param: In] [param: MarshalAs (UnmanagedType.BStr)] set; }
		[DispId (1610743810)] bool ReadOnly { get; }
	}
	/// <summary>
	/// These enums cross COM as plain integers, so each member value must equal the agent's
	/// constant. Here 0 is a named member, so a default-initialized field reads as iiNormal.
	/// </summary>
	public enum InstallationImpact {
		iiNormal = 0,
		iiMinor = 1,
		iiRequiresExclusiveHandling = 2
	}
	public enum InstallationRebootBehavior {
		irbNeverReboots = 0,
		irbAlwaysRequiresReboot = 1,
		irbCanRequestReboot = 2
	}
	/// <summary>
	/// Success has two codes: orcSucceeded is 2 and orcSucceededWithErrors is 3. A test for
	/// equality with orcSucceeded alone treats a result of 3 as not succeeded, while orcFailed (4)
	/// and orcAborted (5) are the failure codes.
	/// </summary>
	public enum OperationResultCode {
		orcNotStarted = 0,
		orcInProgress = 1,
		orcSucceeded = 2,
		orcSucceededWithErrors = 3,
		orcFailed = 4,
		orcAborted = 5
	}
	public enum ServerSelection {
		ssDefault = 0,
		ssManagedServer = 1,
		ssWindowsUpdate = 2,
		ssOthers = 3
	}
	/// <summary>
	/// Numbering starts at 1 here, and in UpdateOperation and UpdateType. default(T), which is 0,
	/// therefore matches no named member, and a zero-initialized field of these types equals none
	/// of them.
	/// </summary>
	public enum UpdateExceptionContext {
		uecGeneral = 1,
		uecWindowsDriver = 2,
		uecWindowsInstaller = 3
	}
	public enum UpdateOperation {
		uoInstallation = 1,
		uoUninstallation = 2
	}
	public enum UpdateType {
		utSoftware = 1,
		utDriver = 2
	}
}
