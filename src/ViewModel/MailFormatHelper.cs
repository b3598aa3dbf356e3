/*
 * Answers, for a MailFormat value, which settings and behaviours apply: whether a location is
 * accepted or required, which path forms and file kinds are allowed, which options and filters are
 * offered, and which display name, console name and file-dialog filter to use. Almost every member
 * is a pure check on the enum; AcceptsExtendedDuplicatePatternForFiles also reads the live
 * keyboard state, and IsGoogleFormat may read an IMAP file from disk. Several checks take a source
 * flag, and some formats pass only while it is true. Each list is kept separately, so a new enum
 * member returns false from every positive list until added, but true from HasSizeInfo and
 * IsGoogleCompatibleTargetFormat, which list exclusions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace SyviZa.ViewModel
{
    /// <summary>
    /// Not declared static, but every member is static, so callers use MailFormatHelper.Method(...)
    /// without an instance.
    /// </summary>
    class MailFormatHelper
    {
        /// <summary>
        /// With source true (the default) every listed format passes, including IMAP and MAPI. With
        /// source false, MapiPst, OLM, OST and PST drop out; for example,
        /// AcceptsLocation(MailFormat.PST, false) is false while AcceptsLocation(MailFormat.PST) is
        /// true. Gmail, Microsoft365, AOL, Yahoo and None are never listed, so they always return
        /// false.
        /// </summary>
        public static bool AcceptsLocation(MailFormat mailFormat, bool source = true)
        {
            return mailFormat == MailFormat.CSV || mailFormat == MailFormat.CsvExcel
                || mailFormat == MailFormat.DBX
                || mailFormat == MailFormat.DiskImage
                || mailFormat == MailFormat.EML || mailFormat == MailFormat.EMLX
                || mailFormat == MailFormat.FreeForm
                || mailFormat == MailFormat.GoogleVault
                || mailFormat == MailFormat.HTML
                || mailFormat == MailFormat.IMAP
                || mailFormat == MailFormat.JSON
                || mailFormat == MailFormat.Maildir
                || mailFormat == MailFormat.MAPI
                || mailFormat == MailFormat.MapiMsg || (mailFormat == MailFormat.MapiPst && source)
                || mailFormat == MailFormat.Mbox
                || mailFormat == MailFormat.Mimecast
                || mailFormat == MailFormat.Msg || (mailFormat == MailFormat.OLM && source) || (mailFormat == MailFormat.OST && source) || mailFormat == MailFormat.OtherFormat
                || mailFormat == MailFormat.PDF || mailFormat == MailFormat.PlainText
                || mailFormat == MailFormat.Proofpoint || (mailFormat == MailFormat.PST && source)
                || mailFormat == MailFormat.SeaMonkey
                || mailFormat == MailFormat.Takeout || mailFormat == MailFormat.Thunderbird
                || mailFormat == MailFormat.TSV || mailFormat == MailFormat.TsvExcel
                || mailFormat == MailFormat.XML;
        }

        /// <summary>
        /// This is not the same as AcceptsLocation with source false: here MapiPst, OLM, OST and
        /// PST pass unconditionally, while IMAP and MAPI are absent. The set currently matches
        /// HasLocalLocation exactly, but the two are separate lists and must be edited together to
        /// stay equal.
        /// </summary>
        public static bool AcceptsLocalTargetLocation(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.CSV || mailFormat == MailFormat.CsvExcel
                || mailFormat == MailFormat.DBX
                || mailFormat == MailFormat.DiskImage
                || mailFormat == MailFormat.EML || mailFormat == MailFormat.EMLX
                || mailFormat == MailFormat.FreeForm
                || mailFormat == MailFormat.GoogleVault
                || mailFormat == MailFormat.HTML
                || mailFormat == MailFormat.JSON
                || mailFormat == MailFormat.Maildir
                || mailFormat == MailFormat.MapiMsg || mailFormat == MailFormat.MapiPst
                || mailFormat == MailFormat.Mbox
                || mailFormat == MailFormat.Mimecast
                || mailFormat == MailFormat.Msg || mailFormat == MailFormat.OLM || mailFormat == MailFormat.OST || mailFormat == MailFormat.OtherFormat
                || mailFormat == MailFormat.PDF || mailFormat == MailFormat.PlainText
                || mailFormat == MailFormat.Proofpoint || mailFormat == MailFormat.PST
                || mailFormat == MailFormat.SeaMonkey
                || mailFormat == MailFormat.Takeout || mailFormat == MailFormat.Thunderbird
                || mailFormat == MailFormat.TSV || mailFormat == MailFormat.TsvExcel
                || mailFormat == MailFormat.XML
                ;
        }

        /// <summary>
        /// Narrower than AcceptsLocation: IMAP and MAPI may take a location but never require one.
        /// With source false, DiskImage, MapiPst, OLM, OST, OtherFormat and PST are not required
        /// either. For example, DiskImage with source false is accepted by AcceptsLocation but not
        /// needed here, so a location is optional for it.
        /// </summary>
        public static bool NeedsLocation(MailFormat mailFormat, bool source = true)
        {
            return mailFormat == MailFormat.CSV || mailFormat == MailFormat.CsvExcel
                || mailFormat == MailFormat.DBX
                || (mailFormat == MailFormat.DiskImage && source)
                || mailFormat == MailFormat.EML || mailFormat == MailFormat.EMLX
                || mailFormat == MailFormat.FreeForm
                || mailFormat == MailFormat.GoogleVault
                || mailFormat == MailFormat.HTML
                || mailFormat == MailFormat.JSON
                || mailFormat == MailFormat.Maildir
                || mailFormat == MailFormat.MapiMsg || (mailFormat == MailFormat.MapiPst && source)
                || mailFormat == MailFormat.Mbox
                || mailFormat == MailFormat.Mimecast
                || mailFormat == MailFormat.Msg || (mailFormat == MailFormat.OLM && source) || (mailFormat == MailFormat.OST && source) || (mailFormat == MailFormat.OtherFormat && source)
                || mailFormat == MailFormat.PDF || mailFormat == MailFormat.PlainText
                || mailFormat == MailFormat.Proofpoint || (mailFormat == MailFormat.PST && source)
                || mailFormat == MailFormat.SeaMonkey
                || mailFormat == MailFormat.Takeout || mailFormat == MailFormat.Thunderbird
                || mailFormat == MailFormat.TSV || mailFormat == MailFormat.TsvExcel
                || mailFormat == MailFormat.XML
                ;
        }

        /// <summary>
        /// Only these two pass; AOL, Yahoo and IMAP, though online, return false.
        /// </summary>
        public static bool NeedsOAuthTokenFile(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.Gmail || mailFormat == MailFormat.Microsoft365;
        }

        /// <summary>
        /// Only plain IMAP passes, so a value that GetImapMailSubFormat has already remapped to
        /// AOL, Gmail or Yahoo no longer matches.
        /// </summary>
        public static bool NeedsImapFile(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.IMAP;
        }

        /// <summary>
        /// The nine formats that pass are CSV, CsvExcel, HTML, JSON, PlainText, PDF, TSV, TsvExcel
        /// and XML; every other value returns false.
        /// </summary>
        public static bool NeedsFieldsFileName(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.CSV || mailFormat == MailFormat.CsvExcel
                || mailFormat == MailFormat.HTML
                || mailFormat == MailFormat.JSON
                || mailFormat == MailFormat.PlainText
                || mailFormat == MailFormat.PDF
                || mailFormat == MailFormat.TSV || mailFormat == MailFormat.TsvExcel
                || mailFormat == MailFormat.XML
                ;
        }

        /// <summary>
        /// Only the MAPI member itself passes; MapiMsg and MapiPst do not, unlike in IsMapiFormat.
        /// </summary>
        public static bool HasMailStore(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.MAPI;
        }

        /// <summary>
        /// Defaults to "SyviZa" for every format without its own script. The listed online
        /// formats use their enum name, so renaming one of those enum members changes the script
        /// name.
        /// </summary>
        public static string FormatDateRangeScript(MailFormat mailFormat)
        {
            string script = "SyviZa";

            switch(mailFormat)
            {
                case MailFormat.AOL:
                case MailFormat.Gmail:
                case MailFormat.IMAP:
                case MailFormat.Microsoft365:
                // For example, Microsoft365 yields "Microsoft365", while Msg has no case here and
                // keeps the initial value.
                case MailFormat.Yahoo: script = mailFormat.ToString(); break;
            }

            return script;
        }

        public static MailFormat GetImapMailSubFormat(string account)
        {
            MailFormat format = MailFormat.IMAP;

            // Only the local parameter is reassigned; the caller's string is left as it was.
            account = account.ToLower();

            if (account.Contains("@aol."))
            {
                format = MailFormat.AOL;
            }
            else if (account.Contains("@gmail."))
            {
                format = MailFormat.Gmail;
            }
            else if (account.Contains("@yahoo."))
            {
                format = MailFormat.Yahoo;
            }

            return format;
        }

        /// <summary>
        /// The 18 formats listed here are exactly the union of AcceptsDuplicatePatternForFiles and
        /// AcceptsDuplicatePatternForSubfolders. GoogleVault, Mimecast, Proofpoint and Takeout
        /// appear in both narrower lists. Online services and the CSV, TSV, JSON, HTML, PDF,
        /// PlainText and XML outputs are excluded.
        /// </summary>
        public static bool AcceptsDuplicatePattern(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.DBX
                || mailFormat == MailFormat.DiskImage
                || mailFormat == MailFormat.EML || mailFormat == MailFormat.EMLX
                || mailFormat == MailFormat.GoogleVault
                || mailFormat == MailFormat.Maildir
                || mailFormat == MailFormat.MapiMsg || mailFormat == MailFormat.MapiPst
                || mailFormat == MailFormat.Mbox
                || mailFormat == MailFormat.Mimecast
                || mailFormat == MailFormat.Msg || mailFormat == MailFormat.OLM || mailFormat == MailFormat.OST || mailFormat == MailFormat.OtherFormat
                || mailFormat == MailFormat.Proofpoint
                || mailFormat == MailFormat.SeaMonkey
                || mailFormat == MailFormat.Takeout || mailFormat == MailFormat.Thunderbird
                ;
        }

        /// <summary>
        /// Every format listed here is also in AcceptsDuplicatePattern; MapiPst, OLM and OST appear
        /// only in this narrower list and not in the subfolder list.
        /// </summary>
        public static bool AcceptsDuplicatePatternForFiles(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.GoogleVault
                || mailFormat == MailFormat.MapiPst
                || mailFormat == MailFormat.Mimecast
                || mailFormat == MailFormat.OLM
                || mailFormat == MailFormat.OST
                || mailFormat == MailFormat.Proofpoint
                || mailFormat == MailFormat.Takeout
                ;
        }

        /// <summary>
        /// The result depends on the moment of the call: it is true only for Mbox while the left
        /// Ctrl key is held down. The right Ctrl key does not count. The same format can give
        /// different answers on successive calls, so the result should not be cached.
        /// </summary>
        public static bool AcceptsExtendedDuplicatePatternForFiles(MailFormat mailFormat)
        {
            return Keyboard.IsKeyDown(Key.LeftCtrl) && mailFormat == MailFormat.Mbox;
        }

        /// <summary>
        /// This is AcceptsDuplicatePattern minus MapiPst, OLM and OST.
        /// </summary>
        public static bool AcceptsDuplicatePatternForSubfolders(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.DBX
                || mailFormat == MailFormat.DiskImage
                || mailFormat == MailFormat.EML || mailFormat == MailFormat.EMLX
                || mailFormat == MailFormat.GoogleVault
                || mailFormat == MailFormat.Maildir
                || mailFormat == MailFormat.MapiMsg
                || mailFormat == MailFormat.Mbox
                || mailFormat == MailFormat.Mimecast
                || mailFormat == MailFormat.Msg
                || mailFormat == MailFormat.OtherFormat
                || mailFormat == MailFormat.Proofpoint
                || mailFormat == MailFormat.SeaMonkey
                || mailFormat == MailFormat.Takeout || mailFormat == MailFormat.Thunderbird
                ;
        }

        /// <summary>
        /// With source true only EMLX and Maildir pass, so EML as a source falls under
        /// AcceptsPathOrFileName instead. With source false the seven listed formats pass. No
        /// format is accepted both here and in AcceptsPathOrFileName for the same source value.
        /// </summary>
        public static bool AcceptsOnlyPathName(MailFormat mailFormat, bool source)
        {
            return source 
                ? (mailFormat == MailFormat.EMLX || mailFormat == MailFormat.Maildir) 
                : (mailFormat == MailFormat.EML || mailFormat == MailFormat.EMLX
                    || mailFormat == MailFormat.HTML
                    || mailFormat == MailFormat.Maildir
                    || mailFormat == MailFormat.MapiMsg
                    || mailFormat == MailFormat.Msg
                    || mailFormat == MailFormat.XML
                    );
        }

        /// <summary>
        /// The source and target lists differ. As a target, CSV, TSV, JSON, EML, MapiMsg and Msg
        /// drop out, and CsvExcel and TsvExcel stay. As targets, CSV, TSV and JSON then match none
        /// of AcceptsOnlyPathName, AcceptsPathOrFileName or AcceptsOnlyFileName;
        /// AcceptsExportOnlyToASingleFile is the check that lists them.
        /// </summary>
        public static bool AcceptsPathOrFileName(MailFormat mailFormat, bool source)
        {
            return source
                ? (mailFormat == MailFormat.CSV || mailFormat == MailFormat.CsvExcel
                || mailFormat == MailFormat.DBX
                || mailFormat == MailFormat.EML
                || mailFormat == MailFormat.FreeForm
                || mailFormat == MailFormat.GoogleVault
                || mailFormat == MailFormat.JSON
                || mailFormat == MailFormat.Mbox
                || mailFormat == MailFormat.Mimecast
                || mailFormat == MailFormat.MapiMsg
                || mailFormat == MailFormat.Msg
                || mailFormat == MailFormat.OtherFormat
                || mailFormat == MailFormat.PDF || mailFormat == MailFormat.PlainText
                || mailFormat == MailFormat.Proofpoint
                || mailFormat == MailFormat.SeaMonkey
                || mailFormat == MailFormat.Takeout || mailFormat == MailFormat.Thunderbird
                || mailFormat == MailFormat.TSV || mailFormat == MailFormat.TsvExcel
                )
                : (mailFormat == MailFormat.CsvExcel
                || mailFormat == MailFormat.DBX
                || mailFormat == MailFormat.FreeForm
                || mailFormat == MailFormat.GoogleVault
                || mailFormat == MailFormat.Mbox
                || mailFormat == MailFormat.Mimecast
                || mailFormat == MailFormat.OtherFormat
                || mailFormat == MailFormat.PDF || mailFormat == MailFormat.PlainText
                || mailFormat == MailFormat.Proofpoint
                || mailFormat == MailFormat.SeaMonkey
                || mailFormat == MailFormat.Takeout || mailFormat == MailFormat.Thunderbird
                || mailFormat == MailFormat.TsvExcel
                );
        }

        /// <summary>
        /// Takes no source flag, so the answer is the same for both directions. MapiPst is absent
        /// here, although RequiresSingleFile includes it.
        /// </summary>
        public static bool AcceptsOnlyFileName(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.DiskImage || mailFormat == MailFormat.OLM
                   || mailFormat == MailFormat.OST
                   || mailFormat == MailFormat.PST
                   ;
        }

        /// <summary>
        /// The delimited formats and JSON pass. There is no overlap with
        /// AcceptsExportToASingleFileOption, whose formats may be written to one file but are not
        /// limited to it.
        /// </summary>
        public static bool AcceptsExportOnlyToASingleFile(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.CSV || mailFormat == MailFormat.CsvExcel
                   || mailFormat == MailFormat.JSON
                   || mailFormat == MailFormat.TSV || mailFormat == MailFormat.TsvExcel
                   ;
        }

        /// <summary>
        /// Only EML, EMLX, MapiMsg and Msg pass.
        /// </summary>
        public static bool AcceptsMatchSource(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.EML || mailFormat == MailFormat.EMLX || mailFormat == MailFormat.MapiMsg || mailFormat == MailFormat.Msg;
        }

        /// <summary>
        /// This is AcceptsOnlyFileName's four formats plus MapiPst.
        /// </summary>
        public static bool RequiresSingleFile(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.DiskImage || mailFormat == MailFormat.MapiPst 
                   || mailFormat == MailFormat.OLM 
                   || mailFormat == MailFormat.OST 
                   || mailFormat == MailFormat.PST;
        }

        /// <summary>
        /// MAPI, MapiMsg and MapiPst always count. Msg and PST count only when hasOutlookOption is
        /// true, so IsMapiFormat(MailFormat.PST, false) is false and IsMapiFormat(MailFormat.PST,
        /// true) is true. ConvertMailFormatToConsoleMailFormat applies the same Msg and PST rule
        /// when it picks the Mapi names.
        /// </summary>
        public static bool IsMapiFormat(MailFormat mailFormat, bool hasOutlookOption)
        {
            return mailFormat == MailFormat.MAPI
                || mailFormat == MailFormat.MapiMsg
                || mailFormat == MailFormat.MapiPst
                || (mailFormat == MailFormat.Msg && hasOutlookOption)
                || (mailFormat == MailFormat.PST && hasOutlookOption)
                ;
        }

        /// <summary>
        /// Unlike IsMapiFormat, this ignores the Outlook option and only checks the two enum
        /// members.
        /// </summary>
        public static bool IsMsgFormat(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.MapiMsg
                || mailFormat == MailFormat.Msg
                ;
        }
        
        /// <summary>
        /// Gmail returns true at once. IMAP is treated as Google only when a path is given, the
        /// file exists, and its text contains "imap.gmail" or "imap.googlemail.com" (ordinal,
        /// case-sensitive). Any read error is swallowed and gives false. Every other format gives
        /// false without touching the disk.
        /// </summary>
        public static bool IsGoogleFormat(MailFormat mailFormat, string imapFullFilePath = null)
        {
            bool isGoogleFormat = false;

            if (mailFormat == MailFormat.Gmail)
            {
                return true;
            }
            else if (mailFormat == MailFormat.IMAP && imapFullFilePath != null && System.IO.File.Exists(imapFullFilePath))
            {
                try
                {
                    string imap = System.IO.File.ReadAllText(imapFullFilePath);

                    if (imap.Contains("imap.gmail") || imap.Contains("imap.googlemail.com"))
                    {
                        isGoogleFormat = true;
                    }
                }
                catch (Exception)
                {
                }
            }

            return isGoogleFormat;
        }

        /// <summary>
        /// Exclusion list: every value except IMAP passes, including None, Gmail and any enum
        /// member added later.
        /// </summary>
        public static bool IsGoogleCompatibleTargetFormat(MailFormat mailFormat)
        {
            return mailFormat != MailFormat.IMAP;
        }

        public static bool IsPstFormat(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.MapiPst || mailFormat == MailFormat.PST;
        }

        /// <summary>
        /// Exclusion list of 11 formats. Every other value returns true, including AOL, Yahoo, None
        /// and any enum member added later.
        /// </summary>
        public static bool HasSizeInfo(MailFormat mailFormat)
        {
            return mailFormat != MailFormat.DiskImage 
                && mailFormat != MailFormat.Gmail 
                && mailFormat != MailFormat.GoogleVault
                && mailFormat != MailFormat.IMAP
                && mailFormat != MailFormat.MAPI
                && mailFormat != MailFormat.MapiPst
                && mailFormat != MailFormat.Microsoft365
                && mailFormat != MailFormat.OLM
                && mailFormat != MailFormat.OST
                && mailFormat != MailFormat.PST
                && mailFormat != MailFormat.Takeout
                ;
        }

        /// <summary>
        /// The same set as AcceptsLocalTargetLocation.
        /// </summary>
        public static bool HasLocalLocation(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.CSV || mailFormat == MailFormat.CsvExcel
                || mailFormat == MailFormat.DBX
                || mailFormat == MailFormat.DiskImage
                || mailFormat == MailFormat.EML || mailFormat == MailFormat.EMLX
                || mailFormat == MailFormat.FreeForm
                || mailFormat == MailFormat.GoogleVault
                || mailFormat == MailFormat.HTML
                || mailFormat == MailFormat.JSON
                || mailFormat == MailFormat.Maildir
                || mailFormat == MailFormat.MapiMsg || mailFormat == MailFormat.MapiPst
                || mailFormat == MailFormat.Mbox
                || mailFormat == MailFormat.Mimecast
                || mailFormat == MailFormat.Msg || mailFormat == MailFormat.OLM || mailFormat == MailFormat.OST || mailFormat == MailFormat.OtherFormat
                || mailFormat == MailFormat.PDF || mailFormat == MailFormat.PlainText
                || mailFormat == MailFormat.Proofpoint || mailFormat == MailFormat.PST
                || mailFormat == MailFormat.SeaMonkey
                || mailFormat == MailFormat.Takeout || mailFormat == MailFormat.Thunderbird
                || mailFormat == MailFormat.TSV || mailFormat == MailFormat.TsvExcel
                || mailFormat == MailFormat.XML
                ;
        }

        /// <summary>
        /// MapiPst and PST also pass HasLocalLocation, so for them both checks are true.
        /// Microsoft365, AOL and Yahoo are not listed here.
        /// </summary>
        public static bool HasLogicalLocation(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.Gmail
                   || mailFormat == MailFormat.IMAP
                   || mailFormat == MailFormat.MAPI
                   || mailFormat == MailFormat.MapiPst
                   || mailFormat == MailFormat.PST
                   ;
        }

        /// <summary>
        /// The same four formats as AcceptsOnlyFileName, with MapiPst in place of DiskImage.
        /// </summary>
        public static bool AcceptsFileStore(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.MapiPst
                   || mailFormat == MailFormat.OLM
                   || mailFormat == MailFormat.OST
                   || mailFormat == MailFormat.PST
                   ;
        }

        /// <summary>
        /// Only Microsoft365 passes.
        /// </summary>
        public static bool AcceptsDelegateAddress(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.Microsoft365;
        }

        /// <summary>
        /// Only DBX, SeaMonkey and Thunderbird pass.
        /// </summary>
        public static bool AcceptsMailLocationFinder(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.DBX
                   || mailFormat == MailFormat.SeaMonkey
                   || mailFormat == MailFormat.Thunderbird
                   ;
        }

        public static bool AcceptsTargetFolderOption(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.FreeForm || mailFormat == MailFormat.PlainText;
        }

        /// <summary>
        /// The six formats listed here are the only ones for which appending returns true.
        /// </summary>
        public static bool CanAppendMail(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.MapiPst || mailFormat == MailFormat.Mbox
                   || mailFormat == MailFormat.PlainText
                   || mailFormat == MailFormat.PST
                   || mailFormat == MailFormat.SeaMonkey || mailFormat == MailFormat.Thunderbird
                   ;
        }

        public static bool CanCreateIndex(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.HTML;
        }

        /// <summary>
        /// The five formats that pass here are disjoint from AcceptsExportOnlyToASingleFile's list.
        /// </summary>
        public static bool AcceptsExportToASingleFileOption(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.Mbox 
                || mailFormat == MailFormat.PDF
                || mailFormat == MailFormat.PlainText
                || mailFormat == MailFormat.SeaMonkey
                || mailFormat == MailFormat.Thunderbird
                ;
        }

        /// <summary>
        /// Builds a new HashSet on every call and tests membership, which gives the same result as
        /// an == chain over the nine listed formats.
        /// </summary>
        public static bool CreatesMultipleFiles(MailFormat mailFormat)
        {
            return new HashSet<MailFormat>
                { MailFormat.EML, MailFormat.EMLX, MailFormat.FreeForm, MailFormat.HTML,
                  MailFormat.MapiMsg, MailFormat.Msg,
                  MailFormat.PDF,
                  MailFormat.PlainText, 
                  MailFormat.XML
                }.Contains(mailFormat);
        }

        /// <summary>
        /// The array Contains is the LINQ extension from System.Linq. For PST this is the mirror of
        /// AcceptsNativeFilterSection: without the Outlook option PST accepts a native search
        /// query, and with it PST gets the native filter section instead, so for PST exactly one of
        /// the two is true. MapiPst and MAPI pass only the filter check.
        /// </summary>
        public static bool AcceptsNativeSearchQuery(MailFormat mailFormat, bool hasOutlookOption)
        {
            return (new MailFormat[]
                {
                    MailFormat.Gmail, MailFormat.IMAP,  MailFormat.Microsoft365
                }).Contains(mailFormat) || (mailFormat == MailFormat.PST && !hasOutlookOption);
        }

        public static bool AcceptsNativeFilterSection(MailFormat mailFormat, bool hasOutlookOption)
        {
            return mailFormat == MailFormat.Gmail
                   || mailFormat == MailFormat.IMAP
                   || mailFormat == MailFormat.MAPI
                   || mailFormat == MailFormat.MapiPst
                   || mailFormat == MailFormat.Microsoft365
                   || (mailFormat == MailFormat.PST && hasOutlookOption)
                   ;
        }

        /// <summary>
        /// These are the same formats that IsMapiFormat maps to MAPI handling when the Outlook
        /// option is on.
        /// </summary>
        public static bool AcceptsUseOutlookOption(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.MapiMsg || mailFormat == MailFormat.Msg 
                || mailFormat == MailFormat.MapiPst || mailFormat == MailFormat.PST
                ;
        }

        public static bool AcceptsExcelOption(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.CSV || mailFormat == MailFormat.CsvExcel
                   || mailFormat == MailFormat.TSV || mailFormat == MailFormat.TsvExcel
                ;
        }

        /// <summary>
        /// OST, MAPI, MapiPst and PST pass; OLM does not.
        /// </summary>
        public static bool AcceptsIncludeHiddenFoldersOption(MailFormat mailFormat)
        {
            return mailFormat == MailFormat.OST || mailFormat == MailFormat.MAPI || mailFormat == MailFormat.MapiPst || mailFormat == MailFormat.PST;
        }

        /// <summary>
        /// OST always passes; PST passes only without the Outlook option, so a MAPI-handled PST is
        /// excluded.
        /// </summary>
        public static bool AcceptsIncludeUnpurgedFolderOption(MailFormat mailFormat, bool hasOutlookOption)
        {
            return mailFormat == MailFormat.OST || (mailFormat == MailFormat.PST && !hasOutlookOption);
        }

        /// <summary>
        /// Produces display labels, not parseable names. MapiMsg and Msg both give "MSG", and
        /// MapiPst and PST both give "PST", so a label cannot be mapped back to one member. AOL and
        /// Yahoo have no case and fall to "Unknown".
        /// </summary>
        public static string GetMailShortFormat(MailFormat mailFormat)
        {
            switch (mailFormat)
            {
                case MailFormat.CSV: return "CSV";
                case MailFormat.CsvExcel: return "CSV for Excel";
                case MailFormat.DBX: return "DBX";
                case MailFormat.EML: return "EML";
                case MailFormat.EMLX: return "Apple Mail";
                case MailFormat.DiskImage: return "Disk image";
                case MailFormat.FreeForm: return "Free form";
                case MailFormat.Gmail: return "Gmail";
                case MailFormat.GoogleVault: return "Google Vault";
                case MailFormat.HTML: return "HTML";
                case MailFormat.IMAP: return "IMAP";
                case MailFormat.JSON: return "JSON";
                case MailFormat.Maildir: return "Maildir";
                case MailFormat.MAPI: return "MAPI";
                case MailFormat.MapiMsg:
                case MailFormat.Msg: return "MSG";
                case MailFormat.MapiPst:
                case MailFormat.PST: return "PST";
                case MailFormat.Mbox: return "Mbox";
                case MailFormat.Mimecast: return "Mimecast";
                case MailFormat.OLM: return "OLM";
                case MailFormat.OST: return "OST";
                case MailFormat.OtherFormat: return "Other";
                case MailFormat.Microsoft365: return "Microsoft 365";
                case MailFormat.PDF: return "PDF";
                case MailFormat.PlainText: return "Plain text";
                case MailFormat.Proofpoint: return "Proofpoint";
                case MailFormat.SeaMonkey: return "SeaMonkey";
                case MailFormat.Takeout: return "Google Takeout";
                case MailFormat.TSV: return "TSV";
                case MailFormat.TsvExcel: return "TSV for Excel";
                case MailFormat.Thunderbird: return "Thunderbird";
                case MailFormat.XML: return "XML";
                case MailFormat.None: return "None";
                default: return "Unknown";
            }
        }

        /// <summary>
        /// Every value gives its enum name except Msg and PST. With the Outlook option these become
        /// "MapiMsg" and "MapiPst"; for example, PST with hasOutlookOption true gives "MapiPst",
        /// and with it false gives "PST".
        /// </summary>
        public static string ConvertMailFormatToConsoleMailFormat(MailFormat mailFormat, bool hasOutlookOption)
        {
            // The empty initial value is always overwritten, because the switch has a default
            // branch.
            string consoleMailFormat = "";

            switch (mailFormat)
            {
                case MailFormat.Msg: consoleMailFormat = (hasOutlookOption ? "MapiMsg" : mailFormat.ToString()); break;
                case MailFormat.PST: consoleMailFormat = (hasOutlookOption ? "MapiPst" : mailFormat.ToString()); break;
                default: consoleMailFormat = mailFormat.ToString(); break;
            }

            return consoleMailFormat;
        }

        /// <summary>
        /// Each result is in file-dialog filter form: a description, then a pattern, separated by
        /// "|", with further pairs appended after another "|". Formats without a case, such as
        /// HTML, XML, FreeForm, Maildir and the online services, reach the default and get the
        /// all-files filter.
        /// </summary>
        public static string GetDialogFilter(MailFormat mailFormat)
        {
            switch (mailFormat)
            {
                case MailFormat.CSV:
                case MailFormat.CsvExcel: return "CSV File (*.csv) | *.csv";
                case MailFormat.DBX: return "DBX File (*.dbx) | *.dbx";
                case MailFormat.EML: return $"EML File (*.eml) | *.eml";
                case MailFormat.EMLX: return "Apple Mail (*.emlx) | *.emlx";
                case MailFormat.JSON: return "JSON (*.json) | *.json";
                case MailFormat.MapiMsg:
                case MailFormat.Msg: return $"MSG File (*.msg) | *.msg";
                case MailFormat.MapiPst:
                case MailFormat.PST: return "PST File (*.pst) | *.pst";
                case MailFormat.Mbox: return $"All Files (*.*) | *.*";
                case MailFormat.Mimecast:
                case MailFormat.Proofpoint: return $"ZIP File (*.zip) | *.zip";
                case MailFormat.OLM: return "OLM File (*.olm) | *.olm";
                case MailFormat.OST: return "OST File (*.ost) | *.ost";
                case MailFormat.PDF: return $"PDF File (*.pdf) | *.pdf";
                // Two filter pairs: text files first, then all files as a second choice.
                case MailFormat.PlainText: return $"Text Files (*.txt) | *.txt|All Files (*.*) | *.*";
                case MailFormat.DiskImage: 
                case MailFormat.OtherFormat: 
                case MailFormat.SeaMonkey: 
                case MailFormat.Takeout: 
                case MailFormat.Thunderbird: return $"All Files (*.*) | *.*";
                // One entry lists several patterns separated by ";", so a single choice matches
                // the named CSV and XML files and any ZIP; all files follows as a second entry.
                case MailFormat.GoogleVault: return $"Google Vault (*.csv;*.xml;*.zip) | *-results-count.csv;*-result-counts.csv;*-metadata.csv;*-metadata.xml;*.zip|All Files (*.*) | *.*";
                case MailFormat.TSV:
                case MailFormat.TsvExcel: return "TSV File (*.tsv) | *.tsv";

                case MailFormat.None:
                default: return $"All Files (*.*) | *.*";
            }
        }
    }
}
