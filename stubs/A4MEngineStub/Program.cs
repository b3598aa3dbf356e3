// A4MEngineStub: a plain STAND-IN for the separate console engine (a4m-32.exe / a4m-64.exe) that SyviZa starts and
// drives. It is NOT the engine: it converts no mail and runs no session. It grants no licence: GetLicense, SetLicense
// and ImportKey always refuse (error 30, invalid key file); it reads and makes no key, edition or trial.
// Protocol, as the program's own code sends and parses it: one compact JSON object a line on standard input and
// output, UTF-8 without BOM; {"ProgressType":"Initializing"} first; each reply carries the request's "Command" and an
// "ErrorCode"; Quit is answered with {"ProgressType":"Finalizing"} and exit 0; a start with -CleanUp ends at once.
// What it keeps lives in A4MStubData/ beside the executable, created on demand: the program's folders (GetConfigPath),
// Proxy-<type>.json and OAuth-<provider>.json (what SetProxy / SetOAuthClientInfo were given), and AiProviders.json if
// one is put there (a JSON array of providers in the shape GetAiModels returns; without it, no providers).

using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace A4MEngineStub
{
    /// <summary>
    /// Reads request lines until Quit or the end of input, passes each parsed object to Answer and
    /// writes back the reply. A line that is not JSON gets no reply at all, only a message on
    /// standard error. Any exception inside a handler becomes ErrorCode 1 with the innermost
    /// exception's message. Stored or default settings are merged into the reply's top level beside
    /// Command and ErrorCode, not placed under Result. Machine facts come from the registry on
    /// Windows and from /sys or /etc files elsewhere, and a hardware signature here is the SHA-256
    /// hex of a '|'-joined string of those facts. Cache and temp roots set by SetCacheTempRoot last
    /// only for the process and fall back to A4MStubData on each new start.
    /// </summary>
    static class Program
    {
        const int NotDone = 1;
        const int InvalidKeyFile = 30;
        const string NtKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        static readonly string ExeFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        static readonly string DataFolder = Path.Combine(ExeFolder, "A4MStubData");
        static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
        static string _cacheRoot = Path.Combine(DataFolder, "Cache");
        static string _tempRoot = Path.Combine(DataFolder, "Temp");

        static int Main(string[] args)
        {
            if (args.Any(a => a.Equals("-CleanUp", StringComparison.OrdinalIgnoreCase)))
                return 0;

            var input = new StreamReader(Console.OpenStandardInput(), new UTF8Encoding(false));
            var output = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true };
            output.WriteLine("{\"ProgressType\":\"Initializing\"}");
            string line;
            while ((line = input.ReadLine()) != null)
            {
                JObject request;
                try { request = JObject.Parse(line); }
                catch (JsonException e) { Console.Error.WriteLine(e.Message); continue; }
                string command = (string)request["Command"];
                if (command == "Quit")
                    break;
                JObject reply;
                try { reply = Answer(command, request); }
                catch (Exception e) { reply = Reply(command, NotDone, e.GetBaseException().Message); }
                output.WriteLine(reply.ToString(Formatting.None));
            }
            output.WriteLine("{\"ProgressType\":\"Finalizing\"}");
            return 0;
        }

        static JObject Answer(string command, JObject request)
        {
            switch (command)
            {
                case "GetOutlookSetup":
                    return Reply(command, result: "none");   // no Outlook is reached through the stand-in
                case "GetWindowsInfo":
                    return WindowsInfo(command);
                case "GetConfigPath":
                    return ConfigPath(command);
                case "GetOAuthClientInfo":
                    return Merge(Reply(command, result: 0), Read("OAuth-" + request["Provider"], new JObject {
                        ["Enabled"] = false, ["Provider"] = request["Provider"], ["AccessType"] = "", ["TenantID"] = "",
                        ["ClientID"] = "", ["ClientSecret"] = "", ["RedirectUrl"] = "", ["UserAgent"] = "" }));
                case "SetOAuthClientInfo":
                    return Merge(Reply(command, result: 0), Store("OAuth-" + request["Provider"], request));
                case "GetAiModels":
                    return Reply(command, result: new JObject { ["providers"] = Read("AiProviders", new JArray()) });
                case "SetCacheTempRoot":
                    _cacheRoot = string.IsNullOrEmpty((string)request["CacheFolder"]) ? _cacheRoot : (string)request["CacheFolder"];
                    _tempRoot = string.IsNullOrEmpty((string)request["TempFolder"]) ? _tempRoot : (string)request["TempFolder"];
                    Directory.CreateDirectory(_cacheRoot);
                    Directory.CreateDirectory(_tempRoot);
                    return Reply(command, result: _tempRoot);
                case "ClearTempResources":
                    foreach (var entry in Directory.CreateDirectory(_tempRoot).EnumerateFileSystemInfos())
                    {
                        try { if (entry is DirectoryInfo folder) folder.Delete(true); else entry.Delete(); }
                        catch (IOException) { }   // in use: left for a later run
                    }
                    return Reply(command);
                case "GetLicense":
                case "SetLicense":
                case "ImportKey":
                    return Reply(command, InvalidKeyFile, "The engine stand-in grants no licence.", 0);
                case "GetProxy":
                    return Merge(Reply(command), Read("Proxy-" + request["ProxyType"], new JObject {
                        ["ProxyType"] = request["ProxyType"], ["Enabled"] = false, ["UseRegistry"] = true, ["Server"] = "",
                        ["Port"] = JValue.CreateNull(), ["Protocol"] = "", ["UserName"] = "", ["Password"] = "" }));
                case "SetProxy":
                    return Merge(Reply(command), Store("Proxy-" + request["ProxyType"], request));
                case "CheckProxy":
                    return CheckProxy(command, request);
                case "GetHardwareSig":
                    return HardwareSig(command, request);
                case "GetSessionUID":    // a new id on each request
                    return Reply(command, result: Guid.NewGuid().ToString("N").ToUpperInvariant());
                case "CheckAppUpdate":   // no update service: the program reads "unknown" as nothing to offer
                    return Reply(command, result: new JObject { ["DownloadType"] = "unknown" });
                case "GetAppNews":       // no update service: no news
                    return Reply(command, result: new JObject { ["Data"] = new JObject { ["Items"] = new JArray() } });
                default:
                    // Every command not listed above, including any that would convert mail or run
                    // a session, gets ErrorCode 1 in this stub rather than being carried out.
                    return Reply(command, NotDone, command + " is not provided by the engine stand-in.");
            }
        }

        static JObject Reply(string command, int errorCode = 0, string errorMsg = null, JToken result = null)
        {
            var reply = new JObject { ["Command"] = command, ["ErrorCode"] = errorCode };
            if (errorMsg != null)
                reply["ErrorMsg"] = errorMsg;
            if (result != null)
                reply["Result"] = result;
            return reply;
        }

        static JObject Merge(JObject reply, JToken kept)
        {
            reply.Merge(kept);
            return reply;
        }

        static JToken Read(string name, JToken fallback)
        {
            string path = Path.Combine(DataFolder, name + ".json");
            return File.Exists(path) ? JToken.Parse(File.ReadAllText(path)) : fallback;
        }

        static JObject Store(string name, JObject request)
        {
            var kept = (JObject)request.DeepClone();
            kept.Remove("Command");
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(Path.Combine(DataFolder, name + ".json"), kept.ToString());
            return kept;
        }

        static JObject WindowsInfo(string command)
        {
            bool server = IsWindows && (Registry.GetValue(NtKey, "InstallationType", "") as string ?? "").StartsWith("Server");
            var reply = Reply(command, result: 0);
            reply["Win64"] = Environment.Is64BitOperatingSystem;
            reply["WinServer"] = server;
            reply["OnNetwork"] = NetworkInterface.GetIsNetworkAvailable();
            reply["WinVersion"] = WinVersion(server);
            return reply;
        }

        // The program's codes: 0 unknown, 3 Windows 7, 4 Windows 8, 5 Windows 10, 6 Windows Server, 7 Windows 8.1,
        // 8 Windows Server 2012 R2, 9 Windows 11, 10 Windows Server 2016.
        static string WinVersion(bool server)
        {
            if (!IsWindows)
                return "0";
            object major = Registry.GetValue(NtKey, "CurrentMajorVersionNumber", null);   // set from Windows 10 on
            string version = major != null ? major + "." + Registry.GetValue(NtKey, "CurrentMinorVersionNumber", 0) : Registry.GetValue(NtKey, "CurrentVersion", "") as string;
            int.TryParse(Registry.GetValue(NtKey, "CurrentBuildNumber", "0") as string, out int build);
            switch (version)
            {
                case "6.1": return server ? "6" : "3";
                case "6.2": return server ? "6" : "4";
                case "6.3": return server ? "8" : "7";
                case "10.0": return server ? (build == 14393 ? "10" : "6") : (build >= 22000 ? "9" : "5");
                default: return "0";
            }
        }

        static JObject ConfigPath(string command)
        {
            var reply = Reply(command, result: 0);
            reply["App"] = ExeFolder;
            foreach (string name in new[] { "Documents", "AppConfig", "Cache", "Temp", "IMAP", "OAuthTokens", "AiPrompts", "Projects",
                "UserScripts", "Scripts", "UserDictionaries", "Dictionaries", "UserTemplates", "Templates", "UserSessionTemplates", "SessionTemplates" })
                reply[name] = Directory.CreateDirectory(Path.Combine(DataFolder, name)).FullName;
            char s = Path.DirectorySeparatorChar;   // not Path.Combine: .NET Framework refuses '<' in paths
            reply["Logs"] = "<ProjectPath>" + s + "Logs" + s + "<SessionName>";
            reply["SearchLists"] = "<ProjectPath>" + s + "SearchLists";
            reply["Tokenization"] = "<ProjectPath>" + s + "Tokenization";
            reply["OnUsbKey"] = new DriveInfo(Path.GetPathRoot(ExeFolder)).DriveType == DriveType.Removable;
            return reply;
        }

        static JObject CheckProxy(string command, JObject request)
        {
            var reply = Merge(Reply(command), request);
            string server = (string)request["Server"];
            int port = (int?)request["Port"] ?? 0;
            if ((bool?)request["Enabled"] != true)
                return Merge(reply, new JObject { ["ErrorMsg"] = "The proxy is not enabled: no connection tried." });
            if ((bool?)request["UseRegistry"] == true)
            {
                // The system proxy: "host:port" or "http=host:port;https=host:port" (the first entry is tried).
                string system = IsWindows ? Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings", "ProxyServer", "") as string ?? "" : "";
                string entry = system.Split(';').Select(p => p.Substring(p.IndexOf('=') + 1)).First();
                int colon = entry.LastIndexOf(':');
                server = colon < 0 ? entry : entry.Substring(0, colon);
                port = colon < 0 ? 80 : int.Parse(entry.Substring(colon + 1));
            }
            try
            {
                if (string.IsNullOrEmpty(server))
                    throw new ArgumentException("No proxy server is set.");
                using (var client = new TcpClient())
                {
                    if (!client.ConnectAsync(server, port).Wait(4000))
                        throw new TimeoutException("No answer from " + server + ":" + port + " within 4 seconds.");
                }
            }
            catch (Exception e)
            {
                reply["ErrorCode"] = NotDone;
                reply["ErrorMsg"] = e.GetBaseException().Message;
            }
            return reply;
        }

        static JObject HardwareSig(string command, JObject request)
        {
            string type = (string)request["Type"], drive = (string)request["Drive"], source;
            const string bios = @"HARDWARE\DESCRIPTION\System\BIOS", dmi = "/sys/class/dmi/id/";
            switch (type)
            {
                case "USB":
                    var d = new DriveInfo(string.IsNullOrEmpty(drive) ? Path.GetPathRoot(ExeFolder) : drive);
                    source = d.Name + "|" + d.VolumeLabel + "|" + d.DriveFormat + "|" + d.TotalSize;   // throws when not ready
                    break;
                case "Computer":
                    source = Environment.MachineName + "|" + Sys(@"SOFTWARE\Microsoft\Cryptography", "MachineGuid", "/etc/machine-id");
                    break;
                case "BIOS":
                    source = Sys(bios, "SystemManufacturer", dmi + "sys_vendor") + "|" + Sys(bios, "SystemProductName", dmi + "product_name")
                        + "|" + Sys(bios, "BIOSVersion", dmi + "bios_version") + "|" + Sys(bios, "BIOSReleaseDate", dmi + "bios_date");
                    break;
                case "VM":               // a virtual machine: its BIOS product and serial (where the system reports one), with the machine id
                    source = Sys(bios, "SystemProductName", dmi + "product_name") + "|" + Sys(bios, "SystemSerialNumber", dmi + "product_serial")
                        + "|" + Sys(@"SOFTWARE\Microsoft\Cryptography", "MachineGuid", "/etc/machine-id");
                    break;
                case "Account":
                    source = Environment.UserDomainName + "\\" + Environment.UserName;
                    break;
                case "MAC":
                    source = string.Join("|", NetworkInterface.GetAllNetworkInterfaces()
                        .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback).Select(n => n.GetPhysicalAddress().ToString()));
                    break;
                default:
                    return Reply(command, NotDone, "The signature type " + type + " is not provided by the engine stand-in.");
            }
            using (var sha = SHA256.Create())
            {
                var reply = Reply(command, result: BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(source))).Replace("-", ""));
                reply["Type"] = type;
                reply["Drive"] = drive;
                return reply;
            }
        }

        // A machine value: from the registry (HKLM) on Windows, else from a system file where there is one.
        static string Sys(string key, string value, string file)
        {
            if (IsWindows)
                return Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + key, value, "")?.ToString() ?? "";
            return File.Exists(file) ? File.ReadAllText(file).Trim() : "";
        }
    }
}
