// Stand-in for Charon.Communications, the third-party serial port component the FT was built with
// (no registry serves it). Only the members the FT calls, over System.IO.Ports.SerialPort. Mono on
// Linux never raises SerialPort.DataReceived, so a reader thread fills a buffer and a second thread
// raises DataAvailable, one call at a time. LicenseKey is only stored.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace Charon.Communications
{
	public enum Parity { None, Odd, Even }

	public enum StopBits { None, One, Two }

	public enum FlowControl { None }

	public class SerialConnection
	{
		private const int ReadWait = 500;

		private SerialPort mPort;
		private readonly List<byte> mBuffer = new List<byte>();
		private readonly object mWriteLock = new object();
		private bool mRts;

		public string LicenseKey;
		public FlowControl FlowControl;

		/// <summary>
		/// Raised on a background thread after bytes arrive; never while a previous call runs.
		/// </summary>
		public event EventHandler DataAvailable;

		public bool IsOpen
		{
			get { SerialPort port = mPort; return port != null && port.IsOpen; }
		}

		/// <summary>
		/// Opens "COMn" (the file COMn in the working folder on Linux). Never throws: on failure
		/// IsOpen stays false.
		/// </summary>
		public void Open(string port, int baud, Parity parity, int dataBits, StopBits stopBits)
		{
			try
			{
				SerialPort sp = new SerialPort(port, baud, (System.IO.Ports.Parity)Enum.Parse(typeof(System.IO.Ports.Parity), parity.ToString()),
					dataBits, stopBits == StopBits.Two ? System.IO.Ports.StopBits.Two : System.IO.Ports.StopBits.One);
				sp.ReadTimeout = 100;
				sp.Open();
				lock (mBuffer) mBuffer.Clear();
				mPort = sp;
				AutoResetEvent arrived = new AutoResetEvent(false);
				new Thread(() => ReadLoop(sp, arrived)) { IsBackground = true }.Start();
				new Thread(() => RaiseLoop(sp, arrived)) { IsBackground = true }.Start();
			}
			catch
			{
			}
		}

		public void Close()
		{
			SerialPort port = mPort;
			mPort = null;
			try { if (port != null) port.Close(); } catch { }
		}

		public bool Rts
		{
			get { return mRts; }
			set { mRts = value; try { mPort.RtsEnable = value; } catch { } }
		}

		public int BytesAvailable()
		{
			lock (mBuffer) return mBuffer.Count;
		}

		/// <summary>
		/// The next byte without taking it, or -1 if none is buffered.
		/// </summary>
		public int PeekByte()
		{
			lock (mBuffer) return mBuffer.Count > 0 ? mBuffer[0] : -1;
		}

		public byte ReadByte()
		{
			byte[] b = new byte[1];
			if (Read(ref b, 0, 1) == 0) throw new TimeoutException();
			return b[0];
		}

		/// <summary>
		/// Waits up to half a second for count bytes; returns how many were read.
		/// </summary>
		public int Read(ref byte[] buffer, int offset, int count)
		{
			DateTime until = DateTime.Now.AddMilliseconds(ReadWait);
			lock (mBuffer)
			{
				while (mBuffer.Count < count && DateTime.Now < until)
					Monitor.Wait(mBuffer, 20);
				int n = Math.Min(count, mBuffer.Count);
				mBuffer.CopyTo(0, buffer, offset, n);
				mBuffer.RemoveRange(0, n);
				return n;
			}
		}

		/// <summary>
		/// Takes everything buffered now, as Latin-1 text.
		/// </summary>
		public string ReadToEnd()
		{
			lock (mBuffer)
			{
				string s = Encoding.GetEncoding(28591).GetString(mBuffer.ToArray());
				mBuffer.Clear();
				return s;
			}
		}

		/// <summary>
		/// Waits up to half a second for a line feed; returns the line without CR/LF, or all that
		/// is buffered if none came.
		/// </summary>
		public string ReadLine()
		{
			DateTime until = DateTime.Now.AddMilliseconds(ReadWait);
			lock (mBuffer)
			{
				while (mBuffer.IndexOf((byte)'\n') < 0 && DateTime.Now < until)
					Monitor.Wait(mBuffer, 20);
				int n = mBuffer.IndexOf((byte)'\n') + 1;
				if (n == 0) n = mBuffer.Count;
				string s = Encoding.GetEncoding(28591).GetString(mBuffer.ToArray(), 0, n);
				mBuffer.RemoveRange(0, n);
				return s.TrimEnd('\r', '\n');
			}
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			lock (mWriteLock)
			{
				mPort.Write(buffer, offset, count);
				// With RTS keying an RS-485 driver, stay until the bytes are out (10-11 bits each).
				if (mRts) Thread.Sleep(count * 11000 / mPort.BaudRate + 1);
			}
		}

		public void WriteLine(string text)
		{
			byte[] b = Encoding.GetEncoding(28591).GetBytes(text + "\r\n");
			Write(b, 0, b.Length);
		}

		/// <summary>
		/// Discards whatever is waiting to be read or sent.
		/// </summary>
		public void Flush(bool discard)
		{
			lock (mBuffer) mBuffer.Clear();
			try { mPort.DiscardInBuffer(); mPort.DiscardOutBuffer(); } catch { }
		}

		private void ReadLoop(SerialPort port, AutoResetEvent arrived)
		{
			byte[] chunk = new byte[256];
			while (port.IsOpen)
			{
				try
				{
					int n = port.Read(chunk, 0, chunk.Length);
					lock (mBuffer)
					{
						for (int i = 0; i < n; i++) mBuffer.Add(chunk[i]);
						Monitor.PulseAll(mBuffer);
					}
					arrived.Set();
				}
				catch (TimeoutException)
				{
				}
				catch
				{
					break;
				}
			}
		}

		private void RaiseLoop(SerialPort port, AutoResetEvent arrived)
		{
			while (port.IsOpen)
			{
				if (arrived.WaitOne(200) && DataAvailable != null)
				{
					try { DataAvailable(this, EventArgs.Empty); } catch { }
				}
			}
		}
	}
}
