/*
 * Holds fixed web addresses as compile-time string constants in nested structs, reached as
 * StringConstants.Urls followed by the name.
 */
namespace Zalvomex.Shared.Constants
{
    public struct StringConstants
    {
        /// <summary>
        /// Both structs hold only constants, so their values are inlined into callers when
        /// compiled.
        /// </summary>
        public struct Urls
        {
            public const string HomePage = "http://www.company-home.example/";
            public const string SubscriptionManagement = "http://www.company-home.example/Newsletter";
            public const string Promotion = "http://www.company-pro.example/#promotionoffer";
            public const string Register = "http://www.company-pro.example/#sign-up";
            public const string Erfolgsgeschichten = "https://www.stories-de.example/";
            public const string SuccesStories = "https://www.stories-en.example/";
            public const string HomePageEn = "https://www.company-home.example/en";
        }
    }
}
