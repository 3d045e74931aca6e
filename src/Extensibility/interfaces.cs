/*
 * Declares the interop contracts between a host and an add-in: the add-in lifecycle interface with
 * its connect and disconnect mode enums, a document-factory interface, record and settings
 * interfaces, and plain interfaces for documents, templates, the database, the log and the host
 * application. The ComImport interfaces bind to existing COM interfaces by GUID and dispatch ID,
 * so those values must match the host's. Document, DocumentTemplate, Database, Log and Application
 * carry no COM attributes.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Extensibility
{
	[Guid("289E9AF1-4973-11D1-AE81-00A0C90F26F4")]
	public enum ext_ConnectMode {
	  ext_cm_AfterStartup = 0,
	  ext_cm_Startup = 1,
	  ext_cm_External = 2,
	  ext_cm_CommandLine = 3,
	  ext_cm_Solution = 4,
	  ext_cm_UISetup = 5,
	}

	[Guid("289E9AF2-4973-11D1-AE81-00A0C90F26F4")]
	public enum ext_DisconnectMode {
	  ext_dm_HostShutdown = 0,
	  ext_dm_UserClosed = 1,
	  ext_dm_UISetupComplete = 2,
	  ext_dm_SolutionClosed = 3,
	}

	/// <summary>
	/// Lifecycle callbacks, each passing a custom array by reference; OnConnection receives the
	/// host application and the add-in instance marshalled as IDispatch.
	/// </summary>
	[ComImport]
	[Guid("B65AD801-ABAF-11D0-BB8B-00A0C90F2744")]
	public interface IDTExtensibility2
	{

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		void OnConnection([MarshalAs(UnmanagedType.IDispatch),In] Object Application, [In] ext_ConnectMode ConnectMode, [MarshalAs(UnmanagedType.IDispatch),In] Object AddInInst, [In] ref Array custom);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		void OnDisconnection([In] ext_DisconnectMode RemoveMode, [In] ref Array custom);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		void OnAddInsUpdate([In] ref Array custom);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		void OnStartupComplete([In] ref Array custom);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(5)]
		void OnBeginShutdown([In] ref Array custom);
	}
}

namespace LDE
{
	/// <summary>
	/// Values are not consecutive: 3 and 5 are unused and lkLogTypeNone is -1.
	/// </summary>
	public enum LogTypeEnum {
	  lkLogTypeNone = -1,
	  lkLogTypeInformation = 0,
	  lkLogTypeWarning = 1,
	  lkLogTypeError = 2,
	  lkLogTypeAuditSuccess = 4,
	  lkLogTypeAuditFailure = 6,
	}


	/// <summary>
	/// Implicit values 0, 1 and 2; text (0) is the default format in IRecord.Format.
	/// </summary>
	public enum FormatTypeEnum {
		lkFormatTypeText,
		lkFormatTypeBinary,
		lkFormatTypeHTML,
	}

	/// <summary>
	/// Starts at 1, so lkDocumentFactorySupportsDocumentField is 2.
	/// </summary>
	public enum DocumentFactorySupportsEnum {
		lkDocumentFactorySupportsExtension = 1,
		lkDocumentFactorySupportsDocumentField,
	}

	[ComImport]
	[Guid("A25B9267-6E15-4E0E-86DC-93941FB2BA33")]
	public interface IDocumentFactory
	{
		[DispId(313)]
		string Name
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(313)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(265)]
		string GUID
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(265)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(183)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Document Create([In,MarshalAs(UnmanagedType.Interface)] Record Record, [In,MarshalAs(UnmanagedType.Interface)] DocumentTemplate Template);

		/// <summary>
		/// Parameter is marshalled as a VARIANT, so its type depends on which Type is asked about.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(418)]
		Boolean Supports([In] DocumentFactorySupportsEnum Type, [In,MarshalAs(UnmanagedType.Struct)] object Parameter);
	}

	[ComImport()]
	[Guid("2BD8BEA2-ED06-40C9-8A1C-5C125D9B89C2")]
	[DefaultMember("Value")]
	public interface IRecord
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[DispId(246)]
		object Format([In,MarshalAs(UnmanagedType.Struct)] object Text, [In] FormatTypeEnum Type = FormatTypeEnum.lkFormatTypeText);
	}

	[ComImport]
	[Guid("2E6FBA9F-52C0-4512-9AF1-48FE0123A229")]
	[DefaultMember("Item")]
	public interface ISettings
	{
		/// <summary>
		/// Default is an optional VARIANT.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[DispId(364)]
		Object Read([In,MarshalAs(UnmanagedType.BStr)] string Name, [In,MarshalAs(UnmanagedType.Struct),Optional] object Default);

		/// <summary>
		/// Dispatch ID 0 is the COM default member, matching DefaultMember("Item"); it returns the
		/// Settings for the named section.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(0)]
		Settings Item([In,MarshalAs(UnmanagedType.BStr)] string Name);
	}

	/// <summary>
	/// Reuses IRecord's GUID, so it names the same COM interface under the type used in
	/// IDocumentFactory.Create.
	/// </summary>
	[ComImport]
	[Guid("2BD8BEA2-ED06-40C9-8A1C-5C125D9B89C2")]
	public interface Record : IRecord
	{
	}

	/// <summary>
	/// Reuses ISettings's GUID, so it names the same COM interface as the type that Item returns.
	/// </summary>
	[ComImport]
	[Guid("2E6FBA9F-52C0-4512-9AF1-48FE0123A229")]
	public interface Settings : ISettings
	{
	}

	/// <summary>
	/// Extension and Contents are writable here, while DocumentTemplate exposes them read-only.
	/// </summary>
	public interface Document
	{
		string Extension { get; set; }

		object Contents { get; set; }
	}

	public interface DocumentTemplate
	{
		string Extension { get; }

		object Contents { get; }
	}

	public interface Database
	{
		Settings Settings { get; }
	}

	public interface Log
	{
		void Add(LogTypeEnum Type, string Source, string Procedure, string Text, string Details);
	}

}

namespace Lime
{
	public interface Application
	{
		void SplashMessage(string Text);

		void MessageBox(string Prompt, int Buttons, string Title, string Text1, string Text2, string Text3, string Text4);

		LDE.Database Database { get; }

		LDE.Log Log { get; }
	}
}
