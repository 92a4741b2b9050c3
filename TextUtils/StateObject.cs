using System;

namespace TextUtils
{
    /// <summary>
    /// Progress of one stage of work: its name and text for the user, how far it got, and whether
    /// it started, finished or was cancelled.
    /// </summary>
    public class StateObject
    {
        private string _Name, _Text;
        private bool _Started, _Finished, _Cancelled;

        public event EventHandler OnNameChanged, OnTextChanged, OnStarted, OnFinished, OnCancelled;

        public StateObject(string Name, long Total)
        {
            _Name = Name;
            this.Total = Total;
        }

        public string Name { get => _Name; set { _Name = value; OnNameChanged?.Invoke(this, EventArgs.Empty); } }
        public string Text { get => _Text; set { _Text = value; OnTextChanged?.Invoke(this, EventArgs.Empty); } }

        public bool Started { get => _Started; set => Set(ref _Started, value, OnStarted); }
        public bool Finished { get => _Finished; set => Set(ref _Finished, value, OnFinished); }
        public bool Cancelled { get => _Cancelled; set => Set(ref _Cancelled, value, OnCancelled); }

        public long Total { get; set; }
        public long Current { get; set; }
        public double Percent => Total == 0 ? 0 : Current * 100d / Total;

        /// <summary>
        /// The event is raised only when the flag becomes true.
        /// </summary>
        private void Set(ref bool Field, bool Value, EventHandler Raised)
        {
            bool was = Field;
            Field = Value;
            if (Value && !was) Raised?.Invoke(this, EventArgs.Empty);
        }
    }
}
