// Stand-in for the host application: its start connects the add-in and creates one document
// from a template, as the host does when it asks its PDF document factory.
using System;
using System.Collections.Generic;
using System.IO;
using Extensibility;

namespace Lime.Host
{
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: Lime.Host.exe TEMPLATE OUTPUT [--Setting=value ...] [field=value ...]");
				return 2;
			}

			var application = new Application();
			var addIn = new AddIn();
			Array custom = new object[0];
			new Nordalix.PdfFactory.Addin().OnConnection(application, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
			var factory = (LDE.IDocumentFactory)addIn.Object;

			var template = new DocumentTemplate(args[0]);
			if (!factory.Supports(LDE.DocumentFactorySupportsEnum.lkDocumentFactorySupportsExtension, template.Extension))
			{
				Console.Error.WriteLine($"{factory.Name} does not support '{template.Extension}' templates.");
				return 1;
			}

			var settings = (Settings)application.Database.Settings.Item("PdfFactory");
			var fields = new Dictionary<string, string>();
			for (int i = 2; i < args.Length; i++)
			{
				int split = args[i].IndexOf('=');
				if (split < 1)
				{
					Console.Error.WriteLine($"'{args[i]}' is not name=value.");
					return 2;
				}
				if (args[i].StartsWith("--"))
				{
					settings.Write(args[i].Substring(2, split - 2), args[i].Substring(split + 1));
				}
				else
				{
					fields[args[i].Substring(0, split)] = args[i].Substring(split + 1);
				}
			}

			LDE.Document document = factory.Create(new Record(fields), template);
			if (document == null || document.Contents == null)
			{
				Console.Error.WriteLine("No document was created.");
				return 1;
			}
			File.WriteAllBytes(args[1], (byte[])document.Contents);
			Console.WriteLine($"Wrote {args[1]}");
			return 0;
		}
	}
}
