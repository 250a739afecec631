using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CurrencyCodes
{
    /// <summary>
    /// The currencies by their ISO 4217 number, code and symbol.
    /// </summary>
    public class CurrencyCodes
    {
        /// <summary>
        /// The ISO 4217 codes and numbers of the currencies in use.
        /// </summary>
        private const string ISO4217 =
            "AED784 AFN971 ALL008 AMD051 ANG532 AOA973 ARS032 AUD036 AWG533 AZN944 BAM977 BBD052 BDT050 BGN975 BHD048 BIF108 " +
            "BMD060 BND096 BOB068 BRL986 BSD044 BTN064 BWP072 BYN933 BZD084 CAD124 CDF976 CHF756 CLP152 CNY156 COP170 CRC188 " +
            "CUP192 CVE132 CZK203 DJF262 DKK208 DOP214 DZD012 EGP818 ERN232 ETB230 EUR978 FJD242 FKP238 GBP826 GEL981 GHS936 " +
            "GIP292 GMD270 GNF324 GTQ320 GYD328 HKD344 HNL340 HTG332 HUF348 IDR360 ILS376 INR356 IQD368 IRR364 ISK352 JMD388 " +
            "JOD400 JPY392 KES404 KGS417 KHR116 KMF174 KPW408 KRW410 KWD414 KYD136 KZT398 LAK418 LBP422 LKR144 LRD430 LSL426 " +
            "LYD434 MAD504 MDL498 MGA969 MKD807 MMK104 MNT496 MOP446 MRU929 MUR480 MVR462 MWK454 MXN484 MYR458 MZN943 NAD516 " +
            "NGN566 NIO558 NOK578 NPR524 NZD554 OMR512 PAB590 PEN604 PGK598 PHP608 PKR586 PLN985 PYG600 QAR634 RON946 RSD941 " +
            "RUB643 RWF646 SAR682 SBD090 SCR690 SDG938 SEK752 SGD702 SHP654 SLE925 SOS706 SRD968 SSP728 STN930 SVC222 SYP760 " +
            "SZL748 THB764 TJS972 TMT934 TND788 TOP776 TRY949 TTD780 TWD901 TZS834 UAH980 UGX800 USD840 UYU858 UZS860 VES928 " +
            "VND704 VUV548 WST882 XAF950 XCD951 XOF952 XPF953 YER886 ZAR710 ZMW967 ZWL932";

        private static readonly Lazy<List<CurrencyCode>> mCodes = new Lazy<List<CurrencyCode>>(load);

        /// <summary>
        /// Every currency.
        /// </summary>
        public List<CurrencyCode> CurrCodes
        {
            get { return mCodes.Value; }
        }

        /// <summary>
        /// The symbol of the currency numbered pCurrencyNumber.
        /// </summary>
        public string GetSymbol(int pCurrencyNumber)
        {
            return GetCurrencyCode(pCurrencyNumber)?.Symbol ?? string.Empty;
        }
    

        /// <summary>
        /// The ISO 4217 code of the currency numbered pCurrencyNumber.
        /// </summary>
        public string GetCode(int pCurrencyNumber)
        {
            return GetCurrencyCode(pCurrencyNumber)?.Code ?? string.Empty;
        }

        /// <summary>
        /// The currency of the given ISO 4217 number.
        /// </summary>
        public CurrencyCode GetCurrencyCode(int pCurrencyNumber)
        {
            return mCodes.Value.FirstOrDefault(pCode => pCode.Number == pCurrencyNumber);
        }

        /// <summary>
        /// The currencies of ISO4217, each with the shortest symbol that a region using it writes
        /// (its code where no region's data is at hand).
        /// </summary>
        private static List<CurrencyCode> load()
        {
            Dictionary<string, string> symbols = new Dictionary<string, string>();
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures).OrderBy(pCulture => pCulture.Name))
            {
                RegionInfo region;
                try
                {
                    region = new RegionInfo(culture.Name);
                }
                catch (ArgumentException)
                {
                    continue;
                }
                string symbol;
                if (!symbols.TryGetValue(region.ISOCurrencySymbol, out symbol) || region.CurrencySymbol.Length < symbol.Length)
                {
                    symbols[region.ISOCurrencySymbol] = region.CurrencySymbol;
                }
            }

            List<CurrencyCode> codes = new List<CurrencyCode>();
            foreach (string item in ISO4217.Split(' '))
            {
                string code = item.Substring(0, 3), symbol;
                codes.Add(new CurrencyCode { Code = code, Number = int.Parse(item.Substring(3)), Symbol = symbols.TryGetValue(code, out symbol) ? symbol : code });
            }
            return codes;
        }
    }
}
