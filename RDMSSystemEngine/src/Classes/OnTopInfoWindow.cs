/*
 * Shows one shared WPF working window at a time, either as a modal dialog with buttons that
 * returns the user's choice or as a modeless status window that later receives progress text.
 * Callers can queue extra lines through AddMessage; they stay held until a Show call unlocks them,
 * and are then appended to that call's text and cleared. Each Show closes any window still open
 * before building a new one, and the window's Closed handler copies its result back and clears the
 * shared reference. Close can be blocked by CloseLocked, or for a single call by CloseLockedOnce.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace RDMSSystemEngine.Classes
{
    public static class OnTopInfoWindow
    {
        #region Fields
        /// <summary>
        /// The single live window; it is null whenever no window is open, because OnTopInfo_Closed
        /// clears it.
        /// </summary>
        private static Controls.Windows.WorkingWindow _onTopInfoWindow = null;
        private static MessageBoxResult _result;
        private static List<string> _messages;
        private static Window parentWindow = null;
        public static bool CloseLocked = false;
        /// <summary>
        /// Blocks exactly one Close call and is reset by it, while CloseLocked blocks every call
        /// until the caller clears it.
        /// </summary>
        public static bool CloseLockedOnce = false;
        /// <summary>
        /// Starts locked, so queued messages are held back until UnlockExtraMessages or a Show call
        /// with unlockExtraMessages set to true.
        /// </summary>
        private static bool _messagesLocked = true;
        #endregion

        #region Events

        public static event EventHandler OnUserCancel;

        #endregion

        #region Properties
        public static List<string> Messages
        {
            get
            {
                if (_messages == null) _messages = new List<string>();
                return _messages;
            }
            // Assigning appends the given items to the existing list instead of replacing it.
            set
            {
                Messages.AddRange(value);
            }
        }
        #endregion

        #region Methods

        public static void AddMessage(string msg)
        {
            // Duplicate texts are ignored, so each distinct line is queued once.
            if (!Messages.Contains(msg))
            {
                Messages.Add(msg);
            }
        }

        public static void AddMessage(List<string> msgs)
        {
            foreach (string msg in msgs)
            {
                AddMessage(msg);
            }
        }

        //Unlock the extra messages
        public static void UnlockExtraMessages()
        {
            _messagesLocked = false;
        }

        //Messages are locked until a call is made for Show with unlockExtraMessages parameter set to true
        public static void LockExtraMessages()
        {
            _messagesLocked = true;
        }

        public static bool AnyMessageVisible
        {
            get { return (_onTopInfoWindow != null && _onTopInfoWindow.IsVisible); }
        }

        public static MessageBoxResult result
        {
            get { return _result; }
            set { _result = value; }
        }

        /// <summary>  
        /// Show InformationMessage method with error massage and MessageBoxButton options  
        /// This method returns a MessageBoxResult  
        /// </summary>  
        public static MessageBoxResult Show(string _message, MessageBoxButton? _button = null, Window _parentWindow = null, bool unlockExtraMessages = false)
        {
            try
            {
                if (unlockExtraMessages)
                {
                    UnlockExtraMessages();
                }
                InitialiseTimer(!button.HasValue);
                parentWindow = _parentWindow != null ? _parentWindow : Application.Current.MainWindow;
                message = _message;
                // With "Saving" as the text and ["A","B"] queued, the shown text becomes
                // "Saving@A@B"; the queue is then emptied and locked again, so later calls don't
                // repeat it.
                if (!_messagesLocked && Messages.Any())
                {
                    message += "@" + string.Join("@", Messages);
                    Messages.Clear();
                    LockExtraMessages();
                }
                button = _button;
                // Must run after message and button are set, because the new window is built from
                // both.
                InitialiseWindow();
                if (button != null)
                {
                    _onTopInfoWindow.Topmost = true;
                    // The call blocks until the dialog closes, by which time OnTopInfo_Closed has
                    // copied the window's result into result.
                    _onTopInfoWindow.ShowDialog();
                    return result;
                }
                // Without buttons the window is shown modelessly and the call returns None at
                // once.
                return WaitWindowToShowOrClose();
            }
            catch (Exception)
            {
                // On any failure None is returned, as no window was answered.
                return MessageBoxResult.None;
            }
        }

        public static void ShowProgress(int progress, bool showCancel = false)
        {
            ShowProgress(progress.ToString(), showCancel);
        }

        public static void ShowProgress(string progress, bool showCancel = false)
        {
            try
            {
                if (_onTopInfoWindow != null)
                {
                    if (showCancel)
                    {
                        _onTopInfoWindow.cancelButton.Visibility = Visibility.Visible;
                        // The handler is attached only if OnUserCancel has subscribers at the time
                        // of this call.
                        if (OnUserCancel != null)
                        {
                            // Removing the handler before adding it keeps exactly one subscription
                            // when progress is reported many times.
                            _onTopInfoWindow.cancelButton.Click -= CancelButton_Click;
                            _onTopInfoWindow.cancelButton.Click += CancelButton_Click;
                        }
                    }
                    else
                    {
                        _onTopInfoWindow.cancelButton.Click -= CancelButton_Click;
                    }
                }
                _onTopInfoWindow.SetProgress(progress);
            }
            catch
            {
            }
        }

        private static void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (OnUserCancel != null)
            {
                OnUserCancel(sender, e);
            }
        }

        /// <summary>
        /// Closing the previous window first fires its Closed handler, so the earlier result is
        /// captured before the new window replaces it.
        /// </summary>
        private static void InitialiseWindow()
        {
            if (_onTopInfoWindow != null)
            {
                _onTopInfoWindow.Close();
                _onTopInfoWindow = null;
            }
            _onTopInfoWindow = button == null ?
                                    new Controls.Windows.WorkingWindow(message) { ShowActivated = false }
                                    : new Controls.Windows.WorkingWindow(message, (MessageBoxButton)button) { ShowActivated = false };

            _onTopInfoWindow.Closed += OnTopInfo_Closed;

            try
            {
                // Falls back to the main window when no parent was recorded; a failure to set the
                // owner leaves the window without one.
                _onTopInfoWindow.Owner = parentWindow != null ? parentWindow : Application.Current.MainWindow;
            }
            catch
            {
            }
        }

        private static MessageBoxResult WaitWindowToShowOrClose()
        {
            try
            {
                _onTopInfoWindow.Show();
                return MessageBoxResult.None;
            }
            catch
            {
                return MessageBoxResult.None;
            }
        }

        private static void InitialiseTimer(bool isEnabled)
        {
        }

        public static void Close()
        {
            // Either lock makes Close return without touching the window; CloseLockedOnce is
            // cleared here, so the next call is not blocked by it.
            if (CloseLocked || CloseLockedOnce)
            {
                CloseLockedOnce = false;
                return;
            }
            timer.IsEnabled = false;
            timer.Stop();

            if (_onTopInfoWindow != null)
            {
                if (_onTopInfoWindow != null)
                {
                    // The result is read before closing; the Closed handler then reads it again
                    // and clears the window reference.
                    result = _onTopInfoWindow.result;
                    _onTopInfoWindow.Close();
                }
            }
            else
                result = MessageBoxResult.None;
        }

        private static void OnTopInfo_Closed(object sender, EventArgs e)
        {
            if (parentWindow != null)
            {
                // Restores the parent window's normal arrow cursor whenever the info window
                // closes, by any route.
                parentWindow.Cursor = Cursors.Arrow;
            }

            result = _onTopInfoWindow.result;
            _onTopInfoWindow = null;
        }

        public static DispatcherTimer timer = new DispatcherTimer();

        private static bool _tick;

        /// <summary>
        /// To understand weather timer has been stopped
        /// </summary>
        public static bool tick
        {
            get { return _tick; }
            set { _tick = value; }
        }

        #endregion

        #region privates

        private static string message;
        private static MessageBoxButton? button;

        #endregion
    }
}
