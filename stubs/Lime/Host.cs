// Stand-in for the host application, which can't be had here: the application, its database
// settings, its log, records, templates and documents, doing the host's part for the add-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Lime.Host
{
	public class Application : Lime.Application
	{
		public Application()
		{
			// An installed host has its document class registered for COM. Mono looks a class id
			// up in this table before it tries COM, which it doesn't have here.
			FieldInfo table = Type.GetType("System.RuntimeType").GetField("clsid_types", BindingFlags.NonPublic | BindingFlags.Static);
			var types = (Dictionary<Guid, Type>)table.GetValue(null) ?? new Dictionary<Guid, Type>();
			types[new Guid("3B953222-6D1A-41FA-874A-0E9134F20B21")] = typeof(Document);
			table.SetValue(null, types);
		}

		public void SplashMessage(string Text)
		{
			Console.WriteLine(Text);
		}

		public void MessageBox(string Prompt, int Buttons, string Title, string Text1, string Text2, string Text3, string Text4)
		{
			Console.WriteLine(Prompt);
		}

		public LDE.Database Database { get; } = new Database();

		public LDE.Log Log { get; } = new Log();
	}

	public class Database : LDE.Database
	{
		public LDE.Settings Settings { get; } = new Settings();
	}

	public class Settings : LDE.Settings
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		readonly Dictionary<string, Settings> children = new Dictionary<string, Settings>();

		public object Read(string Name, object Default)
		{
			object value;
			return values.TryGetValue(Name, out value) ? value : Default;
		}

		public void Write(string Name, object Value)
		{
			values[Name] = Value;
		}

		public LDE.Settings Item(string Name)
		{
			Settings child;
			if (!children.TryGetValue(Name, out child))
			{
				children[Name] = child = new Settings();
			}
			return child;
		}
	}

	public class Log : LDE.Log
	{
		public void Add(LDE.LogTypeEnum Type, string Source, string Procedure, string Text, string Details)
		{
			Console.Error.WriteLine($"{Type} {Source}.{Procedure}: {Text}{Details}");
		}
	}

	public class Record : LDE.Record
	{
		readonly IDictionary<string, string> fields;

		public Record(IDictionary<string, string> Fields)
		{
			fields = Fields;
		}

		// Each [name] that the record holds is replaced by its value; any other stays as it is.
		public object Format(object Text, LDE.FormatTypeEnum Type)
		{
			return Regex.Replace(Text.ToString(), @"\[([^\[\]]+)\]", m =>
			{
				string value;
				return fields.TryGetValue(m.Groups[1].Value, out value) ? value : m.Value;
			});
		}
	}

	public class DocumentTemplate : LDE.DocumentTemplate
	{
		public DocumentTemplate(string FileName)
		{
			Contents = File.ReadAllBytes(FileName);
			Extension = Path.GetExtension(FileName).TrimStart('.');
		}

		public string Extension { get; }

		public object Contents { get; }
	}

	public class Document : LDE.Document
	{
		public string Extension { get; set; }

		public object Contents { get; set; }
	}

	// The add-in instance that the host hands to OnConnection; the add-in sets Object to itself.
	public class AddIn
	{
		public object Object { get; set; }
	}
}
