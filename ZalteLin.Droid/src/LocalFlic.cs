/*
 * Bridges the Flic button SDK to ILocalFlic, initializing the SDK manager at construction and
 * keeping one connected button at a time. Connect and Disconnect attach and detach that button's
 * handlers, and each button callback ends in UpdateConnectionState, which raises ConnectionState
 * only on real changes, while clicks become Click, DoubleClick or Hold events. Scan starts the SDK
 * scan wizard with this object as callback and awaits a TaskCompletionSource that OnCompleted,
 * OnFailed or cancellation completes; success swaps the current button for the found one.
 */
using IO.Flic.Poiclib;
using ZalteLin.Common;
using ZalteLin.State.Flic;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZalteLin.Droid
{
    public class LocalFlic : FlicScanWizard.Callback, ILocalFlic
    {
        FlicManager _manager;
        private FlicButton _currentButton;
        /// <summary>
        /// Replaced on each Scan call and completed only through TrySet calls, so whichever
        /// callback or cancellation comes first decides the result.
        /// </summary>
        private TaskCompletionSource<FlicScanResult> _scanTask;
        /// <summary>
        /// Last state reported through ConnectionState; it starts at the enum's default value, so a
        /// first mapped state equal to that default raises no event.
        /// </summary>
        private FlicConnectionState _connectionState;

        public event EventHandler ScanConnecting;
        public event EventHandler<Click_t> Click, DoubleClick, Hold;
        public event EventHandler<FlicConnectionState> ConnectionState;
        public event EventHandler<FlicScannnerState> ScannerState;

        public LocalFlic(Android.Content.Context context)
        {
            FlicManager.Init(context, "YOUR_FLIC_APP_ID", "YOUR_FLIC_APP_SECRET");

            _manager = FlicManager.Manager;
        }

        /// <summary>
        /// Connects the first button the manager already knows; false when there is none.
        /// </summary>
        public bool Connect()
        {
            return Connect(_manager.KnownButtons.FirstOrDefault());
        }

        /// <summary>
        /// Handlers are attached before the button's Connect so the callbacks it triggers are
        /// caught; each call adds a fresh set, so the previous button must be disconnected first,
        /// as OnCompleted does.
        /// </summary>
        private bool Connect(FlicButton button)
        {
            if (button != null)
            {
                _currentButton = button;
                _currentButton.ButtonSingleOrDoubleClickOrHold += Button_ButtonSingleOrDoubleClickOrHold;
                _currentButton.ConnectEvent += OnConnect;
                _currentButton.Disconnect += OnDisconnect;
                _currentButton.Ready += OnReady;
                _currentButton.Connect();
                UpdateConnectionState(_currentButton);

                Logger.D("LOCALFLIC", "Connect " + _currentButton?.BdAddr + ", " + _currentButton?.SerialNumber + ", " + _currentButton?.Name);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Detaches handlers before disconnecting so no further callbacks arrive, then reports the
        /// button's state directly; _currentButton is kept so Forget can still match it.
        /// </summary>
        public void Disconnect()
        {
            if (_currentButton != null)
            {
                _currentButton.ButtonSingleOrDoubleClickOrHold -= Button_ButtonSingleOrDoubleClickOrHold;
                _currentButton.ConnectEvent -= OnConnect;
                _currentButton.Disconnect -= OnDisconnect;
                _currentButton.Ready -= OnReady;
                _currentButton.DisconnectOrAbortPendingConnection();
                UpdateConnectionState(_currentButton);

                Logger.D("LOCALFLIC", "Disconnect " + _currentButton?.BdAddr + ", " + _currentButton?.SerialNumber + ", " + _currentButton?.Name);
            }
        }

        /// <summary>
        /// Forgets known buttons in list order until it reaches the current one, which is then
        /// disposed and cleared and true returned; buttons listed after it stay known. With no
        /// current button, every known button is forgotten and the result is false.
        /// </summary>
        public bool Forget()
        {
            Disconnect();

            foreach (FlicButton button in _manager.KnownButtons)
            {
                _manager.ForgetButton(button);
                UpdateConnectionState(button);

                Logger.D("LOCALFLIC", "Forget " + button.BdAddr + ", " + button.Name);

                if (button == _currentButton)
                {
                    _currentButton.Dispose();
                    _currentButton = null;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps the SDK state onto FlicConnectionState and raises ConnectionState only on a change,
        /// so Connect and a following OnConnect that both see Connected produce one event. An
        /// unlisted SDK state keeps the enum's default value.
        /// </summary>
        private void UpdateConnectionState(FlicButton button)
        {
            FlicConnectionState state = new FlicConnectionState();
            switch (button.ConnectionState)
            {
                case FlicButtonState.ConnectionStateConnected:
                    state = FlicConnectionState.Connected;
                    break;
                case FlicButtonState.ConnectionStateConnecting:
                    state = FlicConnectionState.Connecting;
                    break;
                case FlicButtonState.ConnectionStateDisconnected:
                    state = FlicConnectionState.Disconnected;
                    break;
            }

            if (_connectionState != state)
            {
                ConnectionState?.Invoke(this, state);
                _connectionState = state;
            }
        }

        /// <summary>
        /// Battery level falls back to -1 when the button or its level is missing. Double click is
        /// tested before hold and single click, so at most one of the three events fires per
        /// callback.
        /// </summary>
        private void Button_ButtonSingleOrDoubleClickOrHold(object sender, ButtonSingleOrDoubleClickOrHoldEventArgs e)
        {
            var click = new Click_t
            {
                Age = e.TimeDiff,
                Queued = e.WasQueued,
                ButtonId = e.Button?.ButtonUuid,
                BatteryLevel = e.Button?.BatteryLevel != null ? e.Button.BatteryLevel.ShortValue() : -1,
            };

            if (e.IsDoubleClick)
            {
                DoubleClick?.Invoke(this, click);

                Logger.D("LOCALFLIC2", $"OnButtonDoubleClick - Id: {click.ButtonId}, Age: {click.Age}, Queued: {click.Queued}, Battery: {click.BatteryLevel}, State: {e.Button.ConnectionState}");
            }
            else if (e.IsHold)
            {
                Hold?.Invoke(this, click);

                Logger.D("LOCALFLIC2", $"OnButtonHold - Id: {click.ButtonId}, Age: {click.Age}, Queued: {click.Queued}, Battery: {click.BatteryLevel}, State: {e.Button.ConnectionState}");
            }
            else if (e.IsSingleClick)
            {
                Click?.Invoke(this, click);

                Logger.D("LOCALFLIC2", $"OnButtonSingleClick - Id: {click.ButtonId}, Age: {click.Age}, Queued: {click.Queued}, Battery: {click.BatteryLevel}, State: {e.Button.ConnectionState}");
            }

            // The connection state is re-read after every click callback, whichever branch ran.
            UpdateConnectionState(e.Button);
        }


        public void OnConnect(object sender, ConnectEventArgs arg)
        {
            UpdateConnectionState(arg.P0);

            Logger.D("LOCALFLIC", $"OnConnect - State: {arg.P0.ConnectionState}");
        }

        public void OnDisconnect(object sender, DisconnectEventArgs arg)
        {
            UpdateConnectionState(arg.P0);

            Logger.D("LOCALFLIC", $"OnDisconnect - State: {arg.P0.ConnectionState}");
        }

        public void OnReady(object sender, ReadyEventArgs arg)
        {
            UpdateConnectionState(arg.P0);

            Logger.D("LOCALFLIC", $"OnReady - State: {arg.P0.ConnectionState}");
        }

        /// <summary>
        /// Meant for one scan at a time: each call replaces _scanTask, and the wizard callbacks
        /// complete whichever instance is current.
        /// </summary>
        public async Task<FlicScanResult> Scan(CancellationToken cancellationToken)
        {
            Logger.D("LOCALFLIC", "Start scanning");
            _scanTask = new TaskCompletionSource<FlicScanResult>();
            var scanTask = _scanTask.Task;
            _manager.ScanWizard.Start(this);
            ScannerState?.Invoke(this, FlicScannnerState.Scanning);

            // Cancellation marks the task cancelled so the await throws; the finally block cancels
            // the wizard and reports Stopped whether the scan succeeded, failed or was cancelled.
            var registration = cancellationToken.Register(() => _scanTask.TrySetCanceled());
            try
            {
                return await scanTask;
            }
            finally
            {
                Logger.D("LOCALFLIC", "Stop scanning");
                registration.Dispose();
                _manager.ScanWizard.Cancel();
                ScannerState?.Invoke(this, FlicScannnerState.Stopped);
            }
        }

        public override void OnDiscovered(FlicScanWizard wizard, string bdAddr, int rssi, bool isPrivateMode, int revision)
        {
            if (!isPrivateMode)
            {
                ScanConnecting?.Invoke(this, new EventArgs());
            }
        }

        public override void OnCompleted(FlicScanWizard wizard, FlicButton button)
        {
            // Disconnects the current button, then connects the new one before completing the task,
            // so the caller sees it as current when the await returns.
            Disconnect();
            Connect(button);
            _scanTask.TrySetResult(FlicScanResult.Success);
        }

        /// <summary>
        /// Maps wizard error codes to results: 4 to 6 give Locked, 1, 7 and 8 give Busy, 2 and 3
        /// give Aborted, and unlisted codes give Other. Codes 0 and 9 complete nothing, so Scan
        /// keeps waiting for another callback or for cancellation.
        /// </summary>
        public override void OnFailed(FlicScanWizard wizard, int flicScanWizardErrorCode)
        {
            switch (flicScanWizardErrorCode)
            {
                case 4:
                case 5:
                case 6:
                    _scanTask.TrySetResult(FlicScanResult.Locked);
                    break;
                case 1:
                case 7:
                case 8:
                    _scanTask.TrySetResult(FlicScanResult.Busy);
                    break;
                case 2:
                case 3:
                    _scanTask.TrySetResult(FlicScanResult.Aborted);
                    break;
                case 0:
                case 9:
                    break;
                default:
                    _scanTask.TrySetResult(FlicScanResult.Other);
                    break;
            }
        }
    }
}
