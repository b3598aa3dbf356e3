/*
 * Builds the mail format choices offered for source and target, based on which license flags in
 * A4MLicense.ConfigDictionary equal "true", and switches the active license by working on the key
 * files in App.AppConfigFolderPath. The two Load methods each replace their dictionary with a
 * fresh one, add section headers and entries whose flags are set, and raise a change notification.
 * UpdateLayoutMailFormatCombobox then marks the header entries in a ComboBox that shows such a
 * dictionary. SetLicense backs up the A4MKey and A4MKeyFull files, renames or deletes them, and
 * then restores the old edition or activates a new one. If restoring the previous edition fails,
 * it puts the backed-up files back and shows the error.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using SyviZa.Model;
using SyviZa.Interfaces;

namespace SyviZa.ViewModel {
    public partial class MainWindow_VM : MVVM.Base_VM, INavigatorObserver {
        /// <summary>
        /// Rebuilds SourceMailFormatDictionary from the license flags. The list is split into five
        /// sections, and a section's header is added only when at least one of the flags in its
        /// opening condition is "true". Each check is a plain string comparison with "true", so
        /// "True" or "1" count as unavailable. The Dictionary indexer throws KeyNotFoundException
        /// for an absent key. The empty catch blocks mean that an absent key drops only the entries
        /// inside that try block.
        /// </summary>
        public void LoadSourceMailFormatDictionary() {
            //------------------------------------------
            // Update SourceMailFormatDictionary
            //------------------------------------------
            SourceMailFormatDictionary = new Dictionary<MailFormat, string>() { { MailFormat.None, "Select…" } };
            
            // An empty config dictionary skips every section and leaves only the "Select…" entry.
            if(A4MLicense.ConfigDictionary.Count > 0) {

                //------------------------------------------
                // Microsoft Outlook
                //------------------------------------------
                try {
                    // This condition gates the header only. The format entries below still check
                    // their own flags, so the header can appear with just one entry under it.
                    if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesMAPIavailable"] == "true"
                            || A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesMapiMsgavailable"] == "true"
                            || A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesMapiPstavailable"] == "true"
                            || A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesMsgavailable"] == "true"
                            || A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesOLMavailable"] == "true"
                            || A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesOSTavailable"] == "true"
                            || A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesPSTavailable"] == "true") {
                        SourceMailFormatDictionary.Add(MailFormat.HEADER_1, "Microsoft Outlook formats");

                        try {
                            // PST is listed when either the MAPI-based PST flag or the plain PST
                            // flag is "true".
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesMapiPstavailable"] == "true"
                                    || A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesPSTavailable"] == "true") {
                                SourceMailFormatDictionary.Add(MailFormat.PST, "PST file");
                            }

                            // The Outlook option for PST sources needs both flags. For example,
                            // MapiPst "true" with PST "false" still lists "PST file" but sets
                            // IsPstSourceOutlookOptionAvailable to false. If a key is absent, the
                            // exception is raised before this assignment, and the property keeps
                            // its previous value.
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesMapiPstavailable"] == "true"
                                    && A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesPSTavailable"] == "true") {
                                IsPstSourceOutlookOptionAvailable = true;
                            } else {
                                IsPstSourceOutlookOptionAvailable = false;
                            }
                        } catch(Exception) { }
                        try {
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesOSTavailable"] == "true") {
                                SourceMailFormatDictionary.Add(MailFormat.OST, "OST file");
                            }
                        } catch(Exception) { }
                        try {
                            // MSG works the same way as PST: either flag lists the entry, and both
                            // are needed for the Outlook option.
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesMapiMsgavailable"] == "true"
                                    || A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesMsgavailable"] == "true") {
                                SourceMailFormatDictionary.Add(MailFormat.Msg, "MSG files");
                            }

                            // Both MSG flags set gives true. Any other combination gives false,
                            // and an absent key leaves IsMsgSourceOutlookOptionAvailable
                            // unchanged.
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesMapiMsgavailable"] == "true"
                                    && A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesMsgavailable"] == "true") {
                                IsMsgSourceOutlookOptionAvailable = true;
                            } else {
                                IsMsgSourceOutlookOptionAvailable = false;
                            }
                        } catch(Exception) { }

                        try {
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesMAPIavailable"] == "true") {
                                SourceMailFormatDictionary.Add(MailFormat.MAPI, "Outlook profile");
                            }
                        } catch(Exception) { }
                        try {
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesOLMavailable"] == "true") {
                                SourceMailFormatDictionary.Add(MailFormat.OLM, "OLM file (Mac edition)");
                            }
                        } catch(Exception) { }
                    }
                } catch(Exception) { }

                //------------------------------------------
                // Cloud-based
                //------------------------------------------
                try {
                    // The Microsoft 365 flag can open this section by itself, without IMAP or
                    // Gmail.
                    if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesGmailavailable"] == "true"
                            || A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesIMAPavailable"] == "true"
                            || A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesMicrosoft365available"] == "true") {
                        SourceMailFormatDictionary.Add(MailFormat.HEADER_2, "Cloud-based formats");

                        try {
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesIMAPavailable"] == "true") {
                                SourceMailFormatDictionary.Add(MailFormat.IMAP, "IMAP (including Gmail, Microsoft 365, Outlook.com, Yahoo! Mail, AOL …)");
                            }
                        } catch(Exception) { }
                        try {
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesGmailavailable"] == "true") {
                                SourceMailFormatDictionary.Add(MailFormat.Gmail, "Gmail and Google Workspace (via Google API)");
                            }
                        } catch(Exception) { }
                        // Inside this branch a Microsoft365 entry is added on either path. Only
                        // the label changes: the first label needs both the custom-credentials
                        // setting and the Microsoft 365 flag, and any other combination gets the
                        // longer label.
                        try {
                            // The label depends on the CustomMicrosoftCredentials setting, which
                            // SyviZaSettings_VM.Get() reads.
                            if (SyviZaSettings_VM.Get().CustomMicrosoftCredentials
                                    && A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesMicrosoft365available"] == "true") {
                                SourceMailFormatDictionary.Add(MailFormat.Microsoft365, "Microsoft 365 (via Graph API)");
                            } else {
                                SourceMailFormatDictionary.Add(MailFormat.Microsoft365, "Microsoft 365, Outlook.com, Hotmail.com (via Graph API)");
                            }
                        } catch(Exception) { }
                    }
                } catch(Exception) { }

                //------------------------------------------
                // Local mail formats
                //------------------------------------------
                try {
                    // The DBX flag checked near the end of this section is not part of this
                    // opening condition. DBX is listed only when one of these seven flags also
                    // opens the section.
                    if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesEMLavailable"] == "true"
                            || A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesEMLXavailable"] == "true"
                            || A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesMaildiravailable"] == "true"
                            || A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesMboxavailable"] == "true"
                            || A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesSeaMonkeyavailable"] == "true"
                            || A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesTakeoutavailable"] == "true"
                            || A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesThunderbirdavailable"] == "true") {
                        // In the two light editions the "Local mail formats" header is left out,
                        // but the entries below are still added when their flags are set.
                        if(!A4MLicense.IsConverterLightEdition && !A4MLicense.IsInvestigatorLightEdition) {
                            SourceMailFormatDictionary.Add(MailFormat.HEADER_3, "Local mail formats");
                        }

                        try {
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesThunderbirdavailable"] == "true") {
                                SourceMailFormatDictionary.Add(MailFormat.Thunderbird, "Thunderbird");
                            }
                        } catch(Exception) { }
                        try {
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesEMLavailable"] == "true") {
                                SourceMailFormatDictionary.Add(MailFormat.EML, "EML files");
                            }
                        } catch(Exception) { }
                        try {
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesMaildiravailable"] == "true") {
                                SourceMailFormatDictionary.Add(MailFormat.Maildir, "Maildir");
                            }
                        } catch(Exception) { }
                        try {
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesMboxavailable"] == "true") {
                                SourceMailFormatDictionary.Add(MailFormat.Mbox, "Mbox files (generic mailbox)");
                            }
                        } catch(Exception) { }
                        try {
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesEMLXavailable"] == "true") {
                                SourceMailFormatDictionary.Add(MailFormat.EMLX, "Apple Mail (EMLX files)");
                            }
                        } catch(Exception) { }
                        try {
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesTakeoutavailable"] == "true") {
                                SourceMailFormatDictionary.Add(MailFormat.Takeout, "Google Takeout");
                            }
                        } catch(Exception) { }
                        try {
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesSeaMonkeyavailable"] == "true") {
                                SourceMailFormatDictionary.Add(MailFormat.SeaMonkey, "SeaMonkey");
                            }
                        } catch(Exception) { }
                        try {
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesDBXavailable"] == "true") {
                                SourceMailFormatDictionary.Add(MailFormat.DBX, "Outlook Express (DBX files)");
                            }
                        } catch(Exception) { }
                    }
                } catch(Exception) { }

                //------------------------------------------
                // Archival formats
                //------------------------------------------
                try {
                    // Archival sources: each of the three zipped-export formats has its own flag,
                    // and any one of them opens the section.
                    if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesGoogleVaultavailable"] == "true"
                            || A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesMimecastavailable"] == "true"
                            || A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesProofpointavailable"] == "true") {
                        SourceMailFormatDictionary.Add(MailFormat.HEADER_4, "Archival formats");

                        try {
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesGoogleVaultavailable"] == "true") {
                                SourceMailFormatDictionary.Add(MailFormat.GoogleVault, "Google Vault (zipped mbox files)");
                            }
                        } catch(Exception) { }
                        try {
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesMimecastavailable"] == "true") {
                                SourceMailFormatDictionary.Add(MailFormat.Mimecast, "Mimecast (zipped EML SJF/EJF files)");
                            }
                        } catch(Exception) { }
                        try {
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesProofpointavailable"] == "true") {
                                SourceMailFormatDictionary.Add(MailFormat.Proofpoint, "Proofpoint (zipped EML files)");
                            }
                        } catch(Exception) { }
                    }
                } catch(Exception) { }

                //------------------------------------------
                // Email file carving
                //------------------------------------------
                try {
                    // Carving section: one flag for disk images and one for unknown files. Either
                    // one shows the header.
                    if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesDiskImageavailable"] == "true"
                            || A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesOtherFormatavailable"] == "true") {
                        SourceMailFormatDictionary.Add(MailFormat.HEADER_5, "Email file carving");

                        try {
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesDiskImageavailable"] == "true") {
                                SourceMailFormatDictionary.Add(MailFormat.DiskImage, "Uncompressed disk images (DD, E01, AFF, …) and unallocated space");
                            }
                        } catch(Exception) { }
                        try {
                            if (A4MLicense.ConfigDictionary["ResultsectionsSourcesettingsFormatvaluesOtherFormatavailable"] == "true") {
                                SourceMailFormatDictionary.Add(MailFormat.OtherFormat, "Natively unsupported mailbox formats and unknown files");
                            }
                        } catch(Exception) { }
                    }
                } catch(Exception) { }

            }

            // The dictionary was replaced with a new instance rather than changed in place, so a
            // notification for its property name follows.
            NotifyPropertyChanged("SourceMailFormatDictionary");
        }


        /// <summary>
        /// Rebuilds TargetMailFormatDictionary in the same way as the source list, with the
        /// Targetsettings flags and its own set of formats. Unlike the source method, the section
        /// conditions are not inside a try. A KeyNotFoundException from one of them leaves this
        /// method before the final notification, with the new dictionary only partly filled.
        /// </summary>
        public void LoadTargetMailFormatDictionary() {
            //------------------------------------------
            // Update TargetMailFormatDictionary
            //------------------------------------------
            TargetMailFormatDictionary = new Dictionary<MailFormat, string>() { { MailFormat.None, "Select…" } };

            if (A4MLicense.ConfigDictionary.Count > 0) {

                //------------------------------------------
                // Microsoft Outlook
                //------------------------------------------
                if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesMapiMsgavailable"] == "true"
                        || A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesMapiPstavailable"] == "true"
                        || A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesMAPIavailable"] == "true"
                        || A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesMsgavailable"] == "true"
                        || A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesPSTavailable"] == "true") {
                    // As in the source list, this condition only gates the header, and each entry
                    // below checks its own flag.
                    TargetMailFormatDictionary.Add(MailFormat.HEADER_1, "Microsoft Outlook formats");

                    try {
                        if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesMapiPstavailable"] == "true"
                                || A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesPSTavailable"] == "true") {
                            TargetMailFormatDictionary.Add(MailFormat.PST, "PST file");
                        }
                        if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesMapiPstavailable"] == "true"
                                && A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesPSTavailable"] == "true") {
                            // Set only when both PST target flags are "true". If either is
                            // "false", this gives false, even though "PST file" may still be
                            // listed.
                            IsPstTargetOutlookOptionAvailable = true;
                        } else {
                            IsPstTargetOutlookOptionAvailable = false;
                        }
                    } catch(Exception) { }
                    try {
                        if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesOSTavailable"] == "true") {
                            TargetMailFormatDictionary.Add(MailFormat.OST, "OST file");
                        }
                    } catch(Exception) { }
                    try {
                        if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesMapiMsgavailable"] == "true"
                                || A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesMsgavailable"] == "true") {
                            TargetMailFormatDictionary.Add(MailFormat.Msg, "MSG files");
                        }
                        if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesMapiMsgavailable"] == "true"
                                && A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesMsgavailable"] == "true") {
                            // Same rule for MSG targets: both flags give true, and one flag only
                            // lists the entry.
                            IsMsgTargetOutlookOptionAvailable = true;
                        } else {
                            IsMsgTargetOutlookOptionAvailable = false;
                        }
                    } catch(Exception) { }
                    try {
                        if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesMAPIavailable"] == "true") {
                            TargetMailFormatDictionary.Add(MailFormat.MAPI, "Outlook profile");
                        }
                    } catch(Exception) { }
                }

                //------------------------------------------
                // Cloud-based
                //------------------------------------------
                if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesGmailavailable"] == "true"
                        || A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesIMAPavailable"] == "true") {
                    // Unlike the source list, there is no Microsoft 365 entry here. IMAP and Gmail
                    // are the only cloud targets.
                    TargetMailFormatDictionary.Add(MailFormat.HEADER_2, "Cloud-based formats");

                    try {
                        if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesIMAPavailable"] == "true") {
                            TargetMailFormatDictionary.Add(MailFormat.IMAP, "IMAP (including Gmail, Microsoft 365, Outlook.com, Yahoo! Mail, AOL …)");
                        }
                    } catch(Exception) { }
                    try {
                        if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesGmailavailable"] == "true") {
                            TargetMailFormatDictionary.Add(MailFormat.Gmail, "Gmail and Google Workspace (via Google API)");
                        }
                    } catch(Exception) { }
                }


                //------------------------------------------
                // Local mail formats
                //------------------------------------------
                if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesEMLavailable"] == "true"
                        || A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesMboxavailable"] == "true"
                        || A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesThunderbirdavailable"] == "true") {
                    // The header is left out for light editions, but the entries below are still
                    // added when their flags are set.
                    if(!A4MLicense.IsConverterLightEdition && !A4MLicense.IsInvestigatorLightEdition) {
                        TargetMailFormatDictionary.Add(MailFormat.HEADER_3, "Local mail formats");
                    }

                    try {
                        if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesThunderbirdavailable"] == "true") {
                            TargetMailFormatDictionary.Add(MailFormat.Thunderbird, "Thunderbird");
                        }
                    } catch(Exception) { }
                    try {
                        if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesEMLavailable"] == "true") {
                            TargetMailFormatDictionary.Add(MailFormat.EML, "EML files");
                        }
                    } catch(Exception) { }
                    try {
                        if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesMboxavailable"] == "true") {
                            TargetMailFormatDictionary.Add(MailFormat.Mbox, "Mbox files (generic mailbox)");
                        }
                    } catch(Exception) { }
                    try {
                        if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesSeaMonkeyavailable"] == "true") {
                            TargetMailFormatDictionary.Add(MailFormat.SeaMonkey, "SeaMonkey");
                        }
                    } catch(Exception) { }
                }


                //------------------------------------------
                // Archival and database formats
                //------------------------------------------
                if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesCSVavailable"] == "true"
                        || A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesCsvExcelavailable"] == "true"
                        || A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesHTMLavailable"] == "true"
                        || A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesPDFavailable"] == "true"
                        || A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesPlainTextavailable"] == "true"
                        || A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesTSVavailable"] == "true"
                        || A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesTsvExcelavailable"] == "true"
                        || A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesXMLavailable"] == "true") {
                    // The JSON flag checked further down is not in the condition above, so JSON
                    // appears only when one of those eight flags opens this section.
                    TargetMailFormatDictionary.Add(MailFormat.HEADER_4, "Archival and database formats");

                    try {
                        if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesHTMLavailable"] == "true") {
                            TargetMailFormatDictionary.Add(MailFormat.HTML, "HTML (required for Email Viewer)");
                        }
                    } catch(Exception) { }
                    try {
                        if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesPDFavailable"] == "true") {
                            TargetMailFormatDictionary.Add(MailFormat.PDF, "PDF");
                        }
                    } catch(Exception) { }
                    try {
                        if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesPlainTextavailable"] == "true") {
                            TargetMailFormatDictionary.Add(MailFormat.PlainText, "Plain text");
                        }
                    } catch(Exception) { }
                    try {
                        // A single CSV entry stands for both CSV flags. Either one is enough.
                        if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesCSVavailable"] == "true"
                                || A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesCsvExcelavailable"] == "true") {
                            TargetMailFormatDictionary.Add(MailFormat.CSV, "CSV");
                        }
                    } catch(Exception) { }
                    try {
                        // TSV is handled like CSV: the plain flag or the Excel flag adds one TSV
                        // entry.
                        if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesTSVavailable"] == "true"
                                || A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesTsvExcelavailable"] == "true") {
                            TargetMailFormatDictionary.Add(MailFormat.TSV, "TSV");
                        }
                    } catch(Exception) { }
                    try {
                        if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesJSONavailable"] == "true") {
                            TargetMailFormatDictionary.Add(MailFormat.JSON, "JSON");
                        }
                    } catch(Exception) { }
                    try {
                        if (A4MLicense.ConfigDictionary["ResultsectionsTargetsettingsFormatvaluesXMLavailable"] == "true") {
                            TargetMailFormatDictionary.Add(MailFormat.XML, "XML");
                        }
                    } catch(Exception) { }
                }

            }

            // Notifies listeners that the target dictionary property was replaced.
            NotifyPropertyChanged("TargetMailFormatDictionary");
        }

        /// <summary>
        /// Marks each header entry (HEADER_1 to HEADER_5) in a ComboBox filled from one of these
        /// dictionaries. It sets the container's Tag to "HEADER" and turns off focus so the user
        /// cannot move onto the header.
        /// </summary>
        public void UpdateLayoutMailFormatCombobox(ComboBox comboBox) {
            for (int i = 0; i < comboBox.Items.Count; i++) {
                // Every item must be a KeyValuePair<MailFormat, string>. Any other item type
                // throws InvalidCastException here.
                KeyValuePair<MailFormat, string> keyValPair = (KeyValuePair<MailFormat, string>)comboBox.Items[i];
                if (keyValPair.Key == MailFormat.HEADER_1
                        || keyValPair.Key == MailFormat.HEADER_2
                        || keyValPair.Key == MailFormat.HEADER_3
                        || keyValPair.Key == MailFormat.HEADER_4
                        || keyValPair.Key == MailFormat.HEADER_5) {
                    // ItemContainerGenerator returns null for an index whose container has not
                    // been generated yet, for example before layout or when virtualized. Such
                    // headers are not marked, so this call matters only after the containers
                    // exist.
                    ComboBoxItem item = (ComboBoxItem)comboBox.ItemContainerGenerator.ContainerFromIndex(i);
                    if (item != null) {
                        item.Tag = "HEADER";
                        item.Focusable = false;
                    }
                }
            }
        }


        /// <summary>
        /// Backs up the A4MKey and A4MKeyFull files to A4MTmpKey and A4MTmpKeyFull so that
        /// _Restore_A4MKeys can put them back. It returns false on any exception. If A4MKey is
        /// missing, its copy throws and the A4MKeyFull backup is not made.
        /// </summary>
        private bool _Save_A4MKeys() {
            bool returnVal = true;

            try {
                // Save A4M and A4MFull
                string newA4MPath = Path.Combine(App.AppConfigFolderPath, App.A4MKey);
                string newA4MFullPath = Path.Combine(App.AppConfigFolderPath, App.A4MKeyFull);

                // Backup A4M to A4MTmp
                string tmpA4MPath = Path.Combine(App.AppConfigFolderPath, App.A4MTmpKey);
                // File.Copy without the overwrite argument throws when the destination exists, so
                // any older backup is removed first.
                if (File.Exists(tmpA4MPath)) {
                    File.Delete(tmpA4MPath);
                }
                File.Copy(newA4MPath, tmpA4MPath);

                // Backup A4MFull to A4MFullTmp
                string tmpA4MFullPath = Path.Combine(App.AppConfigFolderPath, App.A4MTmpKeyFull);
                if (File.Exists(tmpA4MFullPath)) {
                    File.Delete(tmpA4MFullPath);
                }
                // The A4MKeyFull backup is made only after the A4MKey copy succeeds.
                File.Copy(newA4MFullPath, tmpA4MFullPath);

            } catch(Exception) {
                returnVal = false;
            }

            return returnVal;
        }


        /// <summary>
        /// Puts the backups from _Save_A4MKeys back: A4MTmpKey is moved onto the A4MKey path and
        /// A4MTmpKeyFull onto the A4MKeyFull path. The variables named tmp hold the live key paths,
        /// and those named new hold the backup paths. A move removes the backup, so this can
        /// succeed only once per backup.
        /// </summary>
        private bool _Restore_A4MKeys() {
            bool returnVal = true;

            try {
                // Restore A4MTmp to A4M
                string tmpA4MPath = App.AppConfigFolderPath + Path.DirectorySeparatorChar + App.A4MKey;
                string tmpA4MFullPath = App.AppConfigFolderPath + Path.DirectorySeparatorChar + App.A4MKeyFull;

                string newA4MPath = App.AppConfigFolderPath + Path.DirectorySeparatorChar + App.A4MTmpKey;
                string newA4MFullPath = App.AppConfigFolderPath + Path.DirectorySeparatorChar + App.A4MTmpKeyFull;

                // File.Move fails when the destination exists, so the live file is deleted before
                // the backup is moved onto its path.
                if (File.Exists(tmpA4MPath)) {
                    File.Delete(tmpA4MPath);
                }
                // If A4MTmpKey is missing, this throws and the method returns false. By then the
                // live A4MKey has already been deleted, and the A4MKeyFull pair is left as it was.
                File.Move(newA4MPath, tmpA4MPath);

                if (File.Exists(tmpA4MFullPath)) {
                    File.Delete(tmpA4MFullPath);
                }
                File.Move(newA4MFullPath, tmpA4MFullPath);
            } catch(Exception) {
                returnVal = false;
            }

            return returnVal;
        }


        /// <summary>
        /// Removes both backup files once they are no longer needed. File.Delete does not throw for
        /// a missing file, so false comes only from errors such as a locked file or denied access.
        /// </summary>
        private bool _Delete_A4MKeys() {
            bool returnVal = true;

            try {
                string tmpA4MPath = App.AppConfigFolderPath + Path.DirectorySeparatorChar + App.A4MTmpKey;
                string tmpA4MFullPath = App.AppConfigFolderPath + Path.DirectorySeparatorChar + App.A4MTmpKeyFull;

                File.Delete(tmpA4MPath);
                File.Delete(tmpA4MFullPath);
            } catch(Exception) {
                returnVal = false;
            }

            return returnVal;
        }


        /// <summary>
        /// Renames A4MKey to A4MKeyFull, replacing any A4MKeyFull already there, so the current key
        /// is kept in the full-key slot while another license is activated.
        /// </summary>
        private bool _Move_A4MKey_To_A4MKeyFull() {
            bool returnVal = true;

            try {
                string a4mPath = App.AppConfigFolderPath + Path.DirectorySeparatorChar + App.A4MKey;
                string a4mFullPath = App.AppConfigFolderPath + Path.DirectorySeparatorChar + App.A4MKeyFull;
                // If the file already exists, then overwrite it..
                if (File.Exists(a4mFullPath)) {
                    // A file already at the destination would make File.Move throw.
                    File.Delete(a4mFullPath);
                }
                // A missing A4MKey throws here, and the method returns false with any earlier
                // A4MKeyFull already deleted.
                File.Move(a4mPath, a4mFullPath);
                File.Delete(a4mPath);
            } catch(Exception) {
                returnVal = false;
            }

            return returnVal;
        }


        /// <summary>
        /// The reverse of _Move_A4MKey_To_A4MKeyFull. It moves the file in the full-key slot back
        /// to A4MKey, replacing whatever key is there.
        /// </summary>
        private bool _Move_A4MKeyFull_To_A4MKey() {
            bool returnVal = true;

            try {
                string a4mPath = App.AppConfigFolderPath + Path.DirectorySeparatorChar + App.A4MKey;
                string a4mFullPath = App.AppConfigFolderPath + Path.DirectorySeparatorChar + App.A4MKeyFull;
                // If the file already exists, then overwrite it..
                if (File.Exists(a4mPath)) {
                    File.Delete(a4mPath);
                }
                File.Move(a4mFullPath, a4mPath);
                File.Delete(a4mFullPath);
            } catch(Exception) {
                returnVal = false;
            }

            return returnVal;
        }


        /// <summary>
        /// Deletes only the A4MKey file. This is used when the current key is a trial or light one
        /// that is not kept in the full-key slot.
        /// </summary>
        private bool _Delete_A4MKey() {
            bool returnVal = true;

            try {
                string newA4MPath = Path.Combine(App.AppConfigFolderPath, App.A4MKey);
                // Delete A4M
                File.Delete(newA4MPath);
            } catch(Exception) {
                returnVal = false;
            }

            return returnVal;
        }


        /// <summary>
        /// True while SetLicense is changing license files after the query console run succeeds. It
        /// is reset to false on both of SetLicense's return paths.
        /// </summary>
        public bool IsIntoSetLicense { get; set; }


        /// <summary>
        /// Switches to newA4MEdition, either by returning to the previous full edition or by
        /// activating a new code. First it backs up the key files, then it parks or drops the
        /// current key. A failed return to the previous edition restores the backups. Every other
        /// path ends by updating the UI for the new license and reloading folder trees and news.
        /// </summary>
        public void SetLicense(A4MEdition newA4MEdition, string activationCode = "", string activationPassword = "") {
            // No switch is needed when the edition matches, is not None, and has the same trial
            // status. For example, a full Investigator chosen again just reloads the main page.
            // When the current edition is None, this path is never taken.
            if (_currentA4MEdition.Edition == newA4MEdition.Edition 
                && _currentA4MEdition.Edition != Edition.None
                && newA4MEdition.IsTrial == A4MLicense.IsTrialVersion) {
                LoadMainPage(false);
                return;
            }

            A4MQueryConsoleModel a4MQueryConsoleModel = A4MQueryConsoleModel.Get(false);
            // When the query console model's Run returns false, nothing is changed and
            // IsIntoSetLicense stays as it was.
            if(a4MQueryConsoleModel.Run()) {
                IsIntoSetLicense = true;
                //-------------------------
                // Save A4M keys
                //-------------------------
                _Save_A4MKeys();
                // The current key is dealt with only if it exists and a real edition is being
                // chosen. A trial or Converter Light key is deleted. Any other key is moved to the
                // full-key slot so the user can come back to it later.
                if(File.Exists(App.AppConfigFolderPath + Path.DirectorySeparatorChar + App.A4MKey)
                        && newA4MEdition.Edition != Edition.None) {
                    if(A4MLicense.IsTrialVersion || A4MLicense.IsConverterLightEdition) {
                        _Delete_A4MKey();
                    } else {
                        _Move_A4MKey_To_A4MKeyFull();
                    }
                }
                LicenseArgs licenseArgs = null;
                // Taken when the user returns, without a trial, to the full edition recorded as
                // previous. The parked key in the full-key slot becomes the active A4MKey again
                // and is checked with GetLicense.
                if(newA4MEdition.Edition == A4MLicense.PreviousFullEdition
                        && !newA4MEdition.IsTrial
                        && A4MLicense.PreviousFullEdition != Edition.None) { // Changed license from edition is (back) to "previous edition"
                    _Move_A4MKeyFull_To_A4MKey();
                    licenseArgs = a4MQueryConsoleModel.GetLicense();
                    // A non-zero ErrorCode means the parked key was not accepted. The previous
                    // edition is marked as expired, the edition menu is refreshed, the backups
                    // from _Save_A4MKeys are put back, and the error is shown before returning.
                    // The UI is not prepared for a new license on this path.
                    if(licenseArgs.ErrorCode != 0) {
                        A4MLicense.IsPreviousEditionExpired = true;
                        UpdateUI_EditionMenuItems();
                        _Restore_A4MKeys();
                        _ShowLicenseValidationErrorMessage(ref licenseArgs);
                        IsIntoSetLicense = false;
                        return;
                    } else {
                        // The key is valid, so the backups are no longer needed, and the
                        // previous-edition record is cleared because it is now the active edition.
                        _Delete_A4MKeys();
                        A4MLicense.ResetPreviousEdition();
                    }
                } else { // Clicked (trial) edition in recoverAccess menu
                    // On this path the backups are deleted before the new code is activated, so
                    // the old key files cannot be restored here if activation fails.
                    _Delete_A4MKeys();
                    string newActivationCode;
                    // Converter, ConverterLight, Investigator and Enterprise use fixed codes from
                    // A4MCommandSetLicense. Every other edition value uses the activationCode
                    // argument, which defaults to an empty string.
                    switch(newA4MEdition.Edition) {
                        case Edition.Converter:
                            newActivationCode = A4MCommandSetLicense.ActivationCode_Converter;
                            break;
                        case Edition.ConverterLight:
                            newActivationCode = A4MCommandSetLicense.ActivationCode_ConverterLight;
                            break;
                        case Edition.Investigator:
                            newActivationCode = A4MCommandSetLicense.ActivationCode_Investigator;
                            break;
                        case Edition.Enterprise:
                            newActivationCode = A4MCommandSetLicense.ActivationCode_Enterprise;
                            break;
                        default:
                            newActivationCode = activationCode;
                            break;
                    }
                    licenseArgs = a4MQueryConsoleModel.SetLicense(newActivationCode, activationPassword);
                    // Set to whether the activation left an A4MKey file in the config folder.
                    KeyFoundOnStartup = File.Exists(App.AppConfigFolderPath + Path.DirectorySeparatorChar + App.A4MKey);
                }
                // Both the success path of the previous-edition branch and the activation branch
                // reach this point with the licenseArgs they produced.
                _PrepareUIAccordingToLicense(licenseArgs, false);
                Project.ReloadSourceFolderTreesIfNeedBe();
                ReloadAllNewsIfNeedBe();
                IsIntoSetLicense = false;
            }
        }


        /// <summary>
        /// Reloads the news panels that are currently shown. A selected news page reloads both its
        /// news and blog inserts, and a selected home page reloads its news insert. Panels that are
        /// not shown are not reloaded.
        /// </summary>
        private void ReloadAllNewsIfNeedBe() {
            if (IsNewsPageSelected) {
                NewsPage.NewsInsertPage.ReloadNews();
            }
            if (IsNewsPageSelected) {
                NewsPage.BlogInsertPage.ReloadNews();
            }
            if (IsHomePageSelected) {
                HomePage.NewsInsertPage.ReloadNews();
            }
        }

    }
}
