/*
 * Declares an Updater class whose constructor does nothing and holds no state.
 */
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Windows.Forms;
using Newtonsoft.Json;
using SevenZip.Compression.LZMA;
using AlraDex.MT4.Common;

namespace AlraDex.MT4.Common
{
	public class Updater
	{

		public Updater()
		{
			
			
		}
	}
}
