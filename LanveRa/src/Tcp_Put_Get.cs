/*
 * Moves a job description (WorkData) between two machines over TCP using length-prefixed blocks,
 * and also sends short one-shot text notices. The sender turns WorkData into an ordered list of
 * byte blocks and then listens in PutArray. There it writes the block count, then each block's
 * 4-byte length and bytes, and waits for the receiver to echo that length before sending the next
 * block. The receiver, tcp_GetJob, connects, reads and echoes each block, sends its own host name
 * as the last message, and rebuilds WorkData by reading the blocks in the order they were written.
 * All six public methods lock the instance, so calls on one object run one at a time.
 */
using System;
using System.Collections;
using System.Management;
using System.Windows.Forms;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.Drawing.Text;
using System.Data;
using System.IO;

namespace LanveRa
{
	public class Tcp_Put_Get
	{
		/// <summary>
		/// Returns the first address that is not IPv6 link-local, in the order DNS listed them, so
		/// an IPv4 or global IPv6 address can be picked. Returns null when the array is empty or
		/// every entry is link-local.
		/// </summary>
		private IPAddress GetIPfromList(IPAddress[] ar)
		{
			IPAddress ipAddr=null;
			if(ar.Length==0) return null;
			for(int i=0; i<ar.Length; i++)
				if(!ar[i].IsIPv6LinkLocal)
				{
					ipAddr = ar[i];
					break;
				}
			return ipAddr;
		}

 
		/// <summary>
		/// Serializes wData once, then calls PutArray every second until a receiver takes all
		/// blocks; host gets the name the receiver sends back. PutArray takes this same lock, and
		/// Monitor locks are reentrant, so the nested lock does not block. Returns false when
		/// serialization throws.
		/// </summary>
		public bool tcp_SendJob(int Port, WorkData wData, ref string host)
		{
			lock(this)
			{
				try
				{
					ArrayList ar = WorkDataToByte(wData);
					// There is no retry limit; the loop ends only when one transfer completes.
					while(!PutArray(Port, ar, ref host))
					{
						Thread.Sleep(1000);
					}
					return true;
				}
				catch(Exception ee)
				{
					string errmess = String.Format("Tcp_Put_Get::tcp_SendJob: {0}", ee);
					cgs.LogSave(errmess);
					return false;
				}
			}
		}

