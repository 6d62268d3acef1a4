/*
 * Maps ISO currency codes to the currency symbol of a region using them, built once from every
 * specific culture on the machine.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

//Maps currency codes to currency symbols so USD -> US$
namespace AlraDex.MT4.Common
{
	public static class CurrencyCodeMapper
	{
		private static readonly Dictionary<string,string> SymbolsByCode;

		public static string GetSymbol(string code)
		{
			return SymbolsByCode[code];
		}

		static CurrencyCodeMapper()
		{
			var map =
				CultureInfo.GetCultures(CultureTypes.SpecificCultures)
					.Select(x => new RegionInfo(x.Name));
		
			SymbolsByCode = new Dictionary<string, string>();

			// When several regions share a code, the first one enumerated supplies the symbol.
			foreach (var region in map)
				if (!SymbolsByCode.ContainsKey(region.ISOCurrencySymbol))
					SymbolsByCode.Add(region.ISOCurrencySymbol, region.CurrencySymbol);
		}
	}
}
