/*
 * Holds the settings for one hardware key: its key code, an enabled flag and a press duration. It
 * raises Click when FireHWKey is called. MainActivity reads these values in its key handlers and
 * calls FireHWKey once the key has been held long enough.
 */
using System;
using ZalteLin.Model.Interfaces;

namespace ZalteLin.Droid
{
    class LocalHWKey : ILocalHWKey
    {
        int _keycode;
        bool _enabled;
        /// <summary>
        /// The duration is counted in key repeat events, since MainActivity compares it with
        /// KeyEvent.RepeatCount.
        /// </summary>
        int _keypressduration;

        public event EventHandler Click;

        public void HWKeySetId(int keyId)
        {
            this._keycode = keyId;
        }

        public int HWKeyGetId()
        {
            return _keycode;
        }

        public void HWKeyPressDuration(int keypress_duration)
        {
            this._keypressduration = keypress_duration;
        }

        public void HWKeyEnable(bool enable)
        {
            this._enabled = enable;
        }

        public void FireHWKey()
        {
            Click?.Invoke(this, new EventArgs());
        }

        public int PressDuration()
        {
            return _keypressduration;
        }

        public bool Enabled()
        {
            return _enabled;
        }
    }
}
