/*
 * Wraps a fixed field name with a check state that notifies bound views when it toggles; every
 * instance starts unchecked.
 */
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Security.Policy;

using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace SyviZa.ViewModel
{
	public class CheckableEmailField : INotifyPropertyChanged
	{
		#region Properties
		public string Name { get; }

		private bool _isChecked;
		public bool IsChecked
		{
			get { return _isChecked; }
			set
			{
				if (_isChecked != value)
				{
					_isChecked = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
				}
			}
		}
		#endregion

		#region Constructor
		public CheckableEmailField(string name)
		{
			Name = name;
			_isChecked = false;
		}

		#endregion

		#region ToString()
		/// <summary>
		/// Returning Name lets a list control that shows the item without a template display the
		/// field name.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
		#endregion

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion
	}
}