		/// <summary>
		/// Client side of the block transfer. It connects to host on Port, reads the block count,
		/// then reads each block and writes its 4 length bytes back as the acknowledgement PutArray
		/// waits for. Returns false on a refused connection, a short block, no blocks or any
		/// exception, and true only if decoding produced a jobs list.
		/// </summary>
		public bool tcp_GetJob(string host, int Port, ref WorkData wData)
		{
			lock(this)
		{
				ArrayList ar = new ArrayList();
				TcpClient tcpClient;
				tcpClient = new TcpClient();
			// Timeouts are in milliseconds, so 10000 allows 10 seconds for each blocking read or
			// write.
			tcpClient.ReceiveTimeout = 10000;
			tcpClient.SendTimeout = 10000;
				
				try
				{
					IPAddress ip = GetIPfromList(Dns.GetHostEntry(host).AddressList); 
					try	
					{
						tcpClient.Connect(ip,Port);
					}
					catch(SocketException)
					{
						return false;
					}
					byte[] readLen_Buff = new byte[4];
					int read_Len = 0;
					byte[] readBuff = null;
					TcpDataStru stru = new TcpDataStru();
					ar.Clear();
					if(!tcpClient.Connected) return false;

					NetworkStream netStr = tcpClient.GetStream();
					int cur = 0;
					if(!netStr.CanRead) return false;
					// The first 4 bytes carry the block count in BitConverter byte order, as
					// PutArray writes it.
					netStr.Read(readLen_Buff, 0, readLen_Buff.Length); // колво блоков
					int count = BitConverter.ToInt32(readLen_Buff,0);
					
					int i=0;
					while(i<count)
					{
						// Socket.Poll takes microseconds, so 10000 * 1000 = 10,000,000 µs waits up
						// to 10 seconds; its result is ignored, and the Read below still blocks
						// under ReceiveTimeout.
						tcpClient.Client.Poll(tcpClient.ReceiveTimeout * 1000, SelectMode.SelectRead); // data, a closed connection or the timeout
						if((read_Len = netStr.Read(readLen_Buff, 0,  readLen_Buff.Length))==0) break;
						cur = BitConverter.ToInt32(readLen_Buff, 0);
						// A zero or negative length ends the loop early; the blocks read so far
						// are still decoded afterwards.
						if(cur<=0) break;
						tcpClient.Client.Poll(tcpClient.ReceiveTimeout * 1000, SelectMode.SelectRead); // data, a closed connection or the timeout
						readBuff = ReadBlock(netStr, cur);
						int _len = readBuff.Length;

						// ReadBlock stops when the stream ends, so a shorter result means the
						// sender stopped partway through a block.
						if(cur != _len) {cgs.LogSave("Tcp_Lister::Start3 error send"); netStr.Close(); tcpClient.Close(); return false;}
						stru.len = cur;
						stru.d = readBuff;
						ar.Add(stru);
						// PutArray compares this echo with the length it sent before it writes the
						// next block.
						netStr.Write(readLen_Buff, 0, readLen_Buff.Length);
						i++;
					}
					// The host name is the final message; PutArray reads up to 100 bytes of it
					// into its host argument.
					string myHost = Dns.GetHostName();
					byte[] bytes = Encoding.UTF8.GetBytes(myHost);
					netStr.Write(bytes,0,bytes.Length);
					while(netStr.DataAvailable)Thread.Sleep(20);
					netStr.Close();
					tcpClient.Close();
					if(ar.Count!=0)
					{
						wData = ByteToWorkData(ar);
						ar.Clear();
						return wData.jobs != null;
					}
					return false;
				}
				catch(Exception ee)
				{
					// A thread abort returns false without logging.
					if(ee.GetType().Name == "ThreadAbortException") {return false;}
					string mess = ee.ToString();
					cgs.LogSave(mess);
					return false;
				}
				finally
				{
					// Closing here also covers the early returns inside the try.
					tcpClient.Close();
				}
			}
		}

		/// <summary>
		/// Reads size bytes in chunks of at most 4096, because one Read can return fewer bytes than
		/// asked. For size 10000 it asks for 4096, 4096, then 1808. It stops when Read returns 0,
		/// so the result can be shorter than size, and the caller compares the lengths.
		/// </summary>
		private byte[] ReadBlock(NetworkStream netStr, int size)
		{
			MemoryStream block = new MemoryStream();
			byte[] chunk = new byte[4096];
			int left = size;
			while(left > 0)
			{
				int n = netStr.Read(chunk, 0, Math.Min(chunk.Length, left));
				if(n <= 0) break;
				block.Write(chunk, 0, n);
				left -= n;
			}
			return block.ToArray();
		}

		/// <summary>
		/// Listener paired with tcp_PutReady. It binds to this machine's first non-link-local
		/// address on Port, accepts one connection and stores up to 1250 bytes of UTF-8 text in
		/// from_Host. It stops the listener before returning, so each call serves a single
		/// connection; an empty read returns false.
		/// </summary>
		public bool tcp_GetReady(int Port, ref string from_Host)
		{
			lock(this)
			{
				TcpListener netTcp = null;
				TcpClient tcpClient = null;
				try
				{
					IPAddress ip = GetIPfromList(Dns.GetHostEntry(Dns.GetHostName()).AddressList);
					netTcp = new TcpListener(ip, Port);
					netTcp.Start();
					while(!netTcp.Pending()) Thread.Sleep(10);
					tcpClient = netTcp.AcceptTcpClient();
					NetworkStream netStr = tcpClient.GetStream();
					int readLen = 1250;
					byte[] readBuff= new byte[readLen];
					int len = netStr.Read(readBuff, 0, readLen);
					if(len == 0) 
					{
						netStr.Close();
						tcpClient.Close();
						netTcp.Stop();
						return false;
					}
					from_Host = Encoding.UTF8.GetString(readBuff, 0, len);
					netStr.Close();
					tcpClient.Close();
					netTcp.Stop();
					String message = "tcp_GetReady:: "+from_Host;
					cgs.LogSave(message);
					return true;
				}
				catch(Exception ee)
				{
					string s = "tcp_GetReady:: "+ee.ToString();
					cgs.LogSave(s);
					if(tcpClient != null) tcpClient.Close();
					if(netTcp != null) netTcp.Stop();
					return false;
				}
			}
		}

