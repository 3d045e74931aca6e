using System;
using Extensibility;
using System.Runtime.InteropServices;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using Lime;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Nordalix.PdfFactory
{
	[Guid("20DC4C66-93A7-496f-AD56-D56164B2B41D")]
	[ProgId("LimePdf.FactoryAddin")]
	[ComVisible(true)]
	public class Addin : IDTExtensibility2, LDE.IDocumentFactory
	{
		Lime.Application _application;

		private const int MB_ICONEXCLAMATION = 48;
		private const int MB_OK = 0;

		public void OnAddInsUpdate(ref Array custom)
		{
		}

		public void OnBeginShutdown(ref Array custom)
		{
		}

		public void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
		{
			try
			{
				// The cast fails unless the host is the Lime application. The error is then shown
				// only if the reference was already set.
				_application = (Lime.Application)Application;
				((dynamic)AddInInst).Object = this;
				_application.SplashMessage("LimePdf.FactoryAddin");
			}
			catch (Exception e)
			{
				_application?.MessageBox(e.Message, MB_OK, "", "", "", "", "");
			}
		}

		public void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom)
		{
		}

		public void OnStartupComplete(ref Array custom)
		{

		}

		string GetSetting(string name, string defaultValue)
		{
			LDE.Settings settings = _application.Database.Settings.Item("PdfFactory");

			return (string)settings.Read(name, defaultValue);
		}

		public LDE.Document Create(LDE.Record Record, LDE.DocumentTemplate Template)
		{
			LDE.Document result = null;
			int usedFields = 0;
			byte[] content = null;

			try
			{
				// The reader and the unchanged-contents fallback both read from this stream, so it
				// stays open until stamping is finished.
				using (var templateStream = new MemoryStream((byte[])Template.Contents))
				{
					// Create a reader that reads from template content to able to write and eventually update the template's fields.
					PdfReader pdf = new PdfReader(templateStream);
					// The document object is created by its COM class id rather than through the
					// host, and it gets the template's extension.
					result = (LDE.Document)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("3B953222-6D1A-41FA-874A-0E9134F20B21")));
					result.Extension = Template.Extension;

					using (var outputStream = new MemoryStream((int)templateStream.Length))
					{
						PdfStamper stamper = null;
						bool enableFlattening = false;
						bool appendMode = true;
						try
						{
							// Each setting is on only when its stored text is exactly "true". Append
							// mode defaults to on unless flattening is, which append mode can't do. If
							// reading fails, the defaults of no flattening and append mode are
							// kept.
							enableFlattening = GetSetting("EnableFlattening", "false") == "true";
							appendMode = GetSetting("AppendMode", enableFlattening ? "false" : "true") == "true";
						}
						catch
						{
						}

						try
						{
							// The '\0' keeps the template's PDF version. Append mode writes
							// changes as an incremental update after the original bytes instead of
							// rewriting the file.
							stamper = new PdfStamper(pdf, outputStream, '\0', appendMode);

						}
						catch (ArgumentException)
						{
							// The document is not fillable because it doesn't contain
							// any fields.
							// We can just return the unchanged contents here.
							result.Contents = templateStream.ToArray();
						}

						if (stamper != null)
						{
							foreach (var field in stamper.AcroFields.Fields)
							{
								var name = UnmangleAndFormatFieldName(field.Key);
								string recordValue = Record.Format(name).ToString();

								// Record.Format echoes the bracketed name back when it has no
								// matching field, so only changed values count as filled fields.
								if (name != recordValue)
								{
									stamper.AcroFields.SetField(field.Key, recordValue);
									usedFields++;
								}

							}

							// Only flatten the form when every field has been filled in.
							bool allFieldsUsed = usedFields == stamper.AcroFields.Fields.Count;
							// Flattening turns every field into static content, so it is only
							// applied when all fields were filled and the setting allows it.
							stamper.FormFlattening = allFieldsUsed & enableFlattening;
							stamper.Close();
							content = outputStream.ToArray();
						}
					}
				}

				// If we didn't use any fields at all, we'll just return the original content.
				if (usedFields == 0)
				{
					// With zero matches the template bytes replace the stamper output, including
					// the case where the stamper could not be built.
					content = (byte[])Template.Contents;
				}
			 
				// If the stamper failed, content is still null here, but zero fields were used, so
				// the template bytes above are what get assigned.
				result.Contents = content;
			}
			catch (Exception e)
			{
				// On failure the error is logged and shown, and the result is returned with
				// Contents unset, or null if creation itself failed.
				_application.Log.Add(LDE.LogTypeEnum.lkLogTypeError, "PdfFactory", "Create", "", e.ToString());
				_application?.MessageBox(Name + "\r\n\r\nAn unexpected error occurred while creating the PDF document.\n\nFor details about the error please consult the information log.", MB_ICONEXCLAMATION, "", "", "", "", "");
			}

			return result;
		}

		public string GUID
		{
			get { return "{5FA2EE47-9DC2-4037-BA53-E19237154544}"; }
		}

		public string Name
		{
			get { return "PDF Document Factory"; }
		}

		public bool Supports(LDE.DocumentFactorySupportsEnum Type, object Parameter)
		{
			switch (Type)
			{
				case LDE.DocumentFactorySupportsEnum.lkDocumentFactorySupportsDocumentField:
					return true;
				case LDE.DocumentFactorySupportsEnum.lkDocumentFactorySupportsExtension:
					// Extensions are compared without regard to case, so "PDF" and "pdf" are both
					// accepted.
					return Parameter.ToString().ToLower() == "pdf";
			}
			return false;
		}

		/// <summary>
		/// Convert a pdf field name to something readable and easy to
		/// read.  Removes prefixes and index suffixes from the field
		/// names to make them easier to understand and read.
		/// </summary>
		static string UnmangleAndFormatFieldName(string name)
		{
			var result = name;

			// Remove "form1[0].#subform[3]." from the beginning of the
			// field name
			result = Regex.Replace(result, @"^form\d+\[\d+\]\.#subform\[\d+\](\.Body\[\d+\])?\.", "");
			
			// Replace "\." with "."
			result = Regex.Replace(result, @"\\\.", ".");

			// Remove index markers such as "[2]" from the field name
			result = Regex.Replace(result, @"\[\d+\]", "");

			// Replace characters from openXML filter into proper brackets that can be relayed back into limebuilder.
			result = result.Replace("<", "[").Replace(">", "]");

			// If the result is not wrapped in [] characters, then we need to wrap it.
			if (!Regex.IsMatch(result, @"^\[[\w\W]+\]$"))
			{
				return $"[{result}]";
			}
			return result;
		}

	}
}
