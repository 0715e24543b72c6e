/*
 * Turns keystrokes from a barcode scanner into whole barcode strings for a WPF window. Start hooks
 * the window's message loop and registers it for raw keyboard input, so WM_INPUT messages flow
 * through WndProc and ProcessRawInput into HandleRawKeyDown and the raw buffer. When the wedge is
 * enabled, the window's preview key events also feed a second buffer through OnPreviewKeyDown.
 * Each buffer is reset when keys arrive further apart than the gap limit, and Return passes it to
 * Flush, which publishes codes of sufficient length on BarcodeScanned. Start calls Stop first, so
 * only one window is attached at a time, and Stop removes what Start registered and clears the
 * shared state.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Plugin.Sdk.Wpf.Interfaces;
using Serilog;

namespace Plugin.Sdk.Wpf.Services
{
	/// <summary>
	/// Keeps one window attachment at a time; Start and Stop both reset every buffer, timestamp and
	/// flag.
	/// </summary>
	internal class DialogNotifyService : IDialogNotifyService
	{
		/// <summary>
		/// Message, command and registration values passed to the user32 calls declared at the end
		/// of the class.
		/// </summary>
		private const int WmInput = 0x00FF;
		private const int RidInput = 0x10000003;
		private const int RidDeviceName = 0x20000007;
		private const ushort HidUsagePageGeneric = 0x01;
		private const ushort HidUsageGenericKeyboard = 0x06;
		private const int RidevInputSink = 0x00000100;
		private const int RidevDevNotify = 0x00002000;
		private const int RidevRemove = 0x00000001;
		private const int RimTypeKeyboard = 1;
		/// <summary>
		/// Keys further apart than this start a new code: at 20 ms per key a 12-key scan stays
		/// whole, but an 81 ms pause clears whatever came before.
		/// </summary>
		private const int DefaultMaxInterCharGapMs = 80;
		/// <summary>
		/// Flush drops shorter codes after trimming, so "ab" is ignored while "abc" is published.
		/// </summary>
		private const int DefaultMinimumBarcodeLength = 3;
		private const bool DefaultKeyboardWedgeEnabled = true;
		private const bool DefaultConsumeWedgeKeys = false;
		private const bool DefaultSuppressWedgeWhenRawActive = true;
		/// <summary>
		/// After a raw scanner key, preview key events within this many milliseconds are marked
		/// handled by ShouldSuppressWedge.
		/// </summary>
		private const int DefaultWedgeSuppressionWindowMs = 200;
		/// <summary>
		/// Bits of the raw keyboard Flags field: key release and extended-key prefix.
		/// </summary>
		private const ushort RiKeyBreak = 0x0001;
		private const ushort RiKeyE0 = 0x0002;
		/// <summary>
		/// Key codes compared by ConvertVirtualKeyToAscii and the shift tracking; for letters,
		/// digits and numpad digits only the range ends are kept.
		/// </summary>
		private const ushort VkBack = 0x08;
		private const ushort VkTab = 0x09;
		private const ushort VkReturn = 0x0D;
		private const ushort VkSpace = 0x20;
		private const ushort Vk0 = 0x30;
		private const ushort Vk9 = 0x39;
		private const ushort VkA = 0x41;
		private const ushort VkZ = 0x5A;
		private const ushort VkNumpad0 = 0x60;
		private const ushort VkNumpad9 = 0x69;
		private const ushort VkMultiply = 0x6A;
		private const ushort VkAdd = 0x6B;
		private const ushort VkSeparator = 0x6C;
		private const ushort VkSubtract = 0x6D;
		private const ushort VkDecimal = 0x6E;
		private const ushort VkDivide = 0x6F;
		private const ushort VkShift = 0x10;
		private const ushort VkLShift = 0xA0;
		private const ushort VkRShift = 0xA1;
		private const ushort VkOem1 = 0xBA;
		private const ushort VkOemPlus = 0xBB;
		private const ushort VkOemComma = 0xBC;
		private const ushort VkOemMinus = 0xBD;
		private const ushort VkOemPeriod = 0xBE;
		private const ushort VkOem2 = 0xBF;
		private const ushort VkOem3 = 0xC0;
		private const ushort VkOem4 = 0xDB;
		private const ushort VkOem5 = 0xDC;
		private const ushort VkOem6 = 0xDD;
		private const ushort VkOem7 = 0xDE;
		/// <summary>
		/// Empty by default, which makes IsScannerDevice use its name fallback and makes
		/// ShouldSuppressWedge return false.
		/// </summary>
		private static readonly string[] DefaultDeviceMatchers = Array.Empty<string>();

		private readonly ILogger _logger;
		private readonly Subject<KeyEventArgs> _keyDown = new Subject<KeyEventArgs>();
		private readonly Subject<string> _barcodeScanned = new Subject<string>();
		/// <summary>
		/// Raw and wedge characters go to separate buffers, so each source is timed and flushed on
		/// its own.
		/// </summary>
		private readonly StringBuilder _rawBuffer = new StringBuilder();
		private readonly StringBuilder _wedgeBuffer = new StringBuilder();
		private readonly TimeSpan _maxInterCharGap;
		private readonly TimeSpan _wedgeSuppressionWindow;
		private readonly int _minimumBarcodeLength;
		private readonly string[] _configuredDeviceMatchers;
		private readonly bool _keyboardWedgeEnabled;
		private readonly bool _consumeWedgeKeys;
		private readonly bool _suppressWedgeWhenRawActive;

		private Window _window;
		private HwndSource _hwndSource;
		private IntPtr _hwnd;
		/// <summary>
		/// First device accepted by IsScannerDevice; once set, only that handle is read until Start
		/// or Stop clears it.
		/// </summary>
		private IntPtr _selectedScannerDevice = IntPtr.Zero;
		/// <summary>
		/// Fed only by the scanner's own raw shift events, so shift held on another keyboard does
		/// not change scanner characters.
		/// </summary>
		private bool _scannerShiftPressed;
		/// <summary>
		/// Set once the wedge buffer holds two characters; OnPreviewTextInput and the Return branch
		/// read it.
		/// </summary>
		private bool _isWedgeInput;
		/// <summary>
		/// MinValue means no key seen yet, which the gap and suppression checks treat as no timing
		/// to compare.
		/// </summary>
		private DateTime _lastRawCharTimeUtc = DateTime.MinValue;
		private DateTime _lastWedgeCharTimeUtc = DateTime.MinValue;
		private string _barcodeCode;

		public DialogNotifyService(ILogger logger)
		{
			_logger = logger;
			_maxInterCharGap = TimeSpan.FromMilliseconds(DefaultMaxInterCharGapMs);
			_minimumBarcodeLength = DefaultMinimumBarcodeLength;
			_configuredDeviceMatchers = DefaultDeviceMatchers;
			_keyboardWedgeEnabled = DefaultKeyboardWedgeEnabled;
			_consumeWedgeKeys = DefaultConsumeWedgeKeys;
			_suppressWedgeWhenRawActive = DefaultSuppressWedgeWhenRawActive;
			_wedgeSuppressionWindow = TimeSpan.FromMilliseconds(DefaultWedgeSuppressionWindowMs);
			// Goes through the property setter so the field is never null.
			BarcodeCode = string.Empty;
			LogDebug("DialogNotifyService created; gapMs={0}, minLen={1}, wedge={2}, suppressWedgeByRaw={3}",
				(int)_maxInterCharGap.TotalMilliseconds, _minimumBarcodeLength, _keyboardWedgeEnabled, _suppressWedgeWhenRawActive);
		}

		public IObservable<KeyEventArgs> KeyDown => _keyDown.AsObservable();

		public IObservable<string> BarcodeScanned => _barcodeScanned.AsObservable();

		/// <summary>
		/// Holds a code only while BarcodeScanned subscribers run inside Flush; otherwise it is
		/// empty. A null assignment is stored as empty.
		/// </summary>
		public string BarcodeCode
		{
			get => _barcodeCode;
			set => _barcodeCode = value ?? string.Empty;
		}

		/// <summary>
		/// Disposing the returned object runs Stop once; later Dispose calls do nothing.
		/// </summary>
		public IDisposable CreateKeyDownEvent(Window window)
		{
			Start(window);
			return new AnonymousDisposable(Stop);
		}

		public IDisposable CreateKeyDownEvent(UserControl control)
		{
			if (control == null)
			{
				throw new ArgumentNullException(nameof(control));
			}

			// Runs on each Loaded, so a control that is shown again reattaches to its window;
			// Start ignores a repeat for the window already hooked.
			RoutedEventHandler loadedHandler = (_, __) =>
			{
				Window resolvedWindow = Window.GetWindow(control);
				if (resolvedWindow != null)
				{
					Start(resolvedWindow);
				}
			};

			RoutedEventHandler unloadedHandler = (_, __) => Stop();

			control.Loaded += loadedHandler;
			control.Unloaded += unloadedHandler;

			// Handles a control that is already in a window when this is called, so hooking starts
			// now rather than at the next Loaded.
			Window attachedWindow = Window.GetWindow(control);
			if (attachedWindow != null)
			{
				Start(attachedWindow);
			}

			// Handlers are removed before Stop, so a later Loaded cannot attach the service again
			// after disposal.
			return new AnonymousDisposable(() =>
			{
				control.Loaded -= loadedHandler;
				control.Unloaded -= unloadedHandler;
				Stop();
			});
		}

		private void Start(Window window)
		{
			if (window == null)
			{
				throw new ArgumentNullException(nameof(window));
			}

			// Same window already hooked: returning early keeps buffers and the selected device
			// intact.
			if (ReferenceEquals(_window, window) && _hwndSource != null)
			{
				return;
			}

			// Releases any previous window before the new one takes over the shared state.
			Stop();

			_window = window;
			_rawBuffer.Clear();
			_wedgeBuffer.Clear();
			_selectedScannerDevice = IntPtr.Zero;
			_lastRawCharTimeUtc = DateTime.MinValue;
			_lastWedgeCharTimeUtc = DateTime.MinValue;
			_scannerShiftPressed = false;
			_isWedgeInput = false;

			// HwndSource.FromHwnd needs a real handle, so one is created here even if the window
			// has not been shown yet.
			_hwnd = EnsureHandleCreated(_window);
			_hwndSource = HwndSource.FromHwnd(_hwnd);
			if (_hwndSource == null)
			{
				throw new InvalidOperationException("Unable to create HwndSource for DialogNotifyService.");
			}

			_hwndSource.AddHook(WndProc);
			// Input sink lets this window receive raw input even when it is not in the foreground.
			RegisterForRawKeyboardInput(_hwnd, true);

			if (_keyboardWedgeEnabled)
			{
				_window.PreviewTextInput += OnPreviewTextInput;
				_window.PreviewKeyDown += OnPreviewKeyDown;
			}

			LogDebug("DialogNotifyService started; hwnd={0}", FormatHandle(_hwnd));
		}

		private void Stop()
		{
			if (_window == null)
			{
				return;
			}

			// A failed unregister is swallowed so the hook and event handlers below are still
			// removed.
			try
			{
				RegisterForRawKeyboardInput(_hwnd, false);
			}
			catch (Exception)
			{
				// Ignore teardown exceptions.
			}

			if (_hwndSource != null)
			{
				_hwndSource.RemoveHook(WndProc);
			}

			if (_keyboardWedgeEnabled)
			{
				_window.PreviewTextInput -= OnPreviewTextInput;
				_window.PreviewKeyDown -= OnPreviewKeyDown;
			}

			_window = null;
			_hwnd = IntPtr.Zero;
			_hwndSource = null;
			_rawBuffer.Clear();
			_wedgeBuffer.Clear();
			_selectedScannerDevice = IntPtr.Zero;
			_lastRawCharTimeUtc = DateTime.MinValue;
			_lastWedgeCharTimeUtc = DateTime.MinValue;
			_scannerShiftPressed = false;
			_isWedgeInput = false;
			BarcodeCode = string.Empty;

			LogDebug("DialogNotifyService stopped");
		}

		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// handled is left false, so the window and other hooks still see every message,
			// including WM_INPUT.
			if (msg != WmInput || _window == null)
			{
				return IntPtr.Zero;
			}

			ProcessRawInput(lParam);
			return IntPtr.Zero;
		}

		private void ProcessRawInput(IntPtr rawInputHandle)
		{
			uint headerSize = (uint)Marshal.SizeOf(typeof(RawInputHeader));
			uint dataSize = 0;

			// The first call passes no buffer and only writes the needed size to dataSize;
			// uint.MaxValue signals failure.
			uint sizeResult = GetRawInputData(rawInputHandle, RidInput, IntPtr.Zero, ref dataSize, headerSize);
			if (sizeResult == uint.MaxValue || dataSize == 0)
			{
				LogDebug("GetRawInputData(size) failed; error={0}", Marshal.GetLastWin32Error());
				return;
			}

			// Freed in the finally block on every path, including the early returns.
			IntPtr rawBuffer = Marshal.AllocHGlobal((int)dataSize);
			try
			{
				uint dataResult = GetRawInputData(rawInputHandle, RidInput, rawBuffer, ref dataSize, headerSize);
				if (dataResult == uint.MaxValue)
				{
					LogDebug("GetRawInputData(read) failed; error={0}", Marshal.GetLastWin32Error());
					return;
				}

				// The structure is read in full, but its keyboard part only means anything after
				// the type check below passes.
				RawInput rawInput = (RawInput)Marshal.PtrToStructure(rawBuffer, typeof(RawInput));
				if (rawInput.Header.Type != RimTypeKeyboard)
				{
					return;
				}

				if (!IsScannerDevice(rawInput.Header.Device))
				{
					return;
				}

				RawKeyboard keyboard = rawInput.Data.Keyboard;
				bool isKeyUp = (keyboard.Flags & RiKeyBreak) == RiKeyBreak;
				ushort virtualKey = NormalizeVirtualKey(keyboard);

				// Shift presses and releases only update the scanner shift state and never reach
				// the buffer.
				if (virtualKey == VkShift || virtualKey == VkLShift || virtualKey == VkRShift)
				{
					_scannerShiftPressed = !isKeyUp;
					return;
				}

				// Only key-down events add characters; other releases are ignored.
				if (isKeyUp)
				{
					return;
				}

				HandleRawKeyDown(virtualKey);
			}
			finally
			{
				Marshal.FreeHGlobal(rawBuffer);
			}
		}

		private void HandleRawKeyDown(ushort vKey)
		{
			DateTime nowUtc = DateTime.UtcNow;
			// Gap check: with the last key at t=0 and this one at t=100 ms, 100 > 80, so the old
			// buffer is cleared before this key is handled.
			if (_rawBuffer.Length > 0 &&
				_lastRawCharTimeUtc != DateTime.MinValue &&
				nowUtc - _lastRawCharTimeUtc > _maxInterCharGap)
			{
				_rawBuffer.Clear();
			}

			// Updated before the key is classified, so keys that produce no character still keep a
			// run alive.
			_lastRawCharTimeUtc = nowUtc;

			// The wedge buffer is cleared too, because the same scan can also arrive as ordinary
			// key events and would otherwise be published a second time.
			if (vKey == VkReturn)
			{
				Flush(_rawBuffer, "RAW");
				if (_suppressWedgeWhenRawActive)
				{
					_wedgeBuffer.Clear();
					_isWedgeInput = false;
					_lastWedgeCharTimeUtc = DateTime.MinValue;
				}
				return;
			}

			// Backspace removes the last buffered character; on an empty buffer it does nothing.
			if (vKey == VkBack)
			{
				if (_rawBuffer.Length > 0)
				{
					_rawBuffer.Length--;
				}
				return;
			}

			char? value = ConvertVirtualKeyToAscii(vKey, _scannerShiftPressed);
			if (!value.HasValue)
			{
				return;
			}

			_rawBuffer.Append(value.Value);
		}

		private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			if (_window == null || !_keyboardWedgeEnabled)
			{
				return;
			}

			if (string.IsNullOrEmpty(e.Text))
			{
				return;
			}

			// Only swallows text while a run looks like a scan; characters are collected in
			// OnPreviewKeyDown, not here.
			if (_consumeWedgeKeys && _isWedgeInput)
			{
				e.Handled = true;
			}
		}

		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Every preview key-down is published before any filtering, including keys later
			// marked handled.
			_keyDown.OnNext(e);

			if (_window == null || !_keyboardWedgeEnabled)
			{
				return;
			}

			// Suppressed keys are swallowed and leave the wedge buffer and its timing unchanged.
			if (ShouldSuppressWedge(DateTime.UtcNow))
			{
				e.Handled = true;
				return;
			}

			DateTime nowUtc = DateTime.UtcNow;
			if (_wedgeBuffer.Length > 0 &&
				_lastWedgeCharTimeUtc != DateTime.MinValue &&
				nowUtc - _lastWedgeCharTimeUtc > _maxInterCharGap)
			{
				_wedgeBuffer.Clear();
				_isWedgeInput = false;
			}

			_lastWedgeCharTimeUtc = nowUtc;

			if (e.Key == Key.Return)
			{
				// Return reaches the window unchanged unless a wedge run was in progress and
				// consuming is on.
				if (_isWedgeInput || _wedgeBuffer.Length > 0)
				{
					Flush(_wedgeBuffer, "WEDGE");
					_isWedgeInput = false;
					_lastWedgeCharTimeUtc = DateTime.MinValue;
					if (_consumeWedgeKeys)
					{
						e.Handled = true;
						return;
					}
				}
				return;
			}

			// Escape cancels the current wedge run without publishing it.
			if (e.Key == Key.Escape)
			{
				_wedgeBuffer.Clear();
				_isWedgeInput = false;
				_lastWedgeCharTimeUtc = DateTime.MinValue;
				return;
			}

			if (e.Key == Key.Back)
			{
				if (_wedgeBuffer.Length > 0)
				{
					_wedgeBuffer.Length--;
				}
				return;
			}

			ushort vKey = (ushort)KeyInterop.VirtualKeyFromKey(e.Key);
			// Shift comes from the WPF keyboard state here, unlike the raw path, which tracks the
			// scanner's own shift.
			bool shiftPressed = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
			char? value = ConvertVirtualKeyToAscii(vKey, shiftPressed);
			if (!value.HasValue)
			{
				return;
			}

			_wedgeBuffer.Append(value.Value);

			// Two characters within the gap mark the run as a scan; a single typed "x" leaves it
			// unmarked.
			if (!_isWedgeInput && _wedgeBuffer.Length >= 2)
			{
				_isWedgeInput = true;
			}
		}

		private void Flush(StringBuilder buffer, string source)
		{
			if (buffer.Length == 0)
			{
				return;
			}

			// The buffer is cleared even when the code is then dropped; " 12 " trims to "12",
			// which is under the minimum of 3 and is discarded.
			string code = buffer.ToString().Trim();
			buffer.Clear();

			if (string.IsNullOrWhiteSpace(code))
			{
				return;
			}

			if (code.Length < _minimumBarcodeLength)
			{
				return;
			}

			// BarcodeCode holds the value only for the duration of the OnNext call and is reset
			// right after.
			BarcodeCode = code;
			_barcodeScanned.OnNext(code);
			LogDebug("BarcodeScanned; source={0}, value='{1}'", source, code);
			BarcodeCode = string.Empty;
		}

		private bool ShouldSuppressWedge(DateTime nowUtc)
		{
			// A device picked by the fallback (no matcher configured) may be the ordinary keyboard: its typing is not suppressed.
			if (!_suppressWedgeWhenRawActive || _configuredDeviceMatchers.Length == 0 || _lastRawCharTimeUtc == DateTime.MinValue)
			{
				return false;
			}

			// With a raw key at t=0, a preview key at 150 ms is suppressed, while one at 250 ms is
			// not.
			return nowUtc - _lastRawCharTimeUtc <= _wedgeSuppressionWindow;
		}

		private bool IsScannerDevice(IntPtr deviceHandle)
		{
			if (deviceHandle == IntPtr.Zero)
			{
				return false;
			}

			// After a selection, other devices are rejected without looking up their names.
			if (_selectedScannerDevice != IntPtr.Zero)
			{
				return _selectedScannerDevice == deviceHandle;
			}

			// Until a device is selected, each keyboard event triggers a name lookup.
			string deviceName = TryGetRawDeviceName(deviceHandle);

			if (string.IsNullOrWhiteSpace(deviceName))
			{
				return false;
			}

			if (_configuredDeviceMatchers.Length == 0)
			{
				// Fallback: pick the first HID keyboard-like raw device when no explicit matcher is configured.
				if (deviceName.IndexOf("HID#", StringComparison.OrdinalIgnoreCase) >= 0 &&
					deviceName.IndexOf("IG_", StringComparison.OrdinalIgnoreCase) < 0)
				{
					_selectedScannerDevice = deviceHandle;
					return true;
				}

				return false;
			}

			// Case-insensitive substring match against any matcher; the first matching handle is
			// kept for later events.
			bool isMatch = Array.Exists(_configuredDeviceMatchers,
				matcher => deviceName.IndexOf(matcher, StringComparison.OrdinalIgnoreCase) >= 0);
			if (isMatch)
			{
				_selectedScannerDevice = deviceHandle;
			}

			return isMatch;
		}

		/// <summary>
		/// Returns the existing handle or creates one with EnsureHandle.
		/// </summary>
		private static IntPtr EnsureHandleCreated(Window window)
		{
			WindowInteropHelper helper = new WindowInteropHelper(window);
			if (helper.Handle == IntPtr.Zero)
			{
				return new WindowInteropHelper(window).EnsureHandle();
			}

			return helper.Handle;
		}

		private static string TryGetRawDeviceName(IntPtr deviceHandle)
		{
			uint size = 0;
			// Uses the same size-then-read pattern as ProcessRawInput; a null result makes
			// IsScannerDevice reject the device.
			uint sizeResult = GetRawInputDeviceInfo(deviceHandle, RidDeviceName, IntPtr.Zero, ref size);
			if (sizeResult == uint.MaxValue || size == 0)
			{
				return null;
			}

			IntPtr nameBuffer = Marshal.AllocHGlobal((int)size);
			try
			{
				uint dataResult = GetRawInputDeviceInfo(deviceHandle, RidDeviceName, nameBuffer, ref size);
				if (dataResult == uint.MaxValue)
				{
					return null;
				}

				return Marshal.PtrToStringAnsi(nameBuffer);
			}
			finally
			{
				Marshal.FreeHGlobal(nameBuffer);
			}
		}

		/// <summary>
		/// 0xFF becomes 0, which ConvertVirtualKeyToAscii rejects. For 0x11 and 0x12, the E0 flag
		/// chooses between two replacement codes.
		/// </summary>
		private static ushort NormalizeVirtualKey(RawKeyboard keyboard)
		{
			if (keyboard.VKey == 0xFF)
			{
				return 0;
			}

			ushort normalized = keyboard.VKey;
			bool isE0 = (keyboard.Flags & RiKeyE0) == RiKeyE0;

			if (normalized == VkShift)
			{
				// The make code is mapped back to a key code so VkLShift or VkRShift can result; a
				// zero result keeps the generic code.
				uint mapped = MapVirtualKey(keyboard.MakeCode, 3u);
				if (mapped != 0)
				{
					normalized = (ushort)mapped;
				}
			}
			else if (normalized == 0x11)
			{
				normalized = (ushort)(isE0 ? 0xA3 : 0xA2);
			}
			else if (normalized == 0x12)
			{
				normalized = (ushort)(isE0 ? 0xA5 : 0xA4);
			}

			return normalized;
		}

		private static char? ConvertVirtualKeyToAscii(ushort vKey, bool shiftPressed)
		{
			if (vKey >= VkA && vKey <= VkZ)
			{
				// Letters use arithmetic on the range; key 0x43 with shift gives 'C', and without
				// shift gives 'c'.
				char letter = (char)('a' + (vKey - VkA));
				return shiftPressed ? char.ToUpperInvariant(letter) : letter;
			}

			if (vKey >= Vk0 && vKey <= Vk9)
			{
				int index = vKey - Vk0;
				const string normal = "0123456789";
				// This fixed table ignores the system keyboard layout; shift with key 0x32 gives
				// '@'.
				const string shifted = ")!@#$%^&*(";
				return shiftPressed ? shifted[index] : normal[index];
			}

			if (vKey >= VkNumpad0 && vKey <= VkNumpad9)
			{
				// Numpad digits ignore shift.
				return (char)('0' + (vKey - VkNumpad0));
			}

			switch (vKey)
			{
				case VkSpace:
					return ' ';
				case VkTab:
					return '\t';
				case VkOemMinus:
					return shiftPressed ? '_' : '-';
				case VkOemPlus:
					return shiftPressed ? '+' : '=';
				case VkOem4:
					return shiftPressed ? '{' : '[';
				case VkOem6:
					return shiftPressed ? '}' : ']';
				case VkOem5:
					return shiftPressed ? '|' : '\\';
				case VkOem1:
					return shiftPressed ? ':' : ';';
				case VkOem7:
					return shiftPressed ? '"' : '\'';
				case VkOemComma:
					return shiftPressed ? '<' : ',';
				case VkOemPeriod:
					return shiftPressed ? '>' : '.';
				case VkOem2:
					return shiftPressed ? '?' : '/';
				case VkOem3:
					return shiftPressed ? '~' : '`';
				case VkMultiply:
					return '*';
				case VkAdd:
					return '+';
				case VkSubtract:
					return '-';
				case VkDecimal:
					return '.';
				case VkDivide:
					return '/';
				case VkSeparator:
					return ',';
				default:
					// Unlisted keys produce no character, and callers skip them.
					return null;
			}
		}

		private static void RegisterForRawKeyboardInput(IntPtr targetHwnd, bool isRegister)
		{
			RawInputDevice device = new RawInputDevice
			{
				UsagePage = HidUsagePageGeneric,
				Usage = HidUsageGenericKeyboard,
				Flags = isRegister ? (RidevInputSink | RidevDevNotify) : RidevRemove,
				Target = isRegister ? targetHwnd : IntPtr.Zero
			};

			bool result = RegisterRawInputDevices(
				new[] { device },
				1,
				(uint)Marshal.SizeOf(typeof(RawInputDevice)));

			if (!result)
			{
				// Start lets this propagate, while Stop swallows it.
				throw new InvalidOperationException(
					"RegisterRawInputDevices failed: " + Marshal.GetLastWin32Error());
			}
		}

		private void LogDebug(string format, params object[] args)
		{
			// Formats with the invariant culture so log values look the same on every machine.
			string message = string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
			_logger.Debug(message);
		}

		private static string FormatHandle(IntPtr handle)
		{
			// Hexadecimal without padding, for example 0x1A2B.
			return "0x" + handle.ToInt64().ToString("X", System.Globalization.CultureInfo.InvariantCulture);
		}

		private sealed class AnonymousDisposable : IDisposable
		{
			private readonly Action _dispose;
			/// <summary>
			/// Ensures the action runs at most once, however many times Dispose is called.
			/// </summary>
			private bool _isDisposed;

			public AnonymousDisposable(Action dispose)
			{
				_dispose = dispose;
			}

			public void Dispose()
			{
				if (_isDisposed)
				{
					return;
				}

				_isDisposed = true;
				_dispose?.Invoke();
			}
		}

		/// <summary>
		/// Sequential layout mirrors the native record that RegisterRawInputDevices reads.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct RawInputDevice
		{
			public ushort UsagePage;
			public ushort Usage;
			public int Flags;
			public IntPtr Target;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct RawInputHeader
		{
			public int Type;
			public int Size;
			public IntPtr Device;
			public IntPtr WParam;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct RawKeyboard
		{
			public ushort MakeCode;
			public ushort Flags;
			public ushort Reserved;
			public ushort VKey;
			public uint Message;
			public uint ExtraInformation;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct RawInput
		{
			public RawInputHeader Header;
			public RawInputData Data;
		}

		/// <summary>
		/// Only the keyboard variant is placed at offset 0, so this overlay is read only for
		/// keyboard events.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		private struct RawInputData
		{
			[FieldOffset(0)]
			public RawKeyboard Keyboard;
		}

		[DllImport("user32.dll", SetLastError = true)]
		private static extern bool RegisterRawInputDevices(
			[In] RawInputDevice[] pRawInputDevices,
			uint uiNumDevices,
			uint cbSize);

		[DllImport("user32.dll", SetLastError = true)]
		private static extern uint GetRawInputData(
			IntPtr hRawInput,
			int uiCommand,
			IntPtr pData,
			ref uint pcbSize,
			uint cbSizeHeader);

		/// <summary>
		/// The ANSI entry point matches the PtrToStringAnsi call in TryGetRawDeviceName.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "GetRawInputDeviceInfoA", CharSet = CharSet.Ansi, SetLastError = true)]
		private static extern uint GetRawInputDeviceInfo(
			IntPtr hDevice,
			int uiCommand,
			IntPtr pData,
			ref uint pcbSize);

		/// <summary>
		/// Used only by NormalizeVirtualKey to resolve shift from its scan code.
		/// </summary>
		[DllImport("user32.dll", SetLastError = true)]
		private static extern uint MapVirtualKey(
			uint uCode,
			uint uMapType);
	}
}
