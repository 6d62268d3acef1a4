using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using SevenZip.Compression.LZMA;
using SQLite;
using AlraDex.MT4.Common.Models;

namespace AlraDex.MT4.Common
{
	//  Sample data url: http://www.dukascopy.com/datafeed/EURUSD/2014/03/13/17h_ticks.bi5

	//http://stackoverflow.com/questions/8996534/format-file-description-of-dukascopy-tick-data

	//http://www.dukascopy.com/free/candelabrum_data_feed/
	//http://www.dukascopy.com/datafeed/fileStructure.jsp
	internal class DukasCopyDownloader
	{
		private readonly SQLiteConnection _con;
		private List<DownloadJob> _jobs;

		public DukasCopyDownloader(SQLiteConnection con)
		{
			_con = con;
		}

		public void CreateJobs(string symbolName, DateTime fromDateTime, DateTime toDateTime)
		{
			_jobs = new List<DownloadJob>();

			// One job per hour; 1 Mar to 2 Mar gives 48 jobs.
			for (var clock = fromDateTime; clock < toDateTime.AddDays(1); clock = clock.AddHours(1))
			{
				_jobs.Add(new DownloadJob{SymbolName = symbolName, Datetime = clock});
			}
		}

		public void ProcessJobs()
		{
			var itemCount = _jobs.Count();

			// Each download writes only its own job's Ticks. All database writes happen after this
			// loop, on the calling thread, in job order.
			Parallel.ForEach(_jobs, job =>
			{
				// The month is formatted one lower, so March 2014 gives
				// ".../2014/02/13/17h_ticks.bi5".
				var url = "http://www.dukascopy.com/datafeed/" + job.SymbolName + "/" + job.Datetime.Year + "/" + (job.Datetime.Month - 1).ToString("00") + "/" + job.Datetime.Day.ToString("00") + "/" + job.Datetime.Hour.ToString("00") + "h_ticks.bi5";
				Debug.WriteLine("Remaining=" + itemCount + " Processing " + job + " " + url);
				job.Ticks = ProcessUrl(job.SymbolName, job.Datetime, url);
				Interlocked.Decrement(ref itemCount);
			});

			Debug.WriteLine("SQL will now bulk insert");

			var total = 0;

			foreach (var job in _jobs)
			{
				// Null means the download failed or returned nothing, so that hour adds no rows and
				// keeps the ticks stored before.
				if (job.Ticks != null)
				{
					// The hour's stored ticks go first, so a reload replaces them instead of adding a
					// second copy.
					var deleteRowCount = _con.Execute(@"DELETE FROM Tick WHERE Symbol = ? AND TimeStamp >= ? AND TimeStamp < ?", job.SymbolName, job.Datetime.Ticks, job.Datetime.AddHours(1).Ticks);
					Debug.WriteLine("DELETE=" + deleteRowCount);
					// The true flag runs each job's inserts in one transaction.
					var inserted = _con.InsertAll(job.Ticks, true);
					total += inserted;
					Debug.WriteLine("INSERTED=" + inserted);
				}
			}

			Debug.WriteLine("Total=" + total);
		}

		//Single bar has 60*60 entries, 3600 bars or 500k
		private List<Tick> ProcessUrl(string symbol, DateTime clock, string url)
		{
			var ticks = new List<Tick>();

			byte[] compressed;

			// Prices arrive as integers in steps of 0.00001, so 138512 becomes about 1.38512,
			// within float precision; a yen pair, quoted with three decimals, comes in steps of 0.001.
			var multiplier = symbol.EndsWith("JPY") ? 0.001f : 0.00001f; //Multiply all values by this

			try
			{
				using (var wc = new WebClient())
					compressed = wc.DownloadData(url);
			}

			catch (WebException)
			{
				Debug.WriteLine("Processing " + clock + " " + url);
				Debug.WriteLine("File not found");
				return null;
			}

			// An empty body yields no ticks for the hour.
			if (compressed.Length == 0)
			{
				return null; //Hopefully no data is due to weekend
			}

			var decompress = SevenZipHelper.Decompress(compressed);

			using (var reader = new BinaryReader(new MemoryStream(decompress)))
			{
				var index = 0;
				var fileLength = (int) reader.BaseStream.Length;

				// Each record is 20 bytes: three UINT32 values, then two FLOATs. Trailing bytes
				// that are fewer than 20 are ignored.
				while (index <= fileLength - 20)
				{
					var iTime = ReadBytesIntegerBigEndian(reader); //UINT32
					var iAsk = ReadBytesIntegerBigEndian(reader); //UINT32	
					var iBid = ReadBytesIntegerBigEndian(reader); //UINT32
					var iAskVolume = ReadBytesFloatBigEndian(reader); //FLOAT
					var iBidVolume = ReadBytesFloatBigEndian(reader); //FLOAT

					// The time field counts milliseconds from the start of this job's hour.
					var tickTimeStamp = clock.AddMilliseconds(iTime);

					// Convert.ToUInt64 rounds the summed volume to the nearest integer, with
					// halves going to even.
					var tick = new Tick
					{
						Symbol = symbol,
						Ask = iAsk*multiplier,
						Bid = iBid*multiplier,
						AskVolume = iAskVolume,
						BidVolume = iBidVolume,
						Volume = Convert.ToUInt64(iAskVolume + iBidVolume),
						TimeStamp = tickTimeStamp,
						MinuteTimeStamp = Utilities.MinuteDateTime(tickTimeStamp)
					};

					ticks.Add(tick);

					index += 20;
				}
			}

			return ticks;
		}

		/// <summary>
		/// BitConverter reads the host's byte order, so reversing the four bytes turns big-endian
		/// input into little-endian on x86.
		/// </summary>
		private float ReadBytesFloatBigEndian(BinaryReader reader)
		{
			var bytes = reader.ReadBytes(4);
			var tmp = bytes[0];
			bytes[0] = bytes[3];
			bytes[3] = tmp;
			tmp = bytes[1];
			bytes[1] = bytes[2];
			bytes[2] = tmp;
			return BitConverter.ToSingle(bytes, 0);
		}

		//Big endian to little endian or vice versa
		private uint ReadBytesIntegerBigEndian(BinaryReader reader)
		{
			// ReadUInt32 is little-endian, so the bytes are swapped; bytes 00 00 00 01 first read
			// as 0x01000000 and come out as 1.
			var bytes = reader.ReadUInt32();

			return ((bytes & 0x000000FF) << 24) + ((bytes & 0x0000FF00) << 8) +
			       ((bytes & 0x00FF0000) >> 8) + ((bytes & 0xFF000000) >> 24);
		}

		private class DownloadJob
		{
			public string SymbolName { get; set; }
			public DateTime Datetime { get; set; }
			public List<Tick> Ticks { get; set; }
		}
	}
}
