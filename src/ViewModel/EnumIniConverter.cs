/*
 * Translates option enums to and from the text stored in INI files. Each per-enum pair, a
 * Convert...ToString extension method and a ConvertStringTo... parser, maps fixed spellings, and
 * unknown text falls back to a fixed default member instead of failing. ToStringCustom and
 * ParseCustom work on any enum by its member names: they strip leading '_' and '*' and treat
 * members named NoLimit and BasedOnRegistry specially. For the per-enum pairs, writing a member
 * and reading its text back gives the same member.
 */
using System.Linq;

namespace SyviZa.ViewModel
{
    public static class EnumIniConverter
    {
        /// <summary>
        /// Member name that ToStringCustom and ParseCustom compare against, so any enum with a
        /// member of exactly this name gets the empty-text treatment.
        /// </summary>
        public const string NO_LIMIT_CC = "NoLimit";
        /// <summary>
        /// Empty text stands for NoLimit throughout. MaxSearchSize, MinImageSize and the generic
        /// parser read empty text back as NoLimit, and LimitPstFileSize reaches NoLimit through its
        /// default arm.
        /// </summary>
        public const string NO_LIMIT_STR_CC = "";
        /// <summary>
        /// Member name matched by the generic methods. Its display form is the spaced text below,
        /// which ParseCustom compares case-insensitively.
        /// </summary>
        public const string BASED_ON_REGISTRY_CC = "BasedOnRegistry";
        public const string BASED_ON_REGISTRY_STR_CC = "Based On Registry";
        /// <summary>
        /// Text written for LimitPstFileSize.BasedOnRegistry. The reader also accepts the
        /// all-lowercase spelling.
        /// </summary>
        public const string REGISTRY_STR_CC = "Registry";

        /// <summary>
        /// Writes the size as a number with a K or M suffix. NoLimit becomes empty text, and any
        /// value outside the listed members is written as "32M", which reads back as _32M.
        /// </summary>
        public static string ConvertMaxSearchSizeToString(this MaxSearchSize maxSearchSize)
        {
            return maxSearchSize switch
            {
                MaxSearchSize._64K => "64K",
                MaxSearchSize._1M => "1M",
                MaxSearchSize._10M => "10M",
                MaxSearchSize._32M => "32M",
                MaxSearchSize._64M => "64M",
                MaxSearchSize.NoLimit => NO_LIMIT_STR_CC,
                _ => "32M"
            };
        }

        /// <summary>
        /// Matching is exact and case-sensitive. The empty text written for NoLimit reads back as
        /// NoLimit. Any text not listed, including "32M" itself, falls through to _32M.
        /// </summary>
        public static MaxSearchSize ConvertStringToMaxSearchSize(string strMaxSearchSize)
        {
            // The two spaced spellings are only accepted when reading; the writer never produces
            // them.
            return strMaxSearchSize switch
            {
                "64K" => MaxSearchSize._64K,
                "1M" => MaxSearchSize._1M,
                "10M" => MaxSearchSize._10M,
                "64M" => MaxSearchSize._64M,
                NO_LIMIT_STR_CC or "No limit" or "No Limit" => MaxSearchSize.NoLimit,
                _ => MaxSearchSize._32M
            };
        }

        /// <summary>
        /// _0K is written as a bare "0", while the reader accepts both "0" and "0K". Unlisted
        /// values are written as "32K".
        /// </summary>
        public static string ConvertMinImageSizeToString(this MinImageSize minImageSize)
        {
            return minImageSize switch
            {
                MinImageSize._0K => "0",
                MinImageSize._2K => "2K",
                MinImageSize._4K => "4K",
                MinImageSize._8K => "8K",
                MinImageSize._32K => "32K",
                MinImageSize._64K => "64K",
                MinImageSize._128K => "128K",
                MinImageSize._256K => "256K",
                MinImageSize.NoLimit => NO_LIMIT_STR_CC,
                _ => "32K"
            };
        }

        /// <summary>
        /// The empty text written for NoLimit reads back as NoLimit. Both "No limit" spellings map
        /// to _0K here, not to NoLimit. Unknown text, including "32K", yields _32K.
        /// </summary>
        public static MinImageSize ConvertStringToMinImageSize(string strMinImageSize)
        {
            return strMinImageSize switch
            {
                "0" or "0K" => MinImageSize._0K,
                "2K" => MinImageSize._2K,
                "4K" => MinImageSize._4K,
                "8K" => MinImageSize._8K,
                "64K" => MinImageSize._64K,
                "128K" => MinImageSize._128K,
                "256K" => MinImageSize._256K,
                "No limit" or "No Limit" => MinImageSize._0K,
                NO_LIMIT_STR_CC => MinImageSize.NoLimit,
                _ => MinImageSize._32K
            };
        }

        /// <summary>
        /// Only PDF_A and PDF_X get their own text; every other value, Full included, is written as
        /// "Full".
        /// </summary>
        public static string ConvertPdfFileStandardToString(this PdfFileStandard pdfFileStandard)
        {
            return pdfFileStandard switch
            {
                PdfFileStandard.PDF_A => "PDF/A",
                PdfFileStandard.PDF_X => "PDF/X",
                _ => "Full"
            };
        }

