/*
 * Writes timestamped lines to a size-rotated log file in a logs folder under the plugin path.
 * addToLog only appends to a queue guarded by a Mutex. A background thread started in the
 * constructor drains that queue every 5 ms, writes and flushes, and before each pass rotates the
 * file once it passes the size limit. Rotation renames the current file with a time stamp and
 * trims older archives. shutdown stops the thread and closes the writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace DALTEDOR.Global
{
	public class LogFile
	{
		private StreamWriter m_pStreamWriter;
		private int m_iLogFileCount;
		private int m_iLogFileSizeMB;
		private Thread m_pWriteToLogThread;
		private bool m_bShutdown = false;
		private string m_sFilePath = "";
		private string m_sFileName = "";
		private string m_sFilePathName = "";
		private Mutex m_pQueueMutex = new Mutex();
		private List<string> m_lQueue = new List<string>();

		public LogFile(string filename, int sizeMB = 100, int count = 10)
		{
			m_iLogFileCount = count;
			m_iLogFileSizeMB = sizeMB;
			// A name of four characters or fewer returns here: no file is opened and no thread
			// starts, so lines queued by addToLog are not written.
			if (filename.Length > 4)
			{
				if (filename.Substring(filename.Length - 4, 4) != ".log")
					m_sFileName = filename + ".log";
				else
					m_sFileName = filename;
			}
			else
			{
				return;
			}
			// Depends on global.init having set m_sPluginPath before this log is built.
			m_sFilePath = global.Instance.m_sPluginPath + "\\logs\\";
			if (!Directory.Exists(m_sFilePath))
			{
				Directory.CreateDirectory(m_sFilePath);
			}
			m_sFilePathName = m_sFilePath + m_sFileName;
			openLog();
			m_pWriteToLogThread = new Thread(new ThreadStart(prWriteToLog));
			m_pWriteToLogThread.Start();
		}

		~LogFile()
		{
			shutdown();
		}

		public void shutdown()
		{
			m_bShutdown = true;
			m_pWriteToLogThread?.Abort();
			m_bShutdown = true;
			closeLog();
		}

		private void openLog()
		{
			if (m_sFilePathName == "")
				return;
			try
			{
				if (File.Exists(m_sFilePathName))
					m_pStreamWriter = File.AppendText(m_sFilePathName);
				else
					m_pStreamWriter = File.CreateText(m_sFilePathName);
			}
			catch (Exception)
			{
			}
		}

		private void prWriteToLog()
		{
			try
			{
				// On each start the file opened by the constructor is closed, archived and
				// reopened, so a run begins writing into a fresh file.
				closeLog();
				clearLogFiles(m_sFilePath, m_sFileName, m_iLogFileCount);
				openLog();
			}
			catch (Exception)
			{
				openLog();
			}
			while (!m_bShutdown)
			{
				try
				{
					Thread.Sleep(5);
					checkLogRotate();
					m_pQueueMutex.WaitOne();
					try
					{
						if (m_lQueue.Count > 0)
						{
							while (m_lQueue.Count > 0)
							{
								string sLine = m_lQueue[0];
								m_lQueue.RemoveAt(0);
								m_pStreamWriter.WriteLine(sLine);
							}
							m_pStreamWriter.Flush();
						}
					}
					finally
					{
						m_pQueueMutex.ReleaseMutex();
					}
					if (m_bShutdown)
						break;
				}
				catch (ThreadAbortException)
				{
					Thread.ResetAbort();
					break;
				}
				catch (Exception)
				{
				}
			}
		}

		public void addToLog(string msg)
		{
			try
			{
				// Each queued entry has the form "date time - msg", with the timestamp taken
				// before the mutex is acquired.
				string sTime = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString();
				m_pQueueMutex.WaitOne();
				m_lQueue.Add(sTime + " - " + msg);
				m_pQueueMutex.ReleaseMutex();
			}
			catch (Exception)
			{
				m_pQueueMutex.ReleaseMutex();
			}
		}

		public void checkLogRotate()
		{
			// The limit is in bytes: the default of 100 MB gives 100 * 1024 * 1024 = 104857600.
			if (File.Exists(m_sFilePathName) && new FileInfo(m_sFilePathName).Length > m_iLogFileSizeMB * 1024 * 1024)
			{
				closeLog();
				try
				{
					clearLogFiles(m_sFilePath, m_sFileName, m_iLogFileCount);
				}
				finally
				{
					openLog();
				}
			}
		}

		public void closeLog()
		{
			m_pStreamWriter?.Close();
		}

		public bool clearLogFiles(string sLogPath, string sLogFile, int iLogFileCount)
		{
			if (sLogPath.Substring(sLogPath.Length - 1, 1) != "/")
				sLogPath += "/";

			string sBaseName = "";
			if (sLogFile.Length > 4)
				sBaseName = sLogFile.Substring(0, sLogFile.Length - 4);
			else
				return false;

			DateTime now = DateTime.Now;
			// The stamp is a four-digit year followed by date and time digits, so sorting the
			// names orders the archives from oldest to newest.
			string sStamp = now.ToString("20yyMMddHHmmss") + ".log";
			string sPattern = sBaseName + ".??????????????.log";
			string[] aFiles = Directory.GetFiles(sLogPath, sPattern);
			Array.Sort<string>(aFiles);
			// Keeps at most iLogFileCount - 1 old archives before adding the new one. With a count
			// of 10 and 12 archives, indices 0 to 2 (the oldest by name) are deleted, which leaves
			// 9 plus the new one.
			if (iLogFileCount - 1 < aFiles.Length)
			{
				for (int i = 0; i <= aFiles.Length - iLogFileCount; i++)
				{
					File.Delete(aFiles[i]);
				}
			}
			if (iLogFileCount > 0)
			{
				File.Move(sLogPath + sLogFile, sLogPath + sBaseName + "." + sStamp);
			}
			File.Delete(sLogPath + sLogFile);
			return true;
		}
	}
}
