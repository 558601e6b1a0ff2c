/*
 * Appends timestamped entries to two text files in a logs folder beside the application, one for
 * errors and one for general messages. The constructor creates the folder, empties either file
 * once it grows past the size limit, and opens an appending writer on each. The add methods then
 * build a timestamp prefix in a shared field, write the entry and flush. Exceptions are swallowed
 * throughout, so a writer can stay null until a later add call reopens it.
 */
using System;
using System.IO;

namespace RENNEZO
{
	public class ApplicationLogging
	{
		private StreamWriter ErrorWriter;

		private IntPtr hConsole;

		private StreamWriter LogWriter;

		private string sLogFormat;

		private uint STD_OUTPUT_HANDLE;

		public ApplicationLogging()
		{
			this.STD_OUTPUT_HANDLE = 4294967285U;
			try
			{
				if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\logs"))
				{
					Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\logs");
				}
				FileInfo fileInfo = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "\\logs\\error.log");
				FileInfo fileInfo2 = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "\\logs\\log.log");
				if (!fileInfo.Exists)
				{
					fileInfo = null;
					using (FileStream fileStream = File.Create(AppDomain.CurrentDomain.BaseDirectory + "\\logs\\error.log", 1, FileOptions.Asynchronous))
					{
						fileStream.Close();
					}
				}
				else if (fileInfo.Length > 1000000L)
				{
					// A file over 1,000,000 bytes is deleted and recreated empty: 1,000,001 bytes
					// resets it, while exactly 1,000,000 is kept. The size is checked only here in
					// the constructor.
					fileInfo.Delete();
					fileInfo = null;
					using (FileStream fileStream = File.Create(AppDomain.CurrentDomain.BaseDirectory + "\\logs\\error.log", 1, FileOptions.Asynchronous))
					{
						fileStream.Close();
					}
				}
				if (!fileInfo2.Exists)
				{
					using (FileStream fileStream = File.Create(AppDomain.CurrentDomain.BaseDirectory + "\\logs\\log.log"))
					{
						fileStream.Close();
					}
				}
				else if (fileInfo2.Length > 1000000L)
				{
					fileInfo2.Delete();
					using (FileStream fileStream = File.Create(AppDomain.CurrentDomain.BaseDirectory + "\\logs\\log.log", 1, FileOptions.Asynchronous))
					{
						fileStream.Close();
					}
				}
				// Both writers open in append mode, so existing entries are kept.
				this.ErrorWriter = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "\\logs\\error.log", true);
				this.LogWriter = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "\\logs\\log.log", true);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Writes each entry as one line: date, time, message and a dash separator.
		/// </summary>
		public void AddErrorLog(string sErrMsg)
		{
			try
			{
				this.sLogFormat = DateTime.Now.ToShortDateString() + "   at  " + DateTime.Now.ToLongTimeString() + "  ";
				this.ErrorWriter.WriteLine(this.sLogFormat + sErrMsg + "   -------------------------------------");
				this.ErrorWriter.Flush();
			}
			catch (Exception)
			{
				// Only a null writer is reopened here, and the entry whose write failed is not
				// retried.
				if (this.ErrorWriter == null)
				{
					try
					{
						this.ErrorWriter = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "\\logs\\error.log", true);
					}
					catch (Exception)
					{
						// The file still cannot be opened; a later call tries again.
					}
				}
			}
		}

		/// <summary>
		/// Writes each entry as a four-line block: the timestamp line, the indented message, a
		/// blank line and a dash separator.
		/// </summary>
		public void AddLog(string LogMsg)
		{
			try
			{
				this.sLogFormat = DateTime.Now.ToShortDateString() + "   at  " + DateTime.Now.ToLongTimeString() + "  ";
				this.LogWriter.WriteLine(this.sLogFormat);
				this.LogWriter.WriteLine("   " + LogMsg);
				this.LogWriter.WriteLine(string.Empty);
				this.LogWriter.WriteLine("---------------------------------------------");
				this.LogWriter.Flush();
			}
			catch (Exception)
			{
				if (this.LogWriter == null)
				{
					try
					{
						this.LogWriter = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "\\logs\\log.log", true);
					}
					catch (Exception)
					{
						// The file still cannot be opened; a later call tries again.
					}
				}
			}
		}
	}
}
