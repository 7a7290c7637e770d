using System;
using System.Windows;
using ZenteVel.GUI;

namespace PelvaVio.GUI.ViewModels
{
	/// <summary>
	/// View model of the non-modal password prompt. PasswordAuthenticator keeps one instance and,
	/// after a wrong answer, calls Open again on the window that is still open. The window uses this
	/// object as both DataContext and Content.
	/// </summary>
	public class PasswordView : ViewBase
	{
		private Window _Win;
		private Action<bool, string> _Callback;
		private string _ControllerType;
		private string _SerialNumber;
		private string _Password;
		private bool _PasswordError;
		private readonly Command _COk;
		private readonly Command _CCancel;

		public PasswordView()
		{
			_COk = new Command(CmdOk);
			_CCancel = new Command(CmdCancel);
		}

		public string ControllerType
		{
			get { return _ControllerType; }
		}

		public string SerialNumber
		{
			get { return _SerialNumber; }
		}

		public string Password
		{
			get { return _Password; }
			set
			{
				_Password = value;
				NotifyPropertyChanged("Password");
			}
		}

		public bool PasswordError
		{
			get { return _PasswordError; }
			set
			{
				_PasswordError = value;
				NotifyPropertyChanged("PasswordError");
			}
		}

		public Command COk
		{
			get { return _COk; }
		}

		public Command CCancel
		{
			get { return _CCancel; }
		}

		/// <summary>
		/// Clears the entry and the error, then shows the window, or keeps the open one. Each Open
		/// gets one answer: OK gives (false, text), Cancel or closing the window (true, null).
		/// </summary>
		public void Open(string ControllerType, string SerialNumber, Action<bool, string> Callback)
		{
			_Callback = Callback;
			_ControllerType = ControllerType;
			_SerialNumber = SerialNumber;
			NotifyPropertyChanged("ControllerType");
			NotifyPropertyChanged("SerialNumber");
			Password = "";
			PasswordError = false;

			if (_Win == null)
			{
				_Win = new Window();
				_Win.Style = (Style)Application.Current.TryFindResource("PasswordWindow");
				_Win.DataContext = this;
				_Win.Content = this;
				_Win.Closed += Win_Closed;
				_Win.Show();
			}

			_Win.Activate();
		}

		/// <summary>
		/// Closes the window without answering the last Open.
		/// </summary>
		public void Close()
		{
			Window win = _Win;
			_Win = null;
			_Callback = null;

			if (win != null)
			{
				win.Close();
			}
		}

		private void CmdOk()
		{
			Answer(false, _Password);
		}

		private void CmdCancel()
		{
			Answer(true, null);
		}

		private void Answer(bool Canceled, string Password)
		{
			Action<bool, string> callback = _Callback;
			_Callback = null;

			if (callback != null)
			{
				callback(Canceled, Password);
			}
		}

		private void Win_Closed(object sender, EventArgs e)
		{
			_Win = null;
			Answer(true, null);
		}
	}
}
