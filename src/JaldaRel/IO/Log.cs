using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace JaldaRel.IO
{
	/// <summary>
	/// The application log: one text file "&lt;name&gt;.log" in Globals.LogFolder, appended to.
	/// What is written depends on the level Globals.Options.LogLevel gives: None writes nothing,
	/// Min errors, warnings, asserts and Info/Info1, Average also Info2 and timings, Full and Max
	/// also Info3. Logging never throws.
	/// </summary>
	internal class Log : IDisposable
	{
		const string dbgMODULENAME = "Log";

		/// <summary>
		/// Log levels. The numbers are stored in the registry (COptions.LogLevel) and FormDebug
		/// lists None..Full by index, so they must not change.
		/// </summary>
		public enum ELevel
		{
			None = 0,
			Min = 1,
			Average = 2,
			Full = 3,
			/// <summary>The most verbose: Full plus the extra details some callers add.</summary>
			Max = 4,
		}

		/// <summary>
		/// sModulePath: the module's file (written in the header), sCompanyName/sProductName: the
		/// names the log folder is made of (Globals.LogFolder), sName: the file's base name.
		/// Nothing is read or opened here: the folder and the level are taken on the first write,
		/// because reading them may log.
		/// </summary>
		public Log(string sModulePath, string sCompanyName, string sProductName, string sName)
		{
			m_sModulePath = sModulePath;
			m_sCompanyName = sCompanyName;
			m_sProductName = sProductName;
			m_sName = string.IsNullOrEmpty(sName) ? "Log" : sName;
		}

		/// <summary>
		/// True while a debugger is attached.
		/// </summary>
		public static bool IsDebug
		{
			get { return Debugger.IsAttached; }
		}

		#region Errors and warnings
		public void Error(string sFrom, Exception exc)
		{
			Error(sFrom, exc, null);
		}

		public void Error(string sFrom, string sDesc)
		{
			Write(ELevel.Min, "ERROR", sFrom, sDesc);
		}

		public void Error(string sFrom, int nNum, string sDesc)
		{
			Write(ELevel.Min, "ERROR", sFrom, string.Format("({0}) {1}", nNum, sDesc));
		}

		public void Error(string sFrom, Exception exc, string sDesc)
		{
			string s = exc == null ? "" : exc.ToString();
			if (!string.IsNullOrEmpty(sDesc)) s = sDesc + ": " + s;
			Write(ELevel.Min, "ERROR", sFrom, s);
		}

		public void Error(string sFrom, int nNum, string sDesc, string sDetail)
		{
			Write(ELevel.Min, "ERROR", sFrom, string.Format("({0}) {1}: {2}", nNum, sDesc, sDetail));
		}

		public void ErrorFormat(string sFrom, int nNum, string sFormat, params object[] args)
		{
			Error(sFrom, nNum, Format(sFormat, args));
		}

		public void Warning(string sFrom, string sDesc)
		{
			Write(ELevel.Min, "WARNING", sFrom, sDesc);
		}

		public void Warning(string sFrom, string sDesc, int nNum)
		{
			Write(ELevel.Min, "WARNING", sFrom, string.Format("({0}) {1}", nNum, sDesc));
		}

		public void WarningFormat(string sFrom, string sFormat, params object[] args)
		{
			Warning(sFrom, Format(sFormat, args));
		}

		/// <summary>
		/// A false bCondition is logged as an error; nothing is shown and nothing is thrown.
		/// </summary>
		public void Assert(bool bCondition, string sFrom, string sDesc)
		{
			if (!bCondition)
				Write(ELevel.Min, "ASSERT", sFrom, sDesc);
		}
		#endregion

		#region Info
		public void Info(string sFrom, string sText)
		{
			Write(ELevel.Min, "INFO", sFrom, sText);
		}

		public void Info1(string sFrom, string sText)
		{
			Write(ELevel.Min, "INFO1", sFrom, sText);
		}

		public void Info2(string sFrom, string sText)
		{
			Write(ELevel.Average, "INFO2", sFrom, sText);
		}

		public void Info3(string sFrom, string sText)
		{
			Write(ELevel.Full, "INFO3", sFrom, sText);
		}
		#endregion

		#region Timing
		/// <summary>
		/// Starts a timing on this thread; the matching TimingEnd writes the time taken.
		/// Pairs may nest.
		/// </summary>
		public void TimingStart()
		{
			if (s_stackTimings == null) s_stackTimings = new Stack<Stopwatch>();
			s_stackTimings.Push(Stopwatch.StartNew());
		}

		public void TimingEnd(string sFrom, string sWhat)
		{
			if (s_stackTimings == null || s_stackTimings.Count == 0)
			{
				Assert(false, dbgMODULENAME + ".TimingEnd", "no TimingStart for " + sWhat);
				return;
			}
			Stopwatch sw = s_stackTimings.Pop();
			Write(ELevel.Average, "TIMING", sFrom, string.Format("{0}: {1} ms", sWhat, sw.ElapsedMilliseconds));
		}
		#endregion

		/// <summary>
		/// Takes the level from Globals.Options.LogLevel again.
		/// </summary>
		public void Level_Reload()
		{
			lock (m_lock)
			{
				m_bLevelLoaded = false;
			}
		}

		public void Dispose()
		{
			lock (m_lock)
			{
				if (m_writer != null)
				{
					m_writer.Dispose();
					m_writer = null;
				}
			}
		}

		#region Implementation
		static string Format(string sFormat, object[] args)
		{
			try
			{
				return string.Format(sFormat, args);
			}
			catch (FormatException)
			{
				return sFormat;
			}
		}

		void Write(ELevel eLevel, string sKind, string sFrom, string sText)
		{
			lock (m_lock)
			{
				// Reading the level or the folder may log (COptions, Globals.LogFolder); such
				// nested calls are dropped.
				if (m_bInWrite) return;
				m_bInWrite = true;
				try
				{
					if (!m_bLevelLoaded)
					{
						m_eLevel = DuplicateRemover.Globals.Options.LogLevel;
						m_bLevelLoaded = true;
					}
					if (m_eLevel < eLevel) return;

					if (m_writer == null) Open();
					if (m_writer == null) return;

					m_writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}: {4}", DateTime.Now,
						Thread.CurrentThread.ManagedThreadId, sKind, sFrom, sText);
				}
				catch (Exception exc)
				{
					Trace.WriteLine(dbgMODULENAME + ".Write: " + exc.Message);
				}
				finally
				{
					m_bInWrite = false;
				}
			}
		}

		void Open()
		{
			string sFolder = DuplicateRemover.Globals.LogFolder;
			Directory.CreateDirectory(sFolder);
			FileStream fs = new FileStream(Path.Combine(sFolder, m_sName + ".log"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
			m_writer = new StreamWriter(fs, Encoding.UTF8);
			m_writer.AutoFlush = true;

			string sVersion = "";
			try
			{
				sVersion = FileVersionInfo.GetVersionInfo(m_sModulePath).FileVersion;
			}
			catch { }
			m_writer.WriteLine("==== {0:yyyy-MM-dd HH:mm:ss} {1} {2} log started: {3} {4}, level {5}", DateTime.Now,
				m_sCompanyName, m_sProductName, m_sModulePath, sVersion, m_eLevel);
		}
		#endregion

		// Variables
		//////////////////////////////////////////////////////////////////////////
		readonly object m_lock = new object();
		string m_sModulePath;
		string m_sCompanyName;
		string m_sProductName;
		string m_sName;
		StreamWriter m_writer;
		ELevel m_eLevel = ELevel.Min;
		bool m_bLevelLoaded;
		bool m_bInWrite;

		[ThreadStatic]
		static Stack<Stopwatch> s_stackTimings;
	}
}
