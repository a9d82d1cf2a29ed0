using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PoliteMangadexDL
{
	public static class RTLog
	{
		public enum ELevel
		{
			NORMAL,
			OK,
			WARNING,
			ERROR,
			DEBUG
		}
	}

	/// <summary>
	/// Time-stamped log lines, kept in memory and shown in the main window's list box once one is
	/// set. Append may be called from any thread.
	/// </summary>
	public class Log
	{
		public static readonly Log log = new Log();

		private const int MaxLines = 5000;
		private readonly List<string> _lines = new List<string>();
		private ListBox? _lb;
		private string _timeFormat = "HH:mm:ss ";

		public void SetLb(ListBox lb, string timeFormat)
		{
			_timeFormat = timeFormat;
			_lb = lb;
			lock (_lines)
				_lb.Items.AddRange(_lines.ToArray());
		}

		/// <summary>
		/// The text is formatted only when args are given, so text holding braces (JSON, user
		/// names) can be logged as it is.
		/// </summary>
		public static void Append(RTLog.ELevel level, string format, params object[] args)
		{
			string text = args != null && args.Length > 0 ? string.Format(format, args) : format;
			log._append(level is RTLog.ELevel.NORMAL or RTLog.ELevel.OK ? text : $"{level}: {text}");
		}

		private void _append(string text)
		{
			string line = DateTime.Now.ToString(_timeFormat) + text;
			lock (_lines)
			{
				_lines.Add(line);
				if (_lines.Count > MaxLines)
					_lines.RemoveAt(0);
			}

			ListBox? lb = _lb;
			if (lb == null || lb.IsDisposed || Global.closing)
				return;
			MethodInvoker add = delegate
			{
				if (lb.Items.Count >= MaxLines)
					lb.Items.RemoveAt(0);
				lb.Items.Add(line);
				// Keeps the newest line in view at the bottom.
				lb.TopIndex = Math.Max(0, lb.Items.Count - Math.Max(1, lb.ClientSize.Height / Math.Max(1, lb.ItemHeight)));
			};
			if (lb.InvokeRequired)
				lb.BeginInvoke(add);
			else
				add();
		}

		public string CopyToClipboard(bool toClipboard)
		{
			string text;
			lock (_lines)
				text = string.Join("\r\n", _lines);
			if (toClipboard && text.Length > 0)
				Clipboard.SetText(text);
			return text;
		}
	}
}
