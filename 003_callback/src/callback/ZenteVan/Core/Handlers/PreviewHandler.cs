using System;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsShell;
using System.Diagnostics;
using ShellN;
using static ShellN.HRESULTS;

namespace callback.ZenteVan.Core.Handlers
{
	/// <summary>
	/// Base class for implementing a preview handler.
	/// </summary>
	[ComVisible(true)]
	public abstract class PreviewHandler: Handler, IPreviewHandler, IPreviewHandlerVisuals, IOleWindow
	{
		/// <summary>
		/// Called when shellstyle preview is requested by file system. 
		/// </summary>
		protected abstract void DoPreview();

		/// <summary>
		/// The handle passed to SetWindow/IOleWindow.GetWindow.
		/// </summary>
		protected IntPtr ParentHandle { get; private set; }

		/// <summary>
		/// The bounds passed to SetWindow.
		/// </summary>
		protected RECT ParentBounds { get; private set; }

		/// <summary>
		/// Handle of the preview window, 0 when not loaded.
		/// </summary>
		protected virtual IntPtr Handle { get; set; }

		/// <summary>
		/// Context-sensitive help mode.
		/// </summary>
		protected virtual bool EnterHelpMode { get; set; }

		/// <summary>
		/// Called when shell requests handler to unload.
		/// </summary>
		protected virtual void Unload()
		{
			// Only forgets the handle; destroying the window and releasing file handles are left
			// to overrides.
			Handle = IntPtr.Zero;
		}

		/// <summary>
		/// Initializes the preview handler to be the child of parent window.
		/// </summary>
		/// <param name="parentHandle">Parent window handle.</param>
		/// <param name="parentBounds">Parent window bounds.</param>
		protected virtual void SetParentWindow(IntPtr parentHandle, RECT parentBounds)
		{
			this.ParentHandle = parentHandle;
			// A zero parent only updates the stored handle; an existing preview window keeps its
			// old parent until a later call passes a real one.
			if (parentHandle!=IntPtr.Zero)
			{
				var handle = this.Handle;
				if (handle!=IntPtr.Zero)
				{
					// Reparents a window created before SetWindow arrived; a window created later
					// has to pick up ParentHandle itself.
					WindowsUtilities.SetParent(handle, parentHandle);
				}
			}
			// Bounds are applied after reparenting, so the size is set relative to the new parent.
			this.SetParentBounds(parentBounds);
		}

		/// <summary>
		/// Called to inform the preview handler about new size of the parent window.
		/// </summary>
		/// <param name="parentBounds">New window position in parent client coordinates.</param>
		protected virtual void SetParentBounds(RECT parentBounds)
		{
			this.ParentBounds = parentBounds;
			var handle = this.Handle;
			if (handle!=IntPtr.Zero)
			{
				// Only the size is applied: SWP_NOMOVE makes left and top ignored, so a rect whose
				// origin is not 0,0 does not move the window. SWP_NOZORDER makes the null
				// insert-after handle ignored as well.
				WindowsUtilities.SetWindowPos(handle, IntPtr.Zero, parentBounds.left, parentBounds.top, parentBounds.Width, parentBounds.Height, SWP.SWP_NOZORDER|SWP.SWP_NOACTIVATE|SWP.SWP_NOMOVE);
			}	
		}

		/// <summary>
		/// Called when accelerator must be processed.
		/// </summary>
		/// <param name="msg">Keyboard message.</param>
		protected virtual void TranslateAcceleratorW(MSG msg)
		{
			var site=this.Site as IPreviewHandlerFrame;
			if (site!=null)
			{
				// The site reference stays held in Site, so it is not released here.
				var hr=site.TranslateAcceleratorW(ref msg);
				// Errors from the frame surface as exceptions here; otherwise the COM wrapper
				// returns the frame's result to the shell.
				hr.ThrowOnError(true);
				this.translateAcceleratorResult=hr;
			}
		}

		/// <summary>
		/// Called to set text color in preview.
		/// </summary>
		/// <param name="color">COLORREF value.</param>
		protected virtual void SetTextColor(int color) { }


		/// <summary>
		/// Called to set background color in preview.
		/// </summary>
		/// <param name="color">COLORREF value.</param>
		protected virtual void SetBackgroundColor(int color) { }

		/// <summary>
		/// Called to set font in preview.
		/// </summary>
		/// <param name="font">LOGFONT</param>
		protected virtual void SetFont(LOGFONT font) { }

		/// <summary>
		/// Called to focus on preview.
		/// </summary>
		protected virtual void SetFocus()
		{
			var handle = this.Handle;
			if (handle!=IntPtr.Zero)
			{
				WindowsUtilities.SetFocus(handle);
			}
		}

