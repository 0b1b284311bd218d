// Stand-in for System.Device.Gpio (GpioController and its types): called members only, backed by
// the in-memory board in Board.cs.
using System.Collections.Generic;

namespace System.Device.Gpio
{
    public enum PinMode
    {
        Input,
        InputPullDown,
        InputPullUp,
        Output
    }

    [Flags]
    public enum PinEventTypes
    {
        None = 0,
        Rising = 1,
        Falling = 2
    }

    public readonly struct PinValue : IEquatable<PinValue>
    {
        private readonly bool mValue;

        private PinValue(bool value)
        {
            mValue = value;
        }

        public static PinValue High => new PinValue(true);
        public static PinValue Low => new PinValue(false);

        public static implicit operator PinValue(bool value) => new PinValue(value);
        public static bool operator ==(PinValue a, PinValue b) => a.mValue == b.mValue;
        public static bool operator !=(PinValue a, PinValue b) => a.mValue != b.mValue;
        public bool Equals(PinValue other) => mValue == other.mValue;
        public override bool Equals(object obj) => obj is PinValue other && Equals(other);
        public override int GetHashCode() => mValue.GetHashCode();
        public override string ToString() => mValue ? "High" : "Low";
    }

    public class PinValueChangedEventArgs : EventArgs
    {
        public PinValueChangedEventArgs(PinEventTypes changeType, int pinNumber)
        {
            ChangeType = changeType;
            PinNumber = pinNumber;
        }

        public PinEventTypes ChangeType { get; }
        public int PinNumber { get; }
    }

    public delegate void PinChangeEventHandler(object sender, PinValueChangedEventArgs pinValueChangedEventArgs);

    public class GpioController : IDisposable
    {
        private readonly List<(int pin, PinEventTypes types, PinChangeEventHandler callback)> mCallbacks = new List<(int, PinEventTypes, PinChangeEventHandler)>();

        public GpioController()
        {
            Board.PinChanged += OnPinChanged;
        }

        public void OpenPin(int pinNumber, PinMode mode)
        {
        }

        public void Write(int pinNumber, PinValue value)
        {
            Board.WritePin(pinNumber, value == PinValue.High);
        }

        public PinValue Read(int pinNumber)
        {
            return Board.ReadPin(pinNumber);
        }

        public void RegisterCallbackForPinValueChangedEvent(int pinNumber, PinEventTypes eventTypes, PinChangeEventHandler callback)
        {
            lock (mCallbacks)
            {
                mCallbacks.Add((pinNumber, eventTypes, callback));
            }
        }

        public void Dispose()
        {
            Board.PinChanged -= OnPinChanged;
        }

        private void OnPinChanged(int pin, bool value)
        {
            var change = value ? PinEventTypes.Rising : PinEventTypes.Falling;
            List<(int pin, PinEventTypes types, PinChangeEventHandler callback)> callbacks;
            lock (mCallbacks)
            {
                callbacks = mCallbacks.FindAll(c => c.pin == pin && c.types.HasFlag(change));
            }
            callbacks.ForEach(c => c.callback(this, new PinValueChangedEventArgs(change, pin)));
        }
    }
}