		/// <summary>
		/// Connects to host on Port and sends one UTF-8 string, this machine's name and id joined
		/// by a space (for example "node1 42"), which tcp_GetReady reads as text. Returns false if
		/// the connection fails or anything throws.
		/// </summary>
		public bool tcp_PutReady(string host, int Port, long id)
		{
			lock(this)
			{
				TcpClient tcpClient = new TcpClient();
				try
				{
	tcpClient.ReceiveTimeout = 10000;
	tcpClient.SendTimeout = 10000;
					IPAddress ip = GetIPfromList(Dns.GetHostEntry(host).AddressList);
					tcpClient.Connect(ip,Port);
					if(tcpClient.Connected)
					{
						String myHost = Dns.GetHostName();
						NetworkStream netStr = tcpClient.GetStream();
						if(netStr.CanWrite)
						{
							String message = myHost+" "+id.ToString();
							byte[] bytes = Encoding.UTF8.GetBytes(message);
							netStr.Write(bytes,0,bytes.Length);
						}
						while(netStr.DataAvailable) Thread.Sleep(20);
						netStr.Close();
						tcpClient.Close();
						return true;
					}
					return false;
				}
				catch(Exception)
				{
					tcpClient.Close();
					return false;
				}
			}
		}

		/// <summary>
		/// Log sink for the error paths and for the received ready message.
		/// </summary>
		public MyConfid cgs = new MyConfid();
		public String Rem_Host = "";
		public String sender = "";

		/// <summary>
		/// Flattens WorkData into the block order ByteToWorkData expects: UpdatePath, ID, RetData
		/// and job count, then each job's name, library name, parameter count and name/value pairs,
		/// and finally the data count. Numbers and the bool are sent as their ToString text. For
		/// example, one job with two parameters gives 4 + 3 + 4 + 1 = 12 blocks.
		/// </summary>
		private ArrayList WorkDataToByte(WorkData dat)
		{
			ArrayList ar = new ArrayList();
			// TcpDataStru is a struct, so ArrayList.Add boxes a copy and reusing this variable
			// does not change blocks already added.
			TcpDataStru stru;
			byte[] buff_ = Encoding.UTF8.GetBytes(dat.UpdatePath);
			int _len = buff_.Length;
			stru.d = buff_; // UpdatePath
			// discr only labels the block; PutArray sends just len and d.
			stru.discr = "UpdatePath";
			stru.len = _len;
			ar.Add(stru);

			stru.d = Encoding.UTF8.GetBytes(dat.ID.ToString());
			stru.discr = "ID";
			stru.len = stru.d.Length;
			ar.Add(stru);

			stru.d = Encoding.UTF8.GetBytes(dat.RetData.ToString());
			stru.discr = "RetData";
			stru.len = stru.d.Length;
			ar.Add(stru);

			stru.d = Encoding.UTF8.GetBytes(dat.jobs.Count.ToString());
			stru.len = stru.d.Length;
			stru.discr = "JobsCount";
			ar.Add(stru);
			
			for(int i=0; i<dat.jobs.Count; i++) // jobs
			{
				JobStru job = (JobStru)dat.jobs[i];
				stru.d = Encoding.UTF8.GetBytes(job.Name); // Jobname
				stru.len = stru.d.Length;
				stru.discr = "JobName";
				ar.Add(stru);

				stru.d = Encoding.UTF8.GetBytes(job.LibName); // LibName
				stru.len = stru.d.Length;
				stru.discr = "LibName";
				ar.Add(stru);

				stru.d = Encoding.UTF8.GetBytes(job.par.Count.ToString());
				stru.len = stru.d.Length;
				stru.discr = "ParamCount";
				ar.Add(stru);

				int Count = job.par.Count;
				for(int j=0; j<Count; j++)
				{
					FormParam2 par = (FormParam2)job.par[j];

					stru.d = Encoding.UTF8.GetBytes(par.ParamName);
					stru.len = stru.d.Length;
					stru.discr = "Paramname";
					ar.Add(stru);

					stru.d = Encoding.UTF8.GetBytes(par.ParamValue);
					stru.len = stru.d.Length;
					stru.discr = "ParamValue";
					ar.Add(stru);
				}
			}

			// ByteToWorkData stops after the last job, so this count block is sent but never
			// decoded.
			stru.d = Encoding.UTF8.GetBytes(dat.data.Count.ToString());
			stru.len = stru.d.Length;
			stru.discr = "TrasCount";
			ar.Add(stru);

			if(dat.data.Count > 0)
			{
				object datas = dat.data[0];
				Type t = datas.GetType();
			}
			
			return ar;
		}

