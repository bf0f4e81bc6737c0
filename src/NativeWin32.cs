/*
 * Declares user32 and kernel32 entry points and the structs they fill; it has no logic of its own.
 * A process or thread walk takes a Toolhelp snapshot, sets dwSize in the entry struct, calls the
 * First function and then Next until it returns false, and closes the snapshot with CloseHandle.
 * Windows found by the enumeration calls or FindWindowEx are read into a STRINGBUFFER and driven
 * with SendMessage or the focus calls.
 */
using System;
using System.Runtime.InteropServices;

namespace TeltaTro
{
	/// <summary>
	/// Win32 declarations of user32 and kernel32 that the pop-up timer and its callbacks use to
	/// find IE's dialog windows, read their texts and press their buttons.
	/// </summary>
	public class NativeWin32
	{
		/// <summary>
		/// These are the snapshot kinds for CreateToolhelp32Snapshot. A thread snapshot lists the
		/// threads of every process, whatever process ID is passed, so a walk must filter on
		/// th32OwnerProcessID.
		/// </summary>
		public const uint TH32CS_SNAPPROCESS = 0x00000002;
		public const uint TH32CS_SNAPTHREAD = 0x00000004;

		// Large enough for the longest text any caller asks for (1024 characters)
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct STRINGBUFFER
		{
			/// <summary>
			/// ByValTStr makes the text an inline array of 1024 UTF-16 characters, so nMaxCount
			/// must not exceed 1024. The string read back ends at the first null.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
			public string szText;
		}

		/// <summary>
		/// This is the Unicode layout of PROCESSENTRY32W. dwSize must hold Marshal.SizeOf of this
		/// struct before Process32First is called, or the call fails.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct PROCESSENTRY32
		{
			public uint dwSize;
			public uint cntUsage;
			public uint th32ProcessID;
			/// <summary>
			/// The native field is a ULONG_PTR, so IntPtr keeps the later fields at the right
			/// offsets in both 32- and 64-bit processes.
			/// </summary>
			public IntPtr th32DefaultHeapID;
			public uint th32ModuleID;
			public uint cntThreads;
			public uint th32ParentProcessID;
			public int pcPriClassBase;
			public uint dwFlags;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szExeFile;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct THREADENTRY32
		{
			public uint dwSize;
			public uint cntUsage;
			public int th32ThreadId;
			public uint th32OwnerProcessID;
			public int tpBasePri;
			public int tpDeltaPri;
			public uint dwFlags;
		}

		/// <summary>
		/// Enumeration callbacks return true to go on to the next window and false to stop.
		/// </summary>
		public delegate bool EnumThreadProc(IntPtr hWnd, IntPtr lParam);
		public delegate bool WndEnumProc(IntPtr hWnd, IntPtr lParam);

		//————————————————————————————————————user32————————————————————————————————————
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern int GetWindowText(IntPtr hWnd, out STRINGBUFFER Text, int nMaxCount);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern int GetClassName(IntPtr hWnd, out STRINGBUFFER ClassName, int nMaxCount);

		[DllImport("user32.dll")]
		public static extern IntPtr GetParent(IntPtr hWnd);

		/// <summary>
		/// The overloads differ by lParam: an int for numbers, a string passed as a pointer to
		/// UTF-16 text (as WM_SETTEXT takes), or an IntPtr.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, string lParam);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern bool IsWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern IntPtr SetActiveWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern IntPtr SetFocus(IntPtr hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr FindWindowEx(IntPtr hWndParent, IntPtr hWndChildAfter, string lpszClass, string lpszWindow);

		[DllImport("user32.dll")]
		public static extern IntPtr GetForegroundWindow();

		[DllImport("user32.dll")]
		public static extern int GetWindowThreadProcessId(IntPtr hWnd, IntPtr lpdwProcessId);

		/// <summary>
		/// Joining one thread's input state to another's lets SetFocus and SetForegroundWindow act
		/// on the other thread's windows. Undo it afterwards with fAttach set to false.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool AttachThreadInput(int idAttach, int idAttachTo, bool fAttach);

		[DllImport("user32.dll")]
		public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

		[DllImport("user32.dll")]
		public static extern bool BringWindowToTop(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern bool EnumThreadWindows(int dwThreadId, EnumThreadProc lpfn, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern bool EnumChildWindows(IntPtr hWndParent, WndEnumProc lpEnumFunc, IntPtr lParam);

		//———————————————————————————————————kernel32———————————————————————————————————
		[DllImport("kernel32.dll")]
		public static extern int GetCurrentThreadId();

		[DllImport("kernel32.dll")]
		public static extern void ExitProcess(uint uExitCode);

		/// <summary>
		/// On failure this returns INVALID_HANDLE_VALUE, which is -1 rather than zero. A good
		/// handle must be closed with CloseHandle.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern IntPtr CreateToolhelp32Snapshot(uint dwFlags, uint th32ProcessID);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool Process32First(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool Process32Next(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool Thread32First(IntPtr hSnapshot, ref THREADENTRY32 lpte);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool Thread32Next(IntPtr hSnapshot, ref THREADENTRY32 lpte);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool CloseHandle(IntPtr hObject);
	}
}
