/*
 * Holds the proxy settings that a settings view binds to, and passes them to and from the shared
 * A4MQueryConsoleModel. Get creates one shared instance on first call and returns it afterwards.
 * Init resets every field, and LoadProxySettings then fills the bindable properties from the
 * model's stored proxy of the given type. CheckProxySettings and SaveProxySettings turn those
 * properties back into model arguments. Each property setter raises a change notification only
 * when the value really changes.
 */
using System;
using System.Collections.Generic;
using SyviZa.Model;
using MVVM;

namespace SyviZa.ViewModel
{
	public class Proxy_VM : Base_VM
	{
		//static
		private static Proxy_VM _Proxy_VM;
		public static Proxy_VM Get()
		{
			if (_Proxy_VM == null)
				_Proxy_VM = new Proxy_VM();
			return _Proxy_VM;
		}

		private ProxyType _proxyType;
		private bool _enabled;
		private bool _useRegistry;
		private string _server;
		private string _port;
		private string _strPort;
		private string _protocol;
		private string _userName;
		private string _password;

		public string MainWindowTitle
		{
			get
			{
				return MainWindow_VM.Get().MainWindowTitle;
			}
		}

		public Proxy_VM()
		{
			Init(ProxyType.HTTP);
		}

		public void Init(ProxyType proxyType)
		{
			_proxyType = proxyType;
			_enabled = true;
			_useRegistry = true;
			_server = "";
			_port = "";
			_strPort = "";
			_protocol = "(None)";
			_userName = "";
			_password = "";

			// The "(None)" entry means no protocol. SaveProxySettings stores it as an empty
			// string, and _LoadProxySettings turns an empty or unknown protocol back into
			// "(None)".
			ProtocolOptions = new Dictionary<string, string>()
			{
				{ "(None)", "(None)"},
				{ "SOCKS4", "SOCKS4"},
        { "SOCKS5", "SOCKS5"},
				{ "Tunnel", "Tunnel" },
			};
		}

		public Dictionary<string, string> ProtocolOptions { get; private set; }

		public Proxy_VM Configure(ProxyArgs args)
		{
			Enabled = args.Enabled;
			UseRegistry = args.UseRegistry;
			Server = args.Server;
			Port = args.Port.ToString();
			UserName = args.UserName;
			Password = args.Password;

			return this;
		}

		public void SetProxyType(ProxyType proxyType)
		{
			_proxyType = proxyType;
			// This writes the backing fields directly, so bound views get no Port or ProxyType
			// change notification. HTTP gets "443" and any other type gets "993".
			_port = (proxyType == ProxyType.HTTP ? "443" : "993");
			_strPort = _port.ToString();
		}

		public void LoadProxySettings(ProxyType proxyType)
		{
			ProxyArgs proxy = A4MQueryConsoleModel.Get(false).GetProxy(proxyType.ToString().ToLower());

			if (proxy != null)
				_LoadProxySettings(proxy);
		}

		private void _LoadProxySettings(ProxyArgs proxyArgs)
		{
			// Any stored type other than "http", including a null one, maps to IMAP.
			_proxyType = (proxyArgs.ProxyType == "http" ? ProxyType.HTTP : ProxyType.IMAP);
			Enabled = proxyArgs.Enabled;
			UseRegistry = proxyArgs.UseRegistry;
			// The proxy section is refreshed after Enabled and UseRegistry are set but before
			// server, port and credentials are.
			MainWindow_VM.Get().Update_ProxySection();
			Server = (string.IsNullOrEmpty(proxyArgs.Server) ? "" : proxyArgs.Server); ;
			// A missing or zero port shows as an empty box. For example, 8080 becomes "8080",
			// while 0 becomes "".
			Port = (proxyArgs.Port != null && proxyArgs.Port != 0 ? proxyArgs.Port.ToString() : "");
			// A protocol that is not one of the ProtocolOptions values, such as "SOCKS6", falls
			// back to "(None)".
			Protocol = (string.IsNullOrEmpty(proxyArgs.Protocol) || !ProtocolOptions.ContainsValue(proxyArgs.Protocol)? "(None)" : proxyArgs.Protocol);
			UserName = (string.IsNullOrEmpty(proxyArgs.UserName) ? "" : proxyArgs.UserName);
			Password = (string.IsNullOrEmpty(proxyArgs.Password) ? "" : proxyArgs.Password);
		}

		public ProxyArgs CheckProxySettings()
		{
			int? port;
			try
			{
				port = int.Parse(Port);
			}
			catch (Exception exc)
			{
				// An empty or non-numeric port is checked as 0. SaveProxySettings instead stores
				// such a port as null.
				port = 0;
			}

			return A4MQueryConsoleModel.Get(false)
				.CheckProxy(_proxyType.ToString().ToLower(), Enabled, UseRegistry, Server, port, Protocol.ToString(), UserName, Password);
		}

		public void SaveProxySettings()
		{
			int? port;
			try
			{
				port = int.Parse(Port);
			}
			catch (Exception exc)
			{
				port = null;
			}
			// This stores "(None)" as an empty string, which _LoadProxySettings later reads back
			// as "(None)".
			string protocol = Protocol.ToString() == "(None)" ? "" : Protocol.ToString();

			A4MQueryConsoleModel.Get(false)
				.SetProxy(_proxyType.ToString().ToLower(), Enabled, UseRegistry, Server, port, protocol, UserName, Password);
		}

		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				// The setter skips assigning an equal value, so no redundant PropertyChanged is
				// raised. The other properties follow the same rule.
				if (_enabled != value)
				{
					_enabled = value;
					NotifyPropertyChanged("Enabled");
				}
			}
		}

		public bool UseRegistry
		{
			get { return _useRegistry; }
			set
			{
				if (_useRegistry != value)
				{
					_useRegistry = value;
					NotifyPropertyChanged("UseRegistry");
				}
			}
		}

		public string Server
		{
			get { return _server; }
			set
			{
				if (_server != value)
				{
					_server = value;
					NotifyPropertyChanged("Server");
				}
			}
		}

		public string UserName
		{
			get { return _userName; }
			set
			{
				if (_userName != value)
				{
					_userName = value;
					NotifyPropertyChanged("UserName");
				}
			}
		}

		public string Password
		{
			get { return _password; }
			set
			{
				if (_password != value)
				{
					_password = value;
					NotifyPropertyChanged("Password");
				}
			}
		}

		public string Port
		{
			get { return _port; }
			set
			{
				if (_port != value)
				{
					_port = value;
					NotifyPropertyChanged("Port");
				}
			}
		}

		public string Protocol
		{
			get { return _protocol; }
			set
			{
				if (_protocol != value)
				{
					_protocol = value;
					NotifyPropertyChanged("Protocol");
				}
			}
		}

		public ProxyType ProxyType
		{
			get { return _proxyType; }
			set
			{
				if (_proxyType != value)
				{
					_proxyType = value;
					NotifyPropertyChanged("ProxyType");
				}
			}
		}
	}
}
