/*
 * Keeps one SQLite connection to a tick database, used for symbol status, tick range reads and
 * loading downloads. The constructor opens the file with DateTime stored as ticks and creates the
 * Tick table before any query runs. LoadTicks passes that connection to DukasCopyDownloader, which
 * writes the rows the read methods return.
 */
using System;
using System.Collections.Generic;
using SQLite;
using AlraDex.MT4.Common.Models;

namespace AlraDex.MT4.Common
{
	public class Controller
	{

		private readonly SQLiteConnection _con;

		public Controller()
		{
			_con = new SQLiteConnection(@"c:\temp\TickDataDownloader.sqlite",storeDateTimeAsTicks:true);
			ConfigureSqLite();
		}

		public GetSymbolStatusResponse GetSymbolStatus(string symbolName)
		{
			var firstTick = _con.FindWithQuery<Tick>("SELECT TimeStamp FROM Tick WHERE Symbol = ? ORDER BY TimeStamp ASC LIMIT 1", symbolName);
			var lastTick = _con.FindWithQuery<Tick>("SELECT TimeStamp FROM Tick WHERE Symbol = ? ORDER BY TimeStamp DESC LIMIT 1", symbolName);

			// No rows for the symbol leaves both dates at DateTime's default value.
			if (firstTick == null)
				return new GetSymbolStatusResponse();

			var response = new GetSymbolStatusResponse {FirstDateTime = firstTick.TimeStamp, LastDateTime = lastTick.TimeStamp};

			return response;
		}

		public int LoadTicks(string symbolName, int fromYear, int fromMonth, int fromDay, int toYear, int toMonth,int toDay)
		{
			
			var downloader = new DukasCopyDownloader(_con);
			downloader.CreateJobs(symbolName, new DateTime(fromYear, fromMonth, fromDay), new DateTime(toYear, toMonth, toDay));
			downloader.ProcessJobs();
			
			return 0;
		}

		public List<Tick> GetTicks(string symbolName, DateTime fromDateTime, DateTime toDateTime)
		{

			// Bounds go in as Ticks to match the stored values; the upper one is toDateTime plus a
			// day and inclusive, so to = 13 March 00:00 reads through 14 March 00:00.
			var ticks = _con.Query<Models.Tick>("SELECT * FROM Tick WHERE Symbol = ? AND TimeStamp >= ? AND TimeStamp <= ? ORDER BY TimeStamp ASC", symbolName,fromDateTime.Ticks, toDateTime.AddDays(1).Ticks);

			return ticks;
		}

		public List<Tick> GetBars(string symbolName, DateTime fromDateTime, DateTime toDateTime)
		{
			// Same range as GetTicks but with no ORDER BY, so row order is not specified.
			var ticks = _con.Query<Models.Tick>("SELECT * FROM Tick WHERE Symbol = ? AND TimeStamp >= ? AND TimeStamp <= ? ", symbolName, fromDateTime.Ticks, toDateTime.AddDays(1).Ticks);

			return ticks;
		}

		private void ConfigureSqLite()
		{
			_con.CreateTable<Models.Tick>();
		}

		public class GetSymbolStatusResponse
		{
			public DateTime FirstDateTime { get; set; }
			public DateTime LastDateTime { get; set; }
		}
	}
}