		/// <summary>
		/// Server side of the block transfer. It waits for one connection and writes the block
		/// count, then each block's length and bytes, and reads the receiver's 4-byte echo; a
		/// mismatch returns false. It then reads up to 100 bytes of the receiver's host name into
		/// hostt. It still returns true if the accepted client is not connected or the stream
		/// cannot be written.
		/// </summary>
		public bool PutArray(int Port, ArrayList arData, ref string hostt)
		{
			lock(this)
			{
				TcpListener netTcp = null;
				TcpClient tcpClient = null;
				try
				{
					IPAddress ip = GetIPfromList(Dns.GetHostEntry(Dns.GetHostName()).AddressList);
					netTcp = new TcpListener(ip, Port);
					netTcp.Start();
					while(!netTcp.Pending()) Thread.Sleep(1000);
					tcpClient = netTcp.AcceptTcpClient();

tcpClient.ReceiveTimeout = 10000;
tcpClient.SendTimeout = 10000;

					byte[] readBuff = new byte[4];
					if(tcpClient.Connected)
					{
						NetworkStream netStr = tcpClient.GetStream();
						if(netStr.CanWrite)
						{
							int Count = arData.Count;
							byte[] _len = BitConverter.GetBytes(Count);
							netStr.Write(_len,0,_len.Length);
							

							for(int i=0; i<arData.Count; i++)
							{
								int cur = ((TcpDataStru)arData[i]).len;
								byte[] _len_ = BitConverter.GetBytes(cur);
								netStr.Write(_len_,0,_len_.Length);

								byte[] buff = ((TcpDataStru)arData[i]).d;
								netStr.Write(buff,0,buff.Length);

								netStr.Read(readBuff, 0, readBuff.Length);
								int cur_ = BitConverter.ToInt32(readBuff,0);
								if(cur_!=cur) {cgs.LogSave("Tcp_Put::PutData error send"); netStr.Close(); tcpClient.Close(); return false;}
							}
						}
						hostt = "";
						byte[] dr = new byte[100];
						// Same 10-second wait as in tcp_GetJob; if the receiver has closed, Read
						// returns 0 and hostt stays empty.
						tcpClient.Client.Poll(tcpClient.ReceiveTimeout * 1000, SelectMode.SelectRead);
						int ln = netStr.Read(dr, 0, dr.Length);
						hostt = Encoding.UTF8.GetString(dr,0,ln);
						while(netStr.DataAvailable)Thread.Sleep(20);

						netStr.Close();
					}
					tcpClient.Close();
					netTcp.Stop();
				return true;
				}
				catch(Exception ee)
				{
					cgs.LogSave(String.Format("Tcp_Put_Get::PutArray: {0}", ee));
					if(tcpClient != null) tcpClient.Close();
					if(netTcp != null) netTcp.Stop();
					return false;
				}
			}
		}

