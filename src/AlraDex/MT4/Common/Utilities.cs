/*
 * Static helpers for time conversion, padded ASCII bytes, JSON file storage, the current Windows
 * account SID and reading a stream into bytes.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace AlraDex.MT4.Common
{
	public static class Utilities
	{
		public static DateTime MinuteDateTime(DateTime sourceDateTime)
		{
			// Drops the remainder below a whole minute, so 10:42:37.5 becomes 10:42:00, keeping
			// Kind.
			return new DateTime(sourceDateTime.Ticks - (sourceDateTime.Ticks%TimeSpan.TicksPerMinute), sourceDateTime.Kind);
		}

		public static DateTime UnixToDateTime(ulong unixtime)
		{
			var start = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			return start.AddSeconds(unixtime);
		}

		public static long DateTimeToUnix(DateTime datetime)
		{
			var start = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// Kind is not converted, so a local time is measured as if it were UTC; fractional
			// seconds are truncated.
			return (long)(datetime - start).TotalSeconds;
		}

		public static byte[] StringToByteArray(string str, int length)
		{
			// Shorter strings are padded with NUL to length; longer ones are not cut, and
			// non-ASCII characters become '?'.
			return Encoding.ASCII.GetBytes(str.PadRight(length, '\0'));
		}

		public static void SaveObjectToJsonFile<T>(T dataObject, string path)
		{
			var json = JsonConvert.SerializeObject(dataObject);
			File.WriteAllText(path, json);
		}

		public static T LoadJsonFileIntoObject<T>(string path)
		{

			// A missing file yields default(T), null for reference types.
			if(!File.Exists(path))
				return default(T);

			var json = File.ReadAllText(path);
			var dataObject = JsonConvert.DeserializeObject<T>(json);
			return dataObject;
		}

		public static string UserAccountSID
		{
		    get
		    {
                var account = System.Security.Principal.WindowsIdentity.GetCurrent();

                // Any exception reading the SID, such as a null User, returns "?".
                try
                {
                    return account.User.Value;
                }
                catch (Exception)
                {
                    return "?";
                }
            }
		}

		public static byte[] StreamToBytes(Stream input)
		{
			// Length only sizes the buffer; a non-seekable stream starts at zero capacity and
			// grows.
			var capacity = input.CanSeek ? (int) input.Length : 0;
			using (var output = new MemoryStream(capacity))
			{
				int readLength;
				var buffer = new byte[4096];
				do
				{
					readLength = input.Read(buffer, 0, buffer.Length);
					output.Write(buffer, 0, readLength);
				} while (readLength != 0);
				return output.ToArray();
			}
		}
	}
}