        public static PdfFileStandard ConvertStringToPdfFileStandard(string strPdfFileStandard)
        {
            // Matching is exact and case-sensitive, so "pdf/a" or any unknown text reads as Full.
            return strPdfFileStandard switch
            {
                "PDF/A" => PdfFileStandard.PDF_A,
                "PDF/X" => PdfFileStandard.PDF_X,
                _ => PdfFileStandard.Full
            };
        }

        /// <summary>
        /// Builds display text from the member name. NoLimit gives empty text, BasedOnRegistry
        /// gives "Based On Registry", and any other name loses its leading '_' and '*' characters,
        /// so MaxSearchSize._64K gives "64K".
        /// </summary>
        public static string ToStringCustom<TEnum>(this TEnum value) where TEnum : System.Enum
        {
            if (value.ToString() == NO_LIMIT_CC)
            {
                return NO_LIMIT_STR_CC;
            }
            else if (value.ToString() == BASED_ON_REGISTRY_CC)
            {
                return BASED_ON_REGISTRY_STR_CC;
            }

            return value.ToString()!.TrimStart('_', '*');
        }

        /// <summary>
        /// Inverse of ToStringCustom. Null or empty text selects the member named NoLimit, and the
        /// spaced registry text selects BasedOnRegistry. Other text has its spaces removed and is
        /// matched case-insensitively against each member name with leading '_' and '*' trimmed.
        /// Enum.Parse throws ArgumentException when the enum has no member with the special name.
        /// </summary>
        public static TEnum ParseCustom<TEnum>(string? value) where TEnum : System.Enum
        {
            if (string.IsNullOrEmpty(value))
            {
                return (TEnum)System.Enum.Parse(typeof(TEnum), NO_LIMIT_CC);
            }
            else if (string.Equals(value, BASED_ON_REGISTRY_STR_CC, System.StringComparison.OrdinalIgnoreCase))
            {
                return (TEnum)System.Enum.Parse(typeof(TEnum), BASED_ON_REGISTRY_CC);
            }

            // Example: "1 M" becomes "1M", which matches _1M once its underscore is trimmed; "no
            // limit" becomes "nolimit" and matches NoLimit.
            value = value.Replace(" ", "");
            var matchingValue = System.Enum.GetNames(typeof(TEnum)).FirstOrDefault(ev => ev.TrimStart('_', '*').Equals(value, System.StringComparison.OrdinalIgnoreCase));

            // Text matching no member returns default(TEnum), the enum's zero value, without
            // throwing.
            if (matchingValue == null)
            {
                return default;
            }

            return (TEnum)System.Enum.Parse(typeof(TEnum), matchingValue);
        }

        /// <summary>
        /// Wraps ParseCustom and reports only thrown exceptions as failure, so unmatched text still
        /// returns true together with default(TEnum).
        /// </summary>
        public static (bool, TEnum) TryParseCustom<TEnum>(string? value) where TEnum : System.Enum
        {
            try
            {
                var parsedValue = ParseCustom<TEnum>(value);
                return (true, parsedValue);
            }
            catch
            {
                return (false, default);
            }
        }

        /// <summary>
        /// BasedOnRegistry is written as "Registry". NoLimit, like any unlisted value, is written
        /// as empty text.
        /// </summary>
        public static string ConvertLimitPstFileSizeToString(this LimitPstFileSize limitPstFileSize)
        {
            return limitPstFileSize switch
            {
                LimitPstFileSize._250M => "250M",
                LimitPstFileSize._500M => "500M",
                LimitPstFileSize._1G => "1G",
                LimitPstFileSize._2G => "2G",
                LimitPstFileSize._5G => "5G",
                LimitPstFileSize._10G => "10G",
                LimitPstFileSize._20G => "20G",
                LimitPstFileSize._50G => "50G",
                LimitPstFileSize._100G => "100G",
                LimitPstFileSize._250G => "250G",
                LimitPstFileSize._500G => "500G",
                LimitPstFileSize.BasedOnRegistry => REGISTRY_STR_CC,
                LimitPstFileSize.NoLimit => NO_LIMIT_STR_CC,
                _ => NO_LIMIT_STR_CC
            };
        }

        public static LimitPstFileSize ConvertStringToLimitPstFileSize(string strLimitPstFileSize)
        {
            // Empty or unknown text reads as NoLimit through the default arm.
            return strLimitPstFileSize switch
            {
                "250M" => LimitPstFileSize._250M,
                "500M" => LimitPstFileSize._500M,
                "1G" => LimitPstFileSize._1G,
                "2G" => LimitPstFileSize._2G,
                "5G" => LimitPstFileSize._5G,
                "10G" => LimitPstFileSize._10G,
                "20G" => LimitPstFileSize._20G,
                "50G" => LimitPstFileSize._50G,
                "100G" => LimitPstFileSize._100G,
                "250G" => LimitPstFileSize._250G,
                "500G" => LimitPstFileSize._500G,
                "registry" or REGISTRY_STR_CC => LimitPstFileSize.BasedOnRegistry,
                "No limit" or "No Limit" => LimitPstFileSize.NoLimit,
                _ => LimitPstFileSize.NoLimit,
            };
        }
    }
}
