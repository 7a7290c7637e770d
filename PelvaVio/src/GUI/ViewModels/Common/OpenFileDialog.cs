/*
 * Shows a file-open dialog for one default extension and filter string, and returns the chosen
 * path, or null on cancel. The WPF dialog is tried first. If it throws a COMException, the
 * WinForms dialog is shown instead.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PelvaVio.GUI.ViewModels.Common
{
	public class OpenFileDialog
	{
		string _Extension;
		string _Filter;

		public OpenFileDialog(string Extension, string Filter)
		{
			_Extension = Extension;
			_Filter = Filter;
		}

		public string Open()
		{
			string rstr = null;

			Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();
			// The extension is given without a dot, so "image" becomes ".image".
			openFileDlg.DefaultExt = "." + _Extension;
			openFileDlg.Filter = _Filter;

			try
			{
				Nullable<bool> result = openFileDlg.ShowDialog();

				// ShowDialog returns a nullable bool, and only true counts as a chosen file.
				if (result == true)
				{
					rstr = openFileDlg.FileName;
				}
			}
			catch (COMException)
			{
				using (System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog())
				{
					// Turning off AutoUpgradeEnabled makes WinForms show the older dialog style.
					ofd.AutoUpgradeEnabled = false;
					ofd.Filter = _Filter;
				
					if (ofd.ShowDialog() == DialogResult.OK)
					{
						rstr = ofd.FileName;
					}
				}
			}
				
			return rstr;
		}
	}
}
