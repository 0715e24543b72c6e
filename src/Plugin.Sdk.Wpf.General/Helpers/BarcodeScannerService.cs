/*
 * Turns fast keystrokes on WPF windows into barcode strings. SubscribeOnKeysPush hooks a window's
 * KeyDown; View_KeyDown appends each key to a buffer, and the raw key is also published on
 * KeyAdded. A 900 ms timer checks on each tick whether 900 ms have passed since the last key. If
 * so, it stops, publishes the buffer on Scanned when it holds at least three non-blank characters,
 * and clears it. The timer raises Elapsed on a thread-pool thread, so the buffer is shared between
 * the UI thread and that thread, and Scanned subscribers run off the UI thread.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Linq;
using System.Timers;
using System.Windows.Input;

using Serilog;
using System.Windows;

namespace Plugin.Sdk.Wpf.Helpers
{
    public sealed class BarcodeScannerService: IDisposable
    {
        /// <summary>
        /// Holds the KeyDown subscriptions, one per window passed to SubscribeOnKeysPush; Dispose
        /// releases them together.
        /// </summary>
        readonly CompositeDisposable disposable;
        private readonly Timer _processBarcodeTimer;
        /// <summary>
        /// Serves both as the timer interval and as the quiet gap that ends a scan.
        /// </summary>
        private readonly TimeSpan _delay = TimeSpan.FromMilliseconds(900);

        /// <summary>
        /// Time of the most recent key, set by View_KeyDown and compared with the timer's
        /// SignalTime; both are local times.
        /// </summary>
        private DateTime _lastKeystroke = DateTime.MinValue;
        /// <summary>
        /// Starts null. String concatenation treats null as empty, so the first key still appends
        /// correctly. After every tick that ends a scan it is reset to empty.
        /// </summary>
        private string _barcode;

        /// <summary>
        /// KeyAdded gets every key with its modifiers, unfiltered; Scanned gets only finished
        /// barcodes.
        /// </summary>
        private readonly Subject<(Key, ModifierKeys)> _keyAdded;
        private readonly Subject<string> _scanned;

        public BarcodeScannerService()
        {
            _keyAdded = new Subject<(Key, ModifierKeys)>();
            _scanned = new Subject<string>();

            // The interval equals the quiet gap, so a scan is emitted between 900 and about 1800
            // ms after its last key. Example: keys at 0 and 100 ms start the timer at 0. The 900
            // ms tick sees only 800 ms of quiet and waits; the 1800 ms tick sees 1700 ms and
            // emits.
            _processBarcodeTimer = new(_delay.TotalMilliseconds);
            _processBarcodeTimer.Elapsed += Elapsed;

            disposable = new CompositeDisposable();
        }

        public IObservable<(Key key, ModifierKeys modifierKeys)> KeyAdded => _keyAdded.AsObservable();
        public IObservable<string> Scanned => _scanned.AsObservable();

        /// <summary>
        /// May be called for several windows, which all feed the same buffer and subjects. Do runs
        /// before Select, so the buffer already holds the key when KeyAdded subscribers see it.
        /// </summary>
        public void SubscribeOnKeysPush(Window view)
        {
            disposable.Add(Observable
              .FromEventPattern<KeyEventHandler, KeyEventArgs>(
                h => view.KeyDown += h,
                h => view.KeyDown -= h)
              .Do(e => View_KeyDown(e.Sender, e.EventArgs))
              .Select(e => (e.EventArgs.Key, e.EventArgs.KeyboardDevice?.Modifiers ?? ModifierKeys.None))
              .Subscribe(_keyAdded));
        }

        /// <summary>
        /// Stops and disposes the timer, then removes every KeyDown handler added through
        /// SubscribeOnKeysPush.
        /// </summary>
        public void Dispose()
        {
            if (_processBarcodeTimer != null)
            {
                _processBarcodeTimer.Stop();
                _processBarcodeTimer.Dispose();
            }

            disposable?.Dispose();
        }

        private void Elapsed(object sender, ElapsedEventArgs e)
        {
            // A tick that comes less than the gap after the last key leaves the timer running and
            // the buffer untouched, so keys keep accumulating.
            if (e.SignalTime - _lastKeystroke > _delay)
            {
                try
                {
                    // Stopped here so that no further ticks arrive until the next key starts it
                    // again in View_KeyDown.
                    _processBarcodeTimer.Stop();

                    if (!string.IsNullOrWhiteSpace(_barcode))
                    {
                        // Fewer than three characters is dropped. The return still runs the
                        // finally block, which clears the buffer. For example, "ab" is discarded
                        // and "abc" is published.
                        if (_barcode.Length < 3)
                        {
                            return;
                        }

                        Log.Information("Barcode scanned: {Barcode}", _barcode);
                        _scanned.OnNext(_barcode);
                    }
                }
                finally
                {
                    // Clears the buffer on every path once the gap has passed: after a scan, when
                    // the buffer was blank or too short, and when a Scanned subscriber throws.
                    _barcode = string.Empty;
                }
            }
        }

        private void View_KeyDown(object sender, KeyEventArgs e)
        {
            // Each key is converted and then lowercased, so Shift only matters for symbols.
            // Shift+A ends up as "a", while Shift+D1 gives "!". Keys with no mapping, such as
            // Enter, add nothing.
            _barcode += ConvertKeyToString(e.Key, e.KeyboardDevice?.Modifiers ?? ModifierKeys.None).ToLower().Replace("\n", string.Empty);
            // DateTime.Now matches the local-time SignalTime it is compared with in Elapsed.
            _lastKeystroke = DateTime.Now;

            // Started only when idle, never restarted. Its ticks therefore stay aligned with the
            // first key of a scan rather than the last.
            if (!_processBarcodeTimer.Enabled)
            {
                _processBarcodeTimer.Start();
            }
        }

        /// <summary>
        /// Maps a key to text using a fixed table that does not consult the keyboard layout in use.
        /// Shift counts only when it is the sole modifier. For example, Shift+Ctrl+D1 is not equal
        /// to Shift alone, so it yields the unshifted text for D1.
        /// </summary>
        string ConvertKeyToString(Key key, ModifierKeys modifierKeys)
        {
            // Gives each key's name for the digit and letter cases. For letters, the final case is
            // decided by the ToLower in View_KeyDown, whatever is returned here.
            var converter = new KeyConverter();

            switch (key)
            {
                case Key.Space:
                    return " ";
                case Key.D0:
                    if (modifierKeys == ModifierKeys.Shift) { return ")"; }
                    return converter.ConvertToInvariantString(key);
                case Key.D1:
                    if (modifierKeys == ModifierKeys.Shift) { return "!"; }
                    return converter.ConvertToInvariantString(key);
                case Key.D2:
                    if (modifierKeys == ModifierKeys.Shift) { return "@"; }
                    return converter.ConvertToInvariantString(key);
                case Key.D3:
                    if (modifierKeys == ModifierKeys.Shift) { return "#"; }
                    return converter.ConvertToInvariantString(key);
                case Key.D4:
                    if (modifierKeys == ModifierKeys.Shift) { return "$"; }
                    return converter.ConvertToInvariantString(key);
                case Key.D5:
                    if (modifierKeys == ModifierKeys.Shift) { return "%"; }
                    return converter.ConvertToInvariantString(key);
                case Key.D6:
                    if (modifierKeys == ModifierKeys.Shift) { return "^"; }
                    return converter.ConvertToInvariantString(key);
                case Key.D7:
                    if (modifierKeys == ModifierKeys.Shift) { return "&"; }
                    return converter.ConvertToInvariantString(key);
                case Key.D8:
                    if (modifierKeys == ModifierKeys.Shift) { return "*"; }
                    return converter.ConvertToInvariantString(key);
                case Key.D9:
                    if (modifierKeys == ModifierKeys.Shift) { return "("; }
                    return converter.ConvertToInvariantString(key);
                case Key.A:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.B:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.C:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.D:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.E:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.F:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.G:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.H:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.I:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.J:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.K:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.L:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.M:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.N:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.O:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.P:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.Q:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.R:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.S:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.T:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.U:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.V:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.W:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.X:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.Y:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                case Key.Z:
                    if (modifierKeys == ModifierKeys.Shift) { return converter.ConvertToInvariantString(key).ToUpper(); }
                    return converter.ConvertToInvariantString(key);
                // The dash and bracket keys honour Shift; every key listed from Multiply down
                // returns one fixed character whatever the modifiers.
                case Key.OemMinus:
                    if (modifierKeys == ModifierKeys.Shift) { return "_"; }
                    return "-";
                case Key.Oem4:
                    if (modifierKeys == ModifierKeys.Shift) { return "{"; }
                    return "[";
                case Key.Oem6:
                    if (modifierKeys == ModifierKeys.Shift) { return "}"; }
                    return "]";
                // Numeric keypad operator keys; the keypad digit keys are not listed, so they fall
                // to the default.
                case Key.Multiply:
                    return "*";
                case Key.Add:
                    return "+";
                case Key.Subtract:
                    return "-";
                case Key.Decimal:
                    return ".";
                case Key.Divide:
                    return "/";
                // The remaining OEM keys each map to a single character regardless of Shift. For
                // example, Oem1 always gives ":" and Oem3 always gives "~".
                case Key.Oem1:
                    return ":";
                case Key.OemPlus:
                    return "+";
                case Key.OemComma:
                    return ",";
                case Key.OemPeriod:
                    return ".";
                case Key.Oem2:
                    return "/";
                case Key.Oem3:
                    return "~";
                case Key.Oem5:
                    return "|";
                case Key.Oem7:
                    return "\"";
                case Key.Oem102:
                    return "\\";
                // Any key not listed, including Enter, Tab and the keypad digits, contributes an
                // empty string.
                default:
                    return string.Empty;
            }
        }
    }
}
