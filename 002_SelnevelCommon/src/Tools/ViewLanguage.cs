/*
 * Holds the language codes the views use and checks a code against the supported set.
 * IsGlobalModel and IsGlobalModelTwoLetter accept the same eleven codes except for Chinese: the
 * first accepts only "zh-Hans" and the second only "zh". Comparison ignores case under the current
 * culture's rules, and a null argument throws on the Equals call.
 */
using System;
using System.Threading;

namespace Selnevel.Common.Tools
{
	public class ViewLanguage
	{
		public static readonly string JA = "ja";
		public static readonly string EN = "en";
		public static readonly string FR = "fr";
		public static readonly string IT = "it";
		public static readonly string DE = "de";
		public static readonly string ES = "es";
		public static readonly string ZH = "zh";
		public static readonly string ZH_HANS = "zh-Hans";
		public static readonly string TR = "tr";
		public static readonly string RU = "ru";
		public static readonly string TH = "th";
		public static readonly string ID = "id";

        /// <summary>
        /// For culture names such as "zh-Hans"; plain "zh" returns false here.
        /// </summary>
        public static bool IsGlobalModel(string language)
        {
            return 
                language.Equals(ViewLanguage.JA, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ViewLanguage.EN, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ViewLanguage.FR, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ViewLanguage.IT, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ViewLanguage.DE, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ViewLanguage.ES, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ViewLanguage.ZH_HANS, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ViewLanguage.TR, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ViewLanguage.RU, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ViewLanguage.TH, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ViewLanguage.ID, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// For two-letter codes: "ZH" returns true here, while "zh-Hans" returns false.
        /// </summary>
        public static bool IsGlobalModelTwoLetter(string language)
        {
            return
                language.Equals(ViewLanguage.JA, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ViewLanguage.EN, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ViewLanguage.FR, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ViewLanguage.IT, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ViewLanguage.DE, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ViewLanguage.ES, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ViewLanguage.ZH, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ViewLanguage.TR, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ViewLanguage.RU, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ViewLanguage.TH, StringComparison.CurrentCultureIgnoreCase) ||
                language.Equals(ViewLanguage.ID, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Only the two-letter language of the current thread's UI culture counts, so "en-US" and
        /// "en-GB" both give true and any other language gives false.
        /// </summary>
        public static bool IsEnglishVersion()
		{
            return Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower().Equals(EN, StringComparison.CurrentCultureIgnoreCase);
        }
	}
}
