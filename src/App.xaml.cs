/*
 * Before the XAML loads, hooks assembly resolution so that assemblies the runtime cannot find are
 * read from this assembly's manifest resources, keyed by culture and simple name. It then fixes
 * one culture for the current thread and as the default for threads created later, taken from
 * EuiHandler.SetupInfo.ProductLanguage when SetupInfo is set and en-US otherwise.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace EmbeddedUI
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		public App()
		{
			AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
			{
				var thisAssembly = Assembly.GetExecutingAssembly();
				string[] name_parts = args.Name.Split(',');
				if (name_parts.Length >= 3)
				{
					// name_parts[1] example "Version=3.12.10"
					var cultureName = name_parts[2].Substring(name_parts[2].IndexOf('=') + 1).Replace('-', '_');
					var resName = String.Format("EmbeddedRes.{0}.{1}.dll", cultureName, name_parts[0]);
					// Resource names are matched by substring, and the first match is loaded.
					var probablyNames = from s in thisAssembly.GetManifestResourceNames() where s.Contains(resName) select s;
					if (probablyNames.Count() > 0)
					{
						var probablyName = probablyNames.First();
						using (Stream stream = thisAssembly.GetManifestResourceStream(probablyName))
						{
							if (stream == null) return null;
							byte[] assemblyData = new byte[stream.Length];
							stream.Read(assemblyData, 0, assemblyData.Length);
							return Assembly.Load(assemblyData);
						}
					}
				}
				return null;
			};
			
			System.Globalization.CultureInfo customCulture = null;
			if (EuiHandler.SetupInfo != null)
			{
				customCulture = new System.Globalization.CultureInfo(EuiHandler.SetupInfo.ProductLanguage);
			}
			else
			{
				customCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
			}
			Thread.CurrentThread.CurrentCulture = customCulture;
			Thread.CurrentThread.CurrentUICulture = customCulture;
			System.Globalization.CultureInfo.DefaultThreadCurrentCulture = customCulture;
			System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = customCulture;
			InitializeComponent();
		}
	}
}