		/// <summary>
		/// Reads blocks by position in the order WorkDataToByte wrote them, so the two must change
		/// together. ID, RetData and the counts are written as UTF-8 but decoded as ASCII, which
		/// gives the same text for digits and "True"/"False". Missing blocks or text that will not
		/// parse throw; the error is logged and a newly constructed WorkData is returned.
		/// </summary>
		private WorkData ByteToWorkData(ArrayList ar)
		{
			WorkData temp = new WorkData();
			try
			{
				int curr = 0; TcpDataStru tdata;
				tdata = (TcpDataStru)ar[curr]; // UpdatePath
				temp.UpdatePath = Encoding.UTF8.GetString(tdata.d, 0, tdata.len);
				curr++;
				tdata = (TcpDataStru)ar[curr]; // ID
				temp.ID = Convert.ToInt64(Encoding.ASCII.GetString(tdata.d, 0, tdata.len));
				curr++;
				tdata = (TcpDataStru)ar[curr]; // RetData
				temp.RetData = Convert.ToBoolean(Encoding.ASCII.GetString(tdata.d, 0, tdata.len));
				curr++;

				tdata = (TcpDataStru)ar[curr]; // Count of jobs
				int count = Convert.ToInt32(Encoding.ASCII.GetString(tdata.d, 0, tdata.len));
				curr++;
				temp.jobs = new ArrayList();
				for(int j = 0; j < count; j++) // цикл   jobs
				{
					tdata = (TcpDataStru)ar[curr]; // jod name
					JobStru job = new JobStru();
					job.Name = Encoding.UTF8.GetString(tdata.d, 0, tdata.len);
					curr++;

					tdata = (TcpDataStru)ar[curr]; // lib name
					job.LibName = Encoding.UTF8.GetString(tdata.d, 0, tdata.len);
					curr++;

					tdata = (TcpDataStru)ar[curr]; // параметров
					int Count = Convert.ToInt32(Encoding.ASCII.GetString(tdata.d, 0, tdata.len));
					curr++;
					job.par = new ArrayList();
					for(int i=0; i<Count; i++) // цикл   
					{
						FormParam2 par = new FormParam2();
						tdata = (TcpDataStru)ar[curr]; // param name
						// ModuleName is not sent; each parameter gets the name of its job here.
						par.ModuleName = job.Name;
						par.ParamName = Encoding.UTF8.GetString(tdata.d, 0, tdata.len);
						curr++;

						tdata = (TcpDataStru)ar[curr]; // param value
						par.ParamValue = Encoding.UTF8.GetString(tdata.d, 0, tdata.len);
						job.par.Add(par);
						curr++;
					}

					temp.jobs.Add(job);
				}
				return temp;
			}
			catch(Exception ee)
			{
				string err = String.Format("Tcp_Lister::ByteToWorkData: {0}", ee);
				cgs.LogSave(err);
				return new WorkData();
			}
		}

		/// <summary>
		/// Same one-shot send as tcp_PutReady, to PortInit, with the text "host PortWork Num
		/// Proc_Num", for example "node1 5001 3 2".
		/// </summary>
		public bool tcp_PutPort(string host, int PortInit, int PortWork, int Num, int Proc_Num)
		{
			lock(this)
			{
				TcpClient tcpClient = new TcpClient();
				try
				{
	tcpClient.ReceiveTimeout = 10000;
	tcpClient.SendTimeout = 10000;
					IPAddress ip = GetIPfromList(Dns.GetHostEntry(host).AddressList);
					tcpClient.Connect(ip,PortInit);
					if(tcpClient.Connected)
					{
						String myHost = Dns.GetHostName();
						NetworkStream netStr = tcpClient.GetStream();
						if(netStr.CanWrite)
						{
							String message = String.Format("{0} {1} {2} {3}", myHost, PortWork, Num, Proc_Num);
							byte[] bytes = Encoding.UTF8.GetBytes(message);
							netStr.Write(bytes,0,bytes.Length);
						}
						while(netStr.DataAvailable) Thread.Sleep(20);
						netStr.Close();
						tcpClient.Close();
						return true;
					}
					return false;
				}
				catch(Exception)
				{
					tcpClient.Close();
					return false;
				}
			}
		}

	}

}
