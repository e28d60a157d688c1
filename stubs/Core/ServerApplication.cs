// Stand-in for the Welririx ERP host framework (Welririx.Core): the server application's services (message strings,
// log, units of measure, culture, date, component factory). Settings come from environment variables.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Welririx.Core
{
	public static class ServerApplication
	{
		private static StringTable m_Strings;
		private static readonly ArrayList m_Log = new ArrayList();

		/// <summary>Message strings of every *.strings file beside the program.</summary>
		public static StringTable Strings
		{
			get { return m_Strings ?? (m_Strings = new StringTable(AppDomain.CurrentDomain.BaseDirectory)); }
		}

		public static UnitsConfig UnitsOfMeasureConfig { get { return new UnitsConfig(); } }

		public static SystemConfig SysConfig { get { return new SystemConfig(); } }

		/// <summary>Entries written by LogEntry, newest last.</summary>
		public static ArrayList Log { get { return m_Log; } }

		public static void LogEntry(string where, Result result)
		{
			m_Log.Add(where + ": " + result);
		}

		public static DateTime GetDateNow()
		{
			return DateTime.Now;
		}

		/// <summary>Creates the class that implements T (the one named as T without its leading I first).</summary>
		public static T NewComponent<T>()
		{
			Type type = TypeFinder.Implementation(typeof(T));
			return type == null ? default(T) : (T)Activator.CreateInstance(type);
		}

		/// <summary>A setting: the environment variable, else the default.</summary>
		public static string Setting(string name, string defaultValue)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? defaultValue : value;
		}
	}

	public static class TypeFinder
	{
		private static readonly Hashtable m_Implementations = new Hashtable();

		public static Type Find(string fullName)
		{
			foreach (System.Reflection.Assembly assembly in Assemblies())
			{
				Type type = assembly.GetType(fullName, false);
				if (type != null) return type;
			}
			return null;
		}

		public static Type Implementation(Type contract)
		{
			if (m_Implementations.Contains(contract)) return (Type)m_Implementations[contract];
			Type[] types = Assemblies().SelectMany(a => a.GetTypes())
				.Where(t => contract.IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface).ToArray();
			Type found = types.FirstOrDefault(t => "I" + t.Name == contract.Name) ?? types.FirstOrDefault();
			m_Implementations[contract] = found;
			return found;
		}

		private static System.Reflection.Assembly[] Assemblies()
		{
			foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "Welririx.*.dll"))
			{
				string name = Path.GetFileNameWithoutExtension(file);
				if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == name))
					System.Reflection.Assembly.LoadFrom(file);
			}
			return AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name.StartsWith("Welririx")).ToArray();
		}
	}

	/// <summary>Message strings by owner and id: lines "Owner|MsgId|Text" (Owner * for any).</summary>
	public class StringTable
	{
		private readonly Hashtable m_Texts = new Hashtable();

		public StringTable(string folder)
		{
			foreach (string file in Directory.GetFiles(folder, "*.strings", SearchOption.AllDirectories))
			{
				foreach (string line in File.ReadAllLines(file))
				{
					string[] parts = line.Split(new[] { '|' }, 3);
					if (parts.Length == 3 && !line.StartsWith("#"))
						m_Texts[parts[0] + "|" + parts[1]] = parts[2];
				}
			}
		}

		public Result LoadLocalString(ref string text, object owner, string msgId)
		{
			string found = (owner != null ? m_Texts[owner.GetType().Name + "|" + msgId] : null) as string
				?? m_Texts["*|" + msgId] as string;
			if (found == null)
				return new Result(owner, 1, ResultSeverity.Error, "Message string " + msgId + " not found");
			text = found;
			return Result.Success;
		}
	}

	/// <summary>Units of measure by category; setting WELRIRIX_VOLUME_UNITS: "unit=cubic feet in one unit;...".</summary>
	public class UnitsConfig
	{
		public IDictionary GetUnits(string category)
		{
			OrderedDictionary units = new OrderedDictionary();
			if (category.ToLower() == "volume")
			{
				foreach (string pair in ServerApplication.Setting("WELRIRIX_VOLUME_UNITS",
					"Cubic Feet=1;Gallons=0.133680556;Cubic Meters=35.3146667;CCF=100").Split(';'))
				{
					string[] parts = pair.Split('=');
					units[parts[0].Trim()] = double.Parse(parts[1], CultureInfo.InvariantCulture);
				}
			}
			return units;
		}
	}

	/// <summary>Setting WELRIRIX_CULTURE (en-US by default).</summary>
	public class SystemConfig
	{
		public CultureInfo Culture
		{
			get { return new CultureInfo(ServerApplication.Setting("WELRIRIX_CULTURE", "en-US")); }
		}
	}
}