		/// <summary>
		/// This method tells the preview handler the window in which to show its content.
		/// SetWindow must be called before SetRect.
		/// </summary>
		/// <param name="hwnd">Parent HWND.</param>
		/// <param name="prc">RECT.</param>
		HRESULT IPreviewHandler.SetWindow(IntPtr hwnd, ref RECT prc)
		{
			this.Trace(TraceLevel.Verbose, "hwnd:"+hwnd+" prc:"+prc.ToString());
			this.SetParentWindow(hwnd, prc);
			return S_OK;
		}

		
		HRESULT IPreviewHandler.SetRect(ref RECT prc)
		{
			this.Trace(TraceLevel.Verbose, "prc:"+prc.ToString());
			this.SetParentBounds(prc);
			return S_OK;
		}

		/// <summary>
		/// This method instructs the preview handler to load data from the file or stream provided in the IInitializeWithFile or IInitializeWithStream.
		/// </summary>
		HRESULT IPreviewHandler.DoPreview()
		{
			this.Trace(TraceLevel.Verbose);
			this.DoPreview();
			return S_OK;
		}

		/// <summary>
		/// This method instructs the preview handler to unload data and release any file handles.
		/// </summary>
		HRESULT IPreviewHandler.Unload()
		{
			this.Trace(TraceLevel.Verbose);
			this.Unload();
			return S_OK;
		}

		/// <summary>
		/// This method puts the preview handler into a state where it can receive input and maintain focus.
		/// </summary>
		HRESULT IPreviewHandler.SetFocus()
		{
			this.Trace(TraceLevel.Verbose);
			this.SetFocus();
			return S_OK;
		}


		/// <summary>
		/// This method provides the preview handler with a chance to translate accelerator key strokes.
		/// </summary>
		HRESULT IPreviewHandler.TranslateAcceleratorW(ref MSG pmsg)
		{
			this.Trace(TraceLevel.Verbose, "msg:" + pmsg.message + " wParam:" + pmsg.wParam.ToHex() + " lParam:" + pmsg.lParam.ToHex());
			this.translateAcceleratorResult=S_OK;
			this.TranslateAcceleratorW(pmsg);
			return this.translateAcceleratorResult;
		}

		private HRESULT translateAcceleratorResult;

		/// <summary>
		/// This method asks the preview handler which window (if any) out of all its windows currently has focus. For example, if the preview handler has an edit box and the edit box has focus, the preview handler must return the HWND for the edit box.
		/// </summary>
		/// <param name="phwnd">HWND.</param>
		HRESULT IPreviewHandler.QueryFocus(IntPtr phwnd)
		{
			this.Trace(TraceLevel.Verbose);

			// The shell passes a pointer to an HWND slot, so a null pointer cannot receive the
			// result.
			if (phwnd==IntPtr.Zero) return E_INVALIDARG;

			// Returns whichever window of this thread has focus, not necessarily one owned by the
			// preview.
			var hwnd=WindowsUtilities.GetFocus();
			Marshal.WriteIntPtr(phwnd, hwnd);

			return S_OK;
		}

		/// <summary>
		/// Returns HWND of the window provided by the object.
		/// </summary>
		/// <param name="phwnd">HWND.</param>
		HRESULT IOleWindow.GetWindow(out IntPtr phwnd)
		{
			// Reports the parent from SetWindow, not the preview window; this is zero before
			// SetWindow.
			phwnd=this.ParentHandle;
			return S_OK;
		}

		/// <summary>
		/// Requests the object to enter context sensitive help mode but does not perform any action, such as displaying UI or changing the cursor.
		/// </summary>
		/// <param name="enterMode">TRUE to enter enter or FALSE to exit context-sensitive help mode.</param>
		HRESULT IOleWindow.ContextSensitiveHelp(bool enterMode)
		{
			this.Trace(TraceLevel.Verbose, "enterMode:"+enterMode);
			this.EnterHelpMode=enterMode;
			return S_OK;
		}

		/// <summary>
		/// This method tells the preview handler the background color.
		/// </summary>
		/// <param name="color">COLORREF.</param>
		HRESULT IPreviewHandlerVisuals.SetBackgroundColor(int color)
		{
			this.Trace(TraceLevel.Verbose, "color:"+color.ToHex());
			this.SetBackgroundColor(color);
			return S_OK;
		}

		/// <summary>
		/// This method tells the preview handler the font to draw in.
		/// </summary>
		/// <param name="plf">LOGFONT.</param>
		HRESULT IPreviewHandlerVisuals.SetFont(ref LOGFONT plf)
		{
			this.Trace(TraceLevel.Verbose, "faceName:"+plf.lfFaceName);
			this.SetFont(plf);
			return S_OK;
		}

		/// <summary>
		/// This method tells the preview handler the text color.
		/// </summary>
		/// <param name="color">COLORREF.</param>
		HRESULT IPreviewHandlerVisuals.SetTextColor(int color)
		{
			this.Trace(TraceLevel.Verbose, "color:"+color.ToHex());
			this.SetTextColor(color);
			return S_OK;
		}
	}
}
