/*
 * Backs an editor for one IMAP account stored as an INI file whose values sit in the IMAP_Account
 * section. LoadIMAPFile fills the properties from an existing file, and LoadImapConfig can fill
 * host, user, port and OAuth2 from A4MQueryConsoleModel. SaveIMAPFile writes the properties back
 * under a name built from EmailAddress. Load and save both build a snapshot string of host, user
 * name, password, port and security, and saving compares the new snapshot with the previous one to
 * set IsModified. The password is decrypted on load and encrypted on save through
 * StringEncryptDecrypt, unless the file carries an ExpiryDate, in which case it passes through
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SyviZa.Model;
using SyviZa.Tools;


namespace SyviZa.ViewModel
{
  public class IMAPEditor_VM : MVVM.Base_VM
  {
    /// <summary>
    /// Maps each SSL value to the text shown for it; the constructor fills it once with five
    /// entries.
    /// </summary>
    public Dictionary<SSL, string> SSL_DisplayOptions
    {
      get;
      private set;
    }


    /// <summary>
    /// Scratch buffer built only inside LoadIMAPFile and SaveIMAPFile and reset to empty after each
    /// use.
    /// </summary>
    private string _trickString;              // represents a string that concatenates fields to check if their value is changed
    /// <summary>
    /// Snapshot of host, user, password, port and security from the last load or successful save;
    /// SaveIMAPFile compares its new snapshot against it.
    /// </summary>
    private string _savTrickString;           // saved trickstring for file


    private string _connectionSecurity;
    private string _securedPassword;
    private string _serverHost;
    private string _serverPort;
    private int _serverTimeout;
    private bool _useLogFile;

    private string _userName;
    private string _emailAddress;             // email address of the account
    private bool _isValidEmailAddress;
    private bool _showEmailAddressError;
    private bool _areAllFieldsFilled;
    /// <summary>
    /// Stays null until LoadIMAPFile runs, in which case SaveIMAPFile leaves ImapFileToDelete null.
    /// </summary>
    private string _savImapFileName;          // base name of the file loaded, with extension. Used to delete old file when modifying email address field
    /// <summary>
    /// Set during load only when the file has an ExpiryDate key; it decides whether passwords go
    /// through StringEncryptDecrypt or are kept exactly as written.
    /// </summary>
    private bool _hasExpiryDate;
    private string _expiryDate;

    private double _zoom;





    /// <summary>
    /// Defaults for a new account are Auto security, port 993, a 90 second timeout and log file on,
    /// with no expiry date.
    /// </summary>
    public IMAPEditor_VM(double zoom)
    {
      this.Zoom = zoom;

      // SSL settings
      SSL_DisplayOptions = new Dictionary<SSL, string>
        {
            { SSL.None,     "(None)" },
            { SSL.Auto,     "Auto" },
            { SSL.StartTLS, "StartTLS" },
            { SSL.SSL_TLS,  "SSL/TLS" },
            { SSL.OAUTH2,   "OAuth2" }
        };

      // Both snapshots start empty, so a save with no prior load compares against an empty string.
      _trickString = "";
      _savTrickString = "";
      this.IsModified = false;

      this.IsModeEdition = false;

      this.ConnectionSecurity = "Auto";
      this.ServerPort = "993";
      this.ServerTimeout = 90;
      this.UseLogFile = true;

      this.EmailAddress = "";

      this.HasExpiryDate = false;
      _expiryDate = "";

      this.CanceledByUser = false;
    }





    //---------------------------------------------------------------------------
    public void LoadIMAPFile(string ImapFilePath)
    {
      // Recorded before the try block, so the name is kept even when reading fails; SaveIMAPFile
      // compares it with the name built from EmailAddress.
      this._savImapFileName = Path.GetFileName(ImapFilePath);

      try
      {
        IniFileReader reader = new IniFileReader(ImapFilePath);

        reader.ReadFile();

        string sValue;
        bool bValue;
        int iValue;

        // Written to the fields directly, so no change notification fires for HasExpiryDate during
        // the load.
        if (reader.Read("IMAP_Account", "ExpiryDate", out sValue))
        {
          _hasExpiryDate = true;
          _expiryDate = sValue;
        }


        if (reader.Read("IMAP_Account", "ServerHost", out sValue))
          this.ServerHost = sValue;

        if (reader.Read("IMAP_Account", "UserName", out sValue))
          this.UserName = sValue;

        // A non-empty SecuredPassword is used as is when an ExpiryDate exists; otherwise it is
        // decrypted and kept only if ErrorCode is 0. An empty or missing SecuredPassword falls
        // back to the plain Password key.
        if (reader.Read("IMAP_Account", "SecuredPassword", out sValue))
        {
          if (sValue != "")
          {
            if (_hasExpiryDate)
              this.SecuredPassword = sValue;
            else
            {
              var ret = A4MQueryConsoleModel.Get().StringEncryptDecrypt(false, sValue);
              if (ret.ErrorCode == 0)
                this.SecuredPassword = ret.Result;
            }
          }
          else if (reader.Read("IMAP_Account", "Password", out sValue))
            this.SecuredPassword = sValue;
        }
        else if (reader.Read("IMAP_Account", "Password", out sValue))
          this.SecuredPassword = sValue;

        if (reader.Read("IMAP_Account", "ServerPort", out sValue))
          this.ServerPort = sValue;

        if (reader.Read("IMAP_Account", "ConnectionSecurity", out sValue))
        {
          // The file spells it SSL/TLS while the property uses SSL_TLS, the SSL member name;
          // SaveIMAPFile reverses this mapping.
          if (sValue == "SSL/TLS")
            this.ConnectionSecurity = "SSL_TLS";
          else
            this.ConnectionSecurity = sValue;
        }

        if (reader.Read("IMAP_Account", "UseLogFile", out bValue))
          this.UseLogFile = bValue;

        // Runs after the UseLogFile read, so any non-empty LogFile turns logging on even when
        // UseLogFile is false in the file.
        if (reader.Read("IMAP_Account", "LogFile", out sValue))
        {
          if (sValue != "")
            this.UseLogFile = true;
        }

        if (reader.Read("IMAP_Account", "InvalidChars", out sValue))
          this.InvalidChars = sValue;

        if (reader.Read("IMAP_Account", "LogFile", out sValue))
          this.LogFile = sValue;

        if (reader.Read("IMAP_Account", "MaxEmailSize", out iValue))
          this.MaxEmailSize = iValue;

        if (reader.Read("IMAP_Account", "MaxFolderLength", out iValue))
          this.MaxFolderLength = iValue;

        if (reader.Read("IMAP_Account", "MaxPathLength", out iValue))
          this.MaxPathLength = iValue;

        // The Password key is also kept in its own property, so SaveIMAPFile can write it back
        // separately from SecuredPassword.
        if (reader.Read("IMAP_Account", "Password", out sValue))
          this.Password = sValue;
        
        if (reader.Read("IMAP_Account", "ServerTimeout", out iValue))
          this.ServerTimeout = iValue;

        if (reader.Read("IMAP_Account", "UseProxy", out sValue))
          this.UseProxy = sValue;

        if (reader.Read("IMAP_Account", "EmailAddress", out sValue))
          this.EmailAddress = sValue;

        // With no EmailAddress key, the address is taken from the file name.
        if (this.EmailAddress == "")
        {
          // keep name of file
          string fileName = Path.GetFileName(ImapFilePath);
          this.EmailAddress = fileName.Substring(0, fileName.Length - 9);  // remove .imap.ini
        }

        // Snapshot order is host, user, password, port, security, the same order SaveIMAPFile
        // uses; here the password part is SecuredPassword after any decryption.
        _trickString += this.ServerHost;
        _trickString += this.UserName;
        _trickString += this.SecuredPassword;
        _trickString += this.ServerPort;
        _trickString += this.ConnectionSecurity;
        _savTrickString = _trickString;
        _trickString = "";
      }
      catch
      {
      }
    }





    //---------------------------------------------------------------------------
    public void LoadImapConfig(string emailAddress)
    {
      // Fields are copied only when a result comes back with ErrorCode 0; otherwise the current
      // values stay.
      GetImapConfigArgs imapConfig = A4MQueryConsoleModel.Get().GetImapConfig(emailAddress);

      if (imapConfig != null && imapConfig.ErrorCode == 0)
      {
        this.EmailAddress = imapConfig.EmailAddress;             // ignores emailaddress parameter and takes emailaddress returned by QueryConsole
        this.UserName = imapConfig.UserName;
        this.ServerHost = imapConfig.ServerHost;
        this.ServerPort = imapConfig.ServerPort.ToString();
        // UseOAuth2 is a plain property and raises no change notification.
        this.UseOAuth2 = imapConfig.UseOAuth2;
      }

      // Called whether or not the lookup succeeded.
      App.DoEvents();
    }





    /// <summary>
    /// Does nothing without an email address. An empty password keeps the current SecuredPassword,
    /// which a load without an expiry date holds decrypted. The password is stored as given when
    /// there is an expiry date, or encrypted (true) when there is none. When the file can't be
    /// written, LastImapFilePath and ImapFileToDelete are cleared, so the caller neither selects it
    /// nor deletes the file it was to replace.
    /// </summary>
    public void SaveIMAPFile(string password = "")
    {
      if (string.IsNullOrEmpty(this.EmailAddress))
        return;

      // Cleared before writing and set again only after a successful write, so a failed or thrown
      // save leaves it false.
      this.IsModified = false;

      try
      {
        string thisImapFileName = this.EmailAddress + App.ImapIniExt;
        // A different name, for example after the email address was edited, marks the loaded file
        // for deletion. When the names match, ImapFileToDelete keeps whatever value it already
        // held.
        if (thisImapFileName != _savImapFileName)
          this.ImapFileToDelete = _savImapFileName == null ? null : Path.Combine(App.ImapFilesFolderPath, _savImapFileName);

        this.LastImapFilePath = Path.Combine(App.ImapFilesFolderPath, thisImapFileName);
        IniFileWriter iniFile = new IniFileWriter(this.LastImapFilePath);

        // With no expiry date, SaveIMAPFile() after a load re-encrypts the decrypted
        // SecuredPassword, while SaveIMAPFile("new") encrypts "new". A failed encryption leaves
        // SecuredPassword unchanged.
        string newPassword = password != "" ? password : this.SecuredPassword;
        if (!string.IsNullOrEmpty(newPassword))
        {
          if (_hasExpiryDate)
            this.SecuredPassword = newPassword;
          else
          {
            var ret = A4MQueryConsoleModel.Get().StringEncryptDecrypt(true, newPassword);
            if (ret.ErrorCode == 0)
              this.SecuredPassword = ret.Result;
          }
        }

        // create file content   /////////
        iniFile.AddSectionWithoutNewLine("IMAP_Account");

        // Reverses the load-time mapping, so the file gets SSL/TLS.
        string sValue = (this.ConnectionSecurity == "SSL_TLS") ? "SSL/TLS" : this.ConnectionSecurity;
        iniFile.AddLine("ConnectionSecurity", sValue);

        iniFile.AddLine("SecuredPassword", this.SecuredPassword);
        if (_hasExpiryDate)
          iniFile.AddLine("ExpiryDate", _expiryDate);

        iniFile.AddLine("ServerHost", this.ServerHost);
        iniFile.AddLine("ServerPort", this.ServerPort);  // default 993
        iniFile.AddLine("UseLogFile", this.UseLogFile);
        iniFile.AddLine("UserName", this.UserName);

        // Empty strings here, and zero numbers below, are written through AddKey rather than
        // AddLine; UseProxy, UseLogFile and EmailAddress always go through AddLine.
        if (this.InvalidChars == "")
          iniFile.AddKey("InvalidChars");
        else
          iniFile.AddLine("InvalidChars", this.InvalidChars);

        if (this.LogFile == "")
          iniFile.AddKey("LogFile");
        else
          iniFile.AddLine("LogFile", this.LogFile);

        if (this.Password == "")
          iniFile.AddKey("Password");
        else
          iniFile.AddLine("Password", this.Password);

        if (this.MaxEmailSize == 0)
          iniFile.AddKey("MaxEmailSize");
        else
          iniFile.AddLine("MaxEmailSize", this.MaxEmailSize);

        if (this.MaxFolderLength == 0)
          iniFile.AddKey("MaxFolderLength");
        else
          iniFile.AddLine("MaxFolderLength", this.MaxFolderLength);

        if (this.MaxPathLength == 0)
          iniFile.AddKey("MaxPathLength");
        else
          iniFile.AddLine("MaxPathLength", this.MaxPathLength);

        if (this.ServerTimeout == 0)
          iniFile.AddKey("ServerTimeout");
        else
          iniFile.AddLine("ServerTimeout", this.ServerTimeout);

        iniFile.AddLine("UseProxy", this.UseProxy);
        iniFile.AddLine("EmailAddress", this.EmailAddress);


        bool inUtf8 = false;
        // A non-zero result from WriteFile counts as failure, and the method returns before the
        // snapshot, so IsModified stays false.
        if (iniFile.WriteFile(inUtf8) != 0)
        {
          this.LastImapFilePath = null;
          this.ImapFileToDelete = null;
          return;
        }

        // Built from the password argument as passed, so a call with the default empty argument
        // adds nothing for the password.
        _trickString += this.ServerHost;
        _trickString += this.UserName;
        _trickString += password;
        _trickString += this.ServerPort;
        _trickString += this.ConnectionSecurity;
        // IsModified becomes true when the concatenation of the five values differs from the
        // previous snapshot; the new snapshot then replaces it.
        this.IsModified = (_trickString != _savTrickString);
        _savTrickString = _trickString;
        _trickString = "";
      }
      catch
      {
        this.LastImapFilePath = null;
        this.ImapFileToDelete = null;
      }
    }




    /// <summary>
    /// LoadIMAPFile and SaveIMAPFile use the field directly; the setter notifies only on an actual
    /// change.
    /// </summary>
    public bool HasExpiryDate
    {
      get
      {
        return _hasExpiryDate;
      }

      set
      {
        if (_hasExpiryDate != value)
        {
          _hasExpiryDate = value;
          NotifyPropertyChanged("HasExpiryDate");
        }
      }
    }




    /// <summary>
    /// Holds text, not an SSL value; values such as SSL_TLS and Auto match SSL member names.
    /// </summary>
    public string ConnectionSecurity
    {
      get
      {
        return _connectionSecurity;
      }

      set
      {
        if (_connectionSecurity != value)
        {
          _connectionSecurity = value;
          NotifyPropertyChanged("ConnectionSecurity");
        }
      }
    }





    /// <summary>
    /// SaveIMAPFile writes zero through AddKey with no value.
    /// </summary>
    public int ServerTimeout
    {
      get
      {
        return _serverTimeout;
      }

      set
      {
        if (_serverTimeout != value)
        {
          _serverTimeout = value;
          NotifyPropertyChanged("ServerTimeout");
        }
      }
    }




    /// <summary>
    /// After loading a file without an expiry date this holds the decrypted password, and after
    /// saving such a file it holds the encrypted one.
    /// </summary>
    public string SecuredPassword
    {
      get
      {
        return _securedPassword;
      }

      set
      {
        if (_securedPassword != value)
        {
          _securedPassword = value;
          NotifyPropertyChanged("SecuredPassword");
        }
      }
    }


    /// <summary>
    /// The change test compares the untrimmed value, so assigning " host" when "host" is stored
    /// still notifies; a null value throws in Trim.
    /// </summary>
    public string ServerHost
    {
      get
      {
        return _serverHost;
      }

      set
      {
        if (_serverHost != value)
        {
          _serverHost = value.Trim();
          NotifyPropertyChanged("ServerHost");
        }
      }
    }


    /// <summary>
    /// Kept as text and trimmed the same way as ServerHost; LoadImapConfig converts the numeric
    /// port with ToString.
    /// </summary>
    public string ServerPort
    {
      get
      {
        return _serverPort;
      }

      set
      {
        if (_serverPort != value)
        {
          _serverPort = value.Trim();
          NotifyPropertyChanged("ServerPort");
        }
      }
    }


    public bool UseOAuth2
    {
      get;
      set;
    }


    public bool UseLogFile
    {
      get
      {
        return _useLogFile;
      }

      set
      {
        if (_useLogFile != value)
        {
          _useLogFile = value;
          NotifyPropertyChanged("UseLogFile");
        }
      }
    }


    /// <summary>
    /// Trimmed on set, using the same untrimmed change test as ServerHost.
    /// </summary>
    public string UserName
    {
      get
      {
        return _userName;
      }

      set
      {
        if (_userName != value)
        {
          _userName = value.Trim();
          NotifyPropertyChanged("UserName");
        }
      }
    }


    /// <summary>
    /// Not trimmed; SaveIMAPFile uses it unchanged as the file name stem, and an empty or null
    /// value makes the save return at once.
    /// </summary>
    public string EmailAddress
    {
      get
      {
        return _emailAddress;
      }

      set
      {
        if (_emailAddress != value)
        {
          _emailAddress = value;
          NotifyPropertyChanged("EmailAddress");
        }
      }
    }


    public bool IsValidEmailAddress
    {
      get
      {
        return _isValidEmailAddress;
      }

      set
      {
        if (_isValidEmailAddress != value)
        {
          _isValidEmailAddress = value;
          NotifyPropertyChanged("IsValidEmailAddress");
        }
      }
    }


    public bool ShowEmailAddressError
    {
      get
      {
        return _showEmailAddressError;
      }

      set
      {
        if (_showEmailAddressError != value)
        {
          _showEmailAddressError = value;
          NotifyPropertyChanged("ShowEmailAddressError");
        }
      }
    }


    public bool AreAllFieldsFilled
    {
      get
      {
        return _areAllFieldsFilled;
      }

      set
      {
        if (_areAllFieldsFilled != value)
        {
          _areAllFieldsFilled = value;
          NotifyPropertyChanged("AreAllFieldsFilled");
        }
      }
    }


    public double Zoom
    {
      get
      {
        return _zoom;
      }

      set
      {
        if (_zoom != value)
        {
          _zoom = value;
          NotifyPropertyChanged("Zoom");
        }
      }
    }


    /// <summary>
    /// SaveIMAPFile writes an empty value through AddKey with no value.
    /// </summary>
    public string InvalidChars
    {
      get;
      set;
    }


    /// <summary>
    /// SaveIMAPFile writes an empty value through AddKey; on load, any non-empty value also turns
    /// UseLogFile on.
    /// </summary>
    public string LogFile
    {
      get;
      set;
    }


    /// <summary>
    /// Set by LoadIMAPFile only when the Read call succeeds; zero is saved as a key with no value.
    /// </summary>
    public int MaxEmailSize
    {
      get;
      set;
    }


    public int MaxFolderLength
    {
      get;
      set;

    }


    public int MaxPathLength
    {
      get;
      set;
    }


    /// <summary>
    /// Taken from the Password key on load and written back as its own key, separate from
    /// SecuredPassword.
    /// </summary>
    public string Password
    {
      get;
      set;
    }




    public int Namespace
    {
      get;
      set;
    }


    public string UseProxy
    {
      get;
      set;
    }


    /// <summary>
    /// Starts false in the constructor and is set by SaveIMAPFile only after a successful write.
    /// </summary>
    public bool IsModified
    {
      get;
      set;
    }

    public bool IsModeEdition
    {
      get;
      set;
    }

    /// <summary>
    /// Full path of the previously loaded file when a save produced a different name; null after a
    /// failed save.
    /// </summary>
    public string ImapFileToDelete
    {
      get;
      set;
    }

    /// <summary>
    /// Full path of the file last written, or null when the save failed or threw.
    /// </summary>
    public string LastImapFilePath
    {
      get;
      set;
    }

    /// <summary>
    /// The constructor sets it to false.
    /// </summary>
    public bool CanceledByUser
    {
      get;
      set;
    }

    public int ExitCode
    {
      get;
      set;
    }
  }
}
