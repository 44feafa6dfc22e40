using RenbeNex.Contracts;

namespace SelmeNex.Domain.Interfaces
{
    partial class KeyboardLayout : IValidServiceMessage, IServiceMessage
    {
        /// <summary>
        /// The parameter order differs from the assignment order: the language names come before
        /// cultureCode, and positional callers must follow the parameter list.
        /// </summary>
        public KeyboardLayout(string id, string code, string englishName, string localizedName, string languageCode2, string languageCode3, string languageEnglishName, string languageLocalizedName, string languageNativeName, string cultureCode, string cultureEnglishName, string cultureLocalizedName, string cultureNativeName)
        {
            Id = id;
            Code = code;
            EnglishName = englishName;
            LocalizedName = localizedName;
            LanguageCode2 = languageCode2;
            LanguageCode3 = languageCode3;
            CultureCode = cultureCode;
            CultureEnglishName = cultureEnglishName;
            CultureLocalizedName = cultureLocalizedName;
            CultureNativeName = cultureNativeName;
            LanguageEnglishName = languageEnglishName;
            LanguageLocalizedName = languageLocalizedName;
            LanguageNativeName = languageNativeName;
        }

        public string Id { get; }
        public string Code { get; }
        public string EnglishName { get; }
        public string LocalizedName { get; }
        public string LanguageCode2 { get; }
        public string LanguageCode3 { get; }
        public string LanguageEnglishName { get; }
        public string LanguageLocalizedName { get; }
        public string LanguageNativeName { get; }
        public string CultureCode { get; }
        public string CultureEnglishName { get; }
        public string CultureLocalizedName { get; }
        public string CultureNativeName { get; }
    }
}
