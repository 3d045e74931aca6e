using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Extensibility;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Lime.Host;
using Xunit;

namespace Nordalix.PdfFactory.Tests
{
	// The host's message boxes and splash go to standard output and its log to standard error, so
	// each test reads them from there.
	public class AddinTests : IDisposable
	{
		/// <summary>
		/// The constructor redirects the console into output and error, and Dispose puts these
		/// saved writers back.
		/// </summary>
		readonly TextWriter savedOut = Console.Out;
		readonly TextWriter savedError = Console.Error;
		readonly StringWriter output = new StringWriter();
		readonly StringWriter error = new StringWriter();
		readonly Application application = new Application();

		public AddinTests()
		{
			Console.SetOut(output);
			Console.SetError(error);
		}

		public void Dispose()
		{
			Console.SetOut(savedOut);
			Console.SetError(savedError);
		}

		/// <summary>
		/// Returns whatever the add-in stored in AddIn.Object, so it is null when the add-in stores
		/// nothing there.
		/// </summary>
		LDE.IDocumentFactory Connect(object host)
		{
			var addIn = new AddIn();
			Array custom = new object[0];
			new Addin().OnConnection(host, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
			return (LDE.IDocumentFactory)addIn.Object;
		}

		LDE.Document Create(byte[] contents, params string[] fields)
		{
			// DocumentTemplate reads from a file name, so the bytes go to a uniquely named temp
			// file whose ".pdf" ending gives Extension "pdf". The file can be deleted at once
			// because the stub reads all its bytes in the constructor.
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
			File.WriteAllBytes(file, contents);
			var template = new DocumentTemplate(file);
			File.Delete(file);
			// Each argument is split at '=', keeping parts 0 and 1, so "a=b=c" maps a to b. A name
			// given twice makes ToDictionary throw.
			var record = new Lime.Host.Record(fields.ToDictionary(f => f.Split('=')[0], f => f.Split('=')[1]));
			return Connect(application).Create(record, template);
		}

		static byte[] Template(params string[] names)
		{
			var stream = new MemoryStream();
			var document = new iTextSharp.text.Document();
			var writer = PdfWriter.GetInstance(document, stream);
			document.Open();
			for (int i = 0; i < names.Length; i++)
			{
				// Each field is 25 points high and sits 40 points lower than the one before it:
				// index 0 spans y 700–725 and index 1 spans 660–685, so the fields never overlap.
				writer.AddAnnotation(new TextField(writer, new Rectangle(40, 700 - 40 * i, 300, 725 - 40 * i), names[i]).GetTextField());
			}
			document.Close();
			return stream.ToArray();
		}

		static IDictionary<string, string> Fields(LDE.Document document)
		{
			// A flattened form has no fields left, so the result is then empty.
			var fields = new PdfReader((byte[])document.Contents).AcroFields;
			return fields.Fields.Keys.ToDictionary(name => name, name => fields.GetField(name));
		}

		[Fact]
		public void OnConnection_HandsTheAddinToTheHostAndShowsTheSplash()
		{
			Assert.IsType<Addin>(Connect(application));
			Assert.Equal("LimePdf.FactoryAddin", output.ToString().Trim());
		}

		[Fact]
		public void OnConnection_WithAnotherApplication_ShowsNothing()
		{
			Assert.Null(Connect(new object()));
			// Both streams are checked, so neither a splash nor a log line may appear.
			Assert.Equal("", output.ToString() + error);
		}

		[Fact]
		public void OnConnection_WhenTheHandOverFails_ShowsTheError()
		{
			Array custom = new object[0];
			// A plain object has no Object property to set, so the test checks only that the
			// message shown names it.
			new Addin().OnConnection(application, ext_ConnectMode.ext_cm_Startup, new object(), ref custom);

			Assert.Contains("'Object'", output.ToString());
		}

		[Fact]
		public void Supports_PdfExtensionInAnyCaseAndDocumentFields()
		{
			LDE.IDocumentFactory factory = Connect(application);

			Assert.True(factory.Supports(LDE.DocumentFactorySupportsEnum.lkDocumentFactorySupportsExtension, "PDF"));
			Assert.True(factory.Supports(LDE.DocumentFactorySupportsEnum.lkDocumentFactorySupportsExtension, "pdf"));
			Assert.False(factory.Supports(LDE.DocumentFactorySupportsEnum.lkDocumentFactorySupportsExtension, "docx"));
			Assert.True(factory.Supports(LDE.DocumentFactorySupportsEnum.lkDocumentFactorySupportsDocumentField, null));
		}

		[Fact]
		public void Create_FillsEachFieldThatTheRecordHolds()
		{
			// The bracketed name tests that the record's [name] syntax doesn't disturb field
			// names. "date" has no value in the record and reads back as "".
			LDE.Document document = Create(Template("form1[0].#subform[3].Body[0].name[0]", "city", "date"), "name=Ada", "city=London");

			Assert.Equal("pdf", document.Extension);
			Assert.Equal(new Dictionary<string, string> { { "form1[0].#subform[3].Body[0].name[0]", "Ada" }, { "city", "London" }, { "date", "" } }, Fields(document));
		}

		[Fact]
		public void Create_FlattensOnlyWhenEveryFieldIsFilled()
		{
			var settings = (Settings)application.Database.Settings.Item("PdfFactory");
			// The stub's Item returns the same child for the same name, so this value is in place
			// when Create runs.
			settings.Write("EnableFlattening", "true");

			Assert.Empty(Fields(Create(Template("name", "city"), "name=Ada", "city=London")));
			// With city left unfilled, both fields must remain.
			Assert.Equal(2, Fields(Create(Template("name", "city"), "name=Ada")).Count);
		}

		[Fact]
		public void Create_WithNoMatchingField_ReturnsTheTemplate()
		{
			byte[] template = Template("name");

			// Compares the whole byte array, so the template must come back unchanged.
			Assert.Equal(template, Create(template, "city=London").Contents);
		}

		[Fact]
		public void Create_FromBytesThatAreNotPdf_LogsAndShowsTheError()
		{
			Assert.Null(Create(new byte[] { 1, 2, 3 }, "name=Ada"));
			// The stub logs as "{Type} {Source}.{Procedure}: {Text}{Details}", so the error text
			// starts with the type, source and procedure.
			Assert.StartsWith("lkLogTypeError PdfFactory.Create: System.IO.IOException", error.ToString());
			Assert.Contains("An unexpected error occurred while creating the PDF document.", output.ToString());
		}
	}
}
