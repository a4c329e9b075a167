/*
 * Lets a plugin's main form be shown or closed from another process. The constructor records the
 * form's window handle and start time in the current user's registry under the plugin's id, then
 * replaces the window procedure. After that, every message first reaches the original procedure
 * and then DefWndProc, which answers one private message: lParam 100 restores, centres and shows
 * the form and raises OnShow, and lParam 101 closes it when CanClose allows. UnRegister removes
 * the plugin's registry subtree.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using ryCommon;

namespace JallaNix.API
{
	/// <summary>
	/// 插件API
	/// </summary>
	public class PluginExe
	{
		String SoftId { get; set;} = "";
		System.Windows.Forms.Form mainForm;
		/// <summary>
		/// 收到显示窗体消息时激发
		/// </summary>
		[System.ComponentModel.Description("收到显示窗体消息时激发")]
		public event EventHandler OnShow;
		public PluginExe(System.Windows.Forms.Form form,String SoftId)
		{
			this.mainForm = form;
			this.SoftId = SoftId;
			// The 64-bit registry view is used so that 32-bit and 64-bit builds read and write the
			// same keys. Registry errors are ignored and do not stop the hook from being
			// installed.
			RegistryKey r = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
			RegistryKey soft = r.CreateSubKey(@"SOFTWARE\ZALDATIX\ProcessPlugin\"+ SoftId);
			try
			{
				if (soft != null)
				{
					soft.SetValue("mainhwnd", form.Handle.ToInt64());
					soft.SetValue("LastRunTime", ryCommon.VarExtension.ToInt64(DateTime.Now));
					soft.Close();
				}
			}
			catch { }
			r.Close();
			// The delegate is held in a field so the garbage collector keeps it alive while the
			// window still calls it through native code.
			wndProcDelegate = new WndProcDelegate(this.WndProc);
			mainHandle = form.Handle;
			// Index -4 is GWL_WNDPROC. This swaps in the managed window procedure and keeps the
			// old one so messages can be passed on; a 64-bit process needs SetWindowLongPtr.
			oldWndFunc = IntPtr.Size == 8 ? SetWindowLongPtr(mainHandle, (-4), this.wndProcDelegate) : SetWindowLong(mainHandle, (-4), this.wndProcDelegate);
		}

		/// <summary>
		/// 当前可以检查插件是否可以退出
		/// </summary>
		public bool CanClose { get; set; } = true;
		IntPtr mainHandle = IntPtr.Zero;
		/// <summary>
		/// When the object is finalized, the saved original procedure is put back.
		/// </summary>
		~PluginExe()
		{
			WinAPI.User32.SetWindowLong(this.mainHandle, (-4), this.oldWndFunc);
		}
		delegate IntPtr WndProcDelegate(IntPtr hwnd, Int32 Msg, IntPtr wParam, IntPtr lParam);
		readonly IntPtr oldWndFunc;
		readonly WndProcDelegate wndProcDelegate;//委托变量
		[System.Runtime.InteropServices.DllImportAttribute("User32.dll", EntryPoint = "SetWindowLong", CallingConvention = System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		extern static IntPtr SetWindowLong(IntPtr hWnd, Int32 nIndex, WndProcDelegate wndProcDelegate);
		[System.Runtime.InteropServices.DllImportAttribute("User32.dll", EntryPoint = "SetWindowLongPtr", CallingConvention = System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		extern static IntPtr SetWindowLongPtr(IntPtr hWnd, Int32 nIndex, WndProcDelegate wndProcDelegate);
		IntPtr WndProc(IntPtr hWnd, Int32 msg, IntPtr wParam, IntPtr lParam)
		{
			// Packs the raw arguments into a Message so a subclass can override WndProc(ref
			// Message). The Result it leaves is what Windows gets back.
			Message window_msg = Message.Create(hWnd, msg, wParam, lParam);
			WndProc(ref window_msg);
			return window_msg.Result;
		}

		protected virtual void WndProc(ref Message msg)
		{
			DefWndProc(ref msg);
		}

		public void DefWndProc(ref Message m)
		{
			// The original procedure always runs first; the handling below may then overwrite its
			// Result.
			m.Result = WinAPI.User32.CallWindowProc(oldWndFunc, m.HWnd, m.Msg, m.WParam, m.LParam);
			// This message with wParam 100 is the one ProcessAPI.DllInitialization sends, with
			// lParam 100, to wake a running instance.
			if (m.Msg == 17189)
			{
				Int32 wParam = m.WParam.ToInt32();
				if (wParam == 100)
				{
					switch (m.LParam.ToInt32())
					{
						case 100://显示窗口
							if (this.mainForm != null)
							{
								System.Windows.Forms.Screen fs = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Control.MousePosition);
								if (this.mainForm.WindowState != System.Windows.Forms.FormWindowState.Normal)
								{
									this.mainForm.WindowState = System.Windows.Forms.FormWindowState.Normal;
								}
								// The form is centred in the working area of the screen under the
								// mouse.
								this.mainForm.Location = new System.Drawing.Point(fs.WorkingArea.Left + (fs.WorkingArea.Width - this.mainForm.Width) / 2, fs.WorkingArea.Top + (fs.WorkingArea.Height - this.mainForm.Height) / 2);
								ryCommon.RyForm.Show(this.mainForm);
							}
							// OnShow is raised even when no form was given, with a null sender in
							// that case.
							OnShow?.Invoke(this.mainForm, new EventArgs());
							break;
						case 101://关闭窗口
							//获取过程插件是否可以退出
							if (this.CanClose)
							{
								if (this.mainForm != null)
									this.mainForm.Close();
								m.Result = (System.IntPtr)(200);
							}
							else
							{
								m.Result = (System.IntPtr)(9997);
							}
							break;
					}
				}
			}
		}
		/// <summary>
		/// 取消注册到过程
		/// </summary>
		/// <returns></returns>
		public bool UnRegister()
		{
			// With no plugin id there is nothing to remove, so false is returned at once.
			if (this.SoftId.Length == 0)
				return false;
			bool ok = false;
			RegistryKey r = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
			RegistryKey soft = r.OpenSubKey(@"SOFTWARE\ZALDATIX\ProcessPlugin", true);
			try
			{
				if (soft != null)
				{
					// DeleteSubKeyTree with false does not throw when the subkey is absent, so
					// true only means the parent key could be opened.
					soft.DeleteSubKeyTree(this.SoftId,false);
					soft.Close();
					ok = true;
				}
			}
			catch { }
			r.Close();
			return ok;
		}
	}
}
